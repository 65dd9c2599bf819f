using System;

namespace Obtanix.Firmware
{
    /// <summary>
    /// An application (firmware) file to load into a device. Load drives the loader: the memory
    /// to prepare, then any softboot, then each block in turn, then the finish; the loader calls
    /// back when each step is done.
    /// </summary>
    public interface IFirmware : IDisposable
    {
        bool RequiresSoftBootLoading { get; }

        int TotalApplicationBytes { get; }

        int TotalSoftBootBytes { get; }

        /// <summary>
        /// The identifier of the SID of the application; empty when the file names none.
        /// </summary>
        string SidId { get; }

        /// <summary>
        /// True when the application runs on the device's platform.
        /// </summary>
        bool IsCompatible(string platformId);

        void Load(IFirmwareLoader loader);

        void PrepareFinished();

        void WriteFinished();

        void SoftbootStarted();

        /// <summary>
        /// True once the last block has been handed to the loader.
        /// </summary>
        bool AllBlocksLoaded();
    }
}
