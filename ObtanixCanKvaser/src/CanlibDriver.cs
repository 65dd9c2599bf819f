/*
 * Wraps the native CANlib functions behind IKvaserDriver, one public method per driver operation.
 * Calls that return a status pass it through Check, which returns a non-negative status unchanged,
 * so OpenChannel's result is the channel handle the other methods take. Bit rates are turned into
 * the library's predefined bus parameters, and channel data is read into fixed byte buffers. Read
 * treats an empty receive queue as a plain false result rather than an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Obtanix.Can.Kvaser
{
    /// <summary>
    /// The Kvaser CAN driver through its library, CANlib (canlib32.dll). Where the library does not
    /// load, the constructor throws DllNotFoundException. A call returning a status below zero is
    /// refused: IOException with the driver's text for the status.
    /// </summary>
    public class CanlibDriver : IKvaserDriver
    {
        private const string Library = "canlib32.dll";
        private const int ChannelNumberOnCardItem = 6;     // canCHANNELDATA_CHAN_NO_ON_CARD
        private const int DeviceDescriptionItem = 26;      // canCHANNELDATA_DEVDESCR_ASCII
        private const int OpenAcceptVirtual = 0x20;        // canOPEN_ACCEPT_VIRTUAL
        /// <summary>
        /// Compared with canRead's status so that an empty queue returns false instead of throwing.
        /// </summary>
        private const int NoMessage = -2;                  // canERR_NOMSG

        /// <summary>
        /// CANlib's predefined bus parameters (canBITRATE_*) by bit rate.
        /// </summary>
        private static readonly Dictionary<int, int> BusParameters = new Dictionary<int, int>
        {
            { 1000000, -1 }, { 500000, -2 }, { 250000, -3 }, { 125000, -4 },
        };

        public CanlibDriver()
        {
            canInitializeLibrary();
        }

        public int ChannelCount
        {
            get
            {
                int count;
                Check(canGetNumberOfChannels(out count));
                return count;
            }
        }

        /// <summary>
        /// The device's description and the channel's number on it, e.g. "Kvaser Leaf Light v2 (channel 0)".
        /// </summary>
        public string GetChannelName(int channel)
        {
            var description = new byte[256];
            // The channel number is four bytes, read as an Int32 in the machine's byte order.
            var number = new byte[4];
            Check(canGetChannelData(channel, DeviceDescriptionItem, description, (UIntPtr)description.Length));
            Check(canGetChannelData(channel, ChannelNumberOnCardItem, number, (UIntPtr)number.Length));
            // The description arrives as null-padded ASCII; the split keeps the text before the
            // first null, or all 256 bytes when there is none.
            return Encoding.ASCII.GetString(description).Split('\0')[0] + " (channel " + BitConverter.ToInt32(number, 0) + ")";
        }

        public int OpenChannel(int channel)
        {
            // A negative status throws; any other status is the handle.
            return Check(canOpenChannel(channel, OpenAcceptVirtual));
        }

        public void SetBusParameters(int handle, int bitRate)
        {
            int parameters;
            // Only the four rates in the table are accepted. AutoDetection, being 0, and any other
            // rate throw IOException, the same type as a refused call.
            if (!BusParameters.TryGetValue(bitRate, out parameters))
                throw new IOException("The Kvaser driver has no bus parameters for " + bitRate + " bit/s.");
            // The other timing arguments are zero because the predefined set carries its own
            // timing.
            Check(canSetBusParams(handle, parameters, 0, 0, 0, 0, 0));
        }

        public void SetNotify(int handle, IntPtr window, KvaserNotifyEvents events)
        {
            Check(canSetNotify(handle, window, (uint)events));
        }

        public void BusOn(int handle)
        {
            Check(canBusOn(handle));
        }

        public void BusOff(int handle)
        {
            Check(canBusOff(handle));
            // The flush follows going off the bus, so frames received before then are not read
            // later; if BusOff throws, the queue is left as it was.
            Check(canFlushReceiveQueue(handle));
        }

        public void Write(int handle, uint identifier, byte[] data, KvaserMessageFlags flags)
        {
            Check(canWrite(handle, (int)identifier, data, (uint)data.Length, (uint)flags));
        }

        public bool Read(int handle, out uint identifier, out byte[] data, out KvaserMessageFlags flags)
        {
            int messageIdentifier;
            uint length, messageFlags, time;
            // Eight bytes is the most a CAN frame carries.
            data = new byte[8];
            int status = canRead(handle, out messageIdentifier, data, out length, out messageFlags, out time);
            // The out values are set before the status check because they must be assigned on
            // every return path, including the false return.
            identifier = (uint)messageIdentifier;
            flags = (KvaserMessageFlags)messageFlags;
            if (status == NoMessage)
                return false;
            Check(status);
            // Trims the buffer to the reported length, capped at 8 so a larger report cannot pad
            // it with zeros; for example, a length of 3 leaves three bytes.
            Array.Resize(ref data, (int)Math.Min(length, 8));
            return true;
        }

        public void Close(int handle)
        {
            Check(canClose(handle));
        }

        private static int Check(int status)
        {
            if (status < 0)
            {
                // The error text for the negative status is read into a 256-character buffer, and
                // that size is passed to the library.
                var text = new StringBuilder(256);
                canGetErrorText(status, text, (uint)text.Capacity);
                throw new IOException(text.ToString());
            }
            return status;
        }

        [DllImport(Library)]
        private static extern void canInitializeLibrary();

        [DllImport(Library)]
        private static extern int canGetNumberOfChannels(out int channelCount);

        /// <summary>
        /// [Out] makes the marshaller copy the filled buffer back to the caller's array.
        /// </summary>
        [DllImport(Library)]
        private static extern int canGetChannelData(int channel, int item, [Out] byte[] buffer, UIntPtr bufferSize);

        [DllImport(Library)]
        private static extern int canOpenChannel(int channel, int flags);

        [DllImport(Library)]
        private static extern int canSetBusParams(int handle, int frequency, uint timeSegment1, uint timeSegment2, uint synchronizationJumpWidth, uint samples, uint synchronizationMode);

        [DllImport(Library)]
        private static extern int canSetNotify(int handle, IntPtr window, uint notifyFlags);

        [DllImport(Library)]
        private static extern int canBusOn(int handle);

        [DllImport(Library)]
        private static extern int canBusOff(int handle);

        [DllImport(Library)]
        private static extern int canFlushReceiveQueue(int handle);

        [DllImport(Library)]
        private static extern int canWrite(int handle, int identifier, byte[] message, uint length, uint flags);

        [DllImport(Library)]
        private static extern int canRead(int handle, out int identifier, [Out] byte[] message, out uint length, out uint flags, out uint time);

        [DllImport(Library)]
        private static extern int canClose(int handle);

        [DllImport(Library, CharSet = CharSet.Ansi)]
        private static extern int canGetErrorText(int status, StringBuilder text, uint size);
    }
}
