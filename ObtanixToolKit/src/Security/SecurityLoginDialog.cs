using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// The log-in dialog of a device: its login panel (account, level, password) above the Log In
    /// and Cancel buttons. Log In only tells the controller (SecurityLoginDialogController), which
    /// closes the dialog once the device has logged in.
    /// </summary>
    public class SecurityLoginDialog : Form
    {
        private readonly Button _logInButton = new Button();
        private readonly Button _cancelButton = new Button();

        public event Action LogInButtonClicked;

        public SecurityLoginDialog(UserControl securityLoginPanel)
        {
            Text = "Security Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            securityLoginPanel.Location = Point.Empty;
            ClientSize = new Size(Math.Max(securityLoginPanel.Width, 200), securityLoginPanel.Height + 40);
            _logInButton.Name = "_logInButton";
            _logInButton.Text = "&Log In";
            _logInButton.Enabled = false;
            _logInButton.SetBounds(ClientSize.Width - 168, securityLoginPanel.Height + 8, 75, 25);
            _logInButton.Click += delegate
            {
                if (LogInButtonClicked != null)
                {
                    LogInButtonClicked();
                }
            };
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.SetBounds(ClientSize.Width - 87, securityLoginPanel.Height + 8, 75, 25);
            AcceptButton = _logInButton;
            CancelButton = _cancelButton;
            Controls.AddRange(new Control[] { securityLoginPanel, _logInButton, _cancelButton });
        }

        public bool LogInButtonEnabled
        {
            set { _logInButton.Enabled = value; }
        }
    }
}
