using System.Windows;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Asks which of the open tool's languages to show it in (its LanguageSelectionViewModel is
    /// the data context).
    /// </summary>
    public partial class LanguageSelectionView : Window
    {
        public LanguageSelectionView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
