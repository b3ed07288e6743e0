/*
 * Turns native image objects into frozen WPF bitmaps for data binding, and gives a scroll viewer
 * that passes its mouse and scroll input on to a pluggable listener. The viewer does nothing until
 * Init has run, and Init resets the listener to null, so the listener must be set after Init.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Animation;
using Photooptimizer.Interop.classes;
using Photooptimizer.Interop;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Markup;

namespace Photooptimizer.classes
{
    class PeruImageToImageSourceConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// One instance shared by every XAML use, created lazily on the first ProvideValue.
        /// </summary>
        static PeruImageToImageSourceConverter g_PeruImageToImageSourceConverter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (g_PeruImageToImageSourceConverter == null)
            {
                g_PeruImageToImageSourceConverter = new PeruImageToImageSourceConverter();
            }

            return g_PeruImageToImageSourceConverter;
        }


        /// <summary>
        /// Copies the image into a new 96-dpi Bgra32 bitmap; a null or non-PO_ImageObject value
        /// yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PO_ImageObject imgObj = value as PO_ImageObject;

            if (imgObj == null) { return null; }

            int width = imgObj.GetWidth();
            int height = imgObj.GetHeight();

            WriteableBitmap bmp = new WriteableBitmap(width, height, 96, 96,
                    PixelFormats.Bgra32, null);

            // Whole back buffer in bytes. For example, a 100 by 50 image with a stride of 400
            // bytes gives 20000.
            int BufferLength = bmp.BackBufferStride * bmp.PixelHeight;
            // The back buffer may only be written while locked, so the failure branch unlocks too
            // before returning null.
            bmp.Lock();
            if (imgObj.PutImageInBuffer(bmp.BackBuffer, BufferLength, width, height) == false)
            {
                bmp.Unlock();
                return null;}
            // Marks the full image as changed so WPF redraws it on Unlock.
            bmp.AddDirtyRect(new Int32Rect(0, 0, width, height));
            bmp.Unlock();

            // A frozen bitmap cannot change and can be used from other threads.
            if (bmp.CanFreeze)
            {
                bmp.Freeze();
            }

            return bmp;
        }

        /// <summary>
        /// Binding is one-way only, so any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    public class PictureScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Stays null until set; while null, all input is ignored.
        /// </summary>
        IInputEventListener m_EventListener;
        /// <summary>
        /// Handlers are registered with handledEventsToo set, so they run even when another element
        /// has handled the event. Each call adds another set, so call it once.
        /// </summary>
        public void Init()
        {
            m_EventListener = null;
            this.AddHandler(ScrollViewer.PreviewMouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
            this.AddHandler(ScrollViewer.PreviewMouseUpEvent, new MouseButtonEventHandler(OnMouseUp), true);
            this.AddHandler(ScrollViewer.PreviewMouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
            this.AddHandler(ScrollViewer.PreviewMouseWheelEvent, new MouseWheelEventHandler(OnMouseWheel), true);
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged), true);
        }

        public IInputEventListener inputEventListener { set { m_EventListener = value; } }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnScrollChanged(sender, e);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {

            // Only the left button is forwarded; move and wheel pass for any button.
            if (e.ChangedButton == MouseButton.Left && m_EventListener != null)
            {
                m_EventListener.OnLeftMouseDown(sender, e);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && m_EventListener != null)
            {
                m_EventListener.OnLeftMouseUp(sender, e);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnMouseMove(sender, e);
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnMouseWheel(sender, e);
            }
        }
    }
}
