using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP CONNECT in normal mode. The reply gives the resources, the basic communication mode
    /// (byte order, block mode, whether GET_COMM_MODE_INFO is answered) and the packet sizes.
    /// </summary>
    internal class Connect : Command
    {
        private const byte NormalMode = 0;

        public Connect(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Connect, xcpApplicationProtocolConfiguration)
        {
        }

        /// <summary>
        /// The reply's bytes after the packet identifier.
        /// </summary>
        public byte[] Reply { get; private set; }

        public Resource Resources { get; private set; }

        public CommModeBasic CommModeBasic { get; private set; }

        public int MaximumCommandTransferObjectSize { get; private set; }

        public int MaximumDataTransferObjectSize { get; private set; }

        public bool IsLittleEndian
        {
            get { return !CommModeBasic.HasFlag(CommModeBasic.ByteOrder); }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8(NormalMode);
        }

        /// <summary>
        /// The reply is read before the byte order is known, so the 16-bit MAX_DTO is put together
        /// here in the order the reply itself gives.
        /// </summary>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            Reply = argStream.ReadBytes((int)(argStream.Length - argStream.Position));
            if (Reply.Length < 5)
                throw new FormatException("CONNECT reply too short.");

            Resources = (Resource)Reply[0];
            CommModeBasic = (CommModeBasic)Reply[1];
            MaximumCommandTransferObjectSize = Reply[2];
            MaximumDataTransferObjectSize = IsLittleEndian ? Reply[3] | (Reply[4] << 8) : (Reply[3] << 8) | Reply[4];
            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
