using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP GET_COMM_MODE_INFO: whether the device takes master block mode, and then how many
    /// frames a block may have and how far apart they must be.
    /// </summary>
    internal class GetCommModeInfo : Command
    {
        public GetCommModeInfo(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.GetCommModeInfo, xcpApplicationProtocolConfiguration)
        {
        }

        public CommModeOptional CommModeOptional { get; private set; }

        public int MaximumBlockSize { get; private set; }

        /// <summary>
        /// Sent in units of 100 microseconds.
        /// </summary>
        public TimeSpan MinimumSeperationTime { get; private set; }

        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            argStream.ReadUInt8(); // reserved
            CommModeOptional = (CommModeOptional)argStream.ReadUInt8();
            argStream.ReadUInt8(); // reserved
            MaximumBlockSize = argStream.ReadUInt8();
            MinimumSeperationTime = TimeSpan.FromTicks(1000 * argStream.ReadUInt8());
            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
