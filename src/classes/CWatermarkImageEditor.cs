/*
 * Lets the user place and size a watermark overlay on a picture with nine drag handles: eight on
 * the rectangle's corners and edge midpoints, plus one centre handle for moving it.
 * UpdateWatermerkAction asks the image processor to render the overlay for a requested box size,
 * wraps the result as a bitmap and lays the handles out around it. The mouse handlers hit-test
 * handles, snapshot their positions on press, translate or scale from that snapshot while
 * dragging, and on release store the rectangle as percentages of the image. After a resize they
 * also re-render the overlay at the new size. OnRender draws the picture, the stretched overlay
 * and the handle markers, and Init must run first because it loads the marker drawings and fills
 * the handle table that every other method indexes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Linq;
using Microsoft.Win32;

using Common.Logging.Classes;
using Ash_Lang2;
using Peru;
using Portal;
using Photooptimizer.Interop.classes;
using Photooptimizer.Interop;

namespace Photooptimizer.classes
{
    /// <summary>
    /// The handle array is the single source of geometry: mark 0 is the top-left corner, mark 7 the
    /// bottom-right, and the overlay is drawn stretched between those two, so every move, scale or
    /// aspect change works by rewriting handle points.
    /// </summary>
    public class CWatermarkImageEditor : CBaseImageEditor, IOutputEventListener, ILiveWatermarkActionHandler
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// One drag handle. pt is its position in image coordinates and cursor selects the shape
        /// shown while hovering over it (see OnMouseMove). m_bOnlyForFreeEdit hides it while the
        /// ratio is kept, m_nBasePt is the index of the handle held fixed while this one scales,
        /// and m_scaleDirection zeroes the axis an edge handle must not scale.
        /// </summary>
        private struct editMarks
        {
            public Point pt;
            public Vector m_scaleDirection;
            public int cursor;
            public Boolean m_bOnlyForFreeEdit;
            public editModes m_EditMode;
            public int m_nBasePt;

            public editMarks(double x, double y, int nCursor, Boolean bOnlyForFreeEdit, editModes nEditMode, int nBasePt, Vector scaleDirection)
            {
                pt = new Point(x, y);
                cursor = nCursor;
                m_bOnlyForFreeEdit = bOnlyForFreeEdit;
                m_EditMode = nEditMode;
                m_nBasePt = nBasePt;
                m_scaleDirection = scaleDirection;
            }
        }

        /// <summary>
        /// ar_image keeps the ratio of the rendered overlay, m_fOriginalOverlayWidth /
        /// m_fOriginalOverlayHeight; ar_none allows any width and height.
        /// </summary>
        enum aspectRatio { ar_none, ar_image };
        /// <summary>
        /// Only em_Move changes behaviour in UpdateEditMark, where every other mode scales; em_all
        /// marks the four corners that DoAspectRatioOnEditRect repositions.
        /// </summary>
        enum editModes { em_all, em_LeftRight, em_UpDown, em_Move };
        /// <summary>
        /// stRectangleReady is the idle state with a placed rectangle; stCorrectRectangle is a
        /// resize drag and stMoveRectangle a move drag, both entered on mouse down over a handle
        /// and left on mouse up.
        /// </summary>
        enum editStates { stNothing, stRectangleReady, stCorrectRectangle, stMoveRectangle };

        /// <summary>
        /// Eight rectangle handles plus the centre move handle, which is the last index; several
        /// loops stop at m_nEditMarkCount - 1 to treat the centre separately.
        /// </summary>
        private const int m_nEditMarkCount = 9;

        editMarks[] m_aEditMarks = new editMarks[m_nEditMarkCount];
        /// <summary>
        /// Handle positions captured when a drag begins. Moves and scales are computed from this
        /// snapshot rather than from the live points, so changes do not accumulate between mouse
        /// events. A negative X in element 0 means no snapshot is held, which
        /// StartAspectRatioChange tests.
        /// </summary>
        Point[] m_aLastMarkPoints = new Point[m_nEditMarkCount];
        /// <summary>
        /// Marker drawings indexed by OnRender: 0 normal handle, 1 hovered handle, 2 centre handle,
        /// 3 hovered centre handle. Init must add them in this order.
        /// </summary>
        List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();
        editStates m_ActualState;
        aspectRatio m_nAspectRatioMode;
        Point m_MouseDownPoint;
        Point m_MouseMovePoint;
        /// <summary>
        /// Set when the rectangle is under one unit wide or high; UpdateEditMarks uses it to fall
        /// back to stNothing when asked to update the state.
        /// </summary>
        Boolean m_bClippingZero;
        /// <summary>
        /// m_fOldWidth and m_fOldHeight hold the last box size sent to the image processor, with -1
        /// meaning none. An update with bTakeOldSize reuses this size so the watermark keeps its
        /// box.
        /// </summary>
        double m_fRectMinHeight, m_fRectMinWidth, m_fOldWidth = -1, m_fOldHeight = -1;
        editModes m_nEditMode;
        /// <summary>
        /// Index of the handle under the cursor, or -1. It is not cleared on mouse down, so it
        /// stays the dragged handle until the drag ends.
        /// </summary>
        int m_nMouseItem;
        BitmapSource m_OverlayImage;
        /// <summary>
        /// Original sizes are written by the image processor and give the overlay's aspect ratio.
        /// Actual sizes are the box UpdatePts lays the handles around; they are set equal to the
        /// original sizes after each render and zeroed on failure.
        /// </summary>
        double m_fActualOverlayWidth = 0, m_fActualOverlayHeight = 0, m_fOriginalOverlayWidth = 0, m_fOriginalOverlayHeight = 0;
        /// <summary>
        /// The last watermark parameters are cached here so OnLeftMouseUp can re-render the overlay
        /// at the resized box without the caller resending them. m_nActualState is the watermark
        /// mode and is unrelated to the edit state m_ActualState.
        /// </summary>
        watermarkMode m_nActualState;
        Peru.Uri m_ActualImageUri;
        String m_sActualUsertext, m_sActualFontName;
        int m_nActualTextColorARGB;
        int m_nActualOpacity, m_nFontStyle;

        public CWatermarkImageEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_bClippingZero = false;
        }

        /// <summary>
        /// F1 opens the watermark help and F5 triggers a refresh. Arrow keys shift the whole
        /// rectangle by one image unit: the start point is mark 0 and the end point is mark 0
        /// offset by one, so the delta is exactly the key direction before MoveEditMark pulls the
        /// rectangle back inside the picture.
        /// </summary>
        public void ExecuteShortCut(String sCommand)
        {
            switch (sCommand)
            {
                case "Plus":
                    break;
                case "Minus":
                case "A":
                    break;
                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDWatermark);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
                case "Right":
                    MoveEditMarkByKey(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X + 1, m_aEditMarks[0].pt.Y), new Vector(1, 0));
                    break;
                case "Left":
                    MoveEditMarkByKey(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X - 1, m_aEditMarks[0].pt.Y), new Vector(1, 0));
                    break;
                case "Up":
                    MoveEditMarkByKey(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y - 1), new Vector(0, 1));
                    break;
                case "Down":
                    MoveEditMarkByKey(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y + 1), new Vector(0, 1));
                    break;
                case "Delete":
                    break;
                case "OpenFile":
                    break;
            }
        }

        /// <summary>
        /// Resets the editor for a new session: it lets the image processor prepare, loads the four
        /// marker drawings and rebuilds the handle table. Handle positions start at -1 so UpdatePts
        /// and the size checks treat the rectangle as not yet placed.
        /// </summary>
        public void Init()
        {
            m_PictureView.ImageProcessorObject().WatermarkInit();
            m_fRectMinHeight = MainWindow.Instance.LoadInt(Globals.REG_EDITRECT_MINHEIGHT, 20);
            m_fRectMinWidth = MainWindow.Instance.LoadInt(Globals.REG_EDITRECT_MINWIDTH, 20);

            m_bClippingZero = false;
            m_nMouseItem = -1;
            m_nEditMode = editModes.em_all;

            m_MouseMarkers.Clear();
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarker"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarkerHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarkerMid"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarkerMidHover"));

            // Each handle's base is the one directly or diagonally opposite (0 and 7, 1 and 6, 2
            // and 5, 3 and 4), the point a resize holds fixed; the centre handle 8 is its own base
            // and only moves. Edge handles scale one axis through their direction vector and are
            // flagged free-edit-only.
            m_aEditMarks[0] = new editMarks(-1, -1, 0, false, editModes.em_all, 7, new Vector(1, 1));
            m_aEditMarks[1] = new editMarks(-1, -1, 1, true, editModes.em_UpDown, 6, new Vector(0, 1));
            m_aEditMarks[2] = new editMarks(-1, -1, 2, false, editModes.em_all, 5, new Vector(1, 1));
            m_aEditMarks[3] = new editMarks(-1, -1, 3, true, editModes.em_LeftRight, 4, new Vector(1, 0));
            m_aEditMarks[4] = new editMarks(-1, -1, 3, true, editModes.em_LeftRight, 3, new Vector(1, 0));
            m_aEditMarks[5] = new editMarks(-1, -1, 2, false, editModes.em_all, 2, new Vector(1, 1));
            m_aEditMarks[6] = new editMarks(-1, -1, 4, true, editModes.em_UpDown, 1, new Vector(0, 1));
            m_aEditMarks[7] = new editMarks(-1, -1, 0, false, editModes.em_all, 0, new Vector(1, 1));
            m_aEditMarks[8] = new editMarks(-1, -1, 5, false, editModes.em_Move, 8, new Vector(1, 1));

            // Marks every snapshot slot as empty; only element 0 is tested later.
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aLastMarkPoints[i].X = -1;
            }

            m_fActualOverlayWidth = 0;
            m_fActualOverlayHeight = 0;
            m_fOriginalOverlayWidth = 0;
            m_fOriginalOverlayHeight = 0;

            m_fOldWidth = -1;
            m_fOldHeight = -1;

            m_ActualState = editStates.stNothing;
            m_MouseDownPoint = new Point(-1, -1);
            m_MouseMovePoint = new Point(-1, -1);
            UpdateMouseItem(-1);

            m_OverlayImage = null;
        }

        /// <summary>
        /// Hands the final rectangle to the image processor. bBreak is inverted before being passed
        /// on, and exceptions are logged rather than rethrown.
        /// </summary>
        public void EndInit(Boolean bBreak)
        {
            double nEditboxWidth = m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X;
            double nEditBoxHeight = m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y;

            // more or less the whole image
            if (nEditboxWidth <= 0)
            {
                // A rectangle that was never placed has both corners at -1 and so a width of 0.
                // The fallback is 80% of each image side, for example 800 x 480 on a 1000 x 600
                // picture.
                nEditboxWidth = m_PictureView.getImageWidth() * 0.8;
                nEditBoxHeight = m_PictureView.getImageHeight() * 0.8;
            }

            try
            {
                if (null == m_PictureView) return;
                if (null != m_PictureView.ImageProcessorObject())
                {
                    m_PictureView.ImageProcessorObject().WatermarkEndInit(!bBreak, m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y,
                        nEditboxWidth, nEditBoxHeight);
                }
                else
                    log.Info("m_PictureView.ImageProcessorObject() == null");
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Rebuilds all handles from mark 0 and the current overlay size, then marks the rectangle
        /// ready. With a zero overlay size both corners coincide, and UpdateEditMarks collapses
        /// every handle onto mark 0.
        /// </summary>
        private void UpdatePts()
        {
            // this is default image
            if (m_aEditMarks[0].pt.X < 0)
                m_aEditMarks[0].pt = new Point(0, 0);

            UpdateEditMarks(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X + m_fActualOverlayWidth, m_aEditMarks[0].pt.Y + m_fActualOverlayHeight), false);
            UpdateState(editStates.stRectangleReady);
        }

        /// <summary>
        /// Restores the rectangle from percentages of the image size. Example: a 1000 x 600 picture
        /// with stored values 10, 20, 30, 40 puts mark 0 at (100, 120) and mark 7 at (400, 360).
        /// Only the two corners are set; the other handles are laid out by a later UpdatePts.
        /// </summary>
        public void ReloadImagePosition()
        {
            int nPosX = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_POSX, -1);
            int nPosY = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_POSY, -1);
            int nScaleX = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_SCALEX, -1);
            int nScaleY = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_SCALEY, -1);

            // nothing stored yet
            if (nPosX < 0 || nPosY < 0 || nScaleX < 0 || nScaleY < 0)
                return;

            // A stored scale of 0, which EndEditMark truncates to when the rectangle is under 1%
            // of the image, is replaced by the full image size.
            if (nScaleX < 1 || nScaleY < 1)
            {
                nScaleX = 100;
                nScaleY = 100;
            }

            m_aEditMarks[0].pt.X = m_PictureView.getImageWidth() * nPosX / 100.0;
            m_aEditMarks[0].pt.Y = m_PictureView.getImageHeight() * nPosY / 100.0;
            m_aEditMarks[7].pt.X = m_PictureView.getImageWidth() * nScaleX / 100.0 + m_aEditMarks[0].pt.X;
            m_aEditMarks[7].pt.Y = m_PictureView.getImageHeight() * nScaleY / 100.0 + m_aEditMarks[0].pt.Y;
        }

        /// <summary>
        /// Renders the overlay for the given mode and parameters and places the handles around it.
        /// Returns 0 on success, or -1 when the image processor reports failure. The requested box
        /// is chosen in this order: the previous size when bTakeOldSize is set, otherwise the
        /// current corners, otherwise 80% of the image, and never below 10 on either side.
        /// </summary>
        public int UpdateWatermerkAction(watermarkMode nState, Peru.Uri imageUri, String sUsertext, String sFontName, int nFontStyle,
                                            int nTextColorARGB, int nOpacity, Boolean bKeepAspectRatio, Boolean bReloadImagePosition, Boolean bTakeOldSize)
        {
            m_nActualState = nState;
            m_ActualImageUri = imageUri;
            m_sActualUsertext = sUsertext;
            m_sActualFontName = sFontName;
            m_nActualTextColorARGB = nTextColorARGB;
            m_nFontStyle = nFontStyle;
            m_nActualOpacity = nOpacity;

            //if drag/drop of images is not in teststate: witermark-image has always to start on top/left corner(0/0), if there is not a forced start position after tab-change and bReloadImagePosition is true
            if (bReloadImagePosition)
                ReloadImagePosition();

            //image had been resized before and drag/drop performed
            double nEditboxWidth = m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X;
            double nEditBoxHeight = m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y;

            // force the same image wisth/height if image is drag/dropped
            if (bTakeOldSize && m_fOldWidth > 0 && m_fOldHeight > 0)
            {
                // m_fOldWidth is -1 after Init and after every mouse edit, so the old size only
                // carries over between updates with no drag in between.
                nEditboxWidth = m_fOldWidth;
                nEditBoxHeight = m_fOldHeight;
            }

            // more or less the whole image
            if (nEditboxWidth <= 0)
            {
                nEditboxWidth = m_PictureView.getImageWidth() * 0.8;
                nEditBoxHeight = m_PictureView.getImageHeight() * 0.8;
            }

            // to tiny not possible
            if (nEditBoxHeight < 10 || nEditboxWidth < 10)
                nEditBoxHeight = nEditboxWidth = 10;

            // Remembered for the next call with bTakeOldSize.
            m_fOldWidth = nEditboxWidth;
            m_fOldHeight = nEditBoxHeight;

            // Rounded to the nearest whole pixel: 99.6 becomes 100 and 99.4 becomes 99.
            int nWidth = (int)(nEditboxWidth+0.5);
            int nHeight = (int)(nEditBoxHeight+0.5);

            // The processor writes the rendered overlay's size into the original-size fields. That
            // returned size, not the requested box, is what the handles are laid out around.
            if (m_PictureView.ImageProcessorObject().WatermarkUpdateOverlayImage((int)m_nActualState, imageUri, sUsertext, sFontName, nFontStyle, nTextColorARGB, nOpacity,
                                                            nWidth, nHeight, bKeepAspectRatio, ref m_fOriginalOverlayWidth, ref m_fOriginalOverlayHeight) < 0)
            {
                // On failure the overlay is dropped and all sizes are zeroed, so UpdatePts
                // collapses the handles onto mark 0 and OnRender draws only the picture.
                m_OverlayImage = null;
                m_fActualOverlayWidth = 0;
                m_fActualOverlayHeight = 0;
                m_fOriginalOverlayWidth = 0;
                m_fOriginalOverlayHeight = 0;
                UpdatePts();
                UpdatePicture();

                return -1;
            }

            // Wraps the processor's overlay picture as a WPF bitmap of the returned size,
            // truncated to whole pixels.
            m_OverlayImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdWatermarkOverlay, (int)m_fOriginalOverlayWidth, (int)m_fOriginalOverlayHeight);
            // The previous overlay source is no longer referenced after the assignment above; the
            // forced collection and finalizer wait reclaim it before the method continues.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            m_fActualOverlayWidth = m_fOriginalOverlayWidth;
            m_fActualOverlayHeight = m_fOriginalOverlayHeight;
            UpdatePts();
            // The aspect mode is only applied to a non-empty overlay, and OnChangeAspectRatioMode
            // does nothing when the mode is unchanged.
            if(Math.Abs(m_fActualOverlayWidth) > 1e-05)
                OnChangeAspectRatioMode(bKeepAspectRatio);
            UpdatePicture();

            return 0;
        }

        private void UpdatePicture()
        {
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Switching the aspect mode first captures or restores the handle snapshot. It then lays
        /// the rectangle out again between corners 0 and 7, so that when the ratio is now kept,
        /// HandleAspectRatio shrinks the rectangle to the overlay's ratio.
        /// </summary>
        private void OnChangeAspectRatioMode(Boolean bKeepAspectRatio)
        {
            aspectRatio nAspectRatioMode = (bKeepAspectRatio ? aspectRatio.ar_image : aspectRatio.ar_none);
            if (nAspectRatioMode == m_nAspectRatioMode)
                return;
            
            StartAspectRatioChange();
            m_nAspectRatioMode = nAspectRatioMode;

            UpdateEditMarks(m_aEditMarks[0].pt, m_aEditMarks[7].pt, false);
        }

        /// <summary>
        /// Pressing over a handle while the editor is ready starts a drag: the centre handle enters
        /// move mode and any other handle enters resize mode. UpdateState snapshots the handle
        /// positions. Presses elsewhere only record the point.
        /// </summary>
        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            m_MouseMovePoint = m_MouseDownPoint;

            if (m_ActualState == editStates.stRectangleReady && m_nMouseItem >= 0)
            {
                if (m_aEditMarks[m_nMouseItem].m_EditMode == editModes.em_Move)
                    UpdateState(editStates.stMoveRectangle);
                else
                    UpdateState(editStates.stCorrectRectangle);
            }
            UpdatePicture();
        }

        /// <summary>
        /// A finished move only needs its position stored. A finished resize also re-renders the
        /// overlay at the dragged box size, passing bReloadImagePosition false so the dragged
        /// position is kept and bTakeOldSize false so the old size is ignored.
        /// </summary>
        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_ActualState == editStates.stMoveRectangle)
            {
                EndEditMark();
                UpdateState(editStates.stRectangleReady);
                // Clearing the remembered size makes the next update take its size from the edited
                // rectangle.
                m_fOldWidth = -1;
                m_fOldHeight = -1;
            }
            else if (m_ActualState == editStates.stCorrectRectangle)
            {
                EndEditMark();
                UpdateState(editStates.stRectangleReady);
                m_fOldWidth = -1;
                m_fOldHeight = -1;

                UpdateWatermerkAction(m_nActualState, m_ActualImageUri, m_sActualUsertext, m_sActualFontName, m_nFontStyle, m_nActualTextColorARGB, 
                                            m_nActualOpacity, m_nAspectRatioMode == aspectRatio.ar_image, false, false);
            }

            UpdatePicture();
        }

        /// <summary>
        /// While idle, the cursor shape follows the handle under the pointer. During a drag, each
        /// move recomputes all handles from the snapshot taken on mouse down.
        /// </summary>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_MouseMovePoint = e.GetPosition(m_InputElement);

            switch (m_ActualState)
            {
                case editStates.stNothing:
                case editStates.stRectangleReady:
                    int itemNo = GetItemAtCursor(ref m_MouseMovePoint);
                    UpdateMouseItem(itemNo);
                    m_PictureView.doInvalidateVisual();

                    FrameworkElement picture = (FrameworkElement)m_PictureView;
                    if (itemNo >= 0)
                    {
                        // Cursor codes come from the handle table: 0 and 2 are the diagonal
                        // corners, 1 and 4 the top and bottom edges, 3 the side edges and 5 the
                        // centre.
                        switch (m_aEditMarks[itemNo].cursor)
                        {
                            case 0:
                                picture.Cursor = Cursors.SizeNWSE;
                                break;
                            case 1:
                                picture.Cursor = Cursors.SizeNS;
                                break;
                            case 2:
                                picture.Cursor = Cursors.SizeNESW;
                                break;
                            case 3:
                                picture.Cursor = Cursors.SizeWE;
                                break;
                            case 4:
                                picture.Cursor = Cursors.SizeNS;
                                break;
                            case 5:
                                picture.Cursor = Cursors.SizeAll;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        picture.Cursor = Cursors.Arrow;
                    }
                    break;
                case editStates.stCorrectRectangle:
                case editStates.stMoveRectangle:
                    UpdateEditMark();
                    UpdatePicture();
                    break;
                default:
                    break;
            }
        }

        // called by picture
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            // Draws the picture at its image size, then the overlay stretched between corners 0
            // and 7, then one marker per visible handle. Free-edit handles are skipped while the
            // ratio is kept, matching GetItemAtCursor.
            ImageSource rectImage = m_PictureView.Image();
            if (rectImage != null)
            {
                dc.DrawImage(rectImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                if (m_OverlayImage != null)
                {
                    dc.DrawImage(m_OverlayImage, new Rect(new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y),
                                                          new Point(m_aEditMarks[7].pt.X, m_aEditMarks[7].pt.Y)));

                    for (int i = 0; i < m_aEditMarks.Count(); i++)
                    {
                        if ((m_nAspectRatioMode == aspectRatio.ar_none) || (!m_aEditMarks[i].m_bOnlyForFreeEdit))
                        {
                            // The last handle is the centre and uses the centre markers, 2 or 3
                            // when hovered; the others use 0, or 1 when hovered.
                            int nId = 0;
                            if (i == m_aEditMarks.Count()-1)
                                nId = (i == m_nMouseItem) ? 3 : 2;
                            else if (i == m_nMouseItem)
                                nId = 1;

                            // Marker offsets and sizes are multiplied by the view's scale factor,
                            // the same factor GetItemAtCursor applies to its hit tolerance. For
                            // example, a marker rect at (-4, -4) with size 8 becomes (-8, -8) with
                            // size 16 at factor 2, still centred on the handle.
                            dc.DrawImage(m_MouseMarkers[nId].ImageSource,
                                new Rect(m_aEditMarks[i].pt.X + m_MouseMarkers[nId].Rect.X * m_PictureView.getScaleFactor(),
                                    m_aEditMarks[i].pt.Y + m_MouseMarkers[nId].Rect.Y * m_PictureView.getScaleFactor(),
                                    m_MouseMarkers[nId].Rect.Width * m_PictureView.getScaleFactor(),
                                    m_MouseMarkers[nId].Rect.Height * m_PictureView.getScaleFactor()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three-way sign with a 1e-05 dead zone, so a handle lying on the base point's line gets 0
        /// and is not moved along that axis.
        /// </summary>
        private double sign(double fValue)
        {
            if (Math.Abs(fValue) < 1e-05)
                return 0;
            else if (fValue > 0)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Applies the scalar sign to each component separately.
        /// </summary>
        private Vector sign(Vector v)
        {
            Vector vec = new Vector(0, 0);
            vec.X = sign(v.X);
            vec.Y = sign(v.Y);
            return vec;
        }

        // update edit marks on static rectangle
        private void DoAspectRatioOnEditRect(Point basePt)
        {
            // Fits the scaled rectangle to the overlay's ratio while keeping basePt fixed. Width
            // and height are measured along the top edge (0 to 2) and the left edge (0 to 5), and
            // the relatively longer side is shrunk: with a ratio of 1, a 200 x 100 rectangle gets
            // a width of 100.
            double fWidth, fHeight, fAspectRatio;

            fWidth = (m_aEditMarks[2].pt - m_aEditMarks[0].pt).Length;
            fHeight = (m_aEditMarks[5].pt - m_aEditMarks[0].pt).Length;

            // Without a kept ratio, only the size flag is refreshed and the points stay as scaled.
            if(aspectRatio.ar_none == m_nAspectRatioMode)
            {
                m_bClippingZero = fHeight < 1 || fWidth < 1;
                return;
            }

            fAspectRatio = m_fOriginalOverlayWidth / m_fOriginalOverlayHeight;
            if(fWidth / fHeight < fAspectRatio)
                fHeight = fWidth / fAspectRatio;
            else
                fWidth = fHeight * fAspectRatio;

            m_bClippingZero = fHeight < 1 || fWidth < 1;

            // Each corner is placed at basePt plus the width and height, in its own direction from
            // basePt; the base corner has direction (0, 0) and stays put. Example: with base (100,
            // 100) and size 100 x 100, corner 2 moves from (300, 100) to (200, 100) and corner 7
            // to (200, 200). In this mode resize handles are only reachable at corners, so basePt
            // is a corner.
            for (int i = 0; i < 8; i++)
            {
                if (m_aEditMarks[i].m_EditMode == editModes.em_all)
                {
                    Vector vDir = sign(m_aEditMarks[i].pt - basePt);
                    m_aEditMarks[i].pt.X = basePt.X + vDir.X * fWidth;
                    m_aEditMarks[i].pt.Y = basePt.Y + vDir.Y * fHeight;
                }
            }

            // Edge midpoints and the centre are then derived from the new corners.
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
        /// <summary>
        /// Captures the current handles and moves the frame from them, then clears the capture
        /// marker, as the end of a drag does.
        /// </summary>
        private void MoveEditMarkByKey(Point startPt, Point endPt, Vector direction)
        {
            for (int i = 0; i < m_nEditMarkCount; i++)
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            MoveEditMark(startPt, endPt, direction);
            m_aLastMarkPoints[0].X = -1;
        }

        /// <summary>
        /// Translates every handle by the drag delta from its snapshot, then shifts the whole
        /// rectangle back so that no rectangle handle lies outside the picture. Example: a
        /// rectangle dragged until mark 0 sits at x = -30 gets a correction of -30, and subtracting
        /// it moves every handle 30 to the right, so the left edge sits at 0.
        /// </summary>
        private void MoveEditMark(Point startPt, Point endPt, Vector direction)
        {
            double fCorrectAmountX = 0, fCorrectAmountY = 0, fActValOneX, fActValOneY;

            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aLastMarkPoints[i].X + endPt.X - startPt.X;
                m_aEditMarks[i].pt.Y = m_aLastMarkPoints[i].Y + endPt.Y - startPt.Y;
            }

            // correct edit marks outside the image area
            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                // The correction on each axis is the largest overshoot among the eight rectangle
                // handles: the most negative coordinate below 0, or the greatest excess beyond the
                // picture size. The centre handle is left out because it lies between them.
                if (m_aEditMarks[i].pt.X < 0)
                {
                    fActValOneX = m_aEditMarks[i].pt.X;
                    if (fCorrectAmountX > fActValOneX) fCorrectAmountX = fActValOneX;
                }
                else if (m_aEditMarks[i].pt.X > m_PictureView.getImageWidth())
                {
                    fActValOneX = m_aEditMarks[i].pt.X - m_PictureView.getImageWidth();
                    if (fCorrectAmountX < fActValOneX) fCorrectAmountX = fActValOneX;
                }

                if (m_aEditMarks[i].pt.Y < 0)
                {
                    fActValOneY = m_aEditMarks[i].pt.Y;
                    if (fCorrectAmountY > fActValOneY) fCorrectAmountY = fActValOneY;
                }
                else if (m_aEditMarks[i].pt.Y > m_PictureView.getImageHeight())
                {
                    fActValOneY = m_aEditMarks[i].pt.Y - m_PictureView.getImageHeight();
                    if (fCorrectAmountY < fActValOneY) fCorrectAmountY = fActValOneY;
                }
            }

            // do the correction
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                // The same correction is applied to all nine handles, the centre included, so the
                // shape is unchanged.
                m_aEditMarks[i].pt.X = m_aEditMarks[i].pt.X - fCorrectAmountX;
                m_aEditMarks[i].pt.Y = m_aEditMarks[i].pt.Y - fCorrectAmountY;
            }
        }

        /// <summary>
        /// Scales the snapshot handles about basePt, on each axis, by the pointer's distance from
        /// basePt now divided by its distance when the drag began. Example: base (100, 100), drag
        /// start (300, 200) and end (400, 250) give 1.5 on both axes, so the snapshot corner (300,
        /// 100) moves to (400, 100). Dragging across basePt makes the factor negative and mirrors
        /// the rectangle.
        /// </summary>
        private void ScaleEditMark(Point basePt, Point startPt, Point endPt, Vector direction)
        {
            // The pointer is clamped first, so the dragged handle cannot land outside the picture.
            BeShurePointInPictureRect(ref endPt);

            double fScaleX = (endPt.X - basePt.X) / ((startPt.X - basePt.X));
            double fScaleY = (endPt.Y - basePt.Y) / ((startPt.Y - basePt.Y));
            Point ptNew;

            // An edge handle's direction has 0 on the axis it must not change, which forces that
            // factor to 1. This also keeps the quotient out of use on the axis where start and
            // base share a coordinate.
            if (direction.X < 1) fScaleX = 1;
            if (direction.Y < 1) fScaleY = 1;

            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                ptNew = m_aLastMarkPoints[i];
                ptNew.X = basePt.X + (ptNew.X - basePt.X) * fScaleX;
                ptNew.Y = basePt.Y + (ptNew.Y - basePt.Y) * fScaleY;
                m_aEditMarks[i].pt = ptNew;
            }
            // The centre handle is not scaled but rebuilt from the top-edge midpoint's X and the
            // left-edge midpoint's Y.
            m_aEditMarks[m_nEditMarkCount - 1].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[m_nEditMarkCount - 1].pt.Y = m_aEditMarks[3].pt.Y;

            DoAspectRatioOnEditRect(basePt);
        }

        /// <summary>
        /// Moves pt2 so the box from pt1 has the overlay's ratio, shrinking the relatively longer
        /// side and keeping each side's sign. Example: with ratio 2 (a 200 x 100 overlay), a 100 x
        /// 100 box gives 1 &lt; 2, so its height becomes 50. A 300 x 100 box gives 3 &gt;= 2, so
        /// its width becomes 200.
        /// </summary>
        private void HandleAspectRatio(ref Point pt1, ref Point pt2)
        {
            if(aspectRatio.ar_none == m_nAspectRatioMode)
                return;

            Double fAspectRatio = m_fOriginalOverlayWidth / m_fOriginalOverlayHeight;

            // Dividing by the absolute value leaves only the sign, +1 or -1, of each side.
            Double fWidth = pt2.X - pt1.X;
            Double fAbsWidth = Math.Abs(fWidth);
            fWidth = fWidth / fAbsWidth;

            Double fHeight = pt2.Y - pt1.Y;
            Double fHeightAbs = Math.Abs(fHeight);
            fHeight = fHeight / fHeightAbs;
            if (fAbsWidth / fHeightAbs < fAspectRatio)
            {
                double fChanged = fHeight * fAbsWidth / fAspectRatio;
                pt2.Y = pt1.Y + fChanged;
            }
            else
            {
                double fChanged = fWidth * fHeightAbs * fAspectRatio;
                pt2.X = pt1.X + fChanged;
            }
        }

        /// <summary>
        /// Orders the coordinates so pt1 becomes the top-left and pt2 the bottom-right corner,
        /// whichever way the box was given.
        /// </summary>
        private void CorrectPoints(ref Point pt1, ref Point pt2)
        {
            if (pt1.X > pt2.X)
            {
                double nTmp = pt1.X;
                pt1.X = pt2.X;
                pt2.X = nTmp;
            }
            if (pt1.Y > pt2.Y)
            {
                double nTmp = pt1.Y;
                pt1.Y = pt2.Y;
                pt2.Y = nTmp;
            }
        }

        private Boolean IsNearNull(double fValue)
        {
            return Math.Abs(fValue) < 1e-05;
        }

        /// <summary>
        /// Lays out all nine handles for the box spanned by pt1 and pt2: the ratio is applied
        /// first, then both points are clamped to the picture and ordered. A box under one unit in
        /// either direction sets m_bClippingZero, and one under 1e-05 wide or high collapses every
        /// handle onto pt1. With bAutoUpdateState, the editor then becomes ready, or idle for a
        /// clipped box.
        /// </summary>
        private void UpdateEditMarks(Point pt1, Point pt2, Boolean bAutoUpdateState)
        {
            HandleAspectRatio(ref pt1, ref pt2);

            BeShurePointInPictureRect(ref pt1);
            BeShurePointInPictureRect(ref pt2);
            CorrectPoints(ref pt1, ref pt2);

            double fWidth = pt2.X - pt1.X;
            double fAbsWidth = Math.Abs(fWidth);
            Boolean bWidthZero = IsNearNull(fAbsWidth);
            // After CorrectPoints the differences are non-negative, so these signs are 1 and the
            // midpoints below sit at half the width or height.
            if (!bWidthZero) fWidth = fWidth / fAbsWidth;
            double fHeight = pt2.Y - pt1.Y;
            double fAbsHeight = Math.Abs(fHeight);
            // A zero width also counts as zero height, so either degenerate side takes the
            // collapse branch.
            Boolean bAbsHeightZero = bWidthZero || IsNearNull(fAbsHeight);
            if (!bAbsHeightZero) fHeight = fHeight / fAbsHeight;

            m_bClippingZero = fAbsWidth < 1 || fAbsHeight < 1;

            if (!bAbsHeightZero)
            {
                m_aEditMarks[0].pt = new Point(pt1.X, pt1.Y);
                m_aEditMarks[1].pt = new Point(pt1.X + fWidth * fAbsWidth / 2, pt1.Y);
                m_aEditMarks[2].pt = new Point(pt2.X, pt1.Y);
                m_aEditMarks[3].pt = new Point(pt1.X, pt1.Y + fHeight * fAbsHeight / 2);
                m_aEditMarks[4].pt = new Point(pt2.X, pt1.Y + fHeight * fAbsHeight / 2);
                m_aEditMarks[5].pt = new Point(pt1.X, pt2.Y);
                m_aEditMarks[6].pt = new Point(pt1.X + fWidth * fAbsWidth / 2, pt2.Y);
                m_aEditMarks[7].pt = new Point(pt2.X, pt2.Y);
                m_aEditMarks[m_nEditMarkCount - 1].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
            }
            else
            {
                for (int i = 0; i < m_nEditMarkCount; i++)
                {
                    m_aEditMarks[i].pt = pt1;
                }
            }

            if (bAutoUpdateState)
            {
                if (!m_bClippingZero)
                    UpdateState(editStates.stRectangleReady);
                else
                    UpdateState(editStates.stNothing);
            }
        }

        /// <summary>
        /// Snapshots every handle and takes the edit mode of the hovered handle. m_nMouseItem must
        /// be a valid index here, which OnLeftMouseDown checks before it enters a drag state.
        /// </summary>
        private void BeginEditMark()
        {
            for (int i = 0; i < m_aEditMarks.Count(); i++)
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;

            m_nEditMode = m_aEditMarks[m_nMouseItem].m_EditMode;
        }

        /// <summary>
        /// Dispatches the drag: the centre handle translates from its snapshot position to the
        /// pointer, and any other handle scales about its base. The base handle does not move
        /// during a scale, so reading it from the live points matches its snapshot.
        /// </summary>
        private void UpdateEditMark()
        {
            Point basePt = m_aEditMarks[m_aEditMarks[m_nMouseItem].m_nBasePt].pt;

            if (m_nEditMode == editModes.em_Move)
                MoveEditMark(m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            else
                ScaleEditMark(basePt, m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
        }

        /// <summary>
        /// Finishes a drag: it clears the snapshot marker and stores the rectangle as truncated
        /// percentages of the picture, the form ReloadImagePosition reads back. Example: on a
        /// 1000-wide picture, mark 0 at x = 123.9 and a width of 409.7 are stored as 12 and 40.
        /// </summary>
        private void EndEditMark()
        {
            m_nEditMode = editModes.em_all;
            m_aLastMarkPoints[0].X = -1;

            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_POSX, (int)(m_aEditMarks[0].pt.X / m_PictureView.getImageWidth() * 100));
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_POSY, (int)(m_aEditMarks[0].pt.Y / m_PictureView.getImageHeight() * 100));
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_SCALEX, (int)((m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X) / m_PictureView.getImageWidth() * 100));
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_SCALEY, (int)((m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y) / m_PictureView.getImageHeight() * 100));
        }

        /// <summary>
        /// Clamps a point into the picture, from 0 to the width and from 0 to the height inclusive.
        /// </summary>
        private void BeShurePointInPictureRect(ref Point point)
        {
            if (point.X < 0) point.X = 0;
            if (point.Y < 0) point.Y = 0;
            if (point.X > m_PictureView.getImageWidth()) point.X = m_PictureView.getImageWidth();
            if (point.Y > m_PictureView.getImageHeight()) point.Y = m_PictureView.getImageHeight();
        }
        
        /// <summary>
        /// Returns the index of the handle under pt, or -1. Rectangle handles are tested first
        /// within 8 units times the view's scale factor (16 at factor 2), and the lowest index
        /// wins. The centre is tested afterwards within 25 units, so a corner near the centre of a
        /// small rectangle takes precedence. pt is not modified.
        /// </summary>
        private int GetItemAtCursor(ref Point pt)
        {
            Point tol = new Point(8*m_PictureView.getScaleFactor(), 8*m_PictureView.getScaleFactor());
            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                // Edge handles cannot be hit while the ratio is kept, matching what OnRender
                // draws.
                if ((m_nAspectRatioMode == aspectRatio.ar_none) || (!m_aEditMarks[i].m_bOnlyForFreeEdit))
                {
                    if (Math.Abs(pt.X - m_aEditMarks[i].pt.X) < tol.X &&
                        Math.Abs(pt.Y - m_aEditMarks[i].pt.Y) < tol.Y)
                    {
                        return i;
                    }
                }
            }

            // mitte
            tol = new Point(25 * m_PictureView.getScaleFactor(), 25 * m_PictureView.getScaleFactor());
            if (Math.Abs(pt.X - m_aEditMarks[m_nEditMarkCount - 1].pt.X) < tol.X &&
                Math.Abs(pt.Y - m_aEditMarks[m_nEditMarkCount - 1].pt.Y) < tol.Y)
            {
                return m_nEditMarkCount - 1;
            }

            return -1;
        }

        private void UpdateMouseItem(int nId)
        {
            // no change, do not update
            if (m_nMouseItem == nId)
                return;
            m_nMouseItem = nId;
        }

        /// <summary>
        /// Enters a state and does its entry work. The drag states snapshot the handles, and ready
        /// clears the mouse points and the hovered handle. Idle also sets mark 0 to -1, which
        /// UpdatePts reads as not placed and resets to the top-left corner.
        /// </summary>
        private void UpdateState(editStates newState)
        {
            m_ActualState = newState;
            switch (m_ActualState)
            {
                case editStates.stCorrectRectangle:
                case editStates.stMoveRectangle:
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
        /// With no snapshot held, this captures the current handles; with one held, it restores
        /// them. Nothing here clears the marker, so switching the ratio on and back off restores
        /// the shape from before the first switch, until a drag end or key move clears it.
        /// </summary>
        private void StartAspectRatioChange()
        {
            if (m_aLastMarkPoints[0].X < 0)
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                    m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            }
            else
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                    m_aEditMarks[i].pt = m_aLastMarkPoints[i];
            }
        }
    }
}
