using System;
using Obtanix.DataAccess;

namespace Obtanix.Firmware
{
    /// <summary>
    /// Loads firmware into a device over one protocol. The firmware update procedure checks the
    /// file (IsCompatible), the device's platform (GetPlatformId) and then starts the load; the
    /// firmware itself then calls the steps below in the order IFirmware describes.
    /// </summary>
    public interface IFirmwareLoader : IDisposable
    {
        bool IsCompatible(IFirmware firmware);

        /// <summary>
        /// True once writing may have changed the device.
        /// </summary>
        bool StartedLoading { get; }

        void GetPlatformId(IFirmware firmware, INetwork network, ISession session, Action platformIdMatched, Action platformIdMismatched);

        void StartLoading(Action<string> firmwareLoadingStateChange, Action<byte[], ISession> requestSecurityLogInCredentials, Action<byte[], ISession> securityLoginFailed, Action<int> firmwareWrite, Action clearCachedDeviceNetworkId);

        void ContinueLoadWithSecurityLogin(string key);

        void PrepareForLoading(uint beginAddress, uint endAddress);
        void WriteSoftBoot(uint address, byte[] data, int byteCount);
        void StartSoftBoot();
        void Write(uint address, byte[] data, int byteCount);
        void FinishLoad();
        void SignalFailed(string failure);
    }
}
