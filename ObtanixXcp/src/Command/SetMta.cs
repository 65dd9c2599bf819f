using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP SET_MTA: the address the following UPLOAD, DOWNLOAD, PROGRAM and PROGRAM_CLEAR work
    /// from; the device moves it on by the bytes each of them transfers.
    /// </summary>
    internal class SetMta : Command
    {
        private const byte AddressExtension = 0;
        private readonly uint _address;

        public SetMta(uint address, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.SetMta, xcpApplicationProtocolConfiguration)
        {
            _address = address;
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8(0); // reserved
            outStream.WriteUInt8(0); // reserved
            outStream.WriteUInt8(AddressExtension);
            outStream.WriteUInt32(_address);
        }
    }
}
