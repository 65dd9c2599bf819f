using System.Windows.Controls;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Interaction logic for DeviceMenuItem.xaml
    /// </summary>
    public partial class DeviceMenuItem: MenuItem
    {
        /// <summary>
        /// Builds the menu item from its XAML, which declares no content of its own.
        /// </summary>
        public DeviceMenuItem()
        {
            InitializeComponent();
        }     
    }
}
