using System;

namespace Obtanix.Can
{
    /// <summary>
    /// One channel of a CAN adapter: the network's link to its bus. Frames are sent and received
    /// while it is open; FrameReceived is raised on the thread the channel was made on.
    /// </summary>
    public interface ICanChannel : IDisposable
    {
        /// <summary>
        /// The adapter's name for the channel, which is also its network's.
        /// </summary>
        string Name { get; }

        bool IsOpen { get; }

        event Action<CanIdentifier, byte[]> FrameReceived;

        /// <summary>
        /// Goes on the bus at the given rate (closing first when open); throws IOException when
        /// the adapter refuses.
        /// </summary>
        void Open(BaudRateMode baudRate);

        void Close();

        /// <summary>
        /// Sends one frame of at most 8 data bytes; throws IOException when the channel is not open.
        /// </summary>
        void Write(CanIdentifier identifier, byte[] data);
    }
}
