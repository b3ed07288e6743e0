/*
 * Drives a clone-area tool on a picture: the user places a destination circle, a source circle is
 * placed for them, and either circle can then be dragged. Init must run first: it sets up the
 * image processor's circle tool, reads its scale factor, builds the pens and sets m_bInit. Until
 * then HandleUpdateSpots does nothing and OnRender draws no cursor preview. Each mouse release
 * sends the changed circle to the processor, marks a step and rebuilds m_BackgroundImage, which
 * OnRender draws under the circle outlines. EndInit closes the processor's circle tool, committing
 * unless bBreak is set.
 */
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IPL2;
using Photooptimizer.Interop;
using Photooptimizer.Interop.classes;
using Photooptimizer.ToolMenuPanels;

namespace Photooptimizer.classes
{
    public class CCloneAreaImageEditor : CBaseImageEditor, IOutputEventListener, ILiveCircleToolActionHandler
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Passed as the first argument to every CircleTool_ call on the image processor in this
        /// class.
        /// </summary>
        private const ulong CircleToolKey = 1152922604118478865ul;

        private CircleActionPanel m_CloneAreaPanel;
        private BitmapSource m_BackgroundImage;
        /// <summary>
        /// Circle radius in the tool's own units. It is multiplied by m_fScaleFactor for the
        /// processor and the drawn rings, and by the view's scale factor for mouse hit tests.
        /// </summary>
        private double m_fRadius;
        /// <summary>
        /// Always 1.2 times m_fRadius and used only for the drawn rings, e.g. radius 8 gives 9.6.
        /// </summary>
        private double m_fExtRadius;
        private double m_fScaleFactor = 1.0;
        
        private bool m_bInit;
        private bool m_bPointsInitialized;

        /// <summary>
        /// Tells which circle, if any, follows the mouse while the left button is held.
        /// </summary>
        private enum toolStates
        {
            stNone,
            stFirstPointMoving,
            stSecondPointMoving
        }

        private toolStates m_ActualState;

        private Point m_MouseDownPoint;
        private Point m_MouseMovePoint;

        /// <summary>
        /// X of -1 marks these points as unset, but the code checks m_bPointsInitialized rather
        /// than these values.
        /// </summary>
        private Point m_DstPoint;
        private Point m_SrcPoint;
        private bool m_bNearFirstPoint;
        private bool m_bNearSecondPoint;
        /// <summary>
        /// Init fills this with four drawings in a fixed order: destination, destination hover,
        /// source, source hover.
        /// </summary>
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();

        /// <summary>
        /// Init appends three pens (white solid, black dashed, black solid) and one transparent
        /// brush. OnRender reads them by index.
        /// </summary>
        List<Pen> m_Pens = new List<Pen>();
        List<Brush> m_Brushes = new List<Brush>();

        /// <summary>
        /// Sets defaults only; the processor's circle tool is not touched until Init.
        /// </summary>
        public CCloneAreaImageEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_BackgroundImage = null;
            m_fRadius = 8.0;
            m_fExtRadius = m_fRadius * 1.2;
            m_bInit = false;

            m_DstPoint.X = -1;
            m_SrcPoint.X = -1;
            m_bNearFirstPoint = false;
            m_bNearSecondPoint = false;

