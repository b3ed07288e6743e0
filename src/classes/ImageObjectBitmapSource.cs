/*
 * Exposes a native image object to WPF as a frozen BitmapSource with Bgra32 pixels at 96 DPI. The
 * size is read from the image once in the constructor, and WPF later pulls pixels through
 * CopyPixels, which pins the target array and has the native object write into it. DisposeImage
 * releases the native image and DisposeBrush closes a WIC handle found by reflection; nothing in
 * this class calls either, and the finalizer is empty. A null image gives a 0 by 0 bitmap whose
 * CopyPixels does nothing.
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
    internal class ImageObjectBitmapSource : BitmapSource
    {
        private PO_ImageObject m_ImageObject;
        private int m_ImageWidth;
        private int m_ImageHeight;

        public ImageObjectBitmapSource(PO_ImageObject image) 
        {
            //verify parameters
            if (image == null)
            {
                m_ImageObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;

            }
            else
            {
                m_ImageObject = image;
                m_ImageWidth = image.GetWidth();
                m_ImageHeight = image.GetHeight();
            }

            //freeze immediately, images cannot be changed, must be recreated instead
            Freeze();
        }

        ~ImageObjectBitmapSource()
        {
        }

        /// <summary>
        /// Disposes the wrapped image and clears the reference, so a second call and any later
        /// CopyPixels return at once; the reported width and height stay unchanged.
        /// </summary>
        public void DisposeImage()
        {
            if (m_ImageObject == null)
            {
                return;
            }
            m_ImageObject.Dispose();
            m_ImageObject = null;
        }

        public void DisposeBrush()
        {
            // use reflection on WPF private method here:
            // WPF has a hidden _wicSource handle that must be closed with 
            // a method ((SafeHandle)myBitmap._wicSource).Close
            // otherwise it keeps an handle to the original input file, and Windows doesn't allow
            // to overwrite it.
            FieldInfo info = this.GetType().GetField("_wicSource",
                               BindingFlags.Instance | BindingFlags.NonPublic);
            // The lookup runs on the runtime type; when no such field is found or it holds no
            // handle, the method does nothing.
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
            // Called by Freezable when cloning; the copy wraps the same image object, so
            // DisposeImage on either disposes the image both use.
            return new ImageObjectBitmapSource(m_ImageObject);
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
            if (m_ImageObject == null)
            {
                return;
            }
            // The array is pinned so the garbage collector cannot move it while native code
            // writes; only the rectangle's width and height and the array's element count are
            // passed, so stride, offset and the rectangle's origin play no part.
            GCHandle pinnedTarget = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            IntPtr targetAddress = pinnedTarget.AddrOfPinnedObject();
            int targetBufferSize = pixels.Length;
            m_ImageObject.PutImageInBuffer(targetAddress, targetBufferSize, sourceRect.Width, sourceRect.Height);
            pinnedTarget.Free();
        }


        /// <summary>
        /// This overload, the pointer overload and the download event accessors have empty bodies:
        /// the bitmap reports it is never downloading, and no handlers are stored.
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
