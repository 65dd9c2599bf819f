/*
 * Tracks the security level a Servlink device granted and answers authorization checks from it.
 * LogIn, LogOut and ReLogin either fail at once through their callback or send one LogIn request
 * through SendLogIn, and the level is set only from the device's reply. The session's events drive
 * the rest: Connected marks the security initialized at level 0 and notifies listeners,
 * Reconnecting resets it without notice, and Disposed unsubscribes and drops every listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using ServlinkCredentials = Obtanix.Servlink.Request.SecurityCredentials;
using SecurityCredentials = Obtanix.DataAccess.SecurityCredentials;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Servlink message-based security: the session logs in by sending a security level with the
    /// authorization code of its password, and the device grants the level or refuses. The device
    /// forgets the log-in when it is identified again, so after each (re)connection the security
    /// initializes at level 0; a device that was logged in then logs in again (ReLogin).
    /// </summary>
    public class MessageBasedSecurity : ISecurity
    {
        private readonly ISession _session;
        private Action<ISecurity> _securityInitialized;
        /// <summary>
        /// The granted level, 0 when logged out; AuthorizedAt compares against it, so after a grant
        /// of 2 levels 0 to 2 pass and 3 fails.
        /// </summary>
        private int _level;
        /// <summary>
        /// True from sending until the reply; it makes ReadyForLogIn false, so log-ins never
        /// overlap.
        /// </summary>
        private bool _isLoggingIn;
        /// <summary>
        /// Stored only when the device accepts a log-in and cleared by an accepted log-out; ReLogin
        /// repeats it.
        /// </summary>
        private SecurityCredentials _lastLoginCredentials;

        public event Action<ISecurity> SecurityLevelChanged;

        public MessageBasedSecurity(ISession session)
        {
            _session = session;
            _session.Connected += SessionConnected;
            _session.Reconnecting += SessionReconnecting;
            _session.Disposed += SessionDisposed;
            // A session already connected counts as initialized; otherwise Connected initializes
            // it.
            IsInitialized = session.IsConnected;
        }

        /// <summary>
        /// A subscriber added once the security is initialized is called at once.
        /// </summary>
        public event Action<ISecurity> SecurityInitialized
        {
            add
            {
                _securityInitialized += value;
                if (IsInitialized)
                {
                    value(this);
                }
            }
            remove { _securityInitialized -= value; }
        }

        public bool IsInitialized { get; private set; }

        public bool IsLoggedIn => _level > 0;

        public bool AuthorizedAt(int level)
        {
            return level <= _level;
        }

        public object LastLoginCredentials => _lastLoginCredentials;

        public bool IsValidCredentials(object securityCredentials)
        {
            var credentials = securityCredentials as SecurityCredentials;
            // The upper bound of 255 on the level is checked only by LogIn.
            return credentials != null && credentials.Level >= 0 && !string.IsNullOrEmpty(credentials.Password);
        }

        public bool ReadyForLogIn => IsInitialized && !_isLoggingIn && _session.IsConnected;

        public void LogIn(string password, int level, Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            if (!ReadyForLogIn)
            {
                loginOutFailed?.Invoke(this, new InvalidOperationException("The device is not ready for a log-in."));
                return;
            }
            // The level must fit the one byte of the LogIn request.
            if (level < 0 || level > byte.MaxValue || password == null)
            {
                loginOutFailed?.Invoke(this, new ArgumentException("Invalid security level or password."));
                return;
            }
            var credentials = new ServlinkCredentials(level, password);
            // The credentials are remembered only once the device has accepted them.
            SendLogIn(credentials, () => _lastLoginCredentials = new SecurityCredentials(level, password), loginSucceeded, loginOutFailed);
        }

        /// <summary>
        /// Uses the credentials kept for this session's device and SID.
        /// </summary>
        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginFailed)
        {
            object credentials;
            var key = new DeviceIdAndSidSpecification(_session.DeviceId, _session.SidDocument.Specification);
            // The key is the device identifier with the SID specification; no dictionary or no
            // entry fails before anything is sent.
            if (credentialsDictionary == null || !credentialsDictionary.TryGetValue(key, out credentials))
            {
                loginFailed?.Invoke(this, new ArgumentException("No credentials for session's SID Specification"));
                return;
            }
            if (!IsValidCredentials(credentials))
            {
                loginFailed?.Invoke(this, new ArgumentException("Credentials specified are invalid."));
                return;
            }
            var securityCredentials = (SecurityCredentials)credentials;
            LogIn(securityCredentials.Password, securityCredentials.Level, loginSucceeded, loginFailed);
        }

        public void LogOut(Action<ISecurity> logoutSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            if (!ReadyForLogIn)
            {
                loginOutFailed?.Invoke(this, new InvalidOperationException("The device is not ready for a log-out."));
                return;
            }
            // Level 0 logs out; once that is accepted nothing remains for ReLogin.
            SendLogIn(new ServlinkCredentials(0, 0), () => _lastLoginCredentials = null, logoutSucceeded, loginOutFailed);
        }

        public void ReLogin(Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            if (_lastLoginCredentials == null)
            {
                loginOutFailed?.Invoke(this, new InvalidOperationException("There was no log-in to repeat."));
                return;
            }
            LogIn(_lastLoginCredentials.Password, _lastLoginCredentials.Level, loginSucceeded, loginOutFailed);
        }

        private void SendLogIn(ServlinkCredentials credentials, Action accepted, Action<ISecurity> succeeded, LogInOutFailedDelegate failed)
        {
            _isLoggingIn = true;
            var message = new Message(Command.LogIn, null);
            // Level (1 byte), then the authorization code (4), as Command.LogIn lays out.
            message.Arguments.WriteUInt8((byte)credentials.Level);
            message.Arguments.WriteInt32(credentials.AuthorizationCode);
            ((Session)_session).Execute(message, (int)Priority.Highest, reply =>
            {
                // Cleared on every reply so another log-in can follow; on failure _level keeps its
                // value.
                _isLoggingIn = false;
                if (!reply.DidSucceed)
                {
                    // Denied means a wrong code; any other failed status becomes an IOException
                    // with the reply's description.
                    failed?.Invoke(this, reply.Status == ReplyStatus.Denied
                        ? (Exception)new UnauthorizedAccessException("Invalid Password")
                        : new IOException(reply.Describe()));
                    return;
                }
                accepted();
                // The level comes from the reply, so it is the level granted, not the one asked
                // for.
                _level = reply.Data.ReadUInt8();
                SecurityLevelChanged?.Invoke(this);
                succeeded?.Invoke(this);
            });
        }

        /// <summary>
        /// The device has forgotten any log-in, so the level returns to 0 before listeners hear,
        /// and they may call ReLogin.
        /// </summary>
        private void SessionConnected(Obtanix.DataAccess.ISession session, bool isReconnecting)
        {
            IsInitialized = true;
            _level = 0;
            _securityInitialized?.Invoke(this);
        }

        /// <summary>
        /// The log-in is lost with the link; listeners hear of it when the security initializes
        /// again, so a device that was logged in logs in again.
        /// </summary>
        private void SessionReconnecting(Obtanix.DataAccess.ISession session)
        {
            // Cleared so a log-in can start once the session connects again; SecurityLevelChanged
            // is not raised.
            IsInitialized = false;
            _isLoggingIn = false;
            _level = 0;
        }

        /// <summary>
        /// Unsubscribes and drops listeners so the disposed session holds no references to this
        /// security.
        /// </summary>
        private void SessionDisposed(Obtanix.DataAccess.ISession session)
        {
            _session.Connected -= SessionConnected;
            _session.Reconnecting -= SessionReconnecting;
            _session.Disposed -= SessionDisposed;
            IsInitialized = false;
            _level = 0;
            _securityInitialized = null;
            SecurityLevelChanged = null;
        }
    }
}
