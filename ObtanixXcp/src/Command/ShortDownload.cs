/*
 * Writes a small block of data to an address in a single request. The length byte, two zero bytes
 * and the 32-bit address come before the data bytes.
 */
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
	class ShortDownload : Command
	{
		public ShortDownload(byte[] data, uint mtaAddress, Sid.XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.ShortDownload, xcpApplicationProtocolConfiguration)
		{
			_data = data;
			_address = mtaAddress;
		}

		private const int UsedByteCount = 8;
		private readonly byte[] _data;
		private readonly uint _address;

		/// <summary>
		/// Tells whether data fits beside the fixed overhead; for example, a limit of 64 allows at
		/// most 56 data bytes.
		/// </summary>
		public static bool SupportsDataSize(int dataSize, int requestByteCountLimit)
		{
			return dataSize <= requestByteCountLimit - UsedByteCount;
		}

		protected override void WriteRequestArguments(DataStream outStream)
		{
			// The length is cast to one byte, so it encodes only data of 255 bytes or less.
			outStream.WriteUInt8((byte)_data.Length);
			outStream.WriteUInt8(0);
			outStream.WriteUInt8(0);
			outStream.WriteUInt32(_address);
			for (int i = 0; i < _data.Length; i++)
			{ 
				outStream.WriteUInt8(_data[i]);
			}
		}
	}
}
