/*
 * Tracks and changes one session's device security level through three parameters: a password that
 * is written, a level that is read, and a random number whose change after a write is taken as the
 * device's response. A parameter document arriving through the Device setter binds the parameters
 * and starts reading the level. From there, _state sequences initialization, the password write,
 * the random-number change and the final level check. Log-in or log-out requests made before the
 * random number is known are parked in _deferredSetSecurityLevel and replayed once it is. Results
 * reach callers through one-shot callbacks and the SecurityInitialized and SecurityLevelChanged
 * events.
 */
namespace Obtanix.DataAccess
{
    using System;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Sid;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Globalization;
    using System.Collections.Generic;
    using Obtanix.DataAccess.Security;


    public class DASecurity : ISecurity
    {
        /// <summary>
        /// Starts at InitializingLevel, the enum's default, and returns there whenever the
        /// parameter document goes away. A log-in typically runs LevelInitialized,
        /// InitializingRandomNumber, RandomNumberInitialized, PasswordWritten and
        /// PasswordProcessed, then goes back to RandomNumberInitialized, or to LevelInitialized
        /// once high-priority monitoring is switched off. The AndRandomNumber state means a request
        /// arrived while the level was still unread.
        /// </summary>
        private enum State
        {
            InitializingLevel,
            LevelInitialized,
            InitializingLevelAndRandomNumber,
            InitializingRandomNumber,
            RandomNumberInitialized,
            PasswordWritten,
            PasswordProcessed,
            Disposed
        };

        /// <summary>
        /// Also compared with the level read back: after a non-logout password, a level equal to
        /// this value counts as a rejected password.
        /// </summary>
        private const string LogoutPassword = "0"; // Yes, seriously.
        private const string MinimumAuthorityLevel = "0";

        private readonly ISession _session;
        private readonly ServlinkDASecurityDescriptor _securityDescriptor;
        private readonly ISynchronizeInvoke _synchronizingObject;

        private IBasicParameter _passwordParameter;
        private IBasicParameter _levelParameter;
        private IBasicParameter _randomNumberParameter;
        private ParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Holds the password read back after the last write and the last level observed. Its
        /// Password starts at the class default, which equals LogoutPassword before any log-in.
        /// ReLogin replays it.
        /// </summary>
        private DASecurityCredentials _lastLoginCredentials = new DASecurityCredentials();

        private Device _device;
        private Action<ISecurity> _securityInitialized;
        /// <summary>
        /// Holds at most one pending request, and a newer one replaces the older. It is kept when
        /// the parameter document goes away, so ParameterDocumentAvailable can resume it.
        /// </summary>
        private Action _deferredSetSecurityLevel;
        private State _state;
        private Action<ISecurity> _logInOutSucceeded;
        private LogInOutFailedDelegate _logInOutFailed;

        private Action<string> _randomNumberChanged;

        /// <summary>
        /// Cleared when high-priority monitoring starts, so the first reading afterwards counts as
        /// a change.
        /// </summary>
        private string _randomNumber;

        private ParameterPollingGroup _highPriorityPollingGroup;

        /// <summary>
        /// _state keeps its default, InitializingLevel, so IsInitialized stays false until a
        /// parameter document arrives and the level has been read.
        /// </summary>
        public DASecurity(ISession session, ISynchronizeInvoke synchronizingObject)
        {
            _session = session;
            _session.Disposed += SessionDisposed;
            _securityDescriptor = _session.SidDocument.SecurityDescriptor.ServlinkDASecurityDescriptor;
            _synchronizingObject = synchronizingObject;
            // Polls every 50 ms, unlike the default group created once the parameter document
            // arrives.
            _highPriorityPollingGroup = new ParameterPollingGroup(50, _synchronizingObject);
        }

        /// <summary>
        /// Switches the level and random number to 50 ms polling. When the device has a random
        /// number parameter, it also registers the listener, which hears each new value until
        /// DisableHiPriorityMonitoring. A parameter document must already be bound, since the level
        /// parameter is used directly.
        /// </summary>
        public void EnableHiPriorityMonitoring(Action<string> randomNumberChanged)
        {
            EnableHiPriorityMonitoring();
            if (_randomNumberParameter != null)
            {
                _randomNumberChanged += randomNumberChanged;
            }
        }

