using System;
using System.Windows.Forms;

namespace SOLMEREN
{
    /// <summary>
    /// Wraps a raw window handle as IWin32Window so a Windows Forms dialog can be shown with that
    /// window as its owner.
    /// </summary>
    class WindowHandle : IWin32Window
    {
        /// <summary>
        /// Stored as given; the handle is neither checked nor released here.
        /// </summary>
        IntPtr _hwnd;

        public WindowHandle(IntPtr h)
        {
            _hwnd = h;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
