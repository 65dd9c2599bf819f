/*
 * Contract for a session's security: querying authorization and initialization, and logging in,
 * out and in again through callbacks that report success or failure.
 */
namespace Obtanix.DataAccess
{
    using System;
    using System.Collections.Generic;

    public interface ISecurity
    {
        event Action<ISecurity> SecurityLevelChanged;

        event Action<ISecurity> SecurityInitialized;

        /// <summary>
        /// True when the current level is at least the given one.
        /// </summary>
        bool AuthorizedAt(int level);

        bool IsInitialized { get; }

        bool IsLoggedIn { get; }

        object LastLoginCredentials { get; }

        bool IsValidCredentials(object securityCredentials);

        bool ReadyForLogIn { get; }

        void LogIn(string password, int level, Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginOutFailed);

        void LogIn(IDictionary<DeviceIdAndSidSpecification, object> credentialsDictionary, Action<ISecurity> loginSucceeded, LogInOutFailedDelegate loginFailed);

        void LogOut(Action<ISecurity> logoutSucceeded, LogInOutFailedDelegate loginOutFailed);

        void ReLogin(Action<ISecurity> logoutSucceeded, LogInOutFailedDelegate loginOutFailed);
    }
    /// <summary>
    /// Receives the security object and the exception explaining why a log-in or log-out failed.
    /// </summary>
    public delegate void LogInOutFailedDelegate(ISecurity security, Exception exception);
}
