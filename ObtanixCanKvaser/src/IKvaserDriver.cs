using System;

namespace Obtanix.Can.Kvaser
{
    /// <summary>
    /// The calls the Kvaser channel makes of the Kvaser CAN driver, the adapter maker's library
    /// (outside this product). Channels are numbered from 0; an opened channel is known by the
    /// handle OpenChannel gives. A call the driver refuses throws IOException with its reason.
    /// After SetNotify the driver posts NotifyMessage to the window for each event asked for:
    /// WParam the handle, the low word of LParam the event (Notify*Event).
    /// </summary>
    public interface IKvaserDriver
    {
        int ChannelCount { get; }

        string GetChannelName(int channel);

        int OpenChannel(int channel);

        /// <summary>
        /// The bit rate in bits per second.
        /// </summary>
        void SetBusParameters(int handle, int bitRate);

        void SetNotify(int handle, IntPtr window, KvaserNotifyEvents events);

        void BusOn(int handle);

        /// <summary>
        /// Leaves the bus; frames not yet read are dropped.
        /// </summary>
        void BusOff(int handle);

        /// <summary>
        /// Queues a frame of at most 8 bytes for sending. A frame that no node acknowledges comes
        /// back to Read as an error frame.
        /// </summary>
        void Write(int handle, uint identifier, byte[] data, KvaserMessageFlags flags);

        /// <summary>
        /// The next frame received, or false when there is none.
        /// </summary>
        bool Read(int handle, out uint identifier, out byte[] data, out KvaserMessageFlags flags);

        void Close(int handle);
    }

    [Flags]
    public enum KvaserMessageFlags
    {
        Standard = 0x02,
        Extended = 0x04,
        ErrorFrame = 0x20,
    }

    [Flags]
    public enum KvaserNotifyEvents
    {
        Receive = 0x01,
        Error = 0x04,
    }

    public static class KvaserNotification
    {
        public const int NotifyMessage = 0x43E2;
        public const int NotifyReceiveEvent = 0x7D00;
        public const int NotifyErrorEvent = 0x7D02;
    }
}
