using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// The log-in for loading an application into a secured device: the device's seed is shown,
    /// and the user types the authorization code (the key) issued for it.
    /// </summary>
    public class SeedKeySecurityLoginPanel : UserControl
    {
        private readonly Label _messageLabel = new Label();
        private readonly Label _seedLabel = new Label();
        private readonly TextBox _seedTextBox = new TextBox();
        private readonly Label _codeLabel = new Label();
        private readonly TextBox _codeTextBox = new TextBox();
        private bool _enterPressed;

        /// <summary>
        /// Raised when the code is edited or Enter is pressed in it.
        /// </summary>
        public event Action<SeedKeySecurityLoginPanel> StatusChanged;

        public SeedKeySecurityLoginPanel(ISession session, byte[] seed)
        {
            _messageLabel.SetBounds(8, 8, 360, 40);
            _messageLabel.Text = "Loading an application into " + session.DeviceId + " needs an authorization code. Give the seed below to obtain the code for it.";
            _seedLabel.Text = "Seed:";
            _seedLabel.SetBounds(8, 59, 110, 20);
            _seedTextBox.ReadOnly = true;
            _seedTextBox.SetBounds(120, 56, 240, 20);
            _seedTextBox.Name = "_seedTextBox";
            _codeLabel.Text = "&Authorization code:";
            _codeLabel.SetBounds(8, 87, 110, 20);
            _codeTextBox.SetBounds(120, 84, 240, 20);
            _codeTextBox.Name = "_codeTextBox";
            _codeTextBox.TextChanged += delegate { OnStatusChanged(false); };
            _codeTextBox.KeyDown += CodeKeyDown;
            Controls.AddRange(new Control[] { _messageLabel, _seedLabel, _seedTextBox, _codeLabel, _codeTextBox });
            Size = new Size(380, 120);
            ShowSeed(seed);
        }

        public bool AuthorizationCodeAvailable
        {
            get { return AuthorizationCode.Length > 0; }
        }

        public string AuthorizationCode
        {
            get { return _codeTextBox.Text.Trim(); }
        }

        /// <summary>
        /// Whether the last change of status was Enter pressed in the code.
        /// </summary>
        public bool EnterPressed
        {
            get { return _enterPressed; }
        }

        /// <summary>
        /// The code was refused; the device gave a new seed to try again with.
        /// </summary>
        public void LogInFailed(byte[] seed)
        {
            _messageLabel.Text = "The authorization code was refused. Obtain the code for the new seed and try again.";
            ShowSeed(seed);
            _codeTextBox.Clear();
            _codeTextBox.Focus();
        }

        private void ShowSeed(byte[] seed)
        {
            _seedTextBox.Text = string.Concat(seed.Select(b => b.ToString("X2")));
        }

        private void CodeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                OnStatusChanged(true);
            }
        }

        private void OnStatusChanged(bool enterPressed)
        {
            _enterPressed = enterPressed;
            if (StatusChanged != null)
            {
                StatusChanged(this);
            }
        }
    }
}
