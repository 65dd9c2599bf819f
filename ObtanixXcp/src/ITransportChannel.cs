using System;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Carries whole XCP packets to and from one device; the transport's own framing stays inside
    /// it. MessageReceived gives each packet from the device, starting with its PID.
    /// </summary>
    interface ITransportChannel : IDisposable
    {
        event Action<ITransportChannel, byte[]> MessageReceived;

        string Identifer { get; }

        /// <summary>
        /// Throws IOException when the link to the device is broken.
        /// </summary>
        void Send(byte[] packet);

        /// <summary>
        /// Drops the packets received and not yet given to MessageReceived.
        /// </summary>
        void Clear();
    }
}
