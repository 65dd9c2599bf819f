/*
 * Shows a modal login dialog for a device and keeps its login button in step with the session and
 * the credential panel. The constructor gets a panel controller from SecurityFactory, hosts that
 * controller's panel in the dialog, and subscribes to dialog, panel and session events. Dispose
 * must be called to undo those subscriptions and to dispose both objects. A click disables the
 * button and starts a login through the panel controller. Success closes the dialog with OK and
 * failure re-enables the button, while session reconnecting, connecting and disposal disable the
 * button, re-enable it or close the dialog.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Security
{
    public class SecurityLoginDialogController : IDisposable
    {
        private readonly Device _device;
        private IWin32Window _owner;
        private SecurityLoginDialog _securityLoginDialog;
        private ISecurityLoginPanelController _securityLoginPanelController;

        public SecurityLoginDialogController(Device device, IWin32Window owner)
        {
            _device = device;
            _owner = owner;
            
            // The panel controller is built first because the dialog's constructor takes the panel
            // it exposes.
            _securityLoginPanelController = SecurityFactory.Build(device);
            _securityLoginDialog = new SecurityLoginDialog(_securityLoginPanelController.SecurityLoginPanel);

            _securityLoginPanelController.LogInAttemptCompleted += LogInAttemptCompleted;
            _securityLoginDialog.LogInButtonClicked += LogInButtonClicked;
            _securityLoginPanelController.CredentialsChanging += CredentialsChanging;
            _device.Session.Connected += SessionConnected;
            _device.Session.Disposed += SessionDisposed;
            _device.Session.Reconnecting += SessionReconnecting;
        }

        /// <summary>
        /// Unsubscribes before disposing so no handler runs against a disposed dialog; the fields
        /// are set to null so a second call skips those parts.
        /// </summary>
        public void Dispose()
        {
            if (_device.Session != null)
            {
                _device.Session.Connected -= SessionConnected;
                _device.Session.Disposed -= SessionDisposed;
                _device.Session.Reconnecting -= SessionReconnecting;
            }
            if (_securityLoginDialog != null)
            {
                _securityLoginDialog.LogInButtonClicked -= LogInButtonClicked;
                _securityLoginDialog.Dispose();
                _securityLoginDialog = null;
            }
            if (_securityLoginPanelController != null)
            {
                _securityLoginPanelController.CredentialsChanging -= CredentialsChanging;
                _securityLoginPanelController.LogInAttemptCompleted -= LogInAttemptCompleted;
                _securityLoginPanelController.Dispose();
                _securityLoginPanelController = null;
            }
        }

        public void LogIn()
        {
            // Blocks until the dialog closes, whether through a successful login, session disposal
            // or the user closing it.
            _securityLoginDialog.ShowDialog(_owner);
        }

        private void SessionReconnecting(ISession session)
        {
            _securityLoginDialog.LogInButtonEnabled = false;
        }
        
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            // After a connection or reconnection the button is enabled only if the panel reports
            // credentials.
            _securityLoginDialog.LogInButtonEnabled = _securityLoginPanelController.CredentialsAvailable;
        }

        private void SessionDisposed(ISession session)
        {
            _securityLoginDialog.Close();
        }

        private void CredentialsChanging(bool credentialsAvailable)
        {
            _securityLoginDialog.LogInButtonEnabled = credentialsAvailable;
        }

        private void LogInAttemptCompleted(bool succeeded)
        {
            if (succeeded)
            {
                // Setting DialogResult on a modal form closes it, and ShowDialog in LogIn then
                // returns OK.
                _securityLoginDialog.DialogResult = DialogResult.OK;
            }
            else
            {
                _securityLoginDialog.LogInButtonEnabled = true;
            }
        }

        private void LogInButtonClicked()
        {
            // Disabled first so repeated clicks cannot start a second attempt before
            // LogInAttemptCompleted re-enables it.
            _securityLoginDialog.LogInButtonEnabled = false;
            _securityLoginPanelController.LogIn();
        }
    }
}
