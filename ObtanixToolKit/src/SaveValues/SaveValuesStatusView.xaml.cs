using System.Windows;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Shows how saving a device's values goes (its SaveValuesStatusViewModel); OK closes it.
    /// </summary>
    public partial class SaveValuesStatusView : Window
    {
        public SaveValuesStatusView()
        {
            InitializeComponent();
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
