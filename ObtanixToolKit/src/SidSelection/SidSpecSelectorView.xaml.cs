using System.Windows;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// Displays a UI for users to select a SID specification capable of representing one or more protocols.
    /// </summary>
    public partial class SidSpecSelectorView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SidSpecSelectorView"/> class.
        /// </summary>
        public SidSpecSelectorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handler for the OK button that is clicked.
        /// </summary>
        /// <param name="sender">Originator of the RoutedEvent event.</param>
        /// <param name="e">Arguments associated with the RoutedEvent event.</param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

        /// <summary>
        /// Called when the properties view reports that the SID spec has been selected.
        /// </summary>
        private void SidSpecSelectorPropertiesView_SidSpecSelected()
        {
            // Selecting a spec in the properties view closes the dialog the same way as OK.
            this.DialogResult = true;
        }

        /// <summary>
        /// The SID folders are edited, and the specifications listed again from them.
        /// </summary>
        private void FoldersClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (SidSpecSelectorViewModel)DataContext;
            if (viewModel.CanBrowse())
            {
                viewModel.Browse();
            }
        }
    }
}