        /// <summary>
        /// Moves the level from the default group into the 50 ms group and adds the random number
        /// to it. The state step makes the next random-number reading count as initialization:
        /// LevelInitialized becomes InitializingRandomNumber, and InitializingLevel becomes
        /// InitializingLevelAndRandomNumber.
        /// </summary>
        private void EnableHiPriorityMonitoring()
        {
            _levelParameter.RemoveFromPollingGroup(_pollingGroup, this);
            _levelParameter.AddToPollingGroup(_highPriorityPollingGroup, this);
            _randomNumber = null;

            if (_state == State.LevelInitialized)
            {
                _state = State.InitializingRandomNumber;
            }
            else if (_state == State.InitializingLevel)
            {
                _state = State.InitializingLevelAndRandomNumber;
            }

            _randomNumberParameter.AddToPollingGroup(_highPriorityPollingGroup, this);
        }

        /// <summary>
        /// Reverses EnableHiPriorityMonitoring and drops the listener. The random number is not put
        /// back into the default group, so it is polled only while monitoring is on. Resetting to
        /// LevelInitialized therefore makes the next SetSecurityLevel defer and read a fresh random
        /// number before writing.
        /// </summary>
        public void DisableHiPriorityMonitoring()
        {
            _randomNumberChanged = null;

            // This can be called when eventually this has been disposed.  In that case, the parameter documents don't exist,
            // so we shouldn't try to remove anything.
            if (_levelParameter != null)
            {
                _levelParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _levelParameter.AddToPollingGroup(_pollingGroup, this);
            }

            if (_randomNumberParameter != null)
            {
                // No error here even if the parameter does not exist, which is the norm with personality only devices.
                _randomNumberParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _state = State.LevelInitialized;
            }
        }

        #region ISecurity Members

        public event Action<ISecurity> SecurityLevelChanged;

        /// <summary>
        /// Subscribers added after initialization are called at once, so late subscribers still get
        /// the notification.
        /// </summary>
        public event Action<ISecurity> SecurityInitialized
        {
            add
            {
                _securityInitialized += value;
                if (IsInitialized && value != null)
                {
                    value(this);
                }
            }
            remove { _securityInitialized -= value; }
        }

        /// <summary>
        /// Level 0 is always granted. Otherwise the level parameter's text, read as an integer,
        /// must be at least the requested level; with no document or no value yet the result is
        /// false. Example: text "2" grants 1 and 2 and denies 3.
        /// </summary>
        public bool AuthorizedAt(int level)
        {
            if (level == 0)
            {
                return true;
            }
            return (_levelParameter != null && _levelParameter.IsValued) ? _levelParameter.TextValue.AsInt() >= level : false;
        }

        public bool IsLoggedIn
        {
            get { return AuthorizedAt(1); }
        }

