// Stand-in for WPF's PresentationFramework, which Mono does not have: not product code. The tests copy
// it beside the test assembly where they run on Mono, so that the Windows Forms classes that take or
// keep a WPF window (the settings service, the windows manager, the SID selection panel, the settings
// editor's search window, the date and time row's WPF combo box, the design view controller) load there;
// the tests give them no window. It holds only those types and the members those classes call.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    /// <summary>
    /// A top-level WPF window; here one that is never shown.
    /// </summary>
    public class Window
    {
        public event EventHandler Closed;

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
    /// A WPF combo box; here only the type, which the date and time combo box derives from.
    /// </summary>
    public class ComboBox
    {
    }
}
