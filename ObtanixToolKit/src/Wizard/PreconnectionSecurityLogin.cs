/*
 * Shows a login panel in the wizard and hands the entered account and password to the callback it
 * was given, when Next is clicked or Enter is pressed with an account name. PromptForCredentials
 * must run first, because the handlers read the panel it creates. Dispose unhooks Next and
 * disposes the panel.
 */
using System;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The wizard page that asks for the account and password a device wants before the
    /// connection to it is made; Next hands them on.
    /// </summary>
    public class PreconnectionSecurityLogin : IDisposable
    {
        private readonly string _deviceId;
        private readonly IWizardUI _wizardUI;
        private readonly Action<AccountBasedSecurityCredentials> _credentialsSupplied;
        private SecurityLoginPanel _panel;

        public PreconnectionSecurityLogin(string deviceId, IWizardUI wizardUI, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            _deviceId = deviceId;
            _wizardUI = wizardUI;
            _credentialsSupplied = credentialsSupplied;
        }

        public string DeviceId
        {
            get { return _deviceId; }
        }

        public void PromptForCredentials()
        {
            _panel = new SecurityLoginPanel("The device " + _deviceId + " asks for an account before it connects.", true, null);
            _panel.CredentialsChanged += PanelCredentialsChanged;
            _panel.EnterPressed += Supply;
            // Removed again in Supply and in Dispose; removing a handler twice does no harm.
            _wizardUI.NextButtonClicked += NextButtonClicked;
            _wizardUI.SwitchPanel(_panel, "Security Login", "Enter the account to connect with.");
            // Next stays off until the account name has at least one character.
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.ShowReadyState();
        }

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            if (_panel != null)
            {
                _panel.Dispose();
                _panel = null;
            }
        }

        private void PanelCredentialsChanged()
        {
            _wizardUI.NextButtonEnabled = _panel.AccountName.Length > 0;
        }

        private void NextButtonClicked(object sender, EventArgs e)
        {
            // The wizard raises NextButtonClicked whatever page is shown, so a click counts only
            // while this panel is current.
            if (_wizardUI.CurrentPanel == _panel)
            {
                Supply();
            }
        }

        private void Supply()
        {
            // Also guards the Enter key path, which the disabled Next button does not cover.
            if (_panel.AccountName.Length == 0)
            {
                return;
            }
            // Next is unhooked and the wizard shown busy before the callback, so another Next
            // click does not supply the credentials again.
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.ShowBusyState();
            // The password may be empty; only the account name is required.
            _credentialsSupplied(new AccountBasedSecurityCredentials(_panel.AccountName, _panel.Password));
        }
    }
}