        /// <summary>
        /// True from LevelInitialized onward, including during a password write; false while the
        /// level is unread and after disposal.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _state != State.InitializingLevel &&
                    _state != State.InitializingLevelAndRandomNumber &&
                    _state != State.Disposed;
            }
        }

        /// <summary>
        /// A null or any other object gives false.
        /// </summary>
        public bool IsValidCredentials(object securityCredentials)
        {
            if (securityCredentials is DASecurityCredentials)
            {
                return !string.IsNullOrEmpty(((DASecurityCredentials)securityCredentials).Password);
            }
            else if (securityCredentials is SecurityCredentials)
            {
                return !string.IsNullOrEmpty(((SecurityCredentials)securityCredentials).Password);
            }
            return false;
        }

        public object LastLoginCredentials
        {
            get
            {
                return _lastLoginCredentials;
            }
        }

        public bool ReadyForLogIn
        {
            get { return OkayToSetSecurityLevel; }
        }

        /// <summary>
        /// Does nothing when OkayToSetSecurityLevel is false, and then neither callback runs.
        /// </summary>
        public void LogIn(string password, int level, Action<ISecurity> logInSucceeded, LogInOutFailedDelegate logInOutFailed)
        {
            if (!OkayToSetSecurityLevel)
            {
                return;
            }

            SetSecurityLevel(new DASecurityCredentials(password), logInSucceeded, logInOutFailed);
        }

        /// <summary>
        /// A missing or invalid entry for this session's device and SID specification is reported
        /// through logInOutFailed. A null dictionary, a request already pending or a session not
        /// ready returns silently.
        /// </summary>
        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, Action<ISecurity> logInSucceeded, LogInOutFailedDelegate logInOutFailed)
        {
            if (credentialsDictionary == null || _deferredSetSecurityLevel != null || !OkayToSetSecurityLevel)
            {
                return;
            }

            DeviceIdAndSidSpecification deviceIdAndSidSpecification = new DeviceIdAndSidSpecification(_session.DeviceId, _session.SidDocument.Specification);

            if (!credentialsDictionary.ContainsKey(deviceIdAndSidSpecification))
            {
                // SignalLogInOutFailed reads the callback from this field, so it must be stored
                // before that call.
                _logInOutFailed = logInOutFailed;
                SignalLogInOutFailed(new ArgumentException("No credentials for session's SID Specification"));
                return;
            }

            if (!IsValidCredentials(credentialsDictionary[deviceIdAndSidSpecification]))
            {
                _logInOutFailed = logInOutFailed;
                SignalLogInOutFailed(new ArgumentException("Credentials specified are invalid."));
                return;
            }
            SetSecurityLevel(GetDACredentials(credentialsDictionary[deviceIdAndSidSpecification]), logInSucceeded, logInOutFailed);
        }

        /// <summary>
        /// Writes LogoutPassword as the password, and only when the session is ready and at level 1
        /// or above.
        /// </summary>
        public void LogOut(Action<ISecurity> logOutSucceeded, LogInOutFailedDelegate logInOutFailed)
        {

            if (OkayToSetSecurityLevel && IsLoggedIn)
            {
                SetSecurityLevel(new DASecurityCredentials(LogoutPassword), logOutSucceeded, logInOutFailed);
            }
        }

        /// <summary>
        /// Replays the credentials last read back. It does not consult OkayToSetSecurityLevel, so
        /// SetSecurityLevel throws if a write is unresolved or the object is disposed.
        /// </summary>
        public void ReLogin(Action<ISecurity> logOutSucceeded, LogInOutFailedDelegate logInOutFailed)
        {
            SetSecurityLevel(_lastLoginCredentials, logOutSucceeded, logInOutFailed);
        }

        /// <summary>
        /// SecurityCredentials become a new DASecurityCredentials carrying only the password;
        /// anything else is cast, which is why callers check IsValidCredentials first.
        /// </summary>
        private DASecurityCredentials GetDACredentials(object credentials)
        {
            if (credentials is SecurityCredentials)
            {
                return new DASecurityCredentials(((SecurityCredentials)credentials).Password);
            }
            else
            {
                return (DASecurityCredentials)credentials;
            }
        }

        /// <summary>
        /// Requires a live, connected session whose SID document supports security, no password
        /// write awaiting completion, and no disposal.
        /// </summary>
        private bool OkayToSetSecurityLevel
        {
            get
            {
                return !_session.IsDisposed && _session.IsConnected && _session.SidDocument != null &&
                       _session.SidDocument.SupportsSecurity && _state != State.PasswordWritten && _state != State.Disposed;
            }
        }

        /// <summary>
        /// A write needs a known random number to compare against. In the four earlier states a
        /// closure with the same arguments is stored, and high-priority monitoring starts unless a
        /// random-number read is already under way. SetRandomNumber or SignalSecurityInitialized
        /// later replays the closure. In RandomNumberInitialized the callbacks are stored, the
        /// password is validated, and the write is issued with PasswordWritten as its completion.
        /// </summary>
        private void SetSecurityLevel(DASecurityCredentials credentials, Action<ISecurity> logInOutSucceeded, LogInOutFailedDelegate logInOutFailed)
        {
            // Null credentials, an unresolved write or disposal throws.
            if (credentials == null || _state == State.Disposed || _state == State.PasswordProcessed || _state == State.PasswordWritten)
            {
                throw new InvalidOperationException("Invalid call to SetSecurityLevel()");
            }

            if (_state == State.InitializingLevel || _state == State.LevelInitialized || _state == State.InitializingRandomNumber ||
                _state == State.InitializingLevelAndRandomNumber)
            {
                // Defer this until the level is initialized completely.
                _deferredSetSecurityLevel = new Action(delegate()
                {
                    SetSecurityLevel(credentials, logInOutSucceeded, logInOutFailed);
                });

                // If the random number is already being initialized, we need to not reconfigure the parameters.
                if (_state != State.InitializingRandomNumber && _state != State.InitializingLevelAndRandomNumber)
                {
                    if (_levelParameter != null)
                    {
                        EnableHiPriorityMonitoring();
                    }
                }

                return;
            }
            _logInOutFailed = logInOutFailed;

            //
            // Now that everything is properly initialized, we can proceed with writing the password parameter.
            // First, we save off the successful and unsuccessful callbacks.
            //

            _logInOutSucceeded = logInOutSucceeded;


            //
            // Validate the password
            //
            if (string.IsNullOrEmpty(credentials.Password) || !_passwordParameter.IsValidValue(new TextValue(credentials.Password, CultureInfo.CurrentCulture)))
            {
                // An empty password, or one the parameter's IsValidValue rejects, fails at once
                // without any write.
                SignalLogInOutFailed(new Exception("Invalid password value"));
                return;
            }

            // Set before writing, so a random-number change seen afterwards is taken as the
            // device's response and further requests are refused.
            _state = State.PasswordWritten;

            // The value has already been checked with IsValidValue() above, so we can simply go with the write now.
            _passwordParameter.WriteValue(new TextValue(credentials.Password, CultureInfo.CurrentCulture),
                PasswordWritten, 50, null);
        }

        public bool IsPartialPasswordValid(string newPassword)
        {
            return _passwordParameter.Descriptor.IsPartialInputValid(new TextValue(newPassword, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// On success the state stays PasswordWritten, and the outcome comes later from the
        /// random-number and level handlers. The value read back becomes the last password, which
        /// LevelParameterValueUpdated compares with LogoutPassword to tell a log-out from a log-in.
        /// </summary>
        private void PasswordWritten(bool succeeded)
        {
            if (!succeeded)
            {
                string message = "Write to password parameter failed.";
                Trace.WriteLine(message, "Servlink");
                SignalLogInOutFailed(new InvalidOperationException(message));
            }
            _lastLoginCredentials.Password = _passwordParameter.TextValue.AsString();
        }

        /// <summary>
        /// Ignores readings until the level is known. In PasswordWritten, a value differing from
        /// the one seen before the write moves to PasswordProcessed. In InitializingRandomNumber,
        /// the first value completes initialization and may release a deferred request. Later
        /// changes are only passed on.
        /// </summary>
        private void RandomNumberParameterValueUpdated(IUpdateValue obj)
        {
            if (!_randomNumberParameter.IsValued || _state == State.Disposed || _state == State.InitializingLevel)
            {
                return;
            }

            string newRandomNumber = _randomNumberParameter.ValueAsString(null, CultureInfo.CurrentCulture);

            if (_state == State.PasswordWritten && !newRandomNumber.Equals(_randomNumber))
            {
                _state = State.PasswordProcessed;
                SetRandomNumber(newRandomNumber);
            }
            else if (_state == State.InitializingRandomNumber)
            {
                _state = State.RandomNumberInitialized;
                SetRandomNumber(newRandomNumber);
            }
            else if (_state == State.RandomNumberInitialized && !newRandomNumber.Equals(_randomNumber))
            {
                SetRandomNumber(newRandomNumber);
            }
        }

        /// <summary>
        /// After PasswordProcessed, a non-logout password that yields the logout level is a wrong
        /// password. A logout password that yields any other level is a protocol failure. Otherwise
        /// the level is recorded and success and SecurityLevelChanged are raised. Example: "1234"
        /// written, level "0" reads back, so the result is Invalid Password. In other states only
        /// an actual change raises SecurityLevelChanged.
        /// </summary>
        private void LevelParameterValueUpdated(IUpdateValue obj)
        {
            if (!_levelParameter.IsValued || _state == State.Disposed)
            {
                return;
            }
            string newLevel = _levelParameter.ValueAsString(null, CultureInfo.CurrentCulture);
            if (_state == State.InitializingLevel)
            {
                _lastLoginCredentials.Level = newLevel;
                SignalSecurityInitialized();
            }
            else if (_state == State.InitializingLevelAndRandomNumber)
            {
                _lastLoginCredentials.Level = newLevel;
                SignalSecurityInitialized();
                _state = State.InitializingRandomNumber;
            }
            else if (_state == State.PasswordProcessed)
            {
                if (!_lastLoginCredentials.Password.Equals(LogoutPassword) && newLevel.Equals(LogoutPassword))
                {
                    SignalLogInOutFailed(new Exception("Invalid Password"));
                }
                else if (_lastLoginCredentials.Password.Equals(LogoutPassword) && !newLevel.Equals(LogoutPassword))
                {
                    SignalLogInOutFailed(new Exception("Protocol Failure"));
                }
                else
                {
                    _lastLoginCredentials.Level = newLevel;
                    SignalLogInSucceeded();
                    SignalSecurityLevelChanged();
                }
            }
            else if (!_lastLoginCredentials.Level.Equals(newLevel))
            {
                _lastLoginCredentials.Level = newLevel;
                SignalSecurityLevelChanged();
            }
        }

        private void PasswordParameterValueUpdated(IUpdateValue obj)
        {
        }

        /// <summary>
        /// Moves document notifications from the previous device to the new one; bound parameters
        /// stay until a document event arrives.
        /// </summary>
        public Device Device
        {
            set
            {
                if (_device != null)
                {
                    _device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
                    _device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
                }
                _device = value;
                _device.ParameterDocumentAvailable += ParameterDocumentAvailable;
                _device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
            }
        }

        /// <summary>
        /// Binds the three parameters, requests an immediate level update, and puts the level in a
        /// new default polling group; the first level value then drives SignalSecurityInitialized.
        /// A request deferred before the document existed starts high-priority monitoring here.
        /// </summary>
        private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            if (_state == State.Disposed || _session != parameterDocument.Session)
            {
                return;
            }

            _passwordParameter = parameterDocument.Parameter(_securityDescriptor.PasswordDescriptor);
            _passwordParameter.ValueUpdated += PasswordParameterValueUpdated;
            _levelParameter = parameterDocument.Parameter(_securityDescriptor.LevelDescriptor);
            _levelParameter.ValueUpdated += LevelParameterValueUpdated;
            _state = State.InitializingLevel;
            ((IUpdateValue)_levelParameter).UpdateValue(50);
            _pollingGroup = new ParameterPollingGroup(_synchronizingObject);
            _levelParameter.AddToPollingGroup(_pollingGroup, this);

            // Random number parameter does not exist in personality only devices. This is okay.
            _randomNumberParameter = parameterDocument.Parameter(_securityDescriptor.RandomNumberDescriptor);
            _randomNumberParameter.ValueUpdated += RandomNumberParameterValueUpdated;

            if (_deferredSetSecurityLevel != null)
            {
                EnableHiPriorityMonitoring();
            }
        }

        /// <summary>
        /// A null argument, as passed by SessionDisposed, skips the session check. Detaches every
        /// parameter from both groups and its handlers and returns to InitializingLevel.
        /// </summary>
        private void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
        {
            if (parameterDocument != null && _session != parameterDocument.Session)
            {
                return;
            }
            if (_levelParameter != null)
            {
                _levelParameter.RemoveFromPollingGroup(_pollingGroup, this);
                _levelParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _levelParameter.ValueUpdated -= LevelParameterValueUpdated;
                _levelParameter = null;
            }
            if (_randomNumberParameter != null)
            {
                _randomNumberParameter.RemoveFromPollingGroup(_pollingGroup, this);
                _randomNumberParameter.RemoveFromPollingGroup(_highPriorityPollingGroup, this);
                _randomNumberParameter.ValueUpdated -= RandomNumberParameterValueUpdated;
                _randomNumberParameter = null;
            }
            if (_passwordParameter != null)
            {
                _passwordParameter.ValueUpdated -= PasswordParameterValueUpdated;
                _passwordParameter = null;
            }
            _state = State.InitializingLevel;
        }

        private void SignalSecurityLevelChanged()
        {
            if (_state == State.Disposed)
            {
                return;
            }

            if (SecurityLevelChanged != null)
            {
                SecurityLevelChanged(this);
            }
        }

        /// <summary>
        /// Stores and forwards the value, then tries the deferred request, which runs only if the
        /// state is now RandomNumberInitialized.
        /// </summary>
        private void SetRandomNumber(string randomNumber)
        {
            if (_state == State.Disposed)
            {
                return;
            }

            _randomNumber = randomNumber;

            if (_randomNumberChanged != null)
            {
                _randomNumberChanged(randomNumber);
            }

            ExecuteDeferredSetSecurityLevel();
        }

        /// <summary>
        /// Advances InitializingLevel to LevelInitialized before notifying, so in that case
        /// subscribers see IsInitialized as true.
        /// </summary>
        private void SignalSecurityInitialized()
        {
            if (_state == State.InitializingLevel)
            {
                _state = State.LevelInitialized;
            }

            if (_securityInitialized != null)
            {
                _securityInitialized(this);
            }
            ExecuteDeferredSetSecurityLevel();
        }

        /// <summary>
        /// A request replayed here finds RandomNumberInitialized and proceeds straight to the
        /// write.
        /// </summary>
        private void ExecuteDeferredSetSecurityLevel()
        {
            if (_deferredSetSecurityLevel != null && _state == State.RandomNumberInitialized)
            {
                _deferredSetSecurityLevel();
                _deferredSetSecurityLevel = null;
            }
        }

        /// <summary>
        /// Returns to RandomNumberInitialized so new requests are accepted. Without a listener it
        /// drops back to normal polling, which resets the state to LevelInitialized when a random
        /// number parameter exists, so the next request reads it again. Each callback pair is used
        /// once.
        /// </summary>
        private void SignalLogInSucceeded()
        {
            _state = State.RandomNumberInitialized;
            if (_randomNumberChanged == null) 
            {
                DisableHiPriorityMonitoring();
            }
            if (_logInOutSucceeded != null) 
            {
                _logInOutSucceeded(this);
                _logInOutSucceeded = null;
            }
            _logInOutFailed = null;
        }

        /// <summary>
        /// Same state handling as SignalLogInSucceeded; the failure callback is called once and
        /// both callbacks are cleared.
        /// </summary>
        private void SignalLogInOutFailed(Exception exception)
        {
            _state = State.RandomNumberInitialized;
            if (_randomNumberChanged == null) 
            {
                DisableHiPriorityMonitoring();
            }
            if (_logInOutFailed != null)
            {
                _logInOutFailed(this, exception);
                _logInOutFailed = null;
            }
            _logInOutSucceeded = null;
        }

        #endregion

        /// <summary>
        /// Disposed is set last because ParameterDocumentUnavailable resets the state to
        /// InitializingLevel.
        /// </summary>
        private void SessionDisposed(ISession session)
        {
            _session.Disposed -= SessionDisposed;
            if (_device != null)
            {
                _device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
                _device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
                _device = null;
                ParameterDocumentUnavailable(null);
            }
            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
                _pollingGroup = null;
            }
            _logInOutFailed = null;
            _logInOutSucceeded = null;
            _securityInitialized = null;
            SecurityLevelChanged = null;
            _state = State.Disposed;
        }
    }
}
