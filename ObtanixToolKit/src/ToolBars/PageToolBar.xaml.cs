namespace Obtanix.ToolKit.ToolBars
{
    using Obtanix.ToolKit.WpfUtility.Commands;

    /// <summary>
    /// Standard toolbar for paged applications
    /// </summary>
    public partial class PageToolBar
    {
        #region Constructor
        /// <summary>
        /// Builds the toolbar from its XAML; the buttons bind to the shared ToolKitCommands.
        /// </summary>
        public PageToolBar()
        {
            InitializeComponent();
        }
        #endregion
    }
}
