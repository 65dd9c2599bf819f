// Stand-in for WPF's WindowsFormsIntegration, which Mono does not have: not product code. The tests copy
// it beside the test assembly where they run on Mono, so that classes with a field holding a WPF
// element host (the date and time row, which the settings editor may create) load there. It holds
// only the host type, an empty Windows Forms control.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Forms.Integration
{
    /// <summary>
    /// A Windows Forms control hosting a WPF element; here one that hosts nothing.
    /// </summary>
    public class ElementHost : Control
    {
    }
}
