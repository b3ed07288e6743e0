/*
 * Lets the user fix red eyes in two steps. First, a dragged rectangle is scanned by the image
 * processor on a background worker. Then the user adds, selects and removes circles over single
 * eyes. Mouse handlers move the editor through toolStates, and OnRender draws the processor's
 * red-eye preview, the circle list and the live drag shape from the same fields. Circles live in
 * m_aRedEyes, and their list index is shared by hover, selection, keyboard stepping, the panel's
 * remove button and the processor's removal call. Init must run before use because it attaches the
 * panel and calls the processor's RedEyeInit; EndInit closes the session with RedEyeEndInit.
 */
using Common;
using Photooptimizer.Interop.classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Photooptimizer.ToolMenuPanels;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;

namespace Photooptimizer.classes
{
    /// <summary>
    /// Each edit is applied by the image processor behind m_PictureView; this class only tracks the
    /// geometry, the tool state and the circles drawn on top.
    /// </summary>
    public class CRedEyeImageEditor : CBaseImageEditor,
        IOutputEventListener
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private RedEyePanel m_RedEyePanel;
        /// <summary>
        /// One circle over an eye. When m_bIsUsed is false the circle is hidden from drawing,
        /// hit-testing and navigation. Entries are flagged rather than removed, so list indices
        /// stay stable until the list is cleared.
        /// </summary>
        private struct CircleInfo
        {
            public CircleInfo(int nId, double MidPtX, double MidPtY, double fRadius, bool bAutoDetected, bool bIsUsed)
            {
                m_Pt = new Point(MidPtX, MidPtY);
                m_fRadius = fRadius;
                m_bAutoDetected = bAutoDetected;
                m_nId = nId;
                m_bIsUsed = bIsUsed;
            }
            public Point m_Pt;
            public double m_fRadius;
            public bool m_bAutoDetected;
            public int m_nId;
            public bool m_bIsUsed;
        };

        /// <summary>
        /// Tool modes: dragging a scan rectangle, the two possible scan results, and dragging
        /// circles. The next click after either scan result switches to circle mode.
        /// </summary>
        private enum toolStates
        {
            stBeginRectangle,
            stAutoDetectFound,
            stAutoDetectNothing,
            stBeginCircle,
        };

        private toolStates m_ActualState;

        /// <summary>
        /// An X of -1 means no drag is in progress; OnRender draws the drag preview only when the
        /// press point's X is not negative.
        /// </summary>
        private Point m_MouseDownPoint, m_MouseMovePoint;

        /// <summary>
        /// Scan rectangle in whole image pixels, inclusive at both ends, with start never greater
        /// than end. An m_nStartX of -1 means no rectangle is set, and the background then covers
        /// the whole image.
        /// </summary>
        private int m_nStartX, m_nStartY, m_nEndX, m_nEndY;

        /// <summary>
        /// True between a press on the picture and its release; while it is set, mouse moves update
        /// the drag end instead of hit-testing circles.
        /// </summary>
        private bool m_bInDoDrawGeometry;

        /// <summary>
        /// Indices into m_aRedEyes, with -1 for none. Hover follows the mouse; the selection only
        /// takes the hovered value in OnHandleChangeSelection.
        /// </summary>
        private int m_nSelectedIndex;
        private int m_nHoveredIndex;
        private List<CircleInfo> m_aRedEyes = new List<CircleInfo>();

        /// <summary>
        /// Red-eye preview from the processor, sized to the scan rectangle once one exists,
        /// otherwise to the whole image.
        /// </summary>
        private BitmapSource m_BackgroundImage;

        /// <summary>
        /// Copy of the clamped scan rectangle, handed to the background worker as its argument.
        /// </summary>
        private struct SearchPointInfo
        {
            public int m_nSStartX;
            public int m_nSEndX;
            public int m_nSStartY;
            public int m_nSEndY;
        };

        /// <summary>
        /// Starts with no rectangle, no circles and nothing hovered or selected; the panel is
        /// attached later by Init.
        /// </summary>
        public CRedEyeImageEditor(IPictureView pictureView, IInputElement inputElement)
            :base(pictureView, inputElement)
        {
            m_BackgroundImage = null;
            m_RedEyePanel = null;
            m_bInDoDrawGeometry = false;
            m_aRedEyes.Clear();
            m_MouseDownPoint.X = -1; m_MouseMovePoint.X = -1;
            m_nStartX = m_nStartY=m_nEndX=m_nEndY =-1;

            m_nSelectedIndex = -1;
            m_nHoveredIndex = -1;
        }

