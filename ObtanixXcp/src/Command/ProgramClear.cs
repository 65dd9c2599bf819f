/*
 * Requests clearing of a memory range and allows the longer clear time from the protocol
 * configuration when waiting for the reply. The request carries the mode byte, a 16-bit zero and
 * the 32-bit range length.
 */
using System;

namespace Obtanix.Xcp.Command
{
	class ProgramClear : Command
	{
		public enum ClearMode
		{ 
			Absolute = 0,
			Functional = 1,
		}

		public enum ClearFunction
		{ 
			ClearCalibration = 1,
			ClearCode = 2,
			ClearNVRam = 3,
		}

		private readonly ClearMode _mode;
		private readonly uint _clearRange;
		private readonly uint _address;

		public ProgramClear(ClearMode mode, uint clearRange, uint mtaAddress, Sid.XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			:base(CommandId.ProgramClear, xcpApplicationProtocolConfiguration)
		{
			_mode = mode;
			_clearRange = clearRange;
			_address = mtaAddress;
		}

		public override TimeSpan MaxResponseTime
		{
			get
			{
				// Clearing can take longer than an ordinary command, so the reply timeout comes
				// from MaxProgramClearTime.
				return XcpAppProtocolConfiguration.MaxProgramClearTime;
			}
		}

		protected override void WriteRequestArguments(Utility.DataStream outStream)
		{ 
			outStream.WriteUInt8((byte)_mode);			
			// A 16-bit zero fills the gap between the mode byte and the 32-bit range field.
			outStream.WriteUInt16((ushort)0);			
			outStream.WriteUInt32(_clearRange);
		}
	}
}
