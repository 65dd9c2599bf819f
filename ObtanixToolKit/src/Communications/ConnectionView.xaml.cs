namespace Obtanix.ToolKit.Communications
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ConnectionView.xaml
    /// </summary>
    public partial class ConnectionView : UserControl
    {
        /// <summary>
        /// Builds the connection view from its XAML; it has no code-behind logic.
        /// </summary>
        public ConnectionView()
        {
            InitializeComponent();
        }
    }
}
