/*
 * Uploads NumberOfElements bytes from the slave. The reply may arrive in several pieces, and its
 * bytes accumulate in Data until the requested count is reached.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command {
	internal class Upload : Command {
		public const int MaxUploadSize = 255;
		private const int PacketIdSize = 1;
		private DataStream _data;


		public Upload(uint numberOfElements, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.Upload, xcpApplicationProtocolConfiguration) {
			NumberOfElements = numberOfElements;
		}

		public DataStream Data {
			get { return _data; }
		}

		public uint NumberOfElements { get; private set; }


		/// <summary>
		/// Written as one byte, which is why MaxUploadSize is 255.
		/// </summary>
		protected override void WriteRequestArguments(DataStream outStream) {
			outStream.WriteUInt8((byte) NumberOfElements);
		}

		public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream) {

			// Created only on the first call, so later reply pieces append to the same stream.
			if (_data == null) {
				_data = new MemoryDataStream(argStream.IsLittleEndian, true);
			}

			while (argStream.Position != argStream.Length) {
				_data.WriteUInt8(argStream.ReadUInt8());
				// On reaching the count, Data is rewound and the base reply handling runs once.
				// Any bytes left in argStream stay unread.
				if (_data.Length == NumberOfElements) {
					_data.Position = 0;
					base.ReadReplyArguments(transportChannel, argStream);
					break;
				}
			}
		}
	}
}
