/*
 * Encodes the XCP PROGRAM request as the command byte, a one-byte element count and the data
 * bytes, and allows MaxProgramTime for the reply instead of the general response time.
 */
using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP PROGRAM Command Class
    /// </summary>
    internal class Program : Command
    {
        /// <summary>
        /// The command byte plus the count byte, so GetAvailableDataBytes(8) leaves 6 data bytes
        /// per packet.
        /// </summary>
        private const int UsedByteCount = 2;
        private readonly byte[] _data;
        private readonly UInt32 _address;
        private readonly int _totalNumberOfElements;

        public Program(byte[] data, int totalNumberOfElements, UInt32 mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Program, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _address = mtaAddress;
            _totalNumberOfElements = totalNumberOfElements;
        }

        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramTime; }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // The count is cast to one byte, so a value above 255 wraps; LoadApplication caps its
            // blocks at 255 bytes so this cannot happen there.
            outStream.WriteUInt8((Byte)_totalNumberOfElements);
            for (int index = 0; index < _data.Length; ++index)
            {
                outStream.WriteUInt8(_data[index]);
            }
        }

        public static int GetAvailableDataBytes(int requestByteCountLimit)
        {
            return requestByteCountLimit - UsedByteCount;
        }
    }
}
