/*
 * Encodes the XCP program-prepare request: one zero byte, then the 16-bit code size. The reply is
 * awaited for the configured maximum program start time rather than the default response time.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command {
	internal class ProgramPrepare : Command {
		private readonly ushort _codeSize;
		private readonly uint _address;

		public ProgramPrepare(ushort codeSize, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.ProgramPrepare, xcpApplicationProtocolConfiguration) {
			_codeSize = codeSize;
			_address = mtaAddress;
		}

		/// <summary>
		/// Program preparation may take longer than ordinary commands, hence the program-start
		/// timeout.
		/// </summary>
		public override TimeSpan MaxResponseTime {
			get { return XcpAppProtocolConfiguration.MaxProgramStartTime; }
		}

		protected override void WriteRequestArguments(DataStream outStream) {
			outStream.WriteInt8(0); // Not used
			outStream.WriteUInt16(_codeSize);
		}
	}
}
