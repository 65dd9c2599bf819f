/*
 * Parses a status reply into session status, resource protection flags and a session configuration
 * id, then exposes whether programming or calibration is locked. The reply is read in a fixed
 * order: status byte, protection byte, one skipped byte, then a 16-bit id.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
	class GetStatus : Command
	{
		public GetStatus(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.GetStatus, xcpApplicationProtocolConfiguration)
		{
		}

		private CurrentSessionStatus _currentSessionStatus;
		private CurrentResourceProtection _currentResourceProtection;
		private int _sessionConfigurationId;

		public bool ProgrammingProtectedBySeedKey
		{
			// Each property tests a single flag of the protection byte, so both can be true at
			// once.
			get { return _currentResourceProtection.HasFlag(CurrentResourceProtection.Pgm); }
		}

		public bool CalibrationProtectedBySeedKey
		{
			get { return _currentResourceProtection.HasFlag(CurrentResourceProtection.CalPag); }
		}

		public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
		{
			_currentSessionStatus = (CurrentSessionStatus) argStream.ReadUInt8();
			_currentResourceProtection = (CurrentResourceProtection) argStream.ReadUInt8();
			// This byte is read and discarded only to advance the stream to the 16-bit
			// configuration id.
			argStream.ReadUInt8();
			_sessionConfigurationId = argStream.ReadInt16();
			base.ReadReplyArguments(transportChannel, argStream);
		}
	}
}
