/*
 * Adapts a WPF Window or a raw window handle to the Windows Forms IWin32Window interface, so the
 * handle can be passed where WinForms expects an owner window.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Photooptimizer.Interop.classes
{
    /// <summary>
    /// Wrapper class repressenting a Win32-Window from System.Windows or WindowHandle
    /// </summary>
    public class Win32WindowWrapper : System.Windows.Forms.IWin32Window
    {
        #region Fields

        private IntPtr _hwnd;

        #endregion

        #region Ctors

        public Win32WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public Win32WindowWrapper(Window window)
        {
            // The handle is read once here; WindowInteropHelper.Handle is IntPtr.Zero if the
            // window has no native window yet.
            _hwnd = new WindowInteropHelper(window).Handle;
        }

        #endregion

        #region IWin32Window Members

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        #endregion
    }
}
