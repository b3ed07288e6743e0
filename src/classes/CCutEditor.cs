/*
 * Lets the user drag a crop rectangle over the image of an IPictureView and, when editing ends,
 * sends that rectangle as a cut command. The rectangle is held as nine marks in m_aEditMarks: four
 * corners, four edge midpoints and a centre, each naming its opposite mark as the fixed base for
 * scaling. Init must run first. A left press over a mark snapshots all marks into
 * m_aLastMarkPoints, each mouse move rebuilds the marks from that snapshot, and release clears it.
 * The same snapshot is the baseline for aspect ratio changes, so repeated ratio switches start
 * from one rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

using Common.Logging.Classes;
using Common.Logging;

namespace Photooptimizer.classes
{
    /// <summary>
    /// Implements the mouse hooks of CBaseImageEditor plus ILiveCuttingActionHandler, through which
    /// callers reset the rectangle, change the ratio mode by its integer value and forward shortcut
    /// names.
    /// </summary>
    public class CCutEditor : CBaseImageEditor, IOutputEventListener, Interop.classes.ILiveCuttingActionHandler
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Only clears the clipping flag; the marks stay zeroed and the marker list empty until
        /// Init runs.
        /// </summary>
        public CCutEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_bClippingZero = false;
        }

        public void Init(){
            // Minimum rectangle sizes are read from stored settings, defaulting to 20.
            m_fRectMinHeight = MainWindow.Instance.LoadInt(Globals.REG_EDITRECT_MINHEIGHT, 20);
            m_fRectMinWidth  = MainWindow.Instance.LoadInt(Globals.REG_EDITRECT_MINWIDTH, 20);

            m_nAspectRatioMode = aspectRatio.ar_none;
            m_nMouseItem = -1;
  
            m_nEditMode = editModes.em_all;

            m_MouseMarkers.Clear();
            // Marker order matters: OnRender uses index 0 for a plain mark, 1 for the hovered
            // mark, and 2 and 3 for the centre mark plain and hovered.
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutEditMouseMarker"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutEditMouseMarkerHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutEditMouseMarkerMid"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutEditMouseMarkerMidHover"));

            // Marks run row by row: 0, 1, 2 along the top, 3 and 4 at mid height, 5, 6, 7 along
            // the bottom, 8 in the centre. The sixth argument is the opposite mark that stays
            // fixed while this one is dragged, e.g. 0 scales about 7. The third argument is a
            // cursor code for OnMouseMove, and the vector zeroes an axis for edge marks in
            // ScaleEditMark.
            m_aEditMarks[0] = new editMarks(-1.0, -1.0, 0, false, editModes.em_all, 7, new Vector(1.0, 1.0));
            // Edge midpoints are flagged for free editing only; with a fixed aspect ratio they are
            // neither drawn nor hit-tested.
            m_aEditMarks[1] = new editMarks(-1.0, -1.0, 1, true,  editModes.em_UpDown, 6, new Vector(0.0, 1.0));
            m_aEditMarks[2] = new editMarks(-1.0, -1.0, 2, false, editModes.em_all, 5, new Vector(1.0, 1.0));
            m_aEditMarks[3] = new editMarks(-1.0, -1.0, 3, true, editModes.em_LeftRight, 4, new Vector(1.0, 0.0));
            m_aEditMarks[4] = new editMarks(-1.0, -1.0, 3, true, editModes.em_LeftRight, 3, new Vector(1.0, 0.0));
            m_aEditMarks[5] = new editMarks(-1.0, -1.0, 2, false, editModes.em_all, 2, new Vector(1.0, 1.0));
            m_aEditMarks[6] = new editMarks(-1.0, -1.0, 4, true, editModes.em_UpDown, 1, new Vector(0.0, 1.0));
            m_aEditMarks[7] = new editMarks(-1.0, -1.0, 0, false, editModes.em_all, 0, new Vector(1.0, 1.0));
            // The centre mark is its own base and moves the whole rectangle instead of scaling it.
            m_aEditMarks[8] = new editMarks(-1.0, -1.0, 5, false, editModes.em_Move, 8, new Vector(1.0, 1.0));

            // X < 0 in the first snapshot slot means no snapshot exists; StartAspectRatioChange
            // and EndEditMark rely on this.
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aLastMarkPoints[i].X = -1;
            }

            m_MouseDownPoint = new Point(-1.0, -1.0);
            m_MouseMovePoint = new Point(-1.0, -1.0);

            UpdateMouseItem(-1);
            // Starts with the whole image: the far corner (width, height) is clamped to (width-1,
            // height-1), which EndInit treats as no crop.
            UpdateEditMarks(new Point(0,0), new Point(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()), false);
            UpdateState(editStates.stRectangleReady);
        }

        /// <summary>
        /// Returns the result of the cut command, or 0 when bBreak is set, the rectangle still
        /// covers the whole image, either side is 5 pixels or less, or the command throws.
        /// </summary>
        public int EndInit(bool bBreak)
        {
            double left;
            double top;
            double right;
            double bottom;

            if (!bBreak) {
                // Min and max over corners 0 and 7 are needed because dragging a corner past its
                // base flips the rectangle, leaving mark 0 right of or below mark 7.
                left   = Math.Min(m_aEditMarks[0].pt.X, m_aEditMarks[7].pt.X);
                top    = Math.Min(m_aEditMarks[0].pt.Y, m_aEditMarks[7].pt.Y);
                right  = Math.Max(m_aEditMarks[0].pt.X, m_aEditMarks[7].pt.X);
                bottom = Math.Max(m_aEditMarks[0].pt.Y, m_aEditMarks[7].pt.Y);

                // Only a rectangle that differs from the full image is sent; its far corner lies at
                // width-1 and height-1 (BeShurePointInPictureRect).
                if (Math.Abs(left - 0.0) > 1e-5 || Math.Abs(top - 0.0) > 1e-5 ||
                    Math.Abs(right - (m_PictureView.getImageWidth() - 1)) > 1e-5 || Math.Abs(bottom - (m_PictureView.getImageHeight() - 1)) > 1e-5) {

                    if(Math.Abs(left - right) > 5.0 && Math.Abs(top - bottom) > 5.0)
                    {
                        try
                        {
                            // Coordinates are sent as integers in hundredths of a pixel,
                            // truncated: a left edge at 12.345 becomes 1234.
                            return MainWindow.Instance.HandleDoCommand6iEndlessProgress( (ulong)MainCommands.cut, (int) MainCommands.editCut, (int)(left * 100.0), (int)(right * 100.0), (int)(top * 100.0), (int)(bottom * 100.0), 0, 0 );
                        }
                        catch(Exception ex)
                        {
                            // A failing command is only logged, and the method falls through to
                            // return 0.
                            log.Exception(ex);
                        }
                    }
                }
            } 
            
            return 0; // O.K
        }

        public void ResetSameAspect(double fBorder)
        {
            // A border outside 0..1 falls back to 0.1. The rectangle spans border to 1-border of
            // each side: for 1000x800 and 0.1 that is (100,80) to (900,720). Borders above 0.5
            // give swapped corners, which UpdateEditMarks reorders.
            if (fBorder < 0.0 || fBorder > 1.0) {
                fBorder = 0.1;
            }
            double fRelativeSize = 1.0 - fBorder;
            // UpdateEditMarks already fits the current aspect ratio, so the
            // OnChangeAspectRatioMode call below returns at once because the mode is unchanged.
            UpdateEditMarks(new Point(m_PictureView.getImageWidth() * fBorder, m_PictureView.getImageHeight() * fBorder), new Point(m_PictureView.getImageWidth() * fRelativeSize, m_PictureView.getImageHeight() * fRelativeSize), false);
            // The new rectangle is the base for later aspect changes, not the one saved before.
            m_aLastMarkPoints[0].X = -1;
            OnChangeAspectRatioMode(m_nAspectRatioMode);
            UpdateState(editStates.stRectangleReady);
            UpdateOverlayShape();
            UpdatePicture();
        }

        /// <summary>
        /// The new rectangle is first fitted to the old mode inside UpdateEditMarks, then
        /// snapshotted and refitted for the new mode if that differs. An integer outside the enum
        /// gets the image ratio from GetAspectRatioFactor.
        /// </summary>
        public void Reset( int nAspectRatioMode, double fBorder)
        {
            if (fBorder < 0.0 || fBorder > 1.0) {
                fBorder = 0.1;
            }
            double fRelativeSize = 1.0 - fBorder;
            UpdateEditMarks(new Point(m_PictureView.getImageWidth() * fBorder, m_PictureView.getImageHeight() * fBorder), new Point(m_PictureView.getImageWidth() * fRelativeSize, m_PictureView.getImageHeight() * fRelativeSize), false);
            // The new rectangle is the base for later aspect changes, not the one saved before.
            m_aLastMarkPoints[0].X = -1;
            OnChangeAspectRatioMode((aspectRatio)nAspectRatioMode);
            UpdateState(editStates.stRectangleReady);
            UpdateOverlayShape();
            UpdatePicture();
        }

        #region ILiveCuttingActionHandler

        public void GetCuttingPoints(ref double x1, ref double x2, ref double y1, ref double y2, ref bool bHasCutting)
        {
        }

        /// <summary>
        /// The snapshot is not reset here: if one exists from an earlier ratio change,
        /// StartAspectRatioChange restores it first, so stepping through several ratios keeps
        /// starting from the same rectangle. Passing the current mode only resets the state and
        /// repaints.
        /// </summary>
        public void UpdateCuttingAction(int nAspectRatioMode)
        {
            OnChangeAspectRatioMode((aspectRatio)nAspectRatioMode);
            UpdateState(editStates.stRectangleReady);
            UpdateOverlayShape();
            UpdatePicture();
        }

        /// <summary>
        /// F1 opens the cut help topic and F5 passes refresh to the main command handler.
        /// </summary>
        public void ExecuteShortCut(string sCommand)
        {
            switch (sCommand)
            {
                case "Delete":
                    break;

                case "S":
                case "A":
                case "OpenFile":
                    break;

                case "L":
                case "Left":
                    break;

                case "R":
                case "Right":
                    break;

                case "P":
                case "Plus":
                    break;

                case "M":
                case "Minus":
                    break;

                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDCut);
                    break;

                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
            }
        }

        #endregion ILiveCuttingActionHandler

        #region private members
        /// <summary>
        /// ar_none means free editing; ar_image uses the image's own width to height ratio. Values
        /// match the integers callers pass to Reset and UpdateCuttingAction.
        /// </summary>
        private enum aspectRatio
        {
            ar_none = 0,
            ar_image,
            ar_1_1,
            ar_2_3,
            ar_4_5,
            ar_16_9,
            ar_4_3        
        };

        /// <summary>
        /// Stored per mark and copied to m_nEditMode at drag start; UpdateEditMark only tests for
        /// em_Move, while DoAspectRatioOnEditRect uses em_all to find the corner marks.
        /// </summary>
        private enum editModes
        {
            em_all = 0,
            em_LeftRight,
            em_UpDown,
            em_Move
        };

        /// <summary>
        /// stRectangleReady is idle with hover tracking, stCorrectRectangle is an active drag, and
        /// stNothing marks an empty rectangle; entry actions live in UpdateState.
        /// </summary>
        private enum editStates
        {
            stNothing = 0,
            stRectangleReady,
            stCorrectRectangle
        };
        
        private const int m_nEditMarkCount = 9;

        /// <summary>
        /// pt is the mark's position in image coordinates; m_nBasePt indexes the opposite mark held
        /// fixed while this one scales; cursor is a code mapped to a system cursor in OnMouseMove.
        /// </summary>
        private struct editMarks
        {
            public Point pt;
            public Vector m_scaleDirection;
            public int cursor;
            public bool m_bOnlyForFreeEdit;
            public editModes m_EditMode;
            public int m_nBasePt;

            public editMarks(double x, double y, int nCursor, bool bOnlyForFreeEdit, editModes nEditMode, int nBasePt, Vector scaleDirection)
            {
                pt = new Point(x, y);
                cursor = nCursor;
                m_bOnlyForFreeEdit = bOnlyForFreeEdit;
                m_EditMode = nEditMode;
                m_nBasePt = nBasePt;
                m_scaleDirection = scaleDirection;
            }
        };

        private double m_fRectMinHeight;
        private double m_fRectMinWidth;
        /// <summary>
        /// Index of the hovered mark or -1. It is not changed during a drag, so UpdateEditMark
        /// keeps using the mark grabbed at press time.
        /// </summary>
        private int m_nMouseItem;
        private editModes m_nEditMode;
        /// <summary>
        /// Positions in m_InputElement coordinates; (-1,-1) when no press or move is pending.
        /// </summary>
        private Point m_MouseDownPoint;
        private Point m_MouseMovePoint;
        private editStates m_ActualState;
        /// <summary>
        /// Current ratio mode, changed only through OnChangeAspectRatioMode.
        /// </summary>
        private aspectRatio m_nAspectRatioMode;
        private editMarks[] m_aEditMarks = new editMarks[m_nEditMarkCount];
        /// <summary>
        /// Snapshot of all marks taken at drag start or at the first ratio change. Drags and ratio
        /// changes are computed from it rather than from the running marks, so each move is
        /// measured from the drag start instead of being added to the previous move.
        /// </summary>
        private Point[] m_aLastMarkPoints = new Point[m_nEditMarkCount];
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();

        /// <summary>
        /// Set when the rectangle is under one pixel wide or high; UpdateEditMarks turns it into
        /// stNothing only when asked to update the state.
        /// </summary>
        private bool m_bClippingZero;

        /// <summary>
        /// Overlay figure built by UpdateOverlayShape. It stays null until the first reset, ratio
        /// action or drag, so OnRender skips the darkening before that.
        /// </summary>
        private PathFigure m_pf;

        private void UpdatePicture()
        {
            m_PictureView.doInvalidateVisual();
        }
        
        /// <summary>
        /// Returns early when the mode is unchanged. Otherwise the marks are saved to or restored
        /// from the snapshot before the new mode is set, then rebuilt from corners 0 and 7 so
        /// HandleAspectRatio fits them to the new ratio. Switching to ar_none thus brings back the
        /// saved rectangle.
        /// </summary>
        private void OnChangeAspectRatioMode(aspectRatio nNewAspectRatioMode)
        {
            if (nNewAspectRatioMode == m_nAspectRatioMode)
                return;

            StartAspectRatioChange();
            m_nAspectRatioMode = nNewAspectRatioMode;
            UpdateEditMarks(m_aEditMarks[0].pt, m_aEditMarks[7].pt, false);
        }

        /// <summary>
        /// A press only starts a drag when idle and over a mark; UpdateState then snapshots the
        /// marks through BeginEditMark.
        /// </summary>
        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            m_MouseMovePoint = m_MouseDownPoint;
            if (m_ActualState == editStates.stRectangleReady && m_nMouseItem >= 0) {
                UpdateState(editStates.stCorrectRectangle);
            }
            UpdatePicture();
        }

        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ending the drag clears the snapshot flag, then the ready state resets the mouse
            // points and the hovered mark to -1 until the next move.
            if (m_ActualState == editStates.stCorrectRectangle) {
                EndEditMark();
                UpdateState(editStates.stRectangleReady);
            }
            UpdatePicture();
        }

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_MouseMovePoint = e.GetPosition(m_InputElement);

            switch (m_ActualState)
            {
                case editStates.stNothing:
                case editStates.stRectangleReady:
                {
                    // Hover feedback also runs in stNothing, but OnLeftMouseDown only starts a
                    // drag from stRectangleReady.
                    int nMouseItem = GetItemAtCursor(ref m_MouseMovePoint);

                    UpdateMouseItem(nMouseItem);
                    m_PictureView.doInvalidateVisual();
                    // The cast requires the picture view to be a FrameworkElement; otherwise it
                    // throws InvalidCastException.
                    var c = ((FrameworkElement)m_PictureView);
                    if (nMouseItem >= 0)
                    {
                        // Cursor codes from Init: 0 for corners 0 and 7, 2 for corners 2 and 5, 1
                        // and 4 for the top and bottom edges, 3 for the left and right edges, and
                        // 5 for the centre.
                        switch (m_aEditMarks[nMouseItem].cursor)
                        {
                            case 0:
                                c.Cursor = Cursors.SizeNWSE;
                                break;

                            case 1:
                                c.Cursor = Cursors.SizeNS;
                                break;

                            case 2:
                                c.Cursor = Cursors.SizeNESW;
                                break;

                            case 3:
                                c.Cursor = Cursors.SizeWE;
                                break;

                            case 4:
                                c.Cursor = Cursors.SizeNS;
                                break;

                            case 5:
                                c.Cursor = Cursors.SizeAll;
                                break;

                            default:
                                System.Diagnostics.Debug.Assert(false );
                                break;
                        }
                    }
                    else
                    {
                        c.Cursor = Cursors.Arrow;
                    }
                    break;
                }
                case editStates.stCorrectRectangle:
                   
                    // During a drag no hit-test runs; the marks are recomputed from the snapshot
                    // and the overlay is rebuilt before repainting.
                    UpdateEditMark();
                    UpdateOverlayShape();
                    UpdatePicture();
                    break;
            }
        }

        /// <summary>
        /// Draws in image coordinates: the image, then the overlay in black at alpha 80 of 255,
        /// then one marker per visible mark. Init must have run first, because the marker list is
        /// indexed here.
        /// </summary>
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            var img = m_PictureView.Image();
            if (img != null) {
                dc.DrawImage(img, new Rect(0,0,m_PictureView.getImageWidth(),m_PictureView.getImageHeight()));
                if (m_pf != null)
                {
                    PathGeometry pg = new PathGeometry();
                    pg.Figures.Add(m_pf);
                    // PathGeometry fills with the even-odd rule by default, so the crop rectangle
                    // traced inside the image outline stays clear and only the area outside it is
                    // darkened.
                    dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(80, 0, 0, 0)), new Pen(), pg);
                }

                for (int i = 0; i < m_aEditMarks.Count(); i++)
                {
                    if (m_nAspectRatioMode != aspectRatio.ar_none && m_aEditMarks[i].m_bOnlyForFreeEdit)
                        continue;

                    int nMarker = 0;

                    // The last mark, the centre, uses the two centre markers; every other mark
                    // uses the plain or hover marker.
                    if (i != m_aEditMarks.Count() - 1) {
                        if (i == m_nMouseItem) {
                            nMarker = 1;
                        }
                    } else {
                        nMarker = (i == m_nMouseItem ? 3 : 2);
                    }

                    // The marker drawing's own rect gives its offset from the mark point and its
                    // size, both multiplied by the view's scale factor.
                    dc.DrawImage(m_MouseMarkers[nMarker].ImageSource, new Rect(m_aEditMarks[i].pt.X + m_MouseMarkers[nMarker].Rect.X * m_PictureView.getScaleFactor(),
                        m_aEditMarks[i].pt.Y + m_MouseMarkers[nMarker].Rect.Y * m_PictureView.getScaleFactor(),
                        m_MouseMarkers[nMarker].Rect.Width * m_PictureView.getScaleFactor(), m_MouseMarkers[nMarker].Rect.Height * m_PictureView.getScaleFactor()));
                }
            }
        }

        /// <summary>
        /// Three-valued sign with a 1e-5 dead zone: 3e-6 gives 0 and -2 gives -1.
        /// </summary>
        private double sign( double fValue)
        {
            // Zahl bis auf fehler auf 0 testen
            if (Math.Abs(fValue) < 1e-5)
                return 0;

            return fValue > 0 ? 1 : -1;
        }

        private Vector sign(Vector v)
        {
            Vector vNew = new Vector();
            vNew.X = sign(v.X);
            vNew.Y = sign(v.Y);

            return vNew;
        }

        /// <summary>
        /// Puts p at fWidth and fHeight from basePt on p's side of it. Base (100,100), p (40,180)
        /// and size 50 by 30 give (50,130); on an axis where p equals the base, the base's
        /// coordinate is kept.
        /// </summary>
        private Point calcNewPointByVector( Point p, Point basePt, double fWidth, double fHeight)
        {
            Point pNew;
            pNew = p;
            Vector v = p - basePt;

            v = sign(v);
            
            pNew.X = basePt.X + v.X * fWidth;
            pNew.Y = basePt.Y + v.Y * fHeight;

            return pNew;
        }

        /// <summary>
        /// Intersects segments p1-p2 and p3-p4. Segments whose bounding boxes do not overlap are
        /// rejected first; then p1 + t(p2-p1) = p3 + s(p4-p3) is solved, keeping only 0 &lt;= t, s
        /// &lt;= 1. On false, intersection is left untouched.
        /// </summary>
        private bool LineIntersection( Point p1, Point p2, Point p3, Point p4, ref Point intersection)
        {
            double a1, a2;

            // Input: Picture coordinates of some points
            // Doing the line intersection, https://de.wikipedia.org/wiki/Schnittpunktberechnung_zweier_linearer_Funktionen

            a1 = p2.X - p1.X;
            // a2 and b2 run from p4 to p3, the reverse of segment 1's direction, which sets the
            // signs used in c1, q and the denominator below.
            a2 = p3.X - p4.X;

            double fRight, fLeft;
            // fLeft and fRight are the x extent of segment 1; the branch on a2 orders segment 2's
            // x extent the same way before the overlap test.
            if (a1 < 0 ) {
                fLeft = p2.X;
                fRight = p1.X;
            } else {
                fRight = p2.X;
                fLeft = p1.X;
            }

            if (a2 > 0 ) {
                if (fRight < p4.X || p3.X < fLeft) {
                    return false;
                }
            } else {
                if (fRight < p3.X || p4.X < fLeft) {
                    return false;
                }
            }

            double fH1, fH2;
            double b1, b2;

            b1 = p2.Y - p1.Y;
            b2 = p3.Y - p4.Y;

            // Same overlap test in y, with fH1 as the larger and fH2 as the smaller y of segment
            // 1.
            if (b1 < 0 ) {
                fH2 = p2.Y;
                fH1 = p1.Y;
            } else {
                fH1 = p2.Y;
                fH2 = p1.Y;
            }

            if (b2 > 0 ) {
                if (fH1 < p4.Y || p3.Y < fH2) {
                    return false;
                }
            } else {
                if (fH1 < p3.Y || p4.Y < fH2) {
                    return false;
                }
            }

            double dx, dy;
            dx = p1.X - p3.X;
            dy = p1.Y - p3.Y;
            double c1, q, c1AbsDenom;
            // c1 over the denominator is t along p1-p2, and q over it is s along p3-p4. Each is
            // checked against 0..1 by comparing with the signed denominator, so no division is
            // needed. Parallel segments have a zero denominator and return false.
            c1 = b2 * dx - a2 * dy;

            c1AbsDenom = b1 * a2 - a1 * b2;
            if (c1AbsDenom > 0) {
                if (c1 < 0 || c1 > c1AbsDenom)
                    return false;
            } else {
                if (c1 > 0 || c1 < c1AbsDenom)
                    return false;
            }

            q = a1 * dy - b1 * dx;
            if (c1AbsDenom > 0) {
                if (q < 0 || q > c1AbsDenom)
                    return false;
            } else {
                if (q > 0 || q < c1AbsDenom)
                    return false;
            }

            if (c1AbsDenom == 0)
                return false;

            double sub;
            sub = c1 * a1;
            // Example: p1 (-20,50) and p2 (80,150) against x = 0 from (0,0) to (0,300) give c1
            // 6000 and denominator 30000, so t is 0.2 and the point is (0,70).
            intersection.X = p1.X + sub / c1AbsDenom;

            sub = c1 * b1;
            intersection.Y = p1.Y + sub / c1AbsDenom;

            return true;
        }

        /// <summary>
        /// Pulls ptToCorrect back onto the image border along the line to pt2, so the pair keeps
        /// its slope and therefore its aspect ratio. Only the first crossed side found is handled,
        /// with borders at 0, w and h. If no intersection exists, the point is returned unchanged.
        /// </summary>
        private Point CorrectPointToRectangle(Point ptToCorrect, Point pt2)
        {
            double w = m_PictureView.getImageWidth();
            double h = m_PictureView.getImageHeight();

            Point resultPt = ptToCorrect;
            if (ptToCorrect.X < 0) {
                LineIntersection(ptToCorrect, pt2, new Point(0, 0), new Point(0, h), ref resultPt);
                return resultPt;
            }
            if (ptToCorrect.X >= w ) {
                LineIntersection(ptToCorrect, pt2, new Point(w, 0), new Point(w, h), ref resultPt);
                return resultPt;
            }
            if (ptToCorrect.Y < 0 ) {
                LineIntersection(ptToCorrect, pt2, new Point(0, 0), new Point(w, 0), ref resultPt);
                return resultPt;
            }
            if (ptToCorrect.Y >= h) {
                LineIntersection(ptToCorrect, pt2, new Point(0, h), new Point(w, h), ref resultPt);
                return resultPt;
            }
            return resultPt;
        }

        /// <summary>
        /// Refits the four corners to the ratio mode about basePt after a scale, then rebuilds the
        /// edge and centre marks from them. In free mode only the clipping flag is updated.
        /// </summary>
        private void DoAspectRatioOnEditRect(Point basePt)
        {
            // w and h are the lengths of the top and left edges, so they are non-negative even
            // when the rectangle is flipped.
            double w = (m_aEditMarks[2].pt - m_aEditMarks[0].pt).Length;
            double h = (m_aEditMarks[5].pt - m_aEditMarks[0].pt).Length;
            if ( m_nAspectRatioMode == aspectRatio.ar_none)
            {
                m_bClippingZero = (h < 1 || w < 1);
            }
            else
            {
                double fAspectRatioFactor = GetAspectRatioFactor(m_nAspectRatioMode);
                double fInvAspectRatioFactor = 1.0 / fAspectRatioFactor;
                // fRAspect is the ratio or its inverse, whichever is at most 1, so the fixed ratio
                // can apply in either orientation.
                double fRAspect = fAspectRatioFactor;
                double fRInvAspect = fInvAspectRatioFactor;
                if (fRInvAspect < fRAspect)
                    fRAspect = fRInvAspect;

                double hrAspect = h * fRAspect;
                double wrAspect = w * fRAspect;

                // Both lengths share the factor sqrt(1 + r*r), so this keeps the longer side and
                // derives the shorter one: w 300 and h 200 at 16:9 (r 0.5625) give h = 168.75,
                // landscape. When h is longer, the result is portrait.
                double lHAspectRatioVektor = Math.Sqrt(hrAspect * hrAspect + h * h);
                double lWAspectRatioVektor = Math.Sqrt(w * w + wrAspect * wrAspect);

                if (lHAspectRatioVektor > lWAspectRatioVektor)
                {
                    w = hrAspect;
                }
                else
                {
                    h = wrAspect;
                }

                // New corners 0 and 7 are placed about basePt, then each is clipped to the image
                // along the diagonal toward the other, which keeps the ratio.
                Point pt1 = calcNewPointByVector(m_aEditMarks[0].pt, basePt, w, h);
                Point pt2 = calcNewPointByVector(m_aEditMarks[7].pt, basePt, w, h);

                Point ptNew1 = CorrectPointToRectangle(pt1, pt2);
                Point ptNew2 = CorrectPointToRectangle(pt2, pt1);

                h = Math.Abs(ptNew2.Y - ptNew1.Y);
                w = Math.Abs(ptNew2.X - ptNew1.X);

                m_bClippingZero = (h < 1 || w < 1);

                // Only corner marks (em_all) are placed from basePt with the clipped size. The
                // loop stops before the centre mark, and a corner lying on basePt stays there
                // because its sign is zero.
                for (int i = 0; i < m_aEditMarks.Count() - 1; i++)
                {
                    if (m_aEditMarks[i].m_EditMode == editModes.em_all)
                    {
                        Vector vResult = m_aEditMarks[i].pt - basePt;
                        vResult = sign(vResult);
                        m_aEditMarks[i].pt.X = basePt.X + vResult.X *  w;
                        m_aEditMarks[i].pt.Y = basePt.Y + vResult.Y * h;
                    }
                }

                // Edge midpoints and the centre are rebuilt from corners 0, 2 and 5.
                m_aEditMarks[1].pt.X = (m_aEditMarks[2].pt.X + m_aEditMarks[0].pt.X) / 2;
                m_aEditMarks[1].pt.Y = m_aEditMarks[0].pt.Y;
                m_aEditMarks[3].pt.X = m_aEditMarks[0].pt.X;
                m_aEditMarks[3].pt.Y = (m_aEditMarks[5].pt.Y + m_aEditMarks[0].pt.Y) / 2;
                m_aEditMarks[4].pt.X = m_aEditMarks[2].pt.X;
                m_aEditMarks[4].pt.Y = m_aEditMarks[3].pt.Y;
                m_aEditMarks[6].pt.X = m_aEditMarks[1].pt.X;
                m_aEditMarks[6].pt.Y = m_aEditMarks[5].pt.Y;
                m_aEditMarks[8].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
            }
        }

        /// <summary>
        /// Shifts all nine snapshot marks by the mouse offset, then pushes the whole rectangle back
        /// inside the image by the largest overshoot. A mark at x 10 moved by -30 lands at -20, so
        /// every mark is shifted right by 20.
        /// </summary>
        private void MoveEditMark(Point startPt, Point endPt, Vector direction)
        {
            double fOverlayDeltaXMax = 0;
            double fOverlayDeltaYMax = 0;
            double fOverlayDeltaX = 0;
            double fOverlayDeltaY = 0;

            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aLastMarkPoints[i].X + (endPt.X - startPt.X);
                m_aEditMarks[i].pt.Y = m_aLastMarkPoints[i].Y + (endPt.Y - startPt.Y);
            }

            // The centre is left out of the overshoot search. A left or top overshoot is kept as
            // the most negative coordinate, and a right or bottom one as the largest excess beyond
            // width or height.
            for ( int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                if (m_aEditMarks[i].pt.X < 0)
                {
                    fOverlayDeltaX = m_aEditMarks[i].pt.X;
                    if (fOverlayDeltaXMax > fOverlayDeltaX)
                        fOverlayDeltaXMax = fOverlayDeltaX;
                }
                else if (m_aEditMarks[i].pt.X > m_PictureView.getImageWidth() )
                {
                    fOverlayDeltaX = m_aEditMarks[i].pt.X - m_PictureView.getImageWidth();
                    if (fOverlayDeltaXMax < fOverlayDeltaX)
                        fOverlayDeltaXMax = fOverlayDeltaX;
                }
                if (m_aEditMarks[i].pt.Y < 0)
                {
                    fOverlayDeltaY = m_aEditMarks[i].pt.Y;
                    if (fOverlayDeltaYMax > fOverlayDeltaY)
                        fOverlayDeltaYMax = fOverlayDeltaY;
                }
                else if (m_aEditMarks[i].pt.Y > m_PictureView.getImageHeight())
                {
                    fOverlayDeltaY = m_aEditMarks[i].pt.Y - m_PictureView.getImageHeight();
                    if (fOverlayDeltaYMax < fOverlayDeltaY)
                        fOverlayDeltaYMax = fOverlayDeltaY;
                }
            }

            for ( int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aEditMarks[i].pt.X - fOverlayDeltaXMax;
                m_aEditMarks[i].pt.Y = m_aEditMarks[i].pt.Y - fOverlayDeltaYMax;
            }
        }

        /// <summary>
        /// Scales the snapshot marks about basePt, per axis, by the ratio of the mouse's and the
        /// grabbed mark's distance from it. Base x 100, grabbed x 300 and mouse x 250 give factor
        /// 0.75, moving a mark at 300 to 250 and one at 200 to 175. Dragging past the base gives a
        /// negative factor and flips the rectangle.
        /// </summary>
        private void ScaleEditMark(Point basePt, Point startPt, Point endPt, Vector direction)
        {

            // Input, if point outside picture, correct it to inside
            BeShurePointInPictureRect(ref endPt);

            double fFactorX = (endPt.X - basePt.X) / (startPt.X - basePt.X);
            double fFactorY = (endPt.Y - basePt.Y) / (startPt.Y - basePt.Y);

            // Edge marks have direction 0 on the axis along their edge, where the grabbed mark and
            // the base share a coordinate and the factor would divide by zero; that factor is
            // forced to 1.
            if (direction.X < 1 )
                fFactorX = 1.0;
            if (direction.Y < 1 )
                fFactorY = 1.0;
            // Scale all edit marks
            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                Point pt = m_aLastMarkPoints[i];
                
                pt.X = basePt.X + ( pt.X - basePt.X) * fFactorX;
                pt.Y = basePt.Y + ( pt.Y - basePt.Y) * fFactorY;

                m_aEditMarks[i].pt = pt;
            }

            // The centre is not scaled; it is rebuilt from the top midpoint's x and the left
            // midpoint's y.
            m_aEditMarks[m_nEditMarkCount-1].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[m_nEditMarkCount-1].pt.Y = m_aEditMarks[3].pt.Y;

            // Aspect fitting runs last so that it sees the scaled corners.
            DoAspectRatioOnEditRect(basePt);
        }

        /// <summary>
        /// Width over height; an image of 4000 by 3000 gives 1.333. Free mode and any value outside
        /// the listed cases also return the image ratio.
        /// </summary>
        private double GetAspectRatioFactor(aspectRatio ar)
        {
            switch (ar)
            {
                default:
                case aspectRatio.ar_none: 
                case aspectRatio.ar_image:
                    return (m_PictureView.getImageWidth()) / (m_PictureView.getImageHeight());

                case aspectRatio.ar_1_1:
                    return 1;

                case aspectRatio.ar_2_3:
                    return 2.0 / 3.0;

                case aspectRatio.ar_4_5:
                    return 4.0 / 5.0;

                case aspectRatio.ar_16_9:
                    return 16.0 / 9.0;

                case aspectRatio.ar_4_3:
                    return 4.0 / 3.0;
            }
        }

        /// <summary>
        /// Moves pt2 so the box from pt1 has the target ratio while staying inside the original
        /// box, keeping pt2's direction from pt1. vect1 fits the ratio in landscape orientation and
        /// vect2 in portrait; vect1 is taken unless both of its sides exceed vect2's.
        /// </summary>
        private void HandleAspectRatio( ref Point pt1, ref Point pt2)
        {
            if (m_nAspectRatioMode == aspectRatio.ar_none)
                return;

            double dx = pt2.X - pt1.X;
            double absdx = Math.Abs(dx);
            dx = dx / absdx;

            double dy = pt2.Y - pt1.Y;
            double absdy = Math.Abs(dy);
            dy = dy / absdy;

            double AR1 = absdx / absdy;

            double AR_invert = absdy / absdx;

            double AR2 = GetAspectRatioFactor(m_nAspectRatioMode);

            double AR2i = 1.0 / AR2;

            Vector vect1 = new Vector(absdx, absdy);
            Vector vect2 = new Vector(absdx, absdy);

            // Example: pt1 (0,0) and pt2 (400,300) at 16:9. AR1 1.333 is below 1.778, so vect1 =
            // (400,225); AR_invert 0.75 is not below 0.5625, so vect2 = (168.75,300). Since
            // vect1.Y 225 <= 300, pt2 becomes (400,225).
            if (AR1 < AR2)
            {
                vect1.Y= absdx / AR2;
            }
            else
            {
                vect1.X = absdy * AR2;
            }

            if (AR_invert < AR2i)
            {
                vect2.Y = absdx / AR2i;
            }
            else
            {
                vect2.X = absdy * AR2i;
            }

            if (vect1.Y <= vect2.Y || vect1.X <= vect2.X)
            {
                pt2.X = pt1.X + dx * vect1.X;
                pt2.Y = pt1.Y + dy * vect1.Y;
            }
            else
            {
                pt2.X = pt1.X + dx * vect2.X;
                pt2.Y = pt1.Y + dy * vect2.Y;
            }
        }

        /// <summary>
        /// Swaps per axis so that pt1 becomes the top-left and pt2 the bottom-right corner.
        /// </summary>
        private void CorrectPoints(ref Point pt1, ref Point pt2)
        {
            double fSwap;

            if (pt1.X > pt2.X)
            {
                fSwap = pt1.X;
                pt1.X = pt2.X;
                pt2.X = fSwap;
            }

            if (pt1.Y > pt2.Y)
            {
                fSwap = pt1.Y;
                pt1.Y = pt2.Y;
                pt2.Y = fSwap;
            }
        }

        private bool IsNearNull( double fValue)
        {
            return (Math.Abs(fValue) < 1e-5);
        }

        /// <summary>
        /// Rebuilds all nine marks from two opposite corners: fit the ratio, clamp into the image,
        /// reorder, then lay out. For (100,80) and (900,720), the midpoints land at x 500 and y 400
        /// and the centre at (500,400).
        /// </summary>
        private void UpdateEditMarks(Point pt1, Point pt2, bool bAutoUpdateState)
        {
            HandleAspectRatio(ref pt1, ref pt2);

            BeShurePointInPictureRect(ref pt1);
            BeShurePointInPictureRect(ref pt2);
            
            CorrectPoints(ref pt1, ref pt2);

            double fdx = pt2.X - pt1.X;
            double absdx = Math.Abs(fdx);
            bool bCloseToNull = IsNearNull(absdx);
            if (!bCloseToNull)
            {
                // After CorrectPoints, fdx and fdy can only become 1 or stay 0, so the midpoint
                // formulas reduce to halving each side.
                fdx = fdx / absdx;
            }

            double fdy = pt2.Y - pt1.Y;
            double absdy = Math.Abs(fdy);
            // If either side is near zero, every mark collapses onto pt1.
            bool bCloseToNullY = bCloseToNull || IsNearNull(absdy);
            if (!bCloseToNullY)
            {
                fdy = fdy / absdy;
            }
            // The clipping flag uses a one-pixel limit, larger than the 1e-5 collapse limit, so a
            // rectangle 0.5 wide still gets full marks but counts as clipped to zero.
            m_bClippingZero = (absdy < 1 || absdx < 1);

            if (!bCloseToNullY)
            {
                m_aEditMarks[0].pt = new Point(pt1.X, pt1.Y);
                m_aEditMarks[1].pt = new Point(pt1.X + fdx * absdx / 2, pt1.Y);
                m_aEditMarks[2].pt = new Point(pt2.X, pt1.Y);
                m_aEditMarks[3].pt = new Point(pt1.X, pt1.Y + fdy * absdy / 2);
                m_aEditMarks[4].pt = new Point(pt2.X, pt1.Y + fdy * absdy / 2);
                m_aEditMarks[5].pt = new Point(pt1.X, pt2.Y);
                m_aEditMarks[6].pt = new Point(pt1.X + fdx * absdx / 2, pt2.Y);
                m_aEditMarks[7].pt = new Point(pt2.X, pt2.Y);
                m_aEditMarks[8].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
            }
            else
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                {
                    m_aEditMarks[i].pt = pt1;
                }
            }
            // The state only changes when the caller asks; the callers here pass false and set the
            // state themselves.
            if (bAutoUpdateState)
            {
                if (m_bClippingZero)
                {
                    UpdateState(editStates.stNothing);
                }
                else
                {
                    UpdateState(editStates.stRectangleReady);
                }
            }
        }

        /// <summary>
        /// Called through UpdateState at drag start. m_nMouseItem is a valid index here because
        /// OnLeftMouseDown only enters the drag state when it is &gt;= 0.
        /// </summary>
        private void BeginEditMark()
        {
            for (int i = 0; i < m_aEditMarks.Count(); i++)
            {
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            }

            m_nEditMode = m_aEditMarks[m_nMouseItem].m_EditMode;
        }

        /// <summary>
        /// Traces the image outline from (0,0), returns to (0,0), then traces the crop rectangle
        /// through corners 0, 2, 7 and 5. Segments are unstroked, so only the fill shows.
        /// </summary>
        private void UpdateOverlayShape()
        {
            m_pf = new PathFigure();
            m_pf.Segments.Add(new LineSegment(new Point(0, 0), false));
            m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), 0), false));
            m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()), false));
            m_pf.Segments.Add(new LineSegment(new Point(0, m_PictureView.getImageHeight()), false));
            m_pf.Segments.Add(new LineSegment(new Point(0, 0), false));
            m_pf.Segments.Add(new LineSegment(m_aEditMarks[0].pt, false));
            m_pf.Segments.Add(new LineSegment(m_aEditMarks[2].pt, false));
            m_pf.Segments.Add(new LineSegment(m_aEditMarks[7].pt, false));
            m_pf.Segments.Add(new LineSegment(m_aEditMarks[5].pt, false));
            m_pf.Segments.Add(new LineSegment(m_aEditMarks[0].pt, false));
        }

        private void UpdateEditMark()
        {
            // The base is read from the running marks, where ScaleEditMark keeps it fixed, while
            // the grabbed mark's start position comes from the snapshot.
            Point basePt = m_aEditMarks[m_aEditMarks[m_nMouseItem].m_nBasePt].pt;

            if (m_nEditMode == editModes.em_Move)
            {
                MoveEditMark(m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            }
            else
            {
                ScaleEditMark(basePt, m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            }
        }

        private void EndEditMark()
        {
            m_nEditMode = editModes.em_all;
            // Clearing the snapshot flag makes the next ratio change start from the edited
            // rectangle instead of restoring the pre-drag one.
            m_aLastMarkPoints[0].X = -1;
        }

        /// <summary>
        /// Clamps into 0..width-1 and 0..height-1: with width 1000, x 1000 or more becomes 999 and
        /// x -3 becomes 0.
        /// </summary>
        private void BeShurePointInPictureRect(ref Point point)
        {
            if (point.X < 0)
                point.X = 0;
            if (point.Y < 0)
                point.Y = 0;
            if (point.X >= m_PictureView.getImageWidth())
                point.X = m_PictureView.getImageWidth() - 1;
            if (point.Y >= m_PictureView.getImageHeight())
                point.Y = m_PictureView.getImageHeight() - 1;
        }

        /// <summary>
        /// True only for 0 &lt;= x &lt; width and 0 &lt;= y &lt; height.
        /// </summary>
        private bool IsPointInPictureRect( Point point)
        {
            return (point.X < 0 || point.X >= m_PictureView.getImageWidth() || point.Y < 0 || point.Y >= m_PictureView.getImageHeight()) ? false:true;
        }

        /// <summary>
        /// Corner and edge marks get a box of 8 scaled units on each side and are tried in index
        /// order, so the first hit wins. The centre is tried last with a 25-unit box, so a nearby
        /// corner takes priority. Returns -1 when nothing is hit.
        /// </summary>
        private int GetItemAtCursor( ref Point pt)
        {
            Point d = new Point(8.0 * m_PictureView.getScaleFactor(),8.0 * m_PictureView.getScaleFactor());

            for (int i = 0; i < 8; i++)
            {
                if (m_nAspectRatioMode != aspectRatio.ar_none && m_aEditMarks[i].m_bOnlyForFreeEdit)
                    continue;

                if ( Math.Abs(pt.X - m_aEditMarks[i].pt.X ) < d.X && Math.Abs( pt.Y - m_aEditMarks[i].pt.Y ) < d.Y )
                {
                    return i;
                }
            }

            d = new Point(25.0 * m_PictureView.getScaleFactor(), 25.0 * m_PictureView.getScaleFactor());

            if (Math.Abs(pt.X - m_aEditMarks[m_nEditMarkCount - 1].pt.X) < d.X && Math.Abs(pt.Y - m_aEditMarks[m_nEditMarkCount - 1].pt.Y) < d.Y)
            {
                return m_nEditMarkCount - 1;
            }

            return -1;
        }


        private void UpdateMouseItem(int nId)
        {
            if (m_nMouseItem == nId)
                return;

            m_nMouseItem = nId;
        }

        /// <summary>
        /// Sets the state and runs its entry action: the drag state snapshots the marks, the other
        /// two clear the mouse points and hover, and stNothing also sets mark 0's x to -1.
        /// </summary>
        private void UpdateState(editStates newState)
        {
            m_ActualState = newState;
            
            switch (m_ActualState)
            {
                case editStates.stCorrectRectangle:
                    BeginEditMark();
                    break;

                case editStates.stRectangleReady:
                    m_MouseDownPoint = new Point(-1, -1);
                    m_MouseMovePoint = new Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;

                case editStates.stNothing:
                    m_aEditMarks[0].pt.X = -1;
                    m_MouseDownPoint = new Point(-1, -1);
                    m_MouseMovePoint = new Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;
            }
        }

        /// <summary>
        /// With no snapshot (flag X &lt; 0), the current marks are saved; otherwise the saved marks
        /// are restored. Every ratio applied before the next reset or drag therefore starts from
        /// that same rectangle.
        /// </summary>
        private void StartAspectRatioChange()
        {
            if (m_aLastMarkPoints[0].X < 0)
            {
                for (int i = 0; i < m_nEditMarkCount; i++)
                {
                    m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
                }
            }
            else
            {
                for (int i = 0; i < m_nEditMarkCount; i++)
                {
                    m_aEditMarks[i].pt = m_aLastMarkPoints[i];
                }
            }
        }
        #endregion private members
    }
}
