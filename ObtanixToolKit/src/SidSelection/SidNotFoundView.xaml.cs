/*
 * Code-behind for a window whose Browse button calls the SidNotFoundViewModel's Browse only when
 * CanBrowse allows it, and whose SetDialogResult closes the shown dialog with a result.
 */
using System.Windows;

namespace Obtanix.ToolKit.SidSelection
{
    public partial class SidNotFoundView : Window
    {
        public SidNotFoundView()
        {
            InitializeComponent();
        }

        public void SetDialogResult(bool result)
        {
            base.DialogResult = result;
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (SidNotFoundViewModel)DataContext;
            if (viewModel.CanBrowse())
            {
                viewModel.Browse();
            }
        }
    }
}
