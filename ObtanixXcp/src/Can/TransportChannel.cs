using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Obtanix.Can;
using XcpProperties = Obtanix.Can.XcpProtocolProperties;

namespace Obtanix.Xcp.Can
{
    /// <summary>
    /// XCP on CAN: each packet is the data of one frame, sent on the device's command identifier;
    /// the frames on its response identifier are its packets, given to MessageReceived on the
    /// synchronizing object. Several devices share the network's channel, each on its own
    /// identifiers.
    /// </summary>
    internal class TransportChannel : ITransportChannel
    {
        private const int MaximumFrameLength = 8;
        private readonly ICanChannel _channel;
        private readonly XcpProperties.DeviceIdentifier _deviceId;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private bool _isDisposed;
        private int _clearCount;

        public event Action<ITransportChannel, byte[]> MessageReceived;

        public TransportChannel(ICanChannel channel, XcpProperties.DeviceIdentifier deviceId, ISynchronizeInvoke synchronizingObject)
        {
            _channel = channel;
            _deviceId = deviceId;
            _synchronizingObject = synchronizingObject;
            _channel.FrameReceived += FrameReceived;
        }

        public string Identifer
        {
            get { return _deviceId.CommandId.ToString(); }
        }

        public void Send(byte[] packet)
        {
            if (_isDisposed)
                throw new IOException("The channel to " + Identifer + " is closed.");
            if (packet.Length > MaximumFrameLength)
                throw new IOException("A packet of " + packet.Length + " bytes does not fit in a CAN frame.");
            _channel.Write(_deviceId.CommandId, packet);
        }

        /// <summary>
        /// Packets already received but not yet given out are dropped when they come to be given out.
        /// </summary>
        public void Clear()
        {
            Interlocked.Increment(ref _clearCount);
        }

        public void Dispose()
        {
            _isDisposed = true;
            _channel.FrameReceived -= FrameReceived;
        }

        private void FrameReceived(CanIdentifier identifier, byte[] data)
        {
            if (identifier.Equals(_deviceId.ResponseId) && data.Length > 0)
                _synchronizingObject.BeginInvoke(new Action<byte[], int>(Deliver), new object[] { data, _clearCount });
        }

        private void Deliver(byte[] packet, int clearCount)
        {
            if (!_isDisposed && clearCount == _clearCount && MessageReceived != null)
                MessageReceived(this, packet);
        }
    }
}
