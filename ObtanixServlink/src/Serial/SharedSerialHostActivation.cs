using System.ComponentModel;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Starts the shared serial host for a client (the ToolKit's window, a script's network).
    /// </summary>
    public static class SharedSerialHostActivation
    {
        /// <summary>
        /// Returns once the host runs: a client of it whose serial networks report on the
        /// synchronizing object. The client is closed when no longer used.
        /// </summary>
        public static SharedSerialClient ActivateHostSync(ISynchronizeInvoke synchronizingObject)
        {
            SharedSerialHost host = SharedSerialHost.Attach();
            host.Send(() => true);
            return new SharedSerialClient(host, synchronizingObject);
        }
    }
}
