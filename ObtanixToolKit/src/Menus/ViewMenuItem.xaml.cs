/*
 * Backs a WPF menu item whose layout comes from InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Menus
{
    public partial class ViewMenuItem : MenuItem
    {
        public ViewMenuItem()
        {
            InitializeComponent();
        }
    }
}
