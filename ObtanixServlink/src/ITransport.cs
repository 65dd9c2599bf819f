using System;

namespace Obtanix.Servlink
{
    /// <summary>
    /// A link to one device that carries bytes: a TCP socket or a serial line. Its events are
    /// raised on the synchronizing object of the connection builder that opened it.
    /// </summary>
    public interface ITransport : IDisposable
    {
        event Action<byte[]> Received;

        /// <summary>
        /// The link broke; nothing more arrives.
        /// </summary>
        event Action<Exception> Failed;

        void Send(byte[] bytes);
    }
}
