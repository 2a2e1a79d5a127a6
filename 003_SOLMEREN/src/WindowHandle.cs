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

        /// <summary>
        /// Shows a modeless window owned by this window; with a handle of 0 (a process without a
        /// main window, as under Mono) it shows unowned.
        /// </summary>
        public void Show(Form form)
        {
            if (_hwnd != IntPtr.Zero) form.Show(this);
            else form.Show();
        }

        /// <summary>
        /// Shows a modeless window owned by the program's main window.
        /// </summary>
        public static void ShowOwned(Form form)
        {
            new WindowHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle).Show(form);
        }
    }
}
