using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for DetailsMessageView.xaml
    /// </summary>
    public partial class DetailsMessageView
    {
        #region Static Members

        /// <summary>
        /// 'Show Details' label for the details button control
        /// </summary>
        private const string ShowDetailsString = "_Show Details";

        /// <summary>
        /// 'Hide Details' label for the details button control
        /// </summary>
        private const string HideDetailsString = "_Hide Details";

        /// <summary>
        /// Constructor for this window
        /// </summary>
        /// <param name="title">Window title</param>
        /// <param name="message">Simple message text</param>
        /// <param name="details">Details text</param>
        private DetailsMessageView(string title, string message, string details, System.Drawing.Icon icon)
        {
            InitializeComponent();

            // The leading underscore in the label makes the following letter the access key.
            _detailsButton.Content = ShowDetailsString;

            Title = title;
            _messageText.Text = message;

            _detailsText.Text = details;

            // The icon is converted from a Windows Forms icon handle to a WPF image source; a null
            // icon fails here, before the window is shown.
            _image.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Creates the message window and shows it using ShowDialog
        /// </summary>
        /// <param name="title">Window Title</param>
        /// <param name="message">Simple message text</param>
        /// <param name="details">Details text</param>
        /// <param name="icon">Icon to use next to the text</param>
        /// <param name="owner">Window that owns this windw</param>
        public static void ShowDialog(string title, string message, string details, System.Drawing.Icon icon, System.Windows.Window owner)
        {
            DetailsMessageView mbView = new DetailsMessageView(title, message, details, icon);

            mbView.Owner = owner;
            // Blocks until the user closes the window; setting Owner first centres it over the
            // owner because of WindowStartupLocation CenterOwner.
            mbView.ShowDialog();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when the user clicks the Details button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _detailsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_detailsGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                _detailsGrid.Visibility = System.Windows.Visibility.Visible;
                _detailsButton.Content = HideDetailsString;

                // The details pane is collapsed and takes no space at first, so the window grows
                // by the pane's fixed 150 to show it; with ResizeMode NoResize this is the only
                // way the window changes height.
                Height += _detailsGrid.Height;
            }
            else
            {
                _detailsGrid.Visibility = System.Windows.Visibility.Collapsed;
                _detailsButton.Content = ShowDetailsString;

                // Shrinks by the same 150 that was added, so repeated toggles return the window to
                // its starting height.
                Height -= _detailsGrid.Height;
            }
        }

        #endregion
    }
}