        ~CRedEyeImageEditor()
        {
        }

        /// <summary>
        /// Returns to the no-rectangle state and rebuilds the background at full image size; the
        /// tool state and the panel are left as they are.
        /// </summary>
        public void Reset()
        {
            m_bInDoDrawGeometry = false;
            m_aRedEyes.Clear();
            m_MouseDownPoint.X = -1; m_MouseMovePoint.X = -1;
            m_nStartX = m_nStartY = m_nEndX = m_nEndY = -1;

            m_nSelectedIndex = -1;
            m_nHoveredIndex = -1;

            UpdateImages();
        }

        /// <summary>
        /// Ends the processor's red-eye session, passing the inverse of bBreak. A missing processor
        /// is logged, and exceptions are logged rather than thrown.
        /// </summary>
        public void EndInit(bool bBreak)
        {
            try
            {
                if (m_PictureView == null)
                    return;
                if (m_PictureView.ImageProcessorObject() != null)
                {
                    m_PictureView.ImageProcessorObject().RedEyeEndInit(!bBreak);
                }
                else
                {
                    log.Info("m_PictureView.ImageProcessorObject() == null");
                }
            }
            catch (Exception Ex)
            {
                log.Exception(Ex);
            }
        }

        /// <summary>
        /// Finds the next used circle after nId, wrapping around. The loop visits each index once,
        /// ending on nId itself, and returns -1 if no entry is used. For example, with 3 entries
        /// and nId 2, (2 + 1) % 3 gives 0; with nId -1 the first candidate is 0.
        /// </summary>
        private int GetValidNextIndex(int nId)
        {
            int nIndex = -1;
            for (int i = 1; i <= m_aRedEyes.Count; i++)
            {
                nIndex = ((nId + i) % m_aRedEyes.Count);
                if (m_aRedEyes[nIndex].m_bIsUsed)
                    break;
                else
                    nIndex = -1;
            }
            return nIndex;
        }

        private int GetValidPrevIndex(int nId)
        {
            int nIndex = -1;
            for (int i = 1; i <= m_aRedEyes.Count; i++)
            {
                // Adding Count before the second modulo keeps the result non-negative, because C#
                // % keeps the sign of the left operand. For example, with 3 entries and nId 0: (-1
                // % 3 + 3) % 3 = (-1 + 3) % 3 = 2, the last entry.
                nIndex = ((nId - i) % m_aRedEyes.Count + m_aRedEyes.Count) % m_aRedEyes.Count;
                if (m_aRedEyes[nIndex].m_bIsUsed)
                    break;
                else
                    nIndex = -1;
            }
            return nIndex;
        }

        /// <summary>
        /// Arrow keys step through the used circles by writing the hover index and then copying it
        /// into the selection. Delete removes the selected circle and leaves the list untouched
        /// when the selection is -1. Unknown commands are ignored.
        /// </summary>
        public void ExecuteShortCut(string sCommand)
        {
            if (sCommand == null)
                return;
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDRedEye);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
                case "Right":
                    if (m_aRedEyes.Count > 0)
                    {
                        m_nHoveredIndex = GetValidNextIndex(m_nSelectedIndex);
                        OnHandleChangeSelection();
                    }
                    break;
                case "Left":
                    if (m_aRedEyes.Count > 0)
                    {
                        m_nHoveredIndex = GetValidPrevIndex(m_nSelectedIndex);
                        OnHandleChangeSelection();
                    }
                    break;
                case "Delete":
                    removeRedEyeIndex(m_nSelectedIndex);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reset does not touch the panel, so it can run before m_RedEyePanel is assigned. The
        /// remove button starts with tag -1, meaning nothing is selected.
        /// </summary>
        public void Init(RedEyePanel redEyePanel)
        {
            Reset();

            m_aRedEyes.Clear();

            m_RedEyePanel = redEyePanel;
            m_RedEyePanel.SetRemoveButtonTag(-1);
            m_RedEyePanel.SetText(Ash_Lang2.Interop.Lang._("Photooptimizer.CRedEyeImageEditor.Description", "First, drag a selection rectangle around the red eyes. Then, drag to create a circular selection around each eye."));
            setState(toolStates.stBeginRectangle);
            // The processor's red-eye session is started before the background image is built from
            // it.
            m_PictureView.ImageProcessorObject().RedEyeInit();
            UpdateImages();
            m_nSelectedIndex = -1;
            m_nHoveredIndex = -1;
        }

