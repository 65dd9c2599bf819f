using System.Text;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP GET_ID. The reply gives the identification's length and either the identification
    /// itself (mode bit 0) or nothing, in which case the device has set the MTA to it for UPLOAD.
    /// </summary>
    internal class GetId : Command
    {
        /// <summary>
        /// The standard types, and the device-defined one that holds the platform identifier.
        /// </summary>
        public enum GetIdRequestIdType : byte
        {
            AsciiText = 0,
            AsamMc2FileName = 1,
            AsamMc2FileNameWithPath = 2,
            AsamMc2Url = 3,
            AsamMc2File = 4,
            PlatformId = 0x80,
        }

        private const byte IdentificationInReply = 0x01;
        private readonly GetIdRequestIdType _requestType;
        private byte _mode;

        public GetId(GetIdRequestIdType requestType, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.GetId, xcpApplicationProtocolConfiguration)
        {
            _requestType = requestType;
        }

        public uint IdentifierLength { get; private set; }

        /// <summary>
        /// Empty until read from the reply, and when the device has no identification of the type.
        /// </summary>
        public string Identification { get; private set; } = string.Empty;

        public bool RequiresUploadToFinish
        {
            get { return (_mode & IdentificationInReply) == 0 && IdentifierLength > 0; }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8((byte)_requestType);
        }

        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            _mode = argStream.ReadUInt8();
            argStream.ReadUInt8(); // reserved
            argStream.ReadUInt8(); // reserved
            IdentifierLength = argStream.ReadUInt32();
            if ((_mode & IdentificationInReply) != 0)
                Identification = Encoding.ASCII.GetString(argStream.ReadBytes((int)IdentifierLength));
            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
