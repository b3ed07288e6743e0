/*
 * Exposes one image held by a native image processor to WPF as a frozen Bgra32 BitmapSource at 96
 * DPI. The integer type given at construction is passed to the processor on every pixel request,
 * selecting which of its images is delivered. Size comes either from the processor or from the
 * caller, and a null processor is logged and rejected with an exception. Unlike the image-object
 * variant, DisposeImage only drops the reference and never disposes the processor.
 */
using System;
using System.Windows.Media.Imaging;
using Photooptimizer;
using System.Windows.Media;
using Photooptimizer.Interop.classes;
using System.Windows;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Photooptimizer.classes
{
    internal class ImageProcessorBitmapSource : BitmapSource
    {
        private PO_ImageProcessorObject m_ImageProcesorObject;
        private int m_ImageWidth;
        private int m_ImageHeight;
        private int m_nType;
        /// <summary>
        /// Field initializers run before the constructor body, so the logger is ready for the null
        /// check.
        /// </summary>
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();


        /// <summary>
        /// Reads the size from the processor once; later changes to the processor's image are not
        /// reflected in PixelWidth and PixelHeight.
        /// </summary>
        public ImageProcessorBitmapSource(PO_ImageProcessorObject image, int nType) 
        {
            //verify parameters
            if (image == null)
            {
                log.Error("ImageProcessorBitmapSource: received Invalid image source");
                m_ImageProcesorObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;
                m_nType = -1;
                throw new Exception("Invalid Image data.");

            }
            else
            {
                m_nType = nType;
                m_ImageProcesorObject = image;
                m_ImageWidth = image.GetWidth();
                m_ImageHeight = image.GetHeight();
            }

            //freeze immediately, images cannot be changed, must be recriated instead
            Freeze();
        }

        /// <summary>
        /// Takes the size from the caller instead of querying the processor; CreateInstanceCore
        /// uses this so a clone keeps exactly the size of the original.
        /// </summary>
        public ImageProcessorBitmapSource(PO_ImageProcessorObject image, int nType, int nWidth, int nHeight)
        {
            //verify parameters
            if (image == null)
            {
                log.Error("ImageProcessorBitmapSource: received Invalid image source");
                m_ImageProcesorObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;
                m_nType = -1;
                throw new Exception("Invalid Image data.");
            }
            else
            {
                m_ImageProcesorObject = image;
                m_ImageWidth = nWidth;
                m_ImageHeight = nHeight;
                m_nType = nType;
            }

            //freeze immediately, images cannot be changed, must be recriated instead
            Freeze();
        }



        public void DisposeImage()
        {
            // The processor is not owned here, so only the reference is cleared; afterwards
            // CopyPixels returns without writing.
            m_ImageProcesorObject = null;
        }

        public void DisposeBrush()
        {
            // dont Dispose image processor since it is not owner of image
            // WPF has a hidden _wicSource handle that must be closed with 
            // a method ((SafeHandle)myBitmap._wicSource).Close
            // use reflection on WPF private method here:
            // otherwise it keeps an handle to the original input file, and Windows doesn't allow
            // to overwrite it.
            FieldInfo info = this.GetType().GetField("_wicSource",
                               BindingFlags.Instance | BindingFlags.NonPublic);
            // Searches the runtime type for the field; if it is absent or holds no handle, nothing
            // happens.
            if (info != null)
            {
                SafeHandle handle = ((SafeHandle)info.GetValue(this));
                if (handle!=null)
                {
                    handle.Close();
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ImageProcessorBitmapSource(m_ImageProcesorObject, m_nType, m_ImageWidth, m_ImageHeight);
        }

        public override PixelFormat Format
        {
            get { return PixelFormats.Bgra32; }
        }
        
        public override int PixelWidth
        {
            get { return m_ImageWidth; }
        }

        public override int PixelHeight
        {
            get { return m_ImageHeight; }
        }

        public override double DpiX
        {
            get { return 96; }
        }

        public override double DpiY
        {
            get { return 96; }
        }

        public override BitmapPalette Palette
        {
            get { return null; }
        }

        public void UpdateCachedSettings()
        {  
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            if (m_ImageProcesorObject == null)
            {
                return;
            }
            // Pinning keeps the array in place while native code writes into it.
            GCHandle pinnedTarget = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            IntPtr targetAddress = pinnedTarget.AddrOfPinnedObject();
            int targetBufferSize = pixels.Length;
            // Pixels are written only when the full image is requested; for a 640 by 480 bitmap, a
            // 320 by 240 rectangle leaves the array untouched. Stride, offset and the rectangle's
            // origin are not passed on.
            if (sourceRect.Width == m_ImageWidth && sourceRect.Height == m_ImageHeight)
            {
                m_ImageProcesorObject.PutImageInBuffer(m_nType, targetAddress, targetBufferSize, sourceRect.Width, sourceRect.Height);
            }
            pinnedTarget.Free();
        }

        /// <summary>
        /// Left empty, as is the pointer overload; the event accessors likewise store no handlers,
        /// since the bitmap reports it never downloads.
        /// </summary>
        public override void CopyPixels(Array pixels, int stride, int offset)
        {
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
        }

        public override bool IsDownloading
        {
            get { return false; }
        }

        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add { }
            remove { }
        }

        public override event EventHandler DownloadCompleted
        {
            add { }
            remove { }
        }

        public override event EventHandler<ExceptionEventArgs> DownloadFailed
        {
            add { }
            remove { }
        }

        public override event EventHandler<DownloadProgressEventArgs> DownloadProgress
        {
            add { }
            remove { }
        }
    }
}
