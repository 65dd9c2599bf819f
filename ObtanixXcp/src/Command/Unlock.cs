/*
 * Sends one part of an unlock key and records the slave's answer. The request holds the remaining
 * key length as one byte, followed by the key bytes. The first reply byte is read as the current
 * resource protection flags.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command {
	internal class Unlock : Command {
		public const int MessageStartSize = 2;
		private byte[] _key;
		private int _remainingKeyLength;
		private CurrentResourceProtection _currentResourceProtection;

		public Unlock(byte[] key, int remainingKeyLength, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.Unlock, xcpApplicationProtocolConfiguration) {
			_key = key;
			_remainingKeyLength = remainingKeyLength;
		}

		public CurrentResourceProtection CurrentResourceProtection {
			get { return _currentResourceProtection; }
		}


		protected override void WriteRequestArguments(DataStream outStream) {
			// A length above 255 wraps in this byte.
			outStream.WriteUInt8((byte) _remainingKeyLength);
			Array.ForEach(_key, delegate(byte keyElement) {
				outStream.WriteUInt8(keyElement);
			});
		}

		public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream) {
			// Check the result with the HasFlag extension to learn which resources stay protected.
			_currentResourceProtection = (CurrentResourceProtection) argStream.ReadUInt8();

			base.ReadReplyArguments(transportChannel, argStream);
		}
	}
}
