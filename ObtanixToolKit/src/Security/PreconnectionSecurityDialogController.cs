/*
 * Shows a modal log-in dialog for a device that is not yet connected and turns what the user typed
 * into account-based credentials. Its panel has an account row and a password row but no level
 * row. The panel's change event enables Log In only while an account name is typed. A Log In click
 * stores Credentials and sets the dialog result to OK, which ends ShowDialog; Cancel ends it with
 * Credentials left null.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess.Security;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Asks for the account and password a device wants before the connection to it is made, in
    /// the log-in dialog; Credentials stays null when the user cancels.
    /// </summary>
    public class PreconnectionSecurityDialogController : IDisposable
    {
        private readonly IWin32Window _owner;
        private readonly SecurityLoginPanel _panel;
        private readonly SecurityLoginDialog _dialog;

        public PreconnectionSecurityDialogController(IWin32Window owner, string deviceId)
        {
            _owner = owner;
            _panel = new SecurityLoginPanel("The device " + deviceId + " asks for an account before it connects.", true, null);
            _dialog = new SecurityLoginDialog(_panel);
            _panel.CredentialsChanged += PanelCredentialsChanged;
            _dialog.LogInButtonClicked += LogInButtonClicked;
        }

        public AccountBasedSecurityCredentials Credentials { get; private set; }

        public void PromptForCredentials()
        {
            // Blocks until Log In or Cancel closes the dialog, so read Credentials after this
            // returns.
            _dialog.ShowDialog(_owner);
        }

        public void Dispose()
        {
            _panel.CredentialsChanged -= PanelCredentialsChanged;
            _dialog.LogInButtonClicked -= LogInButtonClicked;
            _dialog.Dispose();
        }

        private void PanelCredentialsChanged()
        {
            // Only the account name is required, so an empty password still enables Log In.
            _dialog.LogInButtonEnabled = _panel.AccountName.Length > 0;
        }

        private void LogInButtonClicked()
        {
            Credentials = new AccountBasedSecurityCredentials(_panel.AccountName, _panel.Password);
            _dialog.DialogResult = DialogResult.OK;
        }
    }
}
