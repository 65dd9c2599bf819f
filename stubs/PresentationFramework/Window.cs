// Stand-in for WPF's PresentationFramework, which Mono does not have: not product code. The tests copy
// it beside the test assembly where they run on Mono, so that the Windows Forms classes that take or
// keep a WPF window as their owner (the settings service, the windows manager, the SID selection
// panel) load there; the tests give them no window. It holds only the window type.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    /// <summary>
    /// A top-level WPF window; here only the type.
    /// </summary>
    public class Window
    {
    }
}
