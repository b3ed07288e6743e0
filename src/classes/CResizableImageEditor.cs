/*
 * Shows a bitmap built by the image processor for one picture id inside the picture view while a
 * live resizing action runs, and passes that action's values on to the main window. Init and
 * DeInit show and hide the dimming element. UpdateImages caches the bitmap and asks the view to
 * resize and repaint. OnRender draws the cached bitmap stretched to the view's image size.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.Interop.classes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Photooptimizer.classes
{
    public class CResizableImageEditor : CBaseImageEditor, IOutputEventListener, ILiveResizingActionHandler
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public CResizableImageEditor(IPictureView pictureView, IInputElement inputElement, string sHelpId, int nPictureId, UIElement viewModeDarkenRect) : base(pictureView, inputElement)
        {
            this.m_sHelpId = sHelpId;
            this.m_nPictureId = nPictureId;
            this.m_BackgroundImage = null;
            this.m_ViewModeDarkenRect = viewModeDarkenRect;
        }

        /// <summary>
        /// F1 opens help for the id given at construction and F5 asks the main window to refresh;
        /// null or any other key does nothing.
        /// </summary>
        public void ExecuteShortCut(string sCommand)
        {
            if (sCommand == null)
            {
                return;
            }
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelp(this.m_sHelpId);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
            }
        }

        public void Init()
        {
            if (this.m_ViewModeDarkenRect != null)
            {
                this.m_ViewModeDarkenRect.Visibility = Visibility.Visible;
            }
        }

        public void DeInit()
        {
            if (this.m_ViewModeDarkenRect != null)
            {
                this.m_ViewModeDarkenRect.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Passes the count and all six values straight to the main window and returns its result
        /// unchanged.
        /// </summary>
        public int HandleSendData(int nValueCount, int nValue1, int nValue2, int nValue3, int nValue4, int nValue5, int nValue6)
        {
            return MainWindow.Instance.UpdateLiveAction_6i(nValueCount, nValue1, nValue2, nValue3, nValue4, nValue5, nValue6);
        }

        /// <summary>
        /// A new bitmap is built when asked for or when none exists yet; otherwise the cached one
        /// is reused. In both cases the view is resized and asked to repaint.
        /// </summary>
        public void UpdateImages(bool bGetNewImage)
        {
            if (bGetNewImage || this.m_BackgroundImage == null)
            {
                this.m_BackgroundImage = new ImageProcessorBitmapSource(this.m_PictureView.ImageProcessorObject(), this.m_nPictureId);
            }
            this.m_PictureView.ForceUpdateSize();
            this.m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Nothing is drawn until UpdateImages has created the bitmap.
        /// </summary>
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            if (this.m_BackgroundImage != null)
            {
                dc.DrawImage(this.m_BackgroundImage, new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            }
        }

        private BitmapSource m_BackgroundImage;

        private string m_sHelpId;

        private int m_nPictureId;

        private UIElement m_ViewModeDarkenRect;
    }
}
