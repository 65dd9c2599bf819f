/*
 * Declares callbacks that report state changes, incompatibility and failures, and that pass back
 * credentials, network and session through supplied actions rather than return values.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.Firmware
{
    public interface IUpdateLoaderFactoryServiceProvider
    {
        void UpdateFileIncompatible();

        void GetSessionCredentials(
            ISession session,
            Action<AccountBasedSecurityCredentials> CredentialsSupplied);

        /// <summary>
        /// The mismatch report carries its own continuation action.
        /// </summary>
        void PlatformIdMismatch(Action continueBuild);

        void StateChanged(string stateDescription);

        void BuildFailure(string failure);

        void GetNetwork(Action<INetwork, ISession> setNetwork);

        void GetNetworkAndSession(Action<INetwork, ISession> setNetworkAndSession);
    }
}
