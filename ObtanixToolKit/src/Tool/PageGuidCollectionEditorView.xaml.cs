/*
 * Code-behind for a WPF dialog; the OK handler sets DialogResult true, which closes a ShowDialog
 * window and returns true.
 */
using System.Windows;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for PageGuidCollectionEditorView.xaml
    /// </summary>
    public partial class PageGuidCollectionEditorView : Window
    {
        public PageGuidCollectionEditorView()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
