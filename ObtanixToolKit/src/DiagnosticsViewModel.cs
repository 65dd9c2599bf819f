/*
 * Backs a diagnostics view. The constructor takes the diagnostics text once, and Export asks for a
 * target path and passes it to ToolKitDiagnosticsFileStream.Export.
 */
using System.Windows;
using Microsoft.Win32;

namespace Obtanix.ToolKit
{
    internal class DiagnosticsViewModel : DependencyObject
    {
        public DiagnosticsViewModel()
        {
            this.Diagnostics = ToolKitDiagnosticsFileStream.AsText;
        }

        public string Diagnostics { get; set; }

        public void Export()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";

            var dialogResult = dialog.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true exports.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ToolKitDiagnosticsFileStream.Export(dialog.FileName);
            }
        }

        public bool CanExport()
        {
            return true;
        }
    }
}
