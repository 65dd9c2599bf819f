/*
 * Supplies a header string and a WPF ICommand for a button menu item.
 */
using System.Windows.Input;

namespace Obtanix.ToolKit.ToolBars
{
    public interface IButtonMenuItemSource
    {
        string Header { get; }
        ICommand Command { get; }
    }
}
