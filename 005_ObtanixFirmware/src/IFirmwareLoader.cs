using System;
using Obtanix.DataAccess;

namespace Obtanix.Firmware
{
    /// <summary>
    /// Loads an application into a device over one protocol. The firmware drives the steps
    /// (PrepareForLoading, WriteSoftBoot, StartSoftBoot, Write, FinishLoad); failures end the load
    /// through SignalFailed.
    /// </summary>
    public interface IFirmwareLoader : IDisposable
    {
        bool IsCompatible(IFirmware firmware);

        /// <summary>
        /// True once the device's memory may have been changed.
        /// </summary>
        bool StartedLoading { get; }

        /// <summary>
        /// Compares the device's platform with the firmware's and calls one of the two.
        /// </summary>
        void GetPlatformId(IFirmware firmware, INetwork network, ISession session, Action platformIdMatched, Action platformIdMismatched);

        /// <summary>
        /// A device that asks for a programming password hands its seed to
        /// requestSecurityLogInCredentials, and the load waits for ContinueLoadWithSecurityLogin.
        /// </summary>
        void StartLoading(Action<string> firmwareLoadingStateChange, Action<byte[], ISession> requestSecurityLogInCredentials,
                          Action<byte[], ISession> securityLoginFailed, Action<int> firmwareWrite, Action clearCachedDeviceNetworkId);

        void ContinueLoadWithSecurityLogin(string key);

        void PrepareForLoading(uint beginAddress, uint endAddress);

        void WriteSoftBoot(uint address, byte[] data, int byteCount);

        void StartSoftBoot();

        void Write(uint address, byte[] data, int byteCount);

        void FinishLoad();

        void SignalFailed(string failure);
    }
}
