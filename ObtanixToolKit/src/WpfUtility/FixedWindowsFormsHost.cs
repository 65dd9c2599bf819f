/*
 * Extends WindowsFormsHost so that, once the host window is built, a FixedNativeWindow attached to
 * the parent window's handle receives that parent's messages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Obtanix.ToolKit.WpfUtility
{
    public class FixedWindowsFormsHost : WindowsFormsHost
    {
        private FixedNativeWindow _listener;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            HandleRef href = base.BuildWindowCore(hwndParent);

            // Assign handle so it gets messages
            _listener = new FixedNativeWindow(this);
            // AssignHandle routes the parent window's messages through the listener, and the field
            // keeps the listener referenced.
            _listener.AssignHandle(hwndParent.Handle);
            return href;
        }
    }
}
