using Obtanix.ToolKit.WpfUtility.Commands;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Media.Animation;




namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Menu that will be used by all tools
    /// </summary>
    public partial class FileMenuItem
    {
        #region Constructors

        /// <summary>
        /// Loads the shared file menu from its XAML so every tool shows the same items.
        /// </summary>
        public FileMenuItem()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
