/*
 * Collects the findings of the specification checks through its IUserMessages methods and shows
 * them as a two-column list with a summary line above. Each AddError or AddWarning call adds one
 * row and rewrites the summary, so the counts are current whenever the dialog is shown. The caller
 * reads ContainsMessages and ErrorCount to decide whether to show the dialog and how to treat OK.
 */
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// Lists what checking the specification found. With errors the project cannot be saved; with
    /// warnings only, OK goes on and Cancel stops.
    /// </summary>
    internal class SpecificationErrorsDialog : Form, IUserMessages
    {
        private readonly ListView _messagesListView = new ListView();
        private readonly Label _summaryLabel = new Label();
        /// <summary>
        /// Counts errors only. Rows are added only by AddError and AddWarning, so the number of
        /// warnings is the row count minus this.
        /// </summary>
        private int _errorCount;

        public SpecificationErrorsDialog()
        {
            Text = "SID Specification Errors";
            ClientSize = new Size(520, 300);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            _summaryLabel.SetBounds(8, 8, 504, 32);
            _summaryLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _messagesListView.SetBounds(8, 44, 504, 212);
            _messagesListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _messagesListView.View = View.Details;
            _messagesListView.FullRowSelect = true;
            _messagesListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _messagesListView.Columns.Add("Type", 70);
            _messagesListView.Columns.Add("Message", 420);
            // OK and Cancel end ShowDialog with their DialogResult. Both are anchored
            // bottom-right, so they stay in the corner when the form is resized.
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            okButton.SetBounds(356, 266, 75, 23);
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            cancelButton.SetBounds(437, 266, 75, 23);
            Controls.AddRange(new Control[] { _summaryLabel, _messagesListView, okButton, cancelButton });
            // Enter acts as OK and Esc acts as Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The checks write their findings here before the dialog is shown.
        /// </summary>
        public IUserMessages UserMessages
        {
            // Returns the dialog itself, so messages written through this interface go straight
            // into the list and the counts.
            get { return this; }
        }

        public void AddError(string message)
        {
            // Incremented before the row is added so that UpdateSummary already sees the new
            // error.
            _errorCount++;
            _messagesListView.Items.Add(new ListViewItem(new[] { "Error", message }));
            UpdateSummary();
        }

        public void AddWarning(string message)
        {
            _messagesListView.Items.Add(new ListViewItem(new[] { "Warning", message }));
            UpdateSummary();
        }

        public bool ContainsMessages
        {
            get { return _messagesListView.Items.Count > 0; }
        }

        public int ErrorCount
        {
            get { return _errorCount; }
        }

        private void UpdateSummary()
        {
            // Example: five rows, two of them errors, give three warnings and the error wording.
            // With no errors, only the warnings wording shows, and it tells the user that OK
            // continues.
            int warnings = _messagesListView.Items.Count - _errorCount;
            _summaryLabel.Text = _errorCount > 0
                ? string.Format("{0} error(s) and {1} warning(s). The errors must be corrected before the project can be saved.", _errorCount, warnings)
                : string.Format("{0} warning(s). Click OK to continue or Cancel to go back.", warnings);
        }
    }
}
