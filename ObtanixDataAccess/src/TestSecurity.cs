/*
 * Implements ISecurity with state set directly by the caller: log-in status, readiness and
 * security level are assigned rather than read from a device. Its events are never raised, and
 * string log-in reports success at once.
 */
namespace Obtanix.DataAccess
{
    using System;
    using System.Collections.Generic;

    public class TestSecurity : ISecurity
    {
        private bool _isLoggedIn;
        private Int32 _securityLevel;

        #region ISecurity Members

        public event Action<ISecurity> SecurityLevelChanged;
        public event Action<ISecurity> SecurityInitialized;

        /// <summary>
        /// Compares only with the value set through SecurityLevel, independent of IsLoggedIn; the
        /// level starts at 0, so only levels 0 or below pass until one is set.
        /// </summary>
        public bool AuthorizedAt(Int32 level)
        {
            return _securityLevel >= level;
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set { _isLoggedIn = value; }
        }

        public bool IsValidCredentials(object securityCredentials)
        {
            // Any object, including null, is accepted.
            return true;
        }

        public object LastLoginCredentials
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool ReadyForLogIn
        {
            get;
            set;
        }

        public void LogIn(string password, Int32 level, Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            // Calls the success callback synchronously, whatever the password or level, and leaves
            // IsLoggedIn unchanged.
            loginSucceeded(this);
        }

        public void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            throw new NotImplementedException();
        }

        public void LogOut(Action<ISecurity> logoutSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            throw new NotImplementedException();
        }

        public void ReLogin(Action<ISecurity> logoutSucceeded, LogInOutFailedDelegate loginOutFailed)
        {
            throw new NotImplementedException();
        }

        public bool ExpectMultipleLevelChangedCalls
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsInitialized
        {
            get { return true; }
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Write-only; feeds AuthorizedAt.
        /// </summary>
        public Int32 SecurityLevel
        {
            set { _securityLevel = value; }
        }
    }
}
