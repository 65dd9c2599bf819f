/*
 * Starts the device's internal verification routine for the complete memory, with a fixed request
 * and a reply timeout taken from MaxProgramStartTime.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
	class ProgramVerify : Command
	{
		public enum VerificationMode
		{ 
			StartInternalRoutine = 0,
			SendingVerificationValue = 1,
		}

		public enum VerificationType
		{ 
			Calibration = 1,
			Code = 2,
			Complete = 4,
		}

		public ProgramVerify(Sid.XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.ProgramVerify, xcpApplicationProtocolConfiguration)
		{
		}

		public override TimeSpan MaxResponseTime
		{
			get
			{
				return XcpAppProtocolConfiguration.MaxProgramStartTime;
			}
		}

		protected override void WriteRequestArguments(DataStream outStream)
		{
			outStream.WriteUInt8((byte)VerificationMode.StartInternalRoutine);
			// The verification type is written as a 16-bit field, followed by a 32-bit zero as the
			// verification value.
			outStream.WriteUInt16((ushort)VerificationType.Complete);
			outStream.WriteUInt32(0);
		}
	}
}
