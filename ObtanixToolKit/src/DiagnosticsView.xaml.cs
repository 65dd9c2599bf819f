/*
 * Code-behind for a diagnostics text view that always shows its newest text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// TextBox to display Diagnostics
    /// </summary>
    public partial class DiagnosticsView
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolling on every text change keeps newly appended output in view.
            _diagnosticsTextBox.ScrollToEnd();
        }
    }
}
