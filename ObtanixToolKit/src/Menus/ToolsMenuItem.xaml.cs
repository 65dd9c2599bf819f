/*
 * Backs a WPF menu item whose content is built by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Menus
{
    public partial class ToolsMenuItem : MenuItem
    {
        public ToolsMenuItem()
        {
            InitializeComponent();
        }

    }
}
