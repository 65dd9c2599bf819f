/*
 * Code-behind for the Edit menu item; its constructor only loads the XAML-defined content.
 */
namespace Obtanix.ToolKit.Menus
{
    public partial class EditMenuItem
    {
        public EditMenuItem()
        {
            InitializeComponent();
        }
    }
}
