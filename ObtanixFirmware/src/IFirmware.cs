using System;

namespace Obtanix.Firmware
{
    /// <summary>
    /// A device application image read from a firmware file. Load starts driving the loader: the
    /// firmware calls the loader's PrepareForLoading, WriteSoftBoot, StartSoftBoot, Write (once per
    /// block) and FinishLoad in turn, each after the loader has reported the step before it done
    /// through PrepareFinished, WriteFinished or SoftbootStarted.
    /// </summary>
    public interface IFirmware : IDisposable
    {
        bool RequiresSoftBootLoading { get; }

        /// <summary>
        /// The identifier of the application's SID; empty when the file names none.
        /// </summary>
        string SidId { get; }

        int TotalApplicationBytes { get; }
        int TotalSoftBootBytes { get; }

        /// <summary>
        /// Whether the image may be loaded into a device of the given platform.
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
