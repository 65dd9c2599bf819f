/*
 * Shows a modal dialog whose panel is filled from the settings file's load message and warning
 * flag, and writes the panel's values back to the file only when OK is clicked. Cancel closes the
 * dialog without touching the file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Edits the message a settings file shows when it is loaded into a device; OK writes it to
    /// the file (no message when "show" is cleared).
    /// </summary>
    public class EditSettingsFileLoadMessageDialog : Form
    {
        private readonly SettingsFile _settingsFile;
        private readonly SettingsFileLoadMessagePanel _loadMessagePanel = new SettingsFileLoadMessagePanel();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public EditSettingsFileLoadMessageDialog(SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
            Text = "Load Message";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            _loadMessagePanel.Location = new Point(8, 8);
            _loadMessagePanel.Name = "_loadMessagePanel";
            // The show box starts checked only when the file has a non-empty message; an empty
            // string counts as no message.
            _loadMessagePanel.Initialize(!string.IsNullOrEmpty(settingsFile.LoadMessage), settingsFile.LoadMessage, settingsFile.ShowLoadMessageAsWarning);
            _okButton.Text = "OK";
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Click += OkButtonClick;
            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            int y = _loadMessagePanel.Bottom + 8;
            // The width is the panel's right edge plus an 8-pixel margin, but at least 260. For
            // example, a panel ending at 300 gives 308, and one ending at 200 gives 260.
            ClientSize = new Size(Math.Max(_loadMessagePanel.Right + 8, 260), y + 32);
            // The buttons are right-aligned: Cancel ends 12 pixels from the right edge, and OK
            // ends 8 pixels to the left of Cancel.
            _okButton.SetBounds(ClientSize.Width - 170, y, 75, 23);
            _cancelButton.SetBounds(ClientSize.Width - 87, y, 75, 23);
            Controls.AddRange(new Control[] { _loadMessagePanel, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            if (_loadMessagePanel.ShowMessage)
            {
                _settingsFile.LoadMessage = _loadMessagePanel.Message;
                _settingsFile.ShowLoadMessageAsWarning = _loadMessagePanel.ShowAsWarning;
            }
            else
            {
                // Clearing the show box also clears the warning flag, so no warning flag is kept
                // without a message.
                _settingsFile.LoadMessage = null;
                _settingsFile.ShowLoadMessageAsWarning = false;
            }
        }
    }
}
