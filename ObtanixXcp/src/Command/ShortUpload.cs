/*
 * Reads a block of memory from the slave in one exchange. The request gives the byte count and the
 * 32-bit address; the reply bytes are copied into Data.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command {
	internal class ShortUpload : Command {
		const int ReplyUsedByteCount = 1;
		readonly uint _address;
		readonly uint _dataSize;
		DataStream _data;


		internal ShortUpload(uint address, uint dataSize, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration) : base(CommandId.ShortUpload, xcpApplicationProtocolConfiguration) {
			_address = address;
			_dataSize = dataSize;
		}

		public DataStream Data {
			get { return _data; }
		}

		/// <summary>
		/// One request byte is reserved by ReplyUsedByteCount. Example: a limit of 8 allows at most
		/// 7 data bytes.
		/// </summary>
		public static bool SupportsDataSize(int dataSize, int requestByteCountLimit) {
			return dataSize <= requestByteCountLimit - ReplyUsedByteCount;
		}


		protected override void WriteRequestArguments(DataStream outStream) {
			// The size is sent as one byte, so values above 255 wrap.
			outStream.WriteUInt8((byte) _dataSize);
			outStream.WriteUInt8(0);				// reserved
			outStream.WriteUInt8(0);				// reserved
			outStream.WriteUInt32(_address);
		}

		public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream) {
			_data = new MemoryDataStream(argStream.IsLittleEndian, true);
			for (int i = 0; i < _dataSize; i++) {
				_data.WriteUInt8(argStream.ReadUInt8());
			}
			// Rewound so readers of Data start at the first uploaded byte.
			_data.Position = 0;

			base.ReadReplyArguments(transportChannel, argStream);
		}
	}
}
