using System;
using System.Windows;
using System.Windows.Interop;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// A WPF window as the owner of a Windows Forms dialog.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private readonly IntPtr _handle;

        public WindowWrapper(Window window)
        {
            _handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }
    }
}
