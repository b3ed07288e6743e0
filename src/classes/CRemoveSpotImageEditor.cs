/*
 * Removes spots with a circle tool run by the image processor. Each left click applies the tool at
 * the mouse point with the current radius, records an undo step, and copies the processor's result
 * into a bitmap that replaces the picture when rendering. A white circle follows the mouse to show
 * the brush size. Init must run before any click because it sets the panel and reads the scale
 * factor from the processor. EndInit ends the tool session, and Undo rolls back the last recorded
 * step.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.Interop.classes;
using Photooptimizer.ToolMenuPanels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Photooptimizer.classes
{
    public class CRemoveSpotImageEditor : CBaseImageEditor,
        IOutputEventListener, ILiveCircleToolActionHandler
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Tool ids passed to the processor. Steps and undo use RemoveSpotToolId, while the undo
        /// count is read under BeforeRemoveSpotToolId.
        /// </summary>
        private const ulong RemoveSpotToolId = 1152922604118478866ul;
        private const ulong BeforeRemoveSpotToolId = 1152922604118478864ul;
        private CircleActionPanel m_RemoveSpotPanel;

        private WriteableBitmap m_BGImage;

        private Point m_MousePoint;
        /// <summary>
        /// m_fRadius is multiplied by the processor's scale factor both when the tool is applied
        /// and when the cursor is drawn; for example, a radius of 8 with a factor of 1.5 gives 12.
        /// </summary>
        private double m_fScaleFactor = 1;
        private double m_fRadius = 8;

        public CRemoveSpotImageEditor(IPictureView pictureView, IInputElement inputElement)
            :base(pictureView, inputElement)
        {
            m_BGImage = null;
            m_fScaleFactor = 1;
            m_MousePoint = new Point(-1.0, -1.0);
        }

        ~CRemoveSpotImageEditor()
        {
        }

        public void Init(CircleActionPanel RemoveSpotPanel)
        {
            m_RemoveSpotPanel = RemoveSpotPanel;
            m_PictureView.ImageProcessorObject().CircleTool_Init(RemoveSpotToolId);
            // A factor of zero or less is logged but still used.
            m_fScaleFactor = m_PictureView.ImageProcessorObject().CircleTool_GetScaleFactor(RemoveSpotToolId);
            if (m_fScaleFactor <= 0)
                log.Error("got wrong scale factor ");
        }

        public void Reset()
        { }

        /// <summary>
        /// Passes the inverse of bBreak when ending the tool session; failures are logged, not
        /// thrown.
        /// </summary>
        public void EndInit(bool bBreak)
        {
            try
            {
                if (m_PictureView == null)
                    return;
                if (m_PictureView.ImageProcessorObject() != null)
                {
                    m_PictureView.ImageProcessorObject().CircleTool_EndInit(RemoveSpotToolId, !bBreak);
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

        public void ExecuteShortCut(string sCommand)
        {
            if (sCommand == null)
                return;
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDRemoveSpot);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies the tool at the click point, marks the result as an undoable step, then
        /// refreshes the bitmap and lets the panel update its controls.
        /// </summary>
        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point ptMouse = e.GetPosition(m_InputElement);
            m_PictureView.ImageProcessorObject().CircleTool_DoCircleFunction(RemoveSpotToolId, 0, ptMouse.X, ptMouse.Y, m_fRadius*m_fScaleFactor);
            m_PictureView.ImageProcessorObject().CircleTool_MarkActualStep(RemoveSpotToolId);
            HandleUpdateImage(true);
            m_RemoveSpotPanel.UpdateControls();
        }

        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_MousePoint = e.GetPosition(m_InputElement);
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Radii below 2 are raised to 2, so 1.2 becomes 2; the return value is always 0.
        /// </summary>
        public int UpdateRadius(double fRadius)
        {
            m_fRadius = Math.Max(fRadius, 2);
            m_PictureView.doInvalidateVisual();
            return 0;
        }

        /// <summary>
        /// Rolls back the last marked step in the processor, then reloads the image and the panel
        /// state.
        /// </summary>
        public void Undo()
        {
            m_PictureView.ImageProcessorObject().CircleTool_UndoLastStep(RemoveSpotToolId);
            HandleUpdateImage(true);
            m_RemoveSpotPanel.UpdateControls();
        }

        public int GetUndoCount()
        {
           return m_PictureView.ImageProcessorObject().CircleTool_GetMarkerCount(BeforeRemoveSpotToolId);
        }

        /// <summary>
        /// Creates the bitmap once, at the image size rounded to the nearest pixel. Then, when
        /// asked or when the bitmap was just created, the processor writes straight into its back
        /// buffer. Lock must surround the write, and a dirty rectangle covering the whole image
        /// tells WPF to show the new pixels.
        /// </summary>
        private void HandleUpdateImage(bool bGetNewImage)
        {
            bool bUpdate = (bGetNewImage || m_BGImage == null);
            if (m_BGImage == null)
                m_BGImage = new WriteableBitmap((int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5), 96, 96, PixelFormats.Bgra32, null);

            if (bUpdate)
            {
                m_BGImage.Lock();
                // The buffer size is stride times height in bytes; for example, Bgra32 at 100
                // pixels wide has a stride of 400, so 100 rows give 40000.
                int buffersize = m_BGImage.BackBufferStride * m_BGImage.PixelHeight;
                m_PictureView.ImageProcessorObject().PutImageInBuffer(Globals.PictureIdRemoveSpot, m_BGImage.BackBuffer, buffersize, (int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5));
                m_BGImage.AddDirtyRect(new Int32Rect(0, 0, (int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5)));
                m_BGImage.Unlock();
            }
            m_PictureView.doInvalidateVisual();
        }

        // DrawContext
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            // Until the first click the bitmap is null, and the view's own image is drawn instead.
            if (m_BGImage != null)
                dc.DrawImage(m_BGImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
            else
            {
                ImageSource MainImage = m_PictureView.Image();
                if (MainImage != null)
                    dc.DrawImage(MainImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
            }

            // The brush cursor uses the same scaled radius as the tool; before the first move, the
            // mouse point is (-1, -1).
            SolidColorBrush backGround = new SolidColorBrush(Colors.Transparent);
            dc.DrawEllipse(backGround, new Pen(Brushes.White, 1), m_MousePoint, m_fRadius*m_fScaleFactor, m_fRadius*m_fScaleFactor);
        }
    }
}
