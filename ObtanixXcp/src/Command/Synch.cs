/*
 * Sends a synchronization command that reports itself as synchronizing and accepts only the
 * ErrCmdSynch error code as handled.
 */
namespace Obtanix.Xcp.Command
{
	class Synch : Command
	{
		public Synch(Sid.XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
			: base(CommandId.Synch, xcpApplicationProtocolConfiguration)
		{
		}

		public override bool CanHandleError(ErrorCode errorCode, Utility.DataStream errorInformation)
		{
			return errorCode == ErrorCode.ErrCmdSynch;
		}

		public override bool IsSynchronizing
		{
			get { return true; }
		}

		/// <summary>
		/// Left empty, so no reply arguments are read and the base reader is not called.
		/// </summary>
		public override void ReadReplyArguments(ITransportChannel transportChannel, Utility.DataStream responseData)
		{ 
		}
	}
}