            m_ActualState = toolStates.stNone;
            m_bPointsInitialized = false;
        }

        ~CCloneAreaImageEditor()
        {
        }

        public void Init(CircleActionPanel CloneAreaPanel)
        {
            m_CloneAreaPanel = CloneAreaPanel;
            
            // Radius returns to 8 on every Init, whatever UpdateRadius set earlier.
            m_fRadius = 8.0;
            m_fExtRadius = m_fRadius * 1.2;

            m_bNearFirstPoint = false;
            m_bNearSecondPoint = false;

            m_MouseMarkers.Clear();
            m_MouseMarkers.Add(MainWindow.Instance.loadResource("cloneAreaDestMouseMarker") as ImageDrawing);
            m_MouseMarkers.Add(MainWindow.Instance.loadResource("cloneAreaDestMouseMarkerHover") as ImageDrawing);
            m_MouseMarkers.Add(MainWindow.Instance.loadResource("cloneAreaSrcMouseMarker") as ImageDrawing);
            m_MouseMarkers.Add(MainWindow.Instance.loadResource("cloneAreaSrcMouseMarkerHover") as ImageDrawing);

            m_MouseDownPoint.X = -1;
            m_MouseMovePoint.X = -1;

            m_DstPoint.X = -1;
            m_SrcPoint.X = -1;

            m_bPointsInitialized = false;

            m_ActualState = toolStates.stNone;

            m_PictureView.ImageProcessorObject().CircleTool_Init(CircleToolKey);
            // A factor of zero or below is only logged and is still used, so the circles would be
            // sent and drawn with that radius.
            m_fScaleFactor = m_PictureView.ImageProcessorObject().CircleTool_GetScaleFactor(CircleToolKey);
            if (m_fScaleFactor <= 0.0)
                log.Error("got wrong scale factor ");

            Pen pen0 = new Pen(Brushes.White, 1);
            Pen pen1 = new Pen(Brushes.Black, 1);
            pen1.DashCap = PenLineCap.Square;
            pen1.DashStyle = new DashStyle(new double[] { 10, 10 }, 0);
            Pen pen2 = new Pen(Brushes.Black, 1);
            m_Pens.Add(pen0);
            m_Pens.Add(pen1);
            m_Pens.Add(pen2);

            m_Brushes.Add(new SolidColorBrush(Colors.Transparent));

            // Set last, so HandleUpdateSpots stays a no-op until the processor and pens are ready.
            m_bInit = true;
        }

        public void Reset()
        {
        }

        public void EndInit(bool bBreak)
        {
            // Exceptions from the processor are logged and swallowed, so closing the tool never
            // throws to the caller.
            try
            {
                if (m_PictureView == null)
                    return;

                // The flag is inverted: bBreak true passes false to CircleTool_EndInit.
                if (m_PictureView.ImageProcessorObject() != null)
                    m_PictureView.ImageProcessorObject().CircleTool_EndInit(CircleToolKey, !bBreak);
                else
                    log.Info("m_PictureView.ImageProcessorObject() == null");
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        public void ExecuteShortCut(string sCommand)
        {
            // Only F1 and F5 have an effect; every other shortcut is accepted and ignored.
            switch (sCommand)
            {
                case Shortcuts.SHRTCT_A:
                case Shortcuts.SHRTCT_Plus:
                    break;

                case Shortcuts.SHRTCT_S:
                case Shortcuts.SHRTCT_Minus:
                    break;

                case Shortcuts.SHRTCT_F1:
                    {
                        MainWindow.Instance.ShowHelp(Globals.HelpIDCloneArea);
                    }
                    break;

                case Shortcuts.SHRTCT_F5:
                    {
                        MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    }
                    break;

                case Shortcuts.SHRTCT_OpenFile:
                    {
                    }
                    break;
                
                default:
                    break;
            }
        }

        private void CalcInitialSrcPoint()
        {
            // Keeps Y and picks an X by which third or half of the width the destination is in.
            // With width 900: X 200 gives 700, X 400 gives 400+(900-400)/2 = 650, X 500 gives 250,
            // X 800 gives 100.
            m_SrcPoint.Y = m_DstPoint.Y;
            if (m_DstPoint.X < m_PictureView.getImageWidth() / 3)
                m_SrcPoint.X = m_PictureView.getImageWidth() - m_DstPoint.X;
            else if (m_DstPoint.X < m_PictureView.getImageWidth() / 2)
                m_SrcPoint.X = m_DstPoint.X + (m_PictureView.getImageWidth() - m_DstPoint.X) / 2;
            else if (m_DstPoint.X < m_PictureView.getImageWidth() * 2 / 3)
                m_SrcPoint.X = m_DstPoint.X / 2;
            else
                m_SrcPoint.X = m_PictureView.getImageWidth() - m_DstPoint.X;

            m_bPointsInitialized = true;
        }

        //
        // Mouse handling relevant for control of moving control points...
        //
        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The hit radius is in screen units (m_fRadius times the view scale). The destination
            // is tested first, so where the circles overlap the destination is grabbed. A press
            // off the picture goes to the base editor.
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            if (isPointOnPicture(m_MouseDownPoint))
            {
                if (m_bPointsInitialized)
                {
                    if (Geometric.PointIsNear(m_MouseDownPoint, m_DstPoint, m_fRadius * m_PictureView.getScaleFactor()))
                        m_ActualState = toolStates.stFirstPointMoving;
                    else if (Geometric.PointIsNear(m_MouseDownPoint, m_SrcPoint, m_fRadius * m_PictureView.getScaleFactor()))
                        m_ActualState = toolStates.stSecondPointMoving;
                }
            }
            else
                base.OnLeftMouseDown(sender, e);

            m_PictureView.doInvalidateVisual();
        }

        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            Point MouseUpPoint = e.GetPosition(m_InputElement);

            // The first release on the picture places the destination, derives the source and
            // sends both. The state is then left at stFirstPointMoving, so the next release places
            // the destination again where it lands.
            if (!m_bPointsInitialized && isPointOnPicture(MouseUpPoint))
            {
                m_DstPoint = MouseUpPoint;
                CalcInitialSrcPoint();
                HandleUpdateSpots(true, true, false);
                m_ActualState = toolStates.stFirstPointMoving;
            }
            else
            {
                // Only one of these branches can run, because each resets the state to stNone.
                // Only the moved circle is resent; the visual is invalidated at the end of the
                // method instead of inside HandleUpdateSpots.
                if (m_ActualState == toolStates.stFirstPointMoving)
                {
                    m_DstPoint = MouseUpPoint;
                    HandleUpdateSpots(false, true, false);
                    m_ActualState = toolStates.stNone;
                }

                if (m_ActualState == toolStates.stSecondPointMoving)
                {
                    m_SrcPoint = MouseUpPoint;
                    HandleUpdateSpots(true, false, false);
                    m_ActualState = toolStates.stNone;
                }
            }

            m_PictureView.doInvalidateVisual();
        }

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_MouseMovePoint = e.GetPosition(m_InputElement);

            // Dragging only moves the point locally. The processor hears of the change on
            // mouse-up, so the preview image lags until release.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (m_ActualState == toolStates.stFirstPointMoving)
                    m_DstPoint = m_MouseMovePoint;
                else if (m_ActualState == toolStates.stSecondPointMoving)
                    m_SrcPoint = m_MouseMovePoint;
            }
            else
            {
                // With no button held, the hover flags and a move cursor show when the pointer is
                // within the scaled radius of either circle.
                double scaleFactor = m_PictureView.getScaleFactor();
                m_bNearFirstPoint = Geometric.PointIsNear(m_MouseMovePoint, m_DstPoint, m_fRadius * scaleFactor);
                m_bNearSecondPoint = Geometric.PointIsNear(m_MouseMovePoint, m_SrcPoint, m_fRadius * scaleFactor);

                ((FrameworkElement)m_PictureView).Cursor = m_bNearFirstPoint || m_bNearSecondPoint ? Cursors.SizeAll : Cursors.Arrow;
            }

            m_PictureView.doInvalidateVisual();
        }

        public int UpdateRadius(double fRadius)
        {
            // The radius is clamped to at least 2, e.g. 1.5 becomes 2 with an outer radius of 2.4.
            // Both circles are resent and the view is repainted. The return value is always 0.
            m_fRadius = Math.Max(fRadius, 2.0);
            m_fExtRadius = m_fRadius * 1.2;
            HandleUpdateSpots(true, true, true);

            return 0;
        }

        public void Undo()
        {
        }
        public int GetUndoCount()
        {
            return 0;
        }

        private void HandleUpdateSpots(bool bSourcePoint, bool bDestPoint, bool bUpdateVisual)
        {
            if (!m_bInit)
                return;

            bool bSomethingChanged = false;

            // Both sends need points placed, so calls before the first click change nothing and
            // leave the preview as it was.
            if (bDestPoint && m_bPointsInitialized)
            {
                m_PictureView.ImageProcessorObject().CircleTool_DoCircleFunction(CircleToolKey, (int)CircleToolFunctions.CircleToolFunction_Dest, m_DstPoint.X, m_DstPoint.Y, m_fRadius * m_fScaleFactor);
                bSomethingChanged = true;
            }
            if (bSourcePoint && m_bPointsInitialized)
            {
                m_PictureView.ImageProcessorObject().CircleTool_DoCircleFunction(CircleToolKey, (int)CircleToolFunctions.CircleToolFunction_Src, m_SrcPoint.X, m_SrcPoint.Y, m_fRadius * m_fScaleFactor);
                bSomethingChanged = true;
            }

            if (bSomethingChanged)
            {
                // Runs once per call after any send, then rebuilds the preview at the image size
                // rounded to the nearest pixel, e.g. 799.6 becomes 800.
                m_PictureView.ImageProcessorObject().CircleTool_MarkActualStep(CircleToolKey);
                m_BackgroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), (int)PreviewType.PreviewType_LiveCircleAndClone, (int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5));
                // A full blocking collection and finalizer wait runs after each rebuild, so its
                // cost falls on every mouse-up and radius change.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (bUpdateVisual)
                    m_PictureView.doInvalidateVisual();
            }
        }

        public void OnRender(DrawingContext dc, Size renderSize)
        {
            // The processor preview is preferred. The view's own image is drawn only until the
            // first spot update creates one.
            if (m_BackgroundImage != null)
                dc.DrawImage(m_BackgroundImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
            else
            {
                ImageSource imgSrc = m_PictureView.Image();
                if (imgSrc != null)
                    dc.DrawImage(imgSrc, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
            }

            if (m_bPointsInitialized)
            {
                // Each ring is drawn twice on the same ellipse, solid white and then black dashed
                // over it, giving alternating black and white dashes.
                dc.DrawEllipse(m_Brushes[0], m_Pens[0], m_DstPoint, m_fExtRadius * m_fScaleFactor, m_fExtRadius * m_fScaleFactor);
                dc.DrawEllipse(m_Brushes[0], m_Pens[1], m_DstPoint, m_fExtRadius * m_fScaleFactor, m_fExtRadius * m_fScaleFactor);

                dc.DrawEllipse(m_Brushes[0], m_Pens[0], m_SrcPoint, m_fExtRadius * m_fScaleFactor, m_fExtRadius * m_fScaleFactor);
                dc.DrawEllipse(m_Brushes[0], m_Pens[1], m_SrcPoint, m_fExtRadius * m_fScaleFactor, m_fExtRadius * m_fScaleFactor);
            }
            else
            {
                // Before any point is placed, a circle with a crosshair follows the mouse. The
                // crosshair arms reach 1.2 times the ring radius, e.g. 9.6 × 1.2 = 11.52 with
                // scale 1.
                if (m_bInit)
                {
                    if (isPointOnPicture(m_MouseMovePoint))
                    {
                        dc.DrawEllipse(m_Brushes[0], m_Pens[2], m_MouseMovePoint, m_fExtRadius * m_fScaleFactor, m_fExtRadius * m_fScaleFactor);
                        dc.DrawLine(m_Pens[2], new Point(m_MouseMovePoint.X, m_MouseMovePoint.Y - m_fExtRadius * m_fScaleFactor * 1.2),
                            new Point(m_MouseMovePoint.X, m_MouseMovePoint.Y + m_fExtRadius * m_fScaleFactor * 1.2));
                        dc.DrawLine(m_Pens[2], new Point(m_MouseMovePoint.X - m_fExtRadius * m_fScaleFactor * 1.2, m_MouseMovePoint.Y),
                            new Point(m_MouseMovePoint.X + m_fExtRadius * m_fScaleFactor * 1.2, m_MouseMovePoint.Y));
                    }
                }
            }
        }
    }
}
