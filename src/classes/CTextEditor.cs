/*
 * Lets the user place and size a watermark overlay over the shown picture with nine drag handles.
 * The picture view's image processor renders the overlay from the given text, font, colour,
 * opacity and image URI. UpdateTextAction asks the processor to render the overlay for the
 * rectangle's size, then lays the handles out around the pixel size it reports; OnRender draws the
 * picture, the overlay and the handles. Mouse events drive a small state machine (nothing,
 * rectangle ready, correcting, moving). A press on a handle snapshots all handle points into
 * m_aLastMarkPoints, mouse moves recompute the handles from that snapshot, and release stores the
 * rectangle as percentages of the image size. Init must run before the other calls because it
 * builds the handle table and marker images they index, and EndInit hands the final rectangle to
 * the processor.
 */
using Common.Logging.Classes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace Photooptimizer.classes
{
    using Common.Logging.Interfaces;
    using Photooptimizer.Interop.classes;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>The text editor.</summary>
    public class CTextEditor : CBaseImageEditor, IOutputEventListener, ILiveTextActionHandler
    {
        /// <summary>The log.</summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>The m_a edit marks.</summary>
        private editMarks[] m_aEditMarks = new editMarks[m_nEditMarkCount];

        /// <summary>The m_ edit mark count.</summary>
        private const int m_nEditMarkCount = 9;

        /// <summary>The m_ actual state.</summary>
        private editStates m_ActualState;

        /// <summary>The m_n aspect ratio mode.</summary>
        private aspectRatio m_nAspectRatioMode;

        /// <summary>The m_ last mark points.</summary>
        private Point[] m_aLastMarkPoints = new Point[m_nEditMarkCount];

        /// <summary>The m_ mouse down point.</summary>
        private Point m_MouseDownPoint;

        /// <summary>The m_ mouse move point.</summary>
        private Point m_MouseMovePoint;

        /// <summary>The m_b clipping zero.</summary>
        private bool m_bClippingZero;

        /// <summary>The m_f actual overlay height.</summary>
        private double m_fActualOverlayHeight;
        /// <summary>The m_f actual overlay width.</summary>
        private double m_fActualOverlayWidth;

        /// <summary>The m_f old width.</summary>
        private double m_fOldWidth = -1;
        /// <summary>
        /// Requested overlay size from the last UpdateTextAction call, paired with m_fOldWidth; -1
        /// means no size is remembered, and a finished move leaves both at -1, so a later
        /// bTakeOldSize call falls back to the current rectangle.
        /// </summary>
        private double m_fOldHeight = -1;
        /// <summary>The m_f original overlay height.</summary>
        private double m_fOriginalOverlayHeight;
        /// <summary>The m_f original overlay width.</summary>
        private double m_fOriginalOverlayWidth;
        /// <summary>The m_f rect min height.</summary>
        private double m_fRectMinHeight;
        /// <summary>The m_f rect min width.</summary>
        private double m_fRectMinWidth;

        /// <summary>The m_n actual opacity.</summary>
        private int m_nActualOpacity;

        /// <summary>The m_ actual state.</summary>
        private watermarkMode m_nActualState;

        /// <summary>The m_n actual text color argb.</summary>
        private int m_nActualTextColorARGB;

        /// <summary>The m_n edit mode.</summary>
        private editModes m_nEditMode;
        /// <summary>The m_n font style.</summary>
        private int m_nFontStyle;
        /// <summary>The m_n mouse item.</summary>
        private int m_nMouseItem;


        /// <summary>The m_ actual image uri.</summary>
        private Peru.Uri m_ActualImageUri;
        /// <summary>The m_ actual font name.</summary>
        private string m_sActualFontName;
        /// <summary>The m_ actual usertext.</summary>
        private string m_sActualUsertext;
        /// <summary>The m_ overlay image.</summary>
        private BitmapSource m_OverlayImage;


        /// <summary>The m_ mouse markers.</summary>
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();

        /// <summary>Initializes a new instance of the <see cref="CTextEditor" /> class.</summary>
        /// <param name="pictureView">The picture view.</param>
        /// <param name="inputElement">The input element.</param>
        public CTextEditor(IPictureView pictureView, IInputElement inputElement)
            : base(pictureView, inputElement)
        {
            // Most state, including the nine handle definitions and the marker images, is set only
            // by Init; until it runs, m_aEditMarks holds default structs and m_MouseMarkers is
            // empty.
            m_bClippingZero = false;
        }

        /// <summary>Executes the short cut.</summary>
        /// <param name="sCommand">The s command.</param>
        public void ExecuteShortCut(string sCommand)
        {
            // Only F1, F5 and the four arrow keys have an effect; the other listed commands and
            // any unknown string fall through without change.
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDText);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
                case "Right":
                    // Arrow keys move the whole rectangle by one pixel, offset from a snapshot of
                    // the current marks.
                    MoveByArrowKey(new Point(m_aEditMarks[0].pt.X + 1, m_aEditMarks[0].pt.Y), new Vector(1, 0));
                    break;
                case "Left":
                    // Left moves the top-left corner to one pixel less in X; MoveEditMark uses
                    // only the start and end points, so the direction vector does not change the
                    // result.
                    MoveByArrowKey(new Point(m_aEditMarks[0].pt.X - 1, m_aEditMarks[0].pt.Y), new Vector(1, 0));
                    break;
                case "Up":
                    // Screen Y grows downwards, so Up subtracts one from Y.
                    MoveByArrowKey(new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y - 1), new Vector(0, 1));
                    break;
                case "Down":
                    MoveByArrowKey(new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y + 1), new Vector(0, 1));
                    break;
                case "Plus":
                    break;
                case "Minus":
                    break;
                case "Delete":
                    break;
                case "OpenFile":
                    break;
                case "S":
                    break;
                case "A":
                    break;
                case "B":
                    break;
            }
        }

        /// <summary>Moves the rectangle from its current marks to the given top-left point.</summary>
        /// <param name="endPt">The end pt.</param>
        /// <param name="direction">The direction.</param>
        private void MoveByArrowKey(Point endPt, Vector direction)
        {
            // Snapshot every handle first, because MoveEditMark computes each new position as
            // snapshot plus offset; without this, a snapshot left from an earlier drag would be
            // shifted instead.
            for (int i = 0; i < m_nEditMarkCount; i++)
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;

            // Start and end differ by exactly one pixel, so every handle moves by one pixel and
            // the rectangle is then pushed back inside the image if it crossed an edge; e.g. with
            // image width 500 and the right edge at 500, Right leaves the rectangle where it was.
            MoveEditMark(m_aEditMarks[0].pt, endPt, direction);

            // Marks the snapshot as unused, as after a drag.
            m_aLastMarkPoints[0].X = -1;
        }

        /// <summary>Inits this instance.</summary>
        public void Init()
        {
            // Prepares the processor side of the watermark edit; the rest of Init resets this
            // editor's own state to having no rectangle.
            m_PictureView.ImageProcessorObject().WatermarkInit();

            // Minimum rectangle sizes come from stored settings and are 20 when none is stored.
            m_fRectMinHeight = MainWindow.Instance.LoadInt(Globals.REG_EDITRECT_MINHEIGHT, 20);
            m_fRectMinWidth = MainWindow.Instance.LoadInt(Globals.REG_EDITRECT_MINWIDTH, 20);

            m_bClippingZero = false;
            m_nMouseItem = -1;
            m_nEditMode = editModes.em_all;

            m_MouseMarkers.Clear();
            // Order matters: OnRender picks markers by index, 0 for a normal handle, 1 for a
            // hovered handle, 2 for the centre handle and 3 for the hovered centre handle.
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource(@"watermarkMouseMarker"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource(@"watermarkMouseMarkerHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource(@"watermarkMouseMarkerMid"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource(@"watermarkMouseMarkerMidHover"));

            // Handle table, which UpdateEditMarks lays out as 0 top-left, 1 top-middle, 2
            // top-right, 3 left-middle, 4 right-middle, 5 bottom-left, 6 bottom-middle, 7
            // bottom-right, 8 centre. Arguments: start position (not placed), cursor code for
            // OnMouseMove, hidden-when-ratio-locked flag, edit mode, index of the opposite handle
            // that stays fixed while scaling, and the axes it scales.
            m_aEditMarks[0] = new editMarks(-1, -1, 0, false, editModes.em_all, 7, new Vector(1, 1));
            // Edge-middle handles (1, 3, 4, 6) scale one axis only, so their direction vectors
            // have a zero component; they are hidden and not hit-tested while the aspect ratio is
            // locked.
            m_aEditMarks[1] = new editMarks(-1, -1, 1, true, editModes.em_UpDown, 6, new Vector(0, 1));
            m_aEditMarks[2] = new editMarks(-1, -1, 2, false, editModes.em_all, 5, new Vector(1, 1));
            m_aEditMarks[3] = new editMarks(-1, -1, 3, true, editModes.em_LeftRight, 4, new Vector(1, 0));
            m_aEditMarks[4] = new editMarks(-1, -1, 3, true, editModes.em_LeftRight, 3, new Vector(1, 0));
            m_aEditMarks[5] = new editMarks(-1, -1, 2, false, editModes.em_all, 2, new Vector(1, 1));
            m_aEditMarks[6] = new editMarks(-1, -1, 4, true, editModes.em_UpDown, 1, new Vector(0, 1));
            m_aEditMarks[7] = new editMarks(-1, -1, 0, false, editModes.em_all, 0, new Vector(1, 1));
            // The centre handle is the only em_Move entry, so it is the one that starts a move
            // instead of a resize; its base index is itself.
            m_aEditMarks[8] = new editMarks(-1, -1, 5, false, editModes.em_Move, 8, new Vector(1, 1));

            // An X of -1 on the first snapshot point is the "no snapshot" sentinel that
            // StartAspectRatioChange reads.
            for (int i = 0; i < m_nEditMarkCount; i++)
                m_aLastMarkPoints[i].X = -1;

            // Zero sizes mean no overlay has been rendered yet; UpdateTextAction fills them from
            // the processor's report.
            m_fActualOverlayWidth = 0;
            m_fActualOverlayHeight = 0;

            m_fOriginalOverlayWidth = 0;
            m_fOriginalOverlayHeight = 0;

            m_fOldWidth = -1;
            m_fOldHeight = -1;

            // Start with no rectangle and no hovered handle; mouse points of -1 mean no press is
            // in progress.
            m_ActualState = editStates.stNothing;
            m_MouseDownPoint = new Point(-1, -1);
            m_MouseMovePoint = new Point(-1, -1);
            UpdateMouseItem(-1);

            // A null overlay also suppresses handle drawing in OnRender.
            m_OverlayImage = null;
        }

        /// <summary>Ends the init.</summary>
        /// <param name="bBreak">if set to <c>true</c> [b break].</param>
        public void EndInit(Boolean bBreak)
        {
            // Handle 7 minus handle 0 gives the rectangle size; handles still at their Init value
            // of -1 give 0, which falls back to 80 % of the image on both axes, e.g. 640 x 480 for
            // an 800 x 600 picture.
            double fWidth = m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X;
            double fHeight = m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y;

            if (fWidth <= 0)
            {
                fWidth = m_PictureView.getImageWidth() * 0.8;
                fHeight = m_PictureView.getImageHeight() * 0.8;
            }

            try
            {
                if (m_PictureView != null)
                {
                    if (m_PictureView.ImageProcessorObject() != null)
                    {
                        // The processor receives the inverted bBreak flag together with the
                        // top-left corner and the size of the rectangle.
                        m_PictureView.ImageProcessorObject().WatermarkEndInit(!bBreak, m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y, fWidth, fHeight);
                    }
                    else
                        log.Info("m_PictureView.ImageProcessorObject() == null");

                }
            }
            catch (Exception e)
            {
                // Processor failures are logged and not rethrown, so the caller cannot tell
                // whether EndInit succeeded.
                log.Exception(e);
            }
        }

        /// <summary>Updates the PTS.</summary>
        private void UpdatePts()
        {
            // A negative X means no rectangle is placed (Init and the stNothing state set it to
            // -1), so the overlay is anchored at the image origin.
            if (m_aEditMarks[0].pt.X < 0)
                m_aEditMarks[0].pt = new Point(0, 0);

            // Rebuilds all nine handles for a rectangle of exactly the rendered overlay size; with
            // a zero size the handles collapse onto the corner.
            UpdateEditMarks(m_aEditMarks[0].pt,
                            new Point(m_aEditMarks[0].pt.X + m_fActualOverlayWidth,
                                m_aEditMarks[0].pt.Y + m_fActualOverlayHeight),
                            false);

            // The state becomes ready even when the size is zero; this clears hover and mouse
            // points.
            UpdateState(editStates.stRectangleReady);
        }

        /// <summary>Reloads the image position.</summary>
        public void ReloadImagePosition()
        {
            // EndEditMark stores position and size as whole percentages of the image size; -1 is
            // the default for a value that was never stored.
            int nX = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_POSX, -1);
            int nY = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_POSY, -1);
            int nW = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_SCALEX, -1);
            int nH = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_SCALEY, -1);

            // If any value is missing, the handles are left as they are.
            if (nX < 0 || nY < 0 || nW < 0 || nH < 0)
                return;

            // A stored size of 0 %, which truncation in EndEditMark can produce, is replaced by
            // 100 % on both axes.
            if (nW < 1 || nH < 1)
            {
                nW = 100;
                nH = 100;
            }

            // Only handles 0 and 7 are set here; in UpdateTextAction, UpdatePts lays out the rest
            // afterwards.
            m_aEditMarks[0].pt.X = m_PictureView.getImageWidth() * nX / 100d;
            m_aEditMarks[0].pt.Y = m_PictureView.getImageHeight() * nY / 100d;

            // Example: image 1000 x 800 with stored values 25, 10, 50, 50 gives corner (250, 80)
            // and opposite corner (750, 480).
            m_aEditMarks[7].pt.X = (m_PictureView.getImageWidth() * nW / 100d) + m_aEditMarks[0].pt.X;
            m_aEditMarks[7].pt.Y = (m_PictureView.getImageHeight() * nH / 100d) + m_aEditMarks[0].pt.Y;
        }

        /// <summary>Updates the text action.</summary>
        /// <param name="nState">State of the n.</param>
        /// <param name="imageUri">The image URI.</param>
        /// <param name="sUsertext">The s usertext.</param>
        /// <param name="sFontName">Name of the s font.</param>
        /// <param name="nFontStyle">The n font style.</param>
        /// <param name="nTextColorARGB">The m n text color ARGB.</param>
        /// <param name="nOpacity">The m n opacity.</param>
        /// <param name="bKeepAspectRatio">if set to <c>true</c> [b keep aspect ratio].</param>
        /// <param name="bReloadImagePosition">if set to <c>true</c> [b reload image position].</param>
        /// <param name="bTakeOldSize">if set to <c>true</c> [b take old size].</param>
        /// <returns>System.Int32.</returns>
        public int UpdateTextAction(watermarkMode nState, Peru.Uri imageUri, string sUsertext, string sFontName, int nFontStyle, int nTextColorARGB, int nOpacity, bool bKeepAspectRatio, bool bReloadImagePosition, bool bTakeOldSize)
        {
            // The settings are kept so that OnLeftMouseUp can render the overlay again with the
            // same text, font, colour and opacity after a resize.
            m_nActualState = nState;
            m_ActualImageUri = imageUri;
            m_sActualUsertext = sUsertext;
            m_sActualFontName = sFontName;
            m_nActualTextColorARGB = nTextColorARGB;
            m_nFontStyle = nFontStyle;
            m_nActualOpacity = nOpacity;

            // Reloading replaces only the two corners, so the size read below already reflects the
            // stored percentages.
            if (bReloadImagePosition)
                ReloadImagePosition();

            // The requested size is chosen in this order: the current rectangle, then the
            // remembered size when bTakeOldSize is set and one exists, then 80 % of the image when
            // there is no rectangle, and finally a 10 x 10 floor.
            double fNewWidth = m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X;
            double fNewHeight = m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y;

            if (bTakeOldSize && m_fOldWidth > 0 && m_fOldHeight > 0)
            {
                fNewWidth = m_fOldWidth;
                fNewHeight = m_fOldHeight;
            }

            if (fNewWidth <= 0)
            {
                fNewWidth = m_PictureView.getImageWidth() * 0.8;
                fNewHeight = m_PictureView.getImageHeight() * 0.8;
            }

            // Both sides become 10 when either is below 10, so e.g. 300 x 6 turns into 10 x 10,
            // not 300 x 10.
            if ((fNewHeight < 10) || (fNewWidth < 10))
            {
                fNewHeight = 10;
                fNewWidth = 10;
            }
            // The request, not the size the processor returns, is what bTakeOldSize reuses next
            // time.
            m_fOldWidth = fNewWidth;
            m_fOldHeight = fNewHeight;

            // Rounded to whole pixels, e.g. 99.5 becomes 100 and 99.4 becomes 99.
            int nW = (int)(fNewWidth + 0.5);
            int nH = (int)(fNewHeight + 0.5);

            // The processor renders the overlay for the requested nW x nH and the bKeepAspectRatio
            // flag and reports the overlay's pixel size through the two ref fields; a negative
            // result means no overlay was produced.
            if (m_PictureView.ImageProcessorObject().WatermarkUpdateOverlayImage((int)m_nActualState, imageUri, sUsertext, sFontName, nFontStyle, nTextColorARGB,
                    nOpacity, nW, nH, bKeepAspectRatio, ref m_fOriginalOverlayWidth, ref m_fOriginalOverlayHeight) < 0)
            {
                // On failure all sizes go to zero, so the handles collapse onto the top-left
                // corner, no overlay or handles are drawn, and -1 is returned.
                m_OverlayImage = null;

                m_fActualOverlayWidth = 0;
                m_fActualOverlayHeight = 0;
                m_fOriginalOverlayWidth = 0;
                m_fOriginalOverlayHeight = 0;

                UpdatePts();
                UpdatePicture();
                return -1;
            }

            // The new source reads the processor's watermark overlay picture at the reported size;
            // a full collection and a wait for finalizers follow directly after the previous
            // source is replaced.
            m_OverlayImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdWatermarkOverlay, (int)m_fOriginalOverlayWidth, (int)m_fOriginalOverlayHeight);
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            // The rectangle takes the size the processor actually produced, which need not equal
            // nW x nH.
            m_fActualOverlayWidth = m_fOriginalOverlayWidth;
            m_fActualOverlayHeight = m_fOriginalOverlayHeight;

            UpdatePts();

            // The aspect ratio mode is applied only when there is a non-zero overlay size; it uses
            // the overlay's width over height as the ratio.
            if (Math.Abs(m_fActualOverlayWidth) > 0.00001)
                OnChangeAspectRatioMode(bKeepAspectRatio);

            UpdatePicture();
            return 0;
        }


        /// <summary>Updates the picture.</summary>
        private void UpdatePicture()
        {
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>Handles the <see cref="E:OnChangeAspectRatioMode" /> event.</summary>
        /// <param name="bKeepAspectRatio">if set to <c>true</c> [b keep aspect ratio].</param>
        private void OnChangeAspectRatioMode(bool bKeepAspectRatio)
        {
            // There are only two modes: keep the overlay's own ratio, or none.
            var newMode = (bKeepAspectRatio ? aspectRatio.ar_image : aspectRatio.ar_none);

            if (newMode == m_nAspectRatioMode)
                return;

            // Before switching, either take a snapshot or restore the rectangle from the snapshot
            // an earlier switch left, so turning ratio locking on and back off with no edit in
            // between returns the rectangle to its earlier shape.
            StartAspectRatioChange();

            m_nAspectRatioMode = newMode;

            // Re-layout passes the corners through HandleAspectRatio, which in ar_image mode trims
            // one side to the overlay ratio.
            UpdateEditMarks(m_aEditMarks[0].pt, m_aEditMarks[7].pt, false);
        }

        /// <summary>Called when [left mouse down].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        public override void OnLeftMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Positions are relative to m_InputElement, the space in which GetItemAtCursor
            // compares handle points.
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            m_MouseMovePoint = m_MouseDownPoint;

            // A press starts an edit only when a rectangle exists and a handle is under the
            // cursor; the centre handle starts a move and any other handle starts a resize, and
            // UpdateState then snapshots the handles.
            if (m_ActualState == editStates.stRectangleReady && m_nMouseItem >= 0)
                if (m_aEditMarks[m_nMouseItem].m_EditMode == editModes.em_Move)
                    UpdateState(editStates.stMoveRectangle);
                else
                    UpdateState(editStates.stCorrectRectangle);

            UpdatePicture();
        }

        /// <summary>Called when [left mouse up].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        public override void OnLeftMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // After a move the overlay keeps its size, so it is not rendered again; EndEditMark
            // still stores position and size as percentages.
            if (m_ActualState == editStates.stMoveRectangle)
            {
                EndEditMark();
                UpdateState(editStates.stRectangleReady);
                // Clearing the remembered size makes the next bTakeOldSize call fall back to the
                // current rectangle.
                m_fOldWidth = -1;
                m_fOldHeight = -1;
            }
            else if (m_ActualState == editStates.stCorrectRectangle)
            {
                // After a resize the overlay is rendered again at the new rectangle size with the
                // saved settings; the ratio flag matches the current mode, so
                // OnChangeAspectRatioMode changes nothing, and the call records the new size as
                // the remembered one.
                EndEditMark();
                UpdateState(editStates.stRectangleReady);
                m_fOldWidth = -1;
                m_fOldHeight = -1;
                UpdateTextAction(m_nActualState, m_ActualImageUri, m_sActualUsertext, m_sActualFontName,
                    m_nFontStyle, m_nActualTextColorARGB, m_nActualOpacity, m_nAspectRatioMode == aspectRatio.ar_image, false, false);
            }
            UpdatePicture();
        }

        /// <summary>Called when [mouse move].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        public override void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // During a drag the handles follow the cursor; otherwise the cursor only drives hover
            // highlighting and the cursor shape.
            m_MouseMovePoint = e.GetPosition(m_InputElement);

            switch (m_ActualState)
            {
                case editStates.stCorrectRectangle:
                case editStates.stMoveRectangle:
                    // UpdateEditMark needs m_nMouseItem, which stays set from the press until
                    // release because no hit test runs in the drag states.
                    UpdateEditMark();
                    UpdatePicture();
                    break;
                case editStates.stNothing:
                case editStates.stRectangleReady:
                    // Idle hit test; the result selects the highlighted marker in OnRender and the
                    // cursor shape below.
                    int nItem = GetItemAtCursor(ref m_MouseMovePoint);
                    UpdateMouseItem(nItem);

                    m_PictureView.doInvalidateVisual();
                    var control = m_PictureView as FrameworkElement;

                    if (nItem >= 0)
                    {
                        // Cursor codes come from the Init table: 0 for top-left and bottom-right,
                        // 2 for the other two corners, 1 and 4 for the top and bottom middles, 3
                        // for the left and right middles, and 5 for the centre.
                        switch (m_aEditMarks[nItem].cursor)
                        {
                            case 0: control.Cursor = System.Windows.Input.Cursors.SizeNWSE; break;
                            case 1: control.Cursor = System.Windows.Input.Cursors.SizeNS; break;
                            case 2: control.Cursor = System.Windows.Input.Cursors.SizeNESW; break;
                            case 3: control.Cursor = System.Windows.Input.Cursors.SizeWE; break;
                            case 4: control.Cursor = System.Windows.Input.Cursors.SizeNS; break;
                            case 5: control.Cursor = System.Windows.Input.Cursors.SizeAll; break;
                        }
                    }
                    else
                        control.Cursor = System.Windows.Input.Cursors.Arrow;
                    break;
            }
        }

        /// <summary>Called when [render].</summary>
        /// <param name="dc">The dc.</param>
        /// <param name="renderSize">Size of the render.</param>
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            // Draws the picture at its image size, then the overlay stretched into the rectangle
            // between handles 0 and 7, then the handle markers on top; without a picture nothing
            // is drawn.
            var source = m_PictureView.Image();

            if (source != null)
            {
                dc.DrawImage(source, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));

                if (m_OverlayImage != null)
                {
                    dc.DrawImage(m_OverlayImage,
                        new Rect(
                            new System.Windows.Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y),
                            new System.Windows.Point(m_aEditMarks[7].pt.X, m_aEditMarks[7].pt.Y)));

                    // Handles are shown only while an overlay exists; edge-middle handles are
                    // skipped when the ratio is locked, matching GetItemAtCursor.
                    for (int i = 0; i < m_aEditMarks.GetLength(0); i++)
                    {
                        if ((m_nAspectRatioMode != aspectRatio.ar_none) && (m_aEditMarks[i].m_bOnlyForFreeEdit))
                            continue;

                        int nID = 0;

                        // The last entry is the centre handle, drawn with marker 2 or 3; the
                        // others use marker 0, or 1 when hovered.
                        if (i == m_aEditMarks.GetLength(0) - 1)
                            nID = ((i == m_nMouseItem) ? 3 : 2);
                        else if (i == m_nMouseItem)
                            nID = 1;

                        // The marker's rectangle gives an offset and size relative to the handle
                        // point, multiplied by the view's scale factor; e.g. a marker rect (-4,
                        // -4, 8, 8) at scale 2 covers 16 x 16, starting 8 left of and above the
                        // handle.
                        dc.DrawImage(m_MouseMarkers[nID].ImageSource,
                            new Rect(m_aEditMarks[i].pt.X + (m_MouseMarkers[nID].Rect.X * m_PictureView.getScaleFactor()),
                                     m_aEditMarks[i].pt.Y + (m_MouseMarkers[nID].Rect.Y * m_PictureView.getScaleFactor()),
                                     m_MouseMarkers[nID].Rect.Width * m_PictureView.getScaleFactor(),
                                     m_MouseMarkers[nID].Rect.Height * m_PictureView.getScaleFactor()));
                    }
                }
            }
        }

        /// <summary>Signs the specified f value.</summary>
        /// <param name="fValue">The f value.</param>
        /// <returns>System.Double.</returns>
        private double sign(double fValue)
        {
            // Values within 1e-5 of zero count as zero, so in DoAspectRatioOnEditRect a handle
            // lying on the base point gets a delta of 0 and stays there.
            if (Math.Abs(fValue) < 0.00001)
                return 0;
            else if (fValue > 0)
                return 1;

            return -1;
        }

        /// <summary>Signs the specified v.</summary>
        /// <param name="v">The v.</param>
        /// <returns>Vector.</returns>
        private Vector sign(Vector v)
        {
            // Component-wise sign, e.g. (-3, 0) gives (-1, 0).
            return new Vector { X = sign(v.X), Y = sign(v.Y) };
        }

        /// <summary>Does the aspect ratio on edit rect.</summary>
        /// <param name="basePt">The base pt.</param>
        private void DoAspectRatioOnEditRect(System.Windows.Point basePt)
        {
            // Width and height are measured along the top and left edges, as the distances from
            // handle 0 to handles 2 and 5.
            double fWidth = (m_aEditMarks[2].pt - m_aEditMarks[0].pt).Length;
            double fHeight = (m_aEditMarks[5].pt - m_aEditMarks[0].pt).Length;

            //Nothing to do?
            if (m_nAspectRatioMode == aspectRatio.ar_none)
            {
                // With a free ratio only the clipping flag is updated; the handles stay where the
                // scaling put them.
                m_bClippingZero = ((fHeight < 1) || (fWidth < 1));
                return;
            }

            // The ratio is taken from the rendered overlay, and the longer side is trimmed so the
            // result fits inside the dragged rectangle; e.g. ratio 2 with 100 x 80 gives 100 x 50,
            // and ratio 2 with 100 x 40 gives 80 x 40.
            double fRatio = m_fOriginalOverlayWidth / m_fOriginalOverlayHeight;

            if (fWidth / fHeight < fRatio)
                fHeight = fWidth / fRatio;
            else
                fWidth = fHeight * fRatio;

            m_bClippingZero = ((fHeight < 1) || (fWidth < 1));

            // Corner handles (the em_all entries below index 8) are placed at the base point plus
            // the signed new width and height; the base corner keeps delta 0 and stays put. In
            // ar_image mode the edge handles cannot be grabbed, so the base is the opposite
            // corner.
            for (int i = 0; i < (m_nEditMarkCount - 1); i++)
            {
                if (m_aEditMarks[i].m_EditMode == editModes.em_all)
                {
                    Vector delta = m_aEditMarks[i].pt - basePt;
                    delta = sign(delta);
                    m_aEditMarks[i].pt.X = basePt.X + (delta.X * fWidth);
                    m_aEditMarks[i].pt.Y = basePt.Y + (delta.Y * fHeight);
                }
            }
            // The edge middles and the centre are then derived from the corners.
            m_aEditMarks[1].pt.X = (m_aEditMarks[2].pt.X + m_aEditMarks[0].pt.X) / 2;
            m_aEditMarks[1].pt.Y = m_aEditMarks[0].pt.Y;

            m_aEditMarks[3].pt.X = m_aEditMarks[0].pt.X;
            m_aEditMarks[3].pt.Y = (m_aEditMarks[5].pt.Y + m_aEditMarks[0].pt.Y) / 2;

            m_aEditMarks[4].pt.X = m_aEditMarks[2].pt.X;
            m_aEditMarks[4].pt.Y = m_aEditMarks[3].pt.Y;

            m_aEditMarks[6].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[6].pt.Y = m_aEditMarks[5].pt.Y;

            m_aEditMarks[8].pt = new System.Windows.Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
        }

        /// <summary>Moves the edit mark.</summary>
        /// <param name="startPt">The start pt.</param>
        /// <param name="endPt">The end pt.</param>
        /// <param name="direction">The direction.</param>
        private void MoveEditMark(System.Windows.Point startPt, System.Windows.Point endPt, Vector direction)
        {
            // Two passes: translate every handle by the cursor offset from the snapshot, then find
            // the largest overshoot of the border handles beyond the image on each axis and shift
            // all nine handles back by it.
            double fMaxMinX = 0;
            double fMaxMinY = 0;
            double fTrans = 0;

            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aLastMarkPoints[i].X + endPt.X - startPt.X;
                m_aEditMarks[i].pt.Y = m_aLastMarkPoints[i].Y + endPt.Y - startPt.Y;
            }

            // Only the eight border handles are checked; the centre lies between them.
            for (int i = 0; i < (m_nEditMarkCount - 1); i++)
            {
                if (m_aEditMarks[i].pt.X < 0)
                {
                    fTrans = m_aEditMarks[i].pt.X;
                    if (fMaxMinX > fTrans)
                        fMaxMinX = fTrans;
                }
                else if (m_aEditMarks[i].pt.X > m_PictureView.getImageWidth())
                {
                    fTrans = m_aEditMarks[i].pt.X - m_PictureView.getImageWidth();
                    if (fMaxMinX < fTrans)
                        fMaxMinX = fTrans;
                }

                if (m_aEditMarks[i].pt.Y < 0)
                {
                    fTrans = m_aEditMarks[i].pt.Y;
                    if (fMaxMinY > fTrans)
                        fMaxMinY = fTrans;
                }
                else if (m_aEditMarks[i].pt.Y > m_PictureView.getImageHeight())
                {
                    fTrans = m_aEditMarks[i].pt.Y - m_PictureView.getImageHeight();
                    if (fMaxMinY < fTrans)
                        fMaxMinY = fTrans;
                }
            }

            // Example: image width 400 and a rectangle moved to x -30..70 give fMaxMinX -30, so
            // every handle moves right by 30, to 0..100.
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aEditMarks[i].pt.X - fMaxMinX;
                m_aEditMarks[i].pt.Y = m_aEditMarks[i].pt.Y - fMaxMinY;
            }
        }

        /// <summary>Scales the edit mark.</summary>
        /// <param name="basePt">The base pt.</param>
        /// <param name="startPt">The start pt.</param>
        /// <param name="endPt">The end pt.</param>
        /// <param name="direction">The direction.</param>
        private void ScaleEditMark(System.Windows.Point basePt, System.Windows.Point startPt, System.Windows.Point endPt, Vector direction)
        {
            // The cursor is clamped to the image first, so the dragged handle cannot be scaled
            // past the image edges.
            BeShurePointInPictureRect(ref endPt);

            // Scale factors are relative to the fixed base handle; e.g. base (0, 0) and a grabbed
            // handle dragged from (200, 100) to (300, 50) give an X factor of 1.5 and a Y factor
            // of 0.5.
            double fScaleX = (endPt.X - basePt.X) / (startPt.X - basePt.X);
            double fScaleY = (endPt.Y - basePt.Y) / (startPt.Y - basePt.Y);

            // An axis whose direction component is below 1 is not scaled, so edge-middle handles
            // change only the width or only the height.
            if (direction.X < 1) fScaleX = 1;
            if (direction.Y < 1) fScaleY = 1;
            // Scaling always starts from the snapshot, not from the current handles, so repeated
            // mouse moves do not compound.
            for (int i = 0; i < (m_nEditMarkCount - 1); i++)
            {
                System.Windows.Point pt = m_aLastMarkPoints[i];
                pt.X = basePt.X + (pt.X - basePt.X) * fScaleX;
                pt.Y = basePt.Y + (pt.Y - basePt.Y) * fScaleY;

                m_aEditMarks[i].pt = pt;
            }

            // The centre handle is not scaled; it is placed at the top-middle X and the
            // left-middle Y.
            m_aEditMarks[(m_nEditMarkCount - 1)].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[(m_nEditMarkCount - 1)].pt.Y = m_aEditMarks[3].pt.Y;

            DoAspectRatioOnEditRect(basePt);
        }

        /// <summary>Handles the aspect ratio.</summary>
        /// <param name="pt1">The PT1.</param>
        /// <param name="pt2">The PT2.</param>
        private void HandleAspectRatio(ref System.Windows.Point pt1, ref System.Windows.Point pt2)
        {
            if (m_nAspectRatioMode == aspectRatio.ar_none)
                return;

            // Trims pt2 so the pt1-pt2 diagonal matches the overlay ratio, keeping pt1 and the
            // direction of both offsets; e.g. ratio 2, pt1 (0, 0) and pt2 (100, 80) give pt2 (100,
            // 50).
            double fRatio = m_fOriginalOverlayWidth / m_fOriginalOverlayHeight;
            double fWidth = pt2.X - pt1.X;
            double fAbsWidth = Math.Abs(fWidth);
            // fWidth and fHeight are reduced to the signs of the offsets, +1 or -1.
            fWidth = fWidth / fAbsWidth;

            double fHeight = pt2.Y - pt1.Y;
            double fAbsHeight = Math.Abs(fHeight);
            fHeight = fHeight / fAbsHeight;

            if (fAbsWidth / fAbsHeight < fRatio)
                pt2.Y = pt1.Y + fHeight * fAbsWidth / fRatio;
            else
                pt2.X = pt1.X + fWidth * fAbsHeight * fRatio;
        }

        /// <summary>Corrects the points.</summary>
        /// <param name="pt1">The PT1.</param>
        /// <param name="pt2">The PT2.</param>
        private void CorrectPoints(ref System.Windows.Point pt1, ref System.Windows.Point pt2)
        {
            double fPoint;

            // Swaps coordinates so pt1 becomes the top-left and pt2 the bottom-right corner; e.g.
            // (50, 10) and (20, 40) become (20, 10) and (50, 40).
            if (pt1.X > pt2.X)
            {
                fPoint = pt1.X;
                pt1.X = pt2.X;
                pt2.X = fPoint;
            }

            if (pt1.Y > pt2.Y)
            {
                fPoint = pt1.Y;
                pt1.Y = pt2.Y;
                pt2.Y = fPoint;
            }
        }

        /// <summary>Determines whether [is near null] [the specified f value].</summary>
        /// <param name="fValue">The f value.</param>
        /// <returns><c>true</c> if [is near null] [the specified f value]; otherwise, <c>false</c>.</returns>
        private bool IsNearNull(double fValue)
        {
            // Uses the same 1e-5 tolerance as sign.
            return (Math.Abs(fValue) < 0.00001);
        }

        /// <summary>Updates the edit marks.</summary>
        /// <param name="pt1">The PT1.</param>
        /// <param name="pt2">The PT2.</param>
        /// <param name="bAutoUpdateState">if set to <c>true</c> [b automatic update state].</param>
        private void UpdateEditMarks(System.Windows.Point pt1, System.Windows.Point pt2, bool bAutoUpdateState)
        {
            Vector vd;

            // The order is: trim to the ratio, clamp both corners to the image, then sort them;
            // clamping after the trim can change the ratio again when a corner lay outside the
            // image.
            HandleAspectRatio(ref pt1, ref pt2);
            BeShurePointInPictureRect(ref pt1);
            BeShurePointInPictureRect(ref pt2);
            CorrectPoints(ref pt1, ref pt2);

            double fWidthX = pt2.X - pt1.X;
            double fAbsWidthX = Math.Abs(fWidthX);
            bool bXIsNull = IsNearNull(fAbsWidthX);
            // After sorting, the offset is never negative, so normalising turns it into 1 and
            // fWidthX * fAbsWidthX / 2 is simply half the width.
            if (!bXIsNull)
            {
                vd = new Vector { X = fWidthX, Y = 0 };
                vd.Normalize();
                fWidthX = vd.X;
            }

            double fWidthY = pt2.Y - pt1.Y;
            double fAbsWidthY = Math.Abs(fWidthY);
            bool bYIsNull = IsNearNull(fAbsWidthY);
            if (!bYIsNull)
            {
                vd = new Vector { X = 0, Y = fWidthY };
                vd.Normalize();
                fWidthY = vd.Y;
            }

            bool bIsNull = bXIsNull || bYIsNull;

            //Clipping is 0?
            m_bClippingZero = ((fAbsWidthX < 1) || (fAbsWidthY < 1));

            // Example: pt1 (10, 20) and pt2 (110, 80) put handle 1 at (60, 20), 3 at (10, 50), 4
            // at (110, 50), 6 at (60, 80) and the centre at (60, 50).
            if (!bIsNull)
            {
                m_aEditMarks[0].pt = new System.Windows.Point(pt1.X, pt1.Y);
                m_aEditMarks[1].pt = new System.Windows.Point(pt1.X + fWidthX * fAbsWidthX / 2, pt1.Y);
                m_aEditMarks[2].pt = new System.Windows.Point(pt2.X, pt1.Y);
                m_aEditMarks[3].pt = new System.Windows.Point(pt1.X, pt1.Y + fWidthY * fAbsWidthY / 2);
                m_aEditMarks[4].pt = new System.Windows.Point(pt2.X, pt1.Y + fWidthY * fAbsWidthY / 2);
                m_aEditMarks[5].pt = new System.Windows.Point(pt1.X, pt2.Y);
                m_aEditMarks[6].pt = new System.Windows.Point(pt1.X + fWidthX * fAbsWidthX / 2, pt2.Y);
                m_aEditMarks[7].pt = new System.Windows.Point(pt2.X, pt2.Y);
                m_aEditMarks[8].pt = new System.Windows.Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
            }
            else
            {
                // A degenerate rectangle collapses all handles onto pt1.
                for (int i = 0; i < m_nEditMarkCount; i++)
                    m_aEditMarks[i].pt = pt1;
            }

            // Both callers in this class pass false and set the state themselves.
            if (bAutoUpdateState)
            {
                if (!m_bClippingZero)
                    UpdateState(editStates.stRectangleReady);
                else
                    UpdateState(editStates.stNothing);
            }
        }

        /// <summary>Begins the edit mark.</summary>
        private void BeginEditMark()
        {
            // Runs when a drag starts, through UpdateState; the move and scale steps in
            // UpdateEditMark compute from this snapshot.
            for (int i = 0; i < m_aEditMarks.GetLength(0); i++)
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;

            // Requires a hovered handle; OnLeftMouseDown enters an edit state only when
            // m_nMouseItem is 0 or more.
            m_nEditMode = m_aEditMarks[m_nMouseItem].m_EditMode;
        }

        /// <summary>Updates the edit mark.</summary>
        private void UpdateEditMark()
        {
            // The base handle is read from the current handles; during a resize it stays at its
            // snapshot position, so it acts as the fixed point.
            var pt = m_aEditMarks[m_aEditMarks[m_nMouseItem].m_nBasePt].pt;
            if (m_nEditMode == editModes.em_Move)
                MoveEditMark(m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            else
                ScaleEditMark(pt, m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
        }

        /// <summary>Ends the edit mark.</summary>
        private void EndEditMark()
        {
            // Clearing X of the first snapshot point tells StartAspectRatioChange that the
            // snapshot is used up.
            m_nEditMode = editModes.em_all;
            m_aLastMarkPoints[0].X = -1;

            // Stored as truncated whole percentages of the image size, e.g. X 255 on a 1000-wide
            // image becomes 25; ReloadImagePosition turns them back into pixels, so each round
            // trip can lose less than 1 % of the image size.
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_POSX, (int)(m_aEditMarks[0].pt.X / m_PictureView.getImageWidth() * 100));
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_POSY, (int)(m_aEditMarks[0].pt.Y / m_PictureView.getImageHeight() * 100));
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_SCALEX, (int)((m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X) / m_PictureView.getImageWidth() * 100));
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_SCALEY, (int)((m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y) / m_PictureView.getImageHeight() * 100));
        }

        /// <summary>Bes the sure point in picture rect.</summary>
        /// <param name="point">The point.</param>
        private void BeShurePointInPictureRect(ref System.Windows.Point point)
        {
            // Clamps into [0, width] x [0, height], with the far edges included.
            if (point.X < 0) point.X = 0;
            if (point.Y < 0) point.Y = 0;

            if (point.X > m_PictureView.getImageWidth()) point.X = m_PictureView.getImageWidth();
            if (point.Y > m_PictureView.getImageHeight()) point.Y = m_PictureView.getImageHeight();
        }

        /// <summary>Gets the item at cursor.</summary>
        /// <param name="pt">The pt.</param>
        /// <returns>System.Int32.</returns>
        private int GetItemAtCursor(ref System.Windows.Point pt)
        {
            // Border handles are hit within a box of 8 units times the scale factor on each side;
            // they are tested in index order, so the first match wins.
            System.Windows.Point delta = new System.Windows.Point(8 * m_PictureView.getScaleFactor(), 8 * m_PictureView.getScaleFactor());

            for (int i = 0; i < (m_nEditMarkCount - 1); i++)
            {
                if ((m_nAspectRatioMode != aspectRatio.ar_none) && (m_aEditMarks[i].m_bOnlyForFreeEdit))
                    continue;

                if ((Math.Abs(pt.X - m_aEditMarks[i].pt.X) < delta.X) &&
                    (Math.Abs(pt.Y - m_aEditMarks[i].pt.Y) < delta.Y))
                    return i;
            }

            // The centre handle gets a larger box of 25 units times the scale factor but is tested
            // only after all border handles, so on a small rectangle the corners and edges take
            // precedence.
            delta = new System.Windows.Point(25 * m_PictureView.getScaleFactor(), 25 * m_PictureView.getScaleFactor());

            if ((Math.Abs(pt.X - m_aEditMarks[(m_nEditMarkCount - 1)].pt.X) < delta.X) &&
                (Math.Abs(pt.Y - m_aEditMarks[(m_nEditMarkCount - 1)].pt.Y) < delta.Y))
                return (m_nEditMarkCount - 1);

            // No handle is under the cursor.
            return -1;
        }

        /// <summary>Updates the state of the mouse item.</summary>
        /// <param name="nId">The n identifier.</param>
        private void UpdateMouseItem(int nId)
        {
            // Only stores the index; the callers do the repainting.
            if (m_nMouseItem == nId)
                return;

            m_nMouseItem = nId;
        }

        /// <summary>Updates the state.</summary>
        /// <param name="newState">The new state.</param>
        private void UpdateState(editStates newState)
        {
            // Entering an edit state snapshots the handles, and the ready and nothing states clear
            // the mouse points and hover; nothing also marks the rectangle as not placed by
            // setting handle 0's X to -1, which UpdatePts then treats as starting at the origin.
            m_ActualState = newState;

            switch (m_ActualState)
            {
                case editStates.stCorrectRectangle:
                case editStates.stMoveRectangle:
                    BeginEditMark();
                    break;
                case editStates.stRectangleReady:
                    m_MouseDownPoint = new System.Windows.Point(-1, -1);
                    m_MouseMovePoint = new System.Windows.Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;
                case editStates.stNothing:
                    m_aEditMarks[0].pt.X = -1;
                    m_MouseDownPoint = new System.Windows.Point(-1, -1);
                    m_MouseMovePoint = new System.Windows.Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;
            }
        }

        /// <summary>Starts the aspect ratio change.</summary>
        private void StartAspectRatioChange()
        {
            // X below 0 on the first snapshot point means no snapshot is pending, so one is taken;
            // otherwise the rectangle is restored from it. A taken snapshot has a non-negative X,
            // so the next toggle restores it unless a drag or an arrow-key move replaced or reset
            // it first.
            if (m_aLastMarkPoints[0].X < 0)
            {
                for (int i = 0; i < m_aEditMarks.GetLength(0); i++)
                    m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            }
            else
            {
                for (int i = 0; i < m_aEditMarks.GetLength(0); i++)
                    m_aEditMarks[i].pt = m_aLastMarkPoints[i];
            }
        }

        //Internal struct for edit marks
        /// <summary>Struct editMarks</summary>
        private struct editMarks
        {
            /// <summary>The m n base pt.</summary>
            public int m_nBasePt;
            /// <summary>The cursor.</summary>
            public int cursor;
            /// <summary>The m b only for free edit.</summary>
            public bool m_bOnlyForFreeEdit;

            /// <summary>The PT.</summary>
            public System.Windows.Point pt;

            /// <summary>The m edit mode.</summary>
            public editModes m_EditMode;
            /// <summary>The m scale direction.</summary>
            public Vector m_scaleDirection;
            /// <summary>Initializes a new instance of the <see cref="editMarks" /> struct.</summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <param name="nCursor">The n cursor.</param>
            /// <param name="bOnlyForFreeEdit">if set to <c>true</c> [b only for free edit].</param>
            /// <param name="nEditMode">The n edit mode.</param>
            /// <param name="nBasePt">The n base pt.</param>
            /// <param name="scaleDirection">The scale direction.</param>
            public editMarks(double x, double y, int nCursor, bool bOnlyForFreeEdit, editModes nEditMode, int nBasePt, Vector scaleDirection)
            {
                // Every entry in the Init table starts at (-1, -1), meaning the handle is not yet
                // placed.
                pt = new System.Windows.Point(x, y);
                cursor = nCursor;
                m_bOnlyForFreeEdit = bOnlyForFreeEdit;
                m_EditMode = nEditMode;
                // m_nBasePt is an index into m_aEditMarks that names the handle that stays fixed
                // while this one is dragged.
                m_nBasePt = nBasePt;
                m_scaleDirection = scaleDirection;
            }
        }

        /// <summary>Enum aspectRatio</summary>
        private enum aspectRatio
        {
            /// <summary>The ar none</summary>
            ar_none = 0,
            /// <summary>The ar image</summary>
            ar_image = 1
        }
        /// <summary>Enum editModes</summary>
        private enum editModes
        {
            /// <summary>The em all</summary>
            em_all = 0,
            /// <summary>The em left right</summary>
            em_LeftRight = 1,
            /// <summary>The em up down</summary>
            em_UpDown = 2,
            /// <summary>The em move</summary>
            em_Move = 3,
        }

        //States for edit process
        /// <summary>Enum editStates</summary>
        private enum editStates
        {
            /// <summary>The st nothing</summary>
            stNothing = 0,
            /// <summary>The st rectangle ready</summary>
            stRectangleReady = 1,
            /// <summary>The st correct rectangle</summary>
            stCorrectRectangle = 2,
            /// <summary>The st move rectangle</summary>
            stMoveRectangle = 3
        }
    }
}
