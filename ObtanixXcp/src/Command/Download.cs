using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP DOWNLOAD: writes data at the MTA. In master block mode the first frame gives the length
    /// of the whole block and only the frame that completes it is answered; the address is kept
    /// for traces, the device uses its MTA.
    /// </summary>
    internal class Download : Command
    {
        /// <summary>
        /// The command identifier and the element count.
        /// </summary>
        private const int UsedByteCount = 2;
        private readonly byte[] _data;
        private readonly int _remainingCount;

        public Download(byte[] data, int remainingCount, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : this(CommandId.Download, data, remainingCount, mtaAddress, xcpApplicationProtocolConfiguration)
        {
        }

        protected Download(CommandId commandId, byte[] data, int remainingCount, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(commandId, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _remainingCount = remainingCount;
            Address = mtaAddress;
        }

        public uint Address { get; private set; }

        public static int GetAvailableDataBytes(int requestByteCountLimit)
        {
            return requestByteCountLimit - UsedByteCount;
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8((byte)_remainingCount);
            outStream.WriteBytes(_data);
        }
    }

    /// <summary>
    /// XCP DOWNLOAD_NEXT: a further frame of a block; its count is what remains of the block.
    /// </summary>
    internal class DownloadNext : Download
    {
        public DownloadNext(byte[] data, int remainingCount, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.DownloadNext, data, remainingCount, mtaAddress, xcpApplicationProtocolConfiguration)
        {
        }
    }

    /// <summary>
    /// XCP PROGRAM_NEXT: a further frame of a PROGRAM block, answered within the program time.
    /// </summary>
    internal class ProgramNext : Download
    {
        public ProgramNext(byte[] data, int remainingCount, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramNext, data, remainingCount, mtaAddress, xcpApplicationProtocolConfiguration)
        {
        }

        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramTime; }
        }
    }
}
