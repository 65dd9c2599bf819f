/*
 * Runs the security login step of a wizard. BeginLogIn attaches to the Next button, shows the
 * panel that SecurityFactory builds for the device, and waits. When Next is pressed, a login
 * starts if credentials are available; otherwise the step finishes at once, and a successful
 * attempt also finishes it. Finishing detaches all handlers through Dispose and then hands the
 * device's Security to the loginFinished callback.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKit.Wizard
{
    public class SecurityLogin : IDisposable
    {
        private Device _device;
        private ISecurityLoginPanelController _securityLoginPanelController;
        private IWizardUI _wizardForm;
        private Action<ISecurity> _loginFinished;

        public SecurityLogin(Device device, IWizardUI wizardForm, Action<ISecurity> loginFinished)
        {
            _device = device;
            _wizardForm = wizardForm;
            _loginFinished = loginFinished;
        }

        public void Dispose()
        {
            if (_wizardForm != null)
            {
                _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
                _wizardForm = null;
            }

            if (_securityLoginPanelController != null)
            {
                _securityLoginPanelController.LogInAttemptCompleted -= LoginAttemptCompleted;
                _securityLoginPanelController.Dispose();
                _securityLoginPanelController = null;
            }
        }

        public void BeginLogIn()
        {
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
            _wizardForm.NextButtonEnabled = true;
            _securityLoginPanelController = SecurityFactory.Build(_device);
            _securityLoginPanelController.LogInAttemptCompleted += LoginAttemptCompleted;
            _wizardForm.SwitchPanel(_securityLoginPanelController.SecurityLoginPanel, "Security Login", "Security login requested.");
        }

        /// <summary>
        /// A failed attempt leaves the panel and its handlers in place, so the user can press Next
        /// again to retry.
        /// </summary>
        private void LoginAttemptCompleted(bool succeeded)
        {
            if (succeeded)
            {
                LogInFinished();
            }
        }

        void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            if (_securityLoginPanelController.CredentialsAvailable)
            {
                _securityLoginPanelController.LogIn();
            }
            else
            {
                LogInFinished();
            }
        }

        private void LogInFinished()
        {
            // Detaching first means a later Next click on the reused wizard form no longer reaches
            // this object. Dispose does not clear _device, so it can still be read afterwards.
            Dispose();
            _loginFinished(_device.Security);
        }
    }
}
