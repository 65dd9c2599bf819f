/*
 * Wraps the error messages panel in a fixed-layout dialog. The dictionary passed in is handed to
 * the panel, and ErrorMessages reads the panel's current value back. OK validates through the
 * panel, with the form as owner, and closes the dialog with OK only when validation succeeds;
 * Cancel closes it with Cancel directly.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    /// <summary>
    /// Dialog around <see cref="FunctionErrorMessagesEditorPanel"/>; OK is taken only when the
    /// messages are valid.
    /// </summary>
    public class FunctionErrorMessagesEditorForm : Form
    {
        private readonly FunctionErrorMessagesEditorPanel _panel = new FunctionErrorMessagesEditorPanel();

        public FunctionErrorMessagesEditorForm(Dictionary<int, string> errorMessages)
        {
            Text = "Function Error Messages";
            ClientSize = new Size(400, 260);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            var okButton = new Button { Text = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            okButton.SetBounds(232, 228, 75, 23);
            // OK has no DialogResult of its own, so a failed validation leaves the dialog open;
            // setting DialogResult in this handler is what closes it.
            okButton.Click += delegate
            {
                if (_panel.ValidateMessages(this))
                    DialogResult = DialogResult.OK;
            };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            cancelButton.SetBounds(316, 228, 75, 23);
            _panel.SetBounds(8, 8, 384, 212);
            // Anchored on all sides, the panel grows with the form while the buttons stay at the
            // bottom right.
            _panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _panel.ErrorMessages = errorMessages;
            Controls.AddRange(new Control[] { _panel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public Dictionary<int, string> ErrorMessages
        {
            get { return _panel.ErrorMessages; }
        }
    }
}
