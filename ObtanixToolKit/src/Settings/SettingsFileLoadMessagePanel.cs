/*
 * Edits the message shown when a file is loaded to a device: whether to show it, its text, and
 * whether to add a warning icon. Callers fill the controls through Initialize and read them back
 * through the three read-only properties. The message box and warning option stay enabled only
 * while the show-message box is checked.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsFileLoadMessagePanel : UserControl
    {
        public SettingsFileLoadMessagePanel()
        {
            InitializeComponent();
        }

        public void Initialize(bool showMessage, string message, bool showAsWarning)
        {
            _showMessageCheckBox.Checked = showMessage;
            _messageTextBox.Text = message;
            _showAsWarningCheckBox.Checked = showAsWarning;
            // CheckedChanged fires only on a change, so enablement is refreshed here even when
            // showMessage equals the checked default.
            SetEnablement();
        }

        public bool ShowMessage
        {
            get
            {
                return _showMessageCheckBox.Checked;
            }
        }

        public string Message
        {
            get
            {
                return _messageTextBox.Text;
            }
        }

        public bool ShowAsWarning
        {
            get
            {
                return _showAsWarningCheckBox.Checked;
            }
        }

        private void _showMessageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetEnablement();
        }

        private void SetEnablement()
        {
            _messageLabel.Enabled = _showMessageCheckBox.Checked;
            _messageTextBox.Enabled = _showMessageCheckBox.Checked;
            _showAsWarningCheckBox.Enabled = _showMessageCheckBox.Checked;
        }
    }
}
