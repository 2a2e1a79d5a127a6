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
        /// Shows a modeless window owned by the program's main window; a process without one (the
        /// handle is 0, as under Mono) shows it unowned.
        /// </summary>
        public static void ShowOwned(Form form)
        {
            IntPtr main = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (main != IntPtr.Zero) form.Show(new WindowHandle(main));
            else form.Show();
        }
    }
}
