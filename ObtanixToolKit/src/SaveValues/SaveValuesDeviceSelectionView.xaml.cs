/*
 * Code-behind for a device-selection dialog whose save handler sets DialogResult to true, closing
 * a window opened with ShowDialog and making that call return true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Interaction logic for SaveValuesDeviceSelectionView.xaml
    /// </summary>
    public partial class SaveValuesDeviceSelectionView : Window
    {
        public SaveValuesDeviceSelectionView()
        {
            InitializeComponent();
        }

        private void SaveValuesClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
