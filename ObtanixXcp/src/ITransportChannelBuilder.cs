using System;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Opens the transport channel to one device. A session asks for a channel when it connects and
    /// again after its link broke. CreateChannel throws when the device cannot be reached.
    /// </summary>
    interface ITransportChannelBuilder
    {
        /// <summary>
        /// The device's identifier, which is also its session's.
        /// </summary>
        string Identifer { get; }

        void CreateChannel(Action<ITransportChannel> finished);

        /// <summary>
        /// Drops a channel still being opened; finished is not called for it.
        /// </summary>
        void Abort();
    }
}