        /// <summary>
        /// Every state change redraws, because OnRender chooses the drag preview by state.
        /// </summary>
        private void setState(toolStates newState)
        {
            m_ActualState = newState;
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Builds the preview from the processor. For example, a rectangle from X 10 to 59 gives a
        /// width of 59 - 10 + 1 = 50, matching the inclusive rectangle OnRender draws it into.
        /// Without a rectangle, the image size is rounded to the nearest pixel.
        /// </summary>
        private void UpdateImages()
        {
            if (m_nStartX >= 0)
            {
                int nWidth = m_nEndX - m_nStartX + 1;
                int nHeight = m_nEndY - m_nStartY + 1;
                m_BackgroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdRedEye, nWidth, nHeight);
            }
            else
                m_BackgroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdRedEye, (int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5));
            // Enforce a run of the collector
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }


        /// <summary>
        /// Adds a circle drawn by hand. Radii under 3 pixels are dropped and return false.
        /// Otherwise true is returned even when the processor rejects the circle with a negative
        /// id, in which case nothing is added.
        /// </summary>
        private bool removeRedEyesInCircle(Point midPoint, double fRadius)
        {
            if (fRadius < 3)
                return false;

            // The center and radius are rounded to whole pixels before the processor sees them, so
            // the stored circle matches the one applied; for example, a radius of 4.5 becomes 5.
            midPoint.X = (int)(midPoint.X + 0.5);
            midPoint.Y = (int)(midPoint.Y + 0.5);

            fRadius = (int)(fRadius + 0.5);
            int nId = m_PictureView.ImageProcessorObject().RedEyeAddCircleInformation(midPoint.X, midPoint.Y, fRadius);

            if (nId >= 0)
            {
                m_aRedEyes.Add(new CircleInfo(nId, midPoint.X, midPoint.Y, fRadius, false, true));
                UpdateImages();
            }

            return true;
        }


        /// <summary>
        /// Runs on the worker thread, and skips rectangles with zero width or height. Each
        /// detection the scan reports is read back by its index. Detections the processor does not
        /// flag as circles are kept but marked unused, so they are neither drawn nor counted.
        /// </summary>
        private void findRedEyesInRectangle(int nStartX, int nStartY, int nEndX, int nEndY, bool bBigArea)
        {
            if ((nEndX - nStartX) > 0 && (nEndY - nStartY) > 0)
            {
                try
                {
                    int numCircleInformations = m_PictureView.ImageProcessorObject().RedEyeDoScan(nStartX, nStartY, nEndX, nEndY);    

                    if (numCircleInformations > 0)
                    {
                        double fMidPtX = 0;
                        double fMidPtY = 0;
                        double fRadius = 0;
                        bool bIsCircle = false;
                        List<CircleInfo> aFound = new List<CircleInfo>();
                        for (int i = 0; i < numCircleInformations; i++)
                        {
                            bool bFound = m_PictureView.ImageProcessorObject().RedEyeGetCircleInformation(i, ref fMidPtX, ref fMidPtY, ref fRadius, ref bIsCircle);
                            aFound.Add(new CircleInfo(i, fMidPtX, fMidPtY, fRadius, true, bIsCircle));
                        }
                        // The list and the preview are changed through the dispatcher because
                        // rendering and hit-testing read them on the UI thread.
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => m_aRedEyes.AddRange(aFound)));
                    }
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)UpdateImages);
                }
                catch (Exception Ex)
                {
                    log.Exception(Ex);
                }
            }
        }

        // Mouse Events
        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(m_InputElement);
            if (isPointOnPicture(pt))
            {
                //If an area was found before start rectangle and after that circle
                if (m_ActualState == toolStates.stAutoDetectFound || m_ActualState == toolStates.stAutoDetectNothing)
                {
                    setState(toolStates.stBeginCircle);
                }
                // Both modes start a drag the same way: the press point is kept and the end point
                // starts there. A click without movement therefore gives an empty shape, which is
                // later discarded as too small.
                if (m_ActualState == toolStates.stBeginRectangle)
                {
                    m_MouseDownPoint = pt;
                    m_MouseMovePoint = m_MouseDownPoint;
                    m_bInDoDrawGeometry = true;
                }
                else if (m_ActualState == toolStates.stBeginCircle)
                {
                    m_MouseDownPoint = pt;
                    m_MouseMovePoint = m_MouseDownPoint;
                    m_bInDoDrawGeometry = true;
                }
            }
            else
                base.OnLeftMouseDown(sender, e);
        }

        /// <summary>
        /// Ends a drag: a rectangle drag either starts a scan or is discarded, and a circle drag
        /// adds a circle. A release without a drag commits the hovered circle, or none, as the
        /// selection.
        /// </summary>
        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Rounds half up: 2.5 gives 3 and -0.5 gives 0.
            int roundToInt(double fValue) { return (int)Math.Floor(fValue + 0.5); }

            if (m_bInDoDrawGeometry)
            {
                if (m_ActualState == toolStates.stBeginRectangle)
                {
                    m_bInDoDrawGeometry = false;

                    m_nStartX = roundToInt(m_MouseDownPoint.X);
                    m_nStartY = roundToInt(m_MouseDownPoint.Y);
                    m_nEndX = roundToInt(m_MouseMovePoint.X);
                    m_nEndY = roundToInt(m_MouseMovePoint.Y);

                    // The drag may go in any direction, so the corners are swapped until start is
                    // not greater than end, before clamping.
                    if (m_nStartX > m_nEndX)
                    {
                        int nSwap = m_nStartX;
                        m_nStartX = m_nEndX;
                        m_nEndX = nSwap;
                    }
                    if (m_nStartY > m_nEndY)
                    {
                        int nSwap = m_nStartY;
                        m_nStartY = m_nEndY;
                        m_nEndY = nSwap;
                    }

                    // Each corner is clamped to the last pixel index; for an image 640 wide, X
                    // lands between 0 and 639.
                    m_nStartX = utils.graphics.cutIntValueToRange(m_nStartX, 0, (roundToInt(m_PictureView.getImageWidth() - 1)));
                    m_nStartY = utils.graphics.cutIntValueToRange(m_nStartY, 0, (roundToInt(m_PictureView.getImageHeight() - 1)));
                    m_nEndX = utils.graphics.cutIntValueToRange(m_nEndX, 0, (roundToInt(m_PictureView.getImageWidth() - 1)));
                    m_nEndY = utils.graphics.cutIntValueToRange(m_nEndY, 0, (roundToInt(m_PictureView.getImageHeight() - 1)));


                    {
                        bool bSmallArea = false;
                        // Rectangles of 20 pixels or less in either direction are not scanned; for
                        // example, 300 by 15 is discarded and the tool goes back to rectangle
                        // mode.
                        if (((m_nEndX - m_nStartX) <= 20) || ((m_nEndY - m_nStartY) <= 20))
                        {
                            bSmallArea = true;
                        }

                        if (!bSmallArea)
                        {
                            // Old results are cleared before a new scan fills the list on the
                            // UI thread.
                            m_aRedEyes.Clear();
                            // The view zooms to the rectangle with a factor of 0.95, and the
                            // progress dialog stays up until the worker completes.
                            m_PictureView.HandleZoomRectangle(new Point(m_nStartX, m_nStartY), new Point(m_nEndX, m_nEndY), 0.95);
                            MainWindow.Instance.ShowDialogProgress(true, true);
                            POBackgroundWorker worker = new POBackgroundWorker(false);
                            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_FindRedEyesDoWork);
                            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_FindRedEyesWorkerCompleted);
                            // The worker gets its own copy of the clamped rectangle as its
                            // argument.
                            SearchPointInfo ptInfo = new SearchPointInfo();
                            ptInfo.m_nSStartX = m_nStartX; ptInfo.m_nSEndX = m_nEndX; ptInfo.m_nSStartY = m_nStartY; ptInfo.m_nSEndY = m_nEndY;
                            worker.RunWorkerAsync(ptInfo);
                        }
                        else
                        {
                            m_MouseDownPoint.X = -1;
                            m_MouseDownPoint.Y = -1;
                            m_bInDoDrawGeometry = false;
                            m_nStartX = m_nStartY = m_nEndX = m_nEndY = -1;
                            setState(toolStates.stBeginRectangle);
                        }
                    }

                }
                else if (m_ActualState == toolStates.stBeginCircle)
                {
                    m_bInDoDrawGeometry = false;
                    // The press point is the center, and the drag length is the radius.
                    Vector vVector = m_MouseDownPoint - m_MouseMovePoint;
                    double fRadius = vVector.Length;
                    removeRedEyesInCircle(m_MouseDownPoint, fRadius);
                    // Copies the hovered index into the selection. If the mouse moved during the
                    // drag, the hover index is -1 and the selection is cleared.
                    OnHandleChangeSelection();
                    // Clears the drag preview; the state stays in circle mode for the next eye.
                    m_MouseDownPoint.X = -1;
                    setState(toolStates.stBeginCircle);
                }
            }
            else
                OnHandleChangeSelection();
        }

        private int lastUsedCircle()
        {
            int iSelIndex = -1;
            for (int i = m_aRedEyes.Count - 1; i >= 0; i--)
            {
                if (m_aRedEyes[i].m_bIsUsed)
                    return i;
            }
            return iSelIndex;
        }

        /// <summary>
        /// Runs on the background thread and only unpacks the rectangle; errors are logged.
        /// </summary>
        void worker_FindRedEyesDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                SearchPointInfo ptInfo = ((SearchPointInfo)e.Argument);
                findRedEyesInRectangle(ptInfo.m_nSStartX, ptInfo.m_nSStartY, ptInfo.m_nSEndX, ptInfo.m_nSEndY, false);
            }
            catch (Exception Ex)
            {
                log.Exception(Ex);
            }
        }

        /// <summary>
        /// Counts the circles still flagged as used; removed entries and detections that were not
        /// circles are left out.
        /// </summary>
        private int getUsedRedEyeCount()
        {
            int nCircles = 0;
            for (int i = 0; i < m_aRedEyes.Count; i++)
            {
                if (m_aRedEyes[i].m_bIsUsed)
                    nCircles++;
            }
            return nCircles;
        }

        /// <summary>
        /// Back on the UI thread after the scan: hides the progress dialog, clears the drag preview
        /// and picks the found or nothing state. Either state turns into circle mode on the next
        /// click.
        /// </summary>
        void worker_FindRedEyesWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                MainWindow.Instance.ShowDialogProgress(false, false);
                m_MouseDownPoint.X = -1;
                if (getUsedRedEyeCount() > 0)
                    setState(toolStates.stAutoDetectFound);
                else
                    setState(toolStates.stAutoDetectNothing);
            }
        }

        /// <summary>
        /// The remove button's tag carries the selected index, so the panel can pass it back to
        /// removeRedEyeIndex; -1 means there is nothing to remove.
        /// </summary>
        private void OnHandleChangeSelection()
        {
            m_nSelectedIndex = m_nHoveredIndex;
            m_RedEyePanel.SetRemoveButtonTag(m_nSelectedIndex);
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// nTag is an index into m_aRedEyes. The entry is flagged unused only after the processor
        /// accepts the removal. The struct is copied, changed and written back because list items
        /// are returned by value. On success the hover is reset, so the closing call also clears
        /// the selection.
        /// </summary>
        public void removeRedEyeIndex(int nTag)
        {
            if (nTag >= 0)
            {
                if (m_PictureView.ImageProcessorObject().RedEyeRemoveIndex(nTag) >= 0)
                {
                    CircleInfo info = m_aRedEyes[nTag];
                    info.m_bIsUsed = false;
                    m_aRedEyes[nTag] = info;
                    m_nHoveredIndex = -1;
                    UpdateImages();
                }
            }
            OnHandleChangeSelection();
        }

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Hover is recomputed on every move; during a drag it stays -1.
            int nLastHitIndex = m_nHoveredIndex;
            m_nHoveredIndex = -1;
            if (m_bInDoDrawGeometry)
            {
                m_MouseMovePoint = e.GetPosition(m_InputElement);
                m_PictureView.doInvalidateVisual();
            }
            else
            {
                Point ptMouse = e.GetPosition(m_InputElement);

                for (int i = 0; i < m_aRedEyes.Count(); i++)
                {
                    if (m_aRedEyes[i].m_bIsUsed)
                    {
                        // Hit test: the first used circle whose center is closer than its radius
                        // wins, so where circles overlap the lower index is hovered.
                        if ((ptMouse - m_aRedEyes[i].m_Pt).Length < m_aRedEyes[i].m_fRadius)
                        {
                            m_nHoveredIndex = i;
                            break;
                        }
                    }
                }
                // Redraws only when the hovered circle changes.
                if (nLastHitIndex != m_nHoveredIndex)
                {
                    m_PictureView.doInvalidateVisual();
                }
            }
        }

        // DrawContext
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            // Draws the preview over the scan rectangle when one is set, otherwise over the whole
            // image, then the circles and the drag preview on top.
            if (m_BackgroundImage != null)
            {
                if (m_nStartX >= 0)
                {
                    dc.DrawImage(m_BackgroundImage, new Rect(m_nStartX, m_nStartY, m_nEndX - m_nStartX + 1, m_nEndY - m_nStartY + 1));
                }
                else
                    dc.DrawImage(m_BackgroundImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
            }

            SolidColorBrush fillRectangle = new SolidColorBrush(Colors.White);
            SolidColorBrush hoverColor = (SolidColorBrush)MainWindow.Instance.loadResource("RedEyeHoverColor");
            SolidColorBrush selectColor = (SolidColorBrush)MainWindow.Instance.loadResource("RedEyeSelectColor");

            fillRectangle.Opacity = 0.2;

            // Each used circle gets a 20% white fill. Its outline uses the selection color, else
            // the hover color, else white, so selection wins when both apply.
            for (int i = 0; i < m_aRedEyes.Count(); i++)
            {
                if (m_aRedEyes[i].m_bIsUsed)
                {
                    if (i == m_nSelectedIndex)
                        dc.DrawEllipse(fillRectangle, new Pen(selectColor, 1), new Point(m_aRedEyes[i].m_Pt.X, m_aRedEyes[i].m_Pt.Y), m_aRedEyes[i].m_fRadius, m_aRedEyes[i].m_fRadius);
                    else
                        if (i == m_nHoveredIndex)
                        dc.DrawEllipse(fillRectangle, new Pen(hoverColor, 1), new Point(m_aRedEyes[i].m_Pt.X, m_aRedEyes[i].m_Pt.Y), m_aRedEyes[i].m_fRadius, m_aRedEyes[i].m_fRadius);
                    else
                        dc.DrawEllipse(fillRectangle, new Pen(Brushes.White, 1), new Point(m_aRedEyes[i].m_Pt.X, m_aRedEyes[i].m_Pt.Y), m_aRedEyes[i].m_fRadius, m_aRedEyes[i].m_fRadius);
                }
            }

            // The drag preview is shown only while a press point is set.
            if (m_MouseDownPoint.X >= 0)
            {
                if (m_ActualState == toolStates.stBeginRectangle)
                {
                    Rect rect = utils.graphics.correctRectangle(new Rect(m_MouseDownPoint, m_MouseMovePoint));

                    SolidColorBrush backGround = new SolidColorBrush(Colors.White);
                    backGround.Opacity = 0.3;
                    dc.DrawRoundedRectangle(backGround, new Pen(Brushes.White, 1), rect, 4, 4);
                }
                else
                    if (m_ActualState == toolStates.stBeginCircle)
                {
                    Vector vVector = m_MouseDownPoint - m_MouseMovePoint;
                    double fRadius = vVector.Length;
                    if (fRadius > 0)
                    {
                        // The preview circle is drawn at 80% of the drag length; for example, a 10
                        // pixel drag shows an 8 pixel radius. The line from the center to the
                        // mouse shows the full drag.
                        fRadius *= (0.8);

                        SolidColorBrush backGround = new SolidColorBrush(Colors.White); backGround.Opacity = 0;
                        dc.DrawEllipse(backGround, new Pen(Brushes.White, 1), m_MouseDownPoint, fRadius, fRadius);
                        dc.DrawLine(new Pen(Brushes.White, 1), m_MouseDownPoint, m_MouseMovePoint);

                    }
                }
            }
        }
    }
}
