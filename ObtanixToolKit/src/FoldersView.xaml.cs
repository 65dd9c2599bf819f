/*
 * Code-behind for a WPF window whose OK handler sets DialogResult to true, closing it when shown
 * by ShowDialog.
 */
using System.Windows;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for FoldersView.xaml
    /// </summary>
    public partial class FoldersView: Window
    {
        public FoldersView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
