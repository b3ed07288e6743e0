/*
 * Interactive circle tool for the bleaching_tooth command. Init prepares the native circle tool
 * and reads its scale factor; while the left button is held, each mouse move applies the tool at
 * the cursor, and releasing the button on the picture applies it once more and marks an undo step.
 * HandleUpdateImage copies the processed image from the native side into a bitmap that OnRender
 * draws, with a white circle outline at the cursor showing the tool's radius. EndInit finishes the
 * tool, and the panel passed to Init is refreshed after each step.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Peru;
using Photooptimizer.Interop.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Photooptimizer.ToolMenuPanels;

namespace Photooptimizer.classes
{
    public class CBleachingImageEditor : CBaseImageEditor, IOutputEventListener, ILiveCircleToolActionHandler
    {
        public CBleachingImageEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_BGImage = null;
            // Base radius; every use multiplies it by m_fScaleFactor, so radius 8 with scale 0.5
            // gives 4 for both the tool and the drawn circle.
            m_fRadius = 8;
            m_fScaleFactor = 1.0;
            m_bDown = false;
            // (-1,-1) keeps the cursor circle off the image until the first mouse move.
            m_MousePoint = new Point(-1.0, -1.0);
        }

        ~CBleachingImageEditor()
        {
        }

        /// <summary>
        /// Must be called before mouse input: it sets m_BleachingPanel, which OnLeftMouseUp and
        /// Undo use without a null check, and the scale factor applied to every radius.
        /// </summary>
        public void Init(CircleActionPanel BleachingPanel)
        {
            m_bDown = false;
            m_BleachingPanel = BleachingPanel;
            m_PictureView.ImageProcessorObject().CircleTool_Init((ulong)MainCommands.bleaching_tooth);
            m_fScaleFactor = m_PictureView.ImageProcessorObject().CircleTool_GetScaleFactor((ulong)MainCommands.bleaching_tooth);
            // A nonpositive scale factor is only logged; it is kept and still multiplies the
            // radius, so zero collapses the circle to a point.
            if (m_fScaleFactor <= 0.0)
            {
                log.Error("got wrong scale factor ");
            }
        }

        public void Reset()
        {
        }

        /// <summary>
        /// bBreak is inverted before being passed to CircleTool_EndInit; a missing picture view or
        /// image processor makes the call do nothing, and exceptions are logged rather than
        /// rethrown.
        /// </summary>
        public void EndInit(bool bBreak)
        {
            try
            {
                if (m_PictureView == null)
                    return;
                if (m_PictureView.ImageProcessorObject() != null)
                    m_PictureView.ImageProcessorObject().CircleTool_EndInit((ulong)MainCommands.bleaching_tooth, !bBreak);
                else
                    log.Info("m_PictureView.ImageProcessorObject() == null");
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        public void ExecuteShortCut(String sCommand)
        {
                   // Only F1, which opens the bleaching help page, and F5, which issues the
                   // refresh command, do anything; every other key is ignored.
                   switch ( sCommand )
                   {
                       case "F1":
                            MainWindow.Instance.ShowHelp(Globals.HelpIDBleaching);
                            break;
                       case "F5":
                            MainWindow.Instance.HandleMainCommands(MainCommands.refresh);
                            break;
                       case "Plus":
                        break;
                       case "Minus":
                        break;
                       case "OpenFile":
                           break;
                       case "A":
                        break;
                       case "B":
                        break;
                       case "S":
                        break;
                       default:
                           break;
                    }
        }

        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only records the press; the tool is applied in OnMouseMove while the flag is set,
            // and the event is not forwarded to the base handler.
            m_bDown = true;
        }

        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_bDown = false;
            Point ptMouse = e.GetPosition(m_InputElement);
            if (isPointOnPicture(ptMouse))
            {
                // Applied at m_MousePoint, the last position seen by OnMouseMove, not at ptMouse;
                // the release position only decides whether it is applied.
                m_PictureView.ImageProcessorObject().CircleTool_DoCircleFunction((ulong)MainCommands.bleaching_tooth, 0, m_MousePoint.X, m_MousePoint.Y, (m_fRadius * m_fScaleFactor));
                // Marks an undo step, which GetUndoCount counts and Undo removes.
                m_PictureView.ImageProcessorObject().CircleTool_MarkActualStep((ulong)MainCommands.bleaching_tooth);
                HandleUpdateImage(true);
            }
            else
            {
                base.OnLeftMouseDown(sender, e);
            }
            // Runs whether or not the release was on the picture.
            m_BleachingPanel.UpdateControls();
        }

        public override void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The position is kept even when the button is up, so OnRender's cursor circle follows
            // the mouse.
            m_MousePoint = e.GetPosition(m_InputElement);
            if (m_bDown)
            {
                m_PictureView.ImageProcessorObject().CircleTool_DoCircleFunction((ulong)MainCommands.bleaching_tooth, 0, m_MousePoint.X, m_MousePoint.Y, (m_fRadius * m_fScaleFactor));
            }
            // While not dragging, the bitmap is left as is and only the view is redrawn, which
            // moves the circle outline.
            HandleUpdateImage(m_bDown);
        }

        public int UpdateRadius(double fRadius)
        {
            // Clamped to at least 2, so 1.5 becomes 2; the method always returns 0 and redraws so
            // the new circle size shows at once.
            m_fRadius = Math.Max(fRadius, 2.0);
            m_PictureView.doInvalidateVisual();
            return 0;
        }

        public void Undo()
        {
            m_PictureView.ImageProcessorObject().CircleTool_UndoLastStep((ulong)MainCommands.bleaching_tooth);
            HandleUpdateImage(true);
            m_BleachingPanel.UpdateControls();
        }

        public int GetUndoCount()
        {
            return m_PictureView.ImageProcessorObject().CircleTool_GetMarkerCount((ulong)MainCommands.bleaching_tooth);
        }

        private void HandleUpdateImage(bool bGetNewImage)
        {
            // The first call always fetches, even with bGetNewImage false, because the bitmap does
            // not exist yet.
            bool bImageIsNew = bGetNewImage || m_BGImage == null;
            if (m_BGImage == null)
            {
                // Image size is rounded to whole pixels by adding 0.5 and truncating, so 99.6
                // becomes 100; the bitmap is created once and reused afterwards.
                m_BGImage = new WriteableBitmap((int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5), 96, 96, PixelFormats.Bgra32, null);
            }
            if (bImageIsNew)
            {
                // Lock gives write access to BackBuffer for the native copy, AddDirtyRect marks
                // the whole image for redraw, and Unlock publishes the change; the size passed is
                // stride times height in bytes.
                m_BGImage.Lock();
                uint nImageSize = (uint)(m_BGImage.BackBufferStride * m_BGImage.PixelHeight);
                m_PictureView.ImageProcessorObject().PutImageInBuffer(Globals.PictureIdBleaching, m_BGImage.BackBuffer, (int)nImageSize, (int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5));
                m_BGImage.AddDirtyRect(new Int32Rect(0, 0, (int)(m_PictureView.getImageWidth() + 0.5), (int)(m_PictureView.getImageHeight() + 0.5)));
                m_BGImage.Unlock();
            }
            m_PictureView.doInvalidateVisual();
        }

        public void OnRender(System.Windows.Media.DrawingContext dc, Size renderSize)
        {
            // Falls back to the picture view's own image until the first HandleUpdateImage call
            // has built the bitmap.
            if (m_BGImage != null)
            {
                dc.DrawImage(m_BGImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
            }
            else
            {
                System.Windows.Media.ImageSource imgSrc = m_PictureView.Image();
                if (imgSrc != null)
                {
                    dc.DrawImage(imgSrc, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                }
            }
            SolidColorBrush transparent_brush = new SolidColorBrush(Colors.Transparent);
            Pen myPen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.White, 1);
            // Outline only: a transparent fill with a 1-pixel white pen, centred on the last mouse
            // position, with radius m_fRadius times m_fScaleFactor.
            dc.DrawEllipse(transparent_brush, myPen, m_MousePoint, (m_fRadius * m_fScaleFactor), (m_fRadius * m_fScaleFactor));
        }

        private CircleActionPanel m_BleachingPanel;
        private WriteableBitmap m_BGImage;
        private double m_fRadius;
        private double m_fScaleFactor;
        private Point m_MousePoint;
        private bool m_bDown;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }

}
