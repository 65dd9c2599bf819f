/*
 * Declares a session's security state: whether it is authorized at a given level, which
 * authentication type the device uses, and whether credentials are needed or have been used. Login
 * and logout report through success and failure callbacks. Events announce level changes,
 * automatic authentication, credential requests and failed automatic logins.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// Given a device id, returns the account credentials to use for it.
    /// </summary>
    public delegate AccountBasedSecurityCredentials CredentialsRequiredDelegate( string deviceId );

    public interface ISecurity
    {
        event Action<ISecurity>             SecurityLevelChanged;
		event Action<ISecurity>             AutoAuthenticated;
		event Action<ISecurity>             CredentialsRequested;
		event Action                        AutomaticLoginFailed;
        event Action                        StateChanged;

        bool AuthorizedAt( Int32 level );
        
        SecurityDescriptor.ServlinkAuthenticationTypes AuthenticationType { get; }
        bool IsInitialized { get; }
        bool RequiresCredentials { get; }
        bool IsLoggedInWithCredentials { get; }
		Object LastLoginCredentials { get; }

        bool IsValidCredentials( object securityCredentials );
        bool CanLogin { get; }
	    bool CommunicationLost { get; }

		void AcceptDefaultAuthorization();
        void LogIn( ISecurityLoginOperation loginOperation, Action loginSucceeded, Action<String> loginFailed );
        /// <summary>
        /// This overload takes credentials keyed by DeviceIdAndSidSpecification, so one call can
        /// carry credentials for several device and specification pairs.
        /// </summary>
        void LogIn( IDictionary<DeviceIdAndSidSpecification, Object> credentialsDictionary, Action loginSucceeded, Action<String> loginFailed, bool loadingApplication = false );
        void LogOut( Action logoutSucceeded, Action<string> logoutFailed );
    }
}
