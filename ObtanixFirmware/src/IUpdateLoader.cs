using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.Firmware
{
    public interface IUpdateLoader : IDisposable
    {
        //!< True once this loader has started to load an update to a ProElite
        bool StartedLoading { get; }

        //!< True if there is an application on the ProElite
        bool ApplicationIsRunning { get; }

        /// <summary>
        /// Starts an update; results come back only through the callbacks, and a security login
        /// request pauses loading until ContinueLoadAfterSecurityLogin is called.
        /// </summary>
        void StartLoading(
            Action loadFinished,
            Action<string> loadFailed,
            Action<string> loadingStateChange,
            Action<IProgrammingSecurityLoginOperationFactory> requestSecurityLogIn,
            Action<long> firmwareWrite,
            Action clearCachedDeviceNetworkId);

        /// <summary>
        /// Resumes a load paused by the requestSecurityLogIn callback.
        /// </summary>
        void ContinueLoadAfterSecurityLogin();

        void SignalFailed(string failure);
    }
}
