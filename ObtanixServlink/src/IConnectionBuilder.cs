using System;
using System.ComponentModel;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Opens the link to one device, for a session, as often as the session asks: first and after
    /// each loss. Build reports back on the synchronizing object, never during the call.
    /// </summary>
    public interface IConnectionBuilder
    {
        /// <summary>
        /// Names the device on its network: "host:port" or the serial port.
        /// </summary>
        string Identifier { get; }

        ISynchronizeInvoke SynchronizingObject { get; }

        void Build(Action<Connection> built, Action<Exception> failed);

        /// <summary>
        /// Stops a build under way; neither callback follows.
        /// </summary>
        void Abort();
    }
}
