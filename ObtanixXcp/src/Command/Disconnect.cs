using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP DISCONNECT: ends the session with the device.
    /// </summary>
    internal class Disconnect : Command
    {
        public Disconnect(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Disconnect, xcpApplicationProtocolConfiguration)
        {
        }
    }
}
