using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using static Obtanix.Tcp.NetworkProperties;

namespace Obtanix.Xcp.Tcp
{
    /// <summary>
    /// XCP on TCP: each packet goes in a frame with a header of LEN (the packet's length) and CTR
    /// (a count of the frames sent on the connection), both 16 bits little-endian. Packets from the
    /// device are read on a thread of the channel's own and given to MessageReceived on the
    /// synchronizing object.
    /// </summary>
    internal class TransportChannel : ITransportChannel
    {
        private const int HeaderSize = 4;
        private readonly DeviceIdentifier _deviceId;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private ushort _sendCounter;
        private int _clearCount;

        public event Action<ITransportChannel, byte[]> MessageReceived;

        public TransportChannel(DeviceIdentifier deviceId, ISynchronizeInvoke synchronizingObject)
        {
            _deviceId = deviceId;
            _synchronizingObject = synchronizingObject;
        }

        public string Identifer
        {
            get { return _deviceId.ToString(); }
        }

        /// <summary>
        /// Connects at once and throws (SocketException) when the device does not take the
        /// connection; connected is called on the synchronizing object.
        /// </summary>
        public void Connect(Action connected)
        {
            _client = new TcpClient { NoDelay = true };
            _client.Connect(_deviceId.Host, _deviceId.Port);
            _stream = _client.GetStream();
            new Thread(Receive) { IsBackground = true, Name = "XCP on TCP " + Identifer }.Start(_stream);
            _synchronizingObject.BeginInvoke(connected, null);
        }

        public void Send(byte[] packet)
        {
            lock (_sendLock)
            {
                if (_stream == null)
                    throw new IOException("No connection to " + Identifer + ".");

                byte[] frame = new byte[HeaderSize + packet.Length];
                frame[0] = (byte)packet.Length;
                frame[1] = (byte)(packet.Length >> 8);
                frame[2] = (byte)_sendCounter;
                frame[3] = (byte)(_sendCounter >> 8);
                _sendCounter++;
                Buffer.BlockCopy(packet, 0, frame, HeaderSize, packet.Length);
                _stream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// Packets already read but not yet given out are dropped when they come to be given out.
        /// </summary>
        public void Clear()
        {
            Interlocked.Increment(ref _clearCount);
        }

        public void Dispose()
        {
            lock (_sendLock)
            {
                if (_client != null)
                    _client.Close();
                _client = null;
                _stream = null;
            }
        }

        private void Receive(object state)
        {
            NetworkStream stream = (NetworkStream)state;
            byte[] header = new byte[HeaderSize];
            try
            {
                while (ReadFully(stream, header))
                {
                    byte[] packet = new byte[header[0] | (header[1] << 8)];
                    if (!ReadFully(stream, packet))
                        break;
                    _synchronizingObject.BeginInvoke(new Action<byte[], int>(Deliver), new object[] { packet, _clearCount });
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Deliver(byte[] packet, int clearCount)
        {
            if (clearCount == _clearCount && MessageReceived != null)
                MessageReceived(this, packet);
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    return false;
                offset += read;
            }
            return true;
        }
    }
}
