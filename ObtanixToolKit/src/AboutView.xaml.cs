/*
 * Code-behind for the About view; its constructor only loads the XAML-defined content.
 */
namespace Obtanix.ToolKit
{
    public partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
