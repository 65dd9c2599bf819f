// Stand-in for WPF's PresentationFramework, which Mono does not have: not product code. The tests copy
// it beside the test assembly where they run on Mono, so that the Windows Forms classes that take or
// keep a WPF window (the settings service, the windows manager, the SID selection panel, the settings
// editor's search window, the date and time row's WPF combo box, the design view controller, the Windows
// Forms dialogs owned by a WPF window through its interop handle, the tool controller that may ask for a
// SID in a WPF window) load there; the tests give them no window and show none. It holds only those types
// and the members those classes call, and the layout types of Layout.cs.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    /// <summary>
    /// A WPF element with its data context.
    /// </summary>
    public class FrameworkElement
    {
        public object DataContext { get; set; }
    }

    /// <summary>
    /// A top-level WPF window; here one that is never shown.
    /// </summary>
    public class Window : FrameworkElement
    {
        public event EventHandler Closed;

        public Window Owner { get; set; }

        /// <summary>
        /// A window never shown closes without a result.
        /// </summary>
        public bool? ShowDialog()
        {
            return null;
        }

        /// <summary>
        /// A window never shown is not brought to the front.
        /// </summary>
        public bool Activate()
        {
            return false;
        }

        public void Close()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// A WPF image; here only the type, which named elements of windows have.
    /// </summary>
    public class Image
    {
    }

    /// <summary>
    /// A WPF combo box; here only the type, which the date and time combo box derives from.
    /// </summary>
    public class ComboBox
    {
    }
}

namespace System.Windows.Interop
{
    /// <summary>
    /// The Win32 handle of a WPF window; a window never shown has none.
    /// </summary>
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
        }

        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }
    }
}
