/*
 * Owns a SecurityLoginPanel for one device and runs a log-in with its values, leaving the
 * device-specific call to each subclass. LogIn blocks overlapping attempts, shows a progress
 * message and calls the abstract LogIn with two callbacks. Those callbacks clear the guard and
 * raise LogInAttemptCompleted with the outcome. Panel edits are passed on as CredentialsChanging,
 * carrying whether CredentialsAvailable now holds. The subclasses differ in which rows the panel
 * shows, what counts as available and which overload of the device's security log-in they call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Logs a device in with what the user typed in a SecurityLoginPanel. The kinds of device
    /// security (SecurityFactory picks one) differ in what they ask for and how they log in.
    /// </summary>
    public abstract class SecurityLoginPanelController : ISecurityLoginPanelController
    {
        protected readonly Device _device;
        private readonly SecurityLoginPanel _panel;
        /// <summary>
        /// Set when a log-in starts and cleared only by one of the two callbacks; until one runs,
        /// LogIn does nothing.
        /// </summary>
        private bool _loggingIn;

        public event Action<bool> LogInAttemptCompleted;

        public event Action<bool> CredentialsChanging;

        protected SecurityLoginPanelController(Device device, bool withAccount, object[] levels)
        {
            _device = device;
            _panel = new SecurityLoginPanel("Log in to " + device.Session.DeviceId + ".", withAccount, levels);
            _panel.CredentialsChanged += PanelCredentialsChanged;
        }

        public UserControl SecurityLoginPanel
        {
            get { return _panel; }
        }

        protected SecurityLoginPanel Panel
        {
            get { return _panel; }
        }

        public virtual bool CredentialsAvailable
        {
            // The default rule is that a password must be typed; account-based security overrides
            // this.
            get { return _panel.Password.Length > 0; }
        }

        /// <summary>
        /// A log-in started while another runs is ignored.
        /// </summary>
        public void LogIn()
        {
            if (_loggingIn)
            {
                return;
            }
            _loggingIn = true;
            // This replaces the panel's greeting. The failure callback overwrites it with the
            // reason, and success leaves it as it is.
            _panel.Message = "Logging in...";
            // The callbacks may run later than this call; the guard stays set until one of them
            // does.
            LogIn(LogInSucceeded, LogInFailed);
        }

        protected abstract void LogIn(Action<ISecurity> succeeded, LogInOutFailedDelegate failed);

        public void Dispose()
        {
            _panel.CredentialsChanged -= PanelCredentialsChanged;
            _panel.Dispose();
        }

        private void LogInSucceeded(ISecurity security)
        {
            _loggingIn = false;
            if (LogInAttemptCompleted != null)
            {
                LogInAttemptCompleted(true);
            }
        }

        private void LogInFailed(ISecurity security, Exception exception)
        {
            _loggingIn = false;
            // The exception is read here, so the failure callback must be given one.
            _panel.Message = "Log-in failed: " + exception.Message;
            if (LogInAttemptCompleted != null)
            {
                LogInAttemptCompleted(false);
            }
        }

        private void PanelCredentialsChanged()
        {
            if (CredentialsChanging != null)
            {
                CredentialsChanging(CredentialsAvailable);
            }
        }

        /// <summary>
        /// Wraps the credentials in a one-entry map keyed by this device's id and SID
        /// specification, the form that the account-based log-in takes.
        /// </summary>
        protected Dictionary<DeviceIdAndSidSpecification, object> CredentialsFor(object credentials)
        {
            return new Dictionary<DeviceIdAndSidSpecification, object>
            {
                { new DeviceIdAndSidSpecification(_device.Session.DeviceId, _device.Session.SidDocument.Specification), credentials }
            };
        }
    }

    /// <summary>
    /// Servlink message security: a password for one of the levels the SID names.
    /// </summary>
    public class MsgSecurityLoginPanelController : SecurityLoginPanelController
    {
        public MsgSecurityLoginPanelController(Device device)
            : base(device, false, Levels(device))
        {
        }

        private static object[] Levels(Device device)
        {
            SecurityLevelDescriptor[] levels = device.Session.SidDocument.SecurityDescriptor.SecurityLevels;
            // When the SID names no levels, a single level numbered 1 is offered, so the level row
            // always appears and SelectedLevel is never null.
            return levels != null && levels.Length > 0 ? levels.Cast<object>().ToArray() : new object[] { new SecurityLevelDescriptor(1, "Level 1") };
        }

        protected override void LogIn(Action<ISecurity> succeeded, LogInOutFailedDelegate failed)
        {
            // The cast holds because every item in the level list is a SecurityLevelDescriptor,
            // taken either from the SID or from the fallback in Levels.
            _device.Security.LogIn(Panel.Password, ((SecurityLevelDescriptor)Panel.SelectedLevel).Number, succeeded, failed);
        }
    }

    /// <summary>
    /// Account-based security: an account name and its password.
    /// </summary>
    public class AccountSecurityLoginPanelController : SecurityLoginPanelController
    {
        public AccountSecurityLoginPanelController(Device device)
            : base(device, true, null)
        {
        }

        public override bool CredentialsAvailable
        {
            // The account name alone decides, so a blank password is allowed.
            get { return Panel.AccountName.Length > 0; }
        }

        protected override void LogIn(Action<ISecurity> succeeded, LogInOutFailedDelegate failed)
        {
            _device.Security.LogIn(CredentialsFor(new AccountBasedSecurityCredentials(Panel.AccountName, Panel.Password)), succeeded, failed);
        }
    }

    /// <summary>
    /// Data-access security: a password the device checks itself, which gives the level.
    /// </summary>
    public class DASecurityLoginPanelController : SecurityLoginPanelController
    {
        public DASecurityLoginPanelController(Device device)
            : base(device, false, null)
        {
        }

        protected override void LogIn(Action<ISecurity> succeeded, LogInOutFailedDelegate failed)
        {
            // The panel was built without levels, so level 0 is passed instead of a chosen one.
            _device.Security.LogIn(Panel.Password, 0, succeeded, failed);
        }
    }
}
