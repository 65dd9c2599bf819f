using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP PROGRAM_RESET: ends programming; the device restarts and drops the connection.
    /// </summary>
    internal class ProgramReset : Command
    {
        public ProgramReset(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramReset, xcpApplicationProtocolConfiguration)
        {
        }
    }
}
