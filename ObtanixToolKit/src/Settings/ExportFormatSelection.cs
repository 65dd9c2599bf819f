/*
 * Collects an export target path and a layout choice in a modal dialog; after OK the caller reads
 * SelectedFile, FilterIndex and ExportFormat. The path box is prefilled on load from
 * InitialDirectory and FileName and can be replaced through a save-file dialog. OK is enabled only
 * while the box holds non-blank text. Hierarchical is checked at first, so ExportFormat is
 * Hierarchical unless Tabular is chosen.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Asks where to export a settings file to and in which form: a hierarchical HTML page (the
    /// settings under their name parts) or an HTML table.
    /// </summary>
    public class ExportFormatSelection : Form
    {
        /// <summary>
        /// The filter has a single entry, so the save dialog's filter index can only point at HTML.
        /// </summary>
        private const string Filter = "HTML Files (*.html)|*.html";
        private readonly TextBox _fileTextBox = new TextBox();
        private readonly Button _browseButton = new Button();
        private readonly RadioButton _hierarchicalRadioButton = new RadioButton();
        private readonly RadioButton _tabularRadioButton = new RadioButton();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();
        /// <summary>
        /// Starts at 1, the HTML entry, and changes only when the browse dialog is confirmed.
        /// </summary>
        private int _filterIndex = 1;

        public ExportFormatSelection()
        {
            Text = "Export Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 130);
            var fileLabel = new Label { Text = "&File:", Bounds = new Rectangle(8, 11, 40, 20) };
            _fileTextBox.SetBounds(50, 8, 255, 20);
            _fileTextBox.Name = "_fileTextBox";
            // Text made only of whitespace keeps OK disabled, matching the trimming in
            // SelectedFile.
            _fileTextBox.TextChanged += delegate { _okButton.Enabled = _fileTextBox.Text.Trim().Length > 0; };
            _browseButton.Text = "&Browse...";
            _browseButton.SetBounds(312, 6, 80, 23);
            _browseButton.Click += BrowseButtonClick;
            _hierarchicalRadioButton.Text = "&Hierarchical: settings under their names' parts";
            _hierarchicalRadioButton.SetBounds(50, 38, 340, 20);
            _hierarchicalRadioButton.Checked = true;
            _tabularRadioButton.Text = "&Tabular: one table of all settings";
            _tabularRadioButton.SetBounds(50, 60, 340, 20);
            _tabularRadioButton.Name = "_tabularRadioButton";
            _okButton.Text = "OK";
            // OK stays disabled until the path box gets text; the prefill in OnLoad sets the text
            // and so enables it.
            _okButton.Enabled = false;
            _okButton.DialogResult = DialogResult.OK;
            _okButton.SetBounds(230, 96, 75, 23);
            _okButton.Name = "_okButton";
            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.SetBounds(317, 96, 75, 23);
            Controls.AddRange(new Control[] { fileLabel, _fileTextBox, _browseButton, _hierarchicalRadioButton, _tabularRadioButton, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
        }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The file name offered, without folder or extension.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The path of the file to export to; ".html" is added when it has no extension.
        /// </summary>
        public string SelectedFile
        {
            get
            {
                string path = _fileTextBox.Text.Trim();
                // Any existing extension is kept, even one other than .html: "report.txt" stays as
                // it is, while "report" becomes "report.html". An empty box gives ".html".
                return Path.HasExtension(path) ? path : path + ".html";
            }
        }

        /// <summary>
        /// The file type chosen, counted from 1 as a file dialog's filter is (1: HTML).
        /// </summary>
        public int FilterIndex
        {
            get { return _filterIndex; }
        }

        public ExportFormat ExportFormat
        {
            get { return _tabularRadioButton.Checked ? ExportFormat.Tabular : ExportFormat.Hierarchical; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Prefills only if nothing is in the box yet and a name was given. With no
            // InitialDirectory the name alone is used, so FileName "pump" gives "pump.html".
            if (_fileTextBox.Text.Length == 0 && !string.IsNullOrEmpty(FileName))
            {
                _fileTextBox.Text = Path.Combine(InitialDirectory ?? string.Empty, FileName + ".html");
            }
        }

        private void BrowseButtonClick(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = Filter;
                dialog.InitialDirectory = InitialDirectory;
                // Only the file-name part of the typed path is passed; the dialog's folder comes
                // from InitialDirectory.
                dialog.FileName = Path.GetFileName(SelectedFile);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _fileTextBox.Text = dialog.FileName;
                    // Cancelling the browse dialog leaves both the path and the filter index as
                    // they were.
                    _filterIndex = dialog.FilterIndex;
                }
            }
        }
    }
}
