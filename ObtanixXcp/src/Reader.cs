/*
 * Receives raw messages from a transport channel, marshals each one onto the synchronizing object
 * with BeginInvoke, and decodes its first byte as the XCP packet type. Responses, errors, events
 * and service requests then go to the current listener with the stream positioned after the packet
 * type. For errors, events and service requests the stream is also past their code byte.
 * Unrecognised packet types and codes become diagnostic messages. The listener can be replaced at
 * any time, as XcpOperation.Execute does to take over incoming packets.
 */
using System;
using System.ComponentModel;
using Obtanix.Utility;

namespace Obtanix.Xcp
{
    sealed class Reader : IDisposable
    {
        private IListener _listener;
        private readonly ITransportChannel _transportChannel;
        private readonly bool _isLittleEndian;
        private ISynchronizeInvoke _synchronizingObject;

        public Reader(IListener listener, ITransportChannel transportChannel, bool isLittleEndian, ISynchronizeInvoke synchronizingObject)
        {
            _transportChannel = transportChannel;
            _listener = listener;
            // Subscribing in the constructor means messages flow as soon as the reader exists;
            // Dispose unsubscribes.
            _transportChannel.MessageReceived += MessageReceived;
            _isLittleEndian = isLittleEndian;
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            // The null synchronizing object doubles as the disposed flag read by IsDisposed.
            _synchronizingObject = null;
            _transportChannel.MessageReceived -= MessageReceived;
        }

        internal bool IsDisposed
        {
            get { return _synchronizingObject == null; }
        }

        public IListener Listener
        {
            get { return _listener; }
            set { _listener = value; }
        }

        public bool IsLittleEndian
        {
            get { return _isLittleEndian; }
        }

        private void MessageReceived(ITransportChannel channel, byte[] messageData)
        {
            // A message raised after disposal is reported to the listener instead of being
            // processed.
            if (IsDisposed)
            {
                _listener.DiagnosticEventOccurred("Message received on a disposed reader.");
                return;
            }

            // BeginInvoke queues the processing, so the channel's event handler returns without
            // waiting for the listener.
            _synchronizingObject.BeginInvoke(new Action<ITransportChannel, byte[]>(ProcessMessage), new object[] { channel, messageData });
        }

        private void ProcessMessage(ITransportChannel transportChannel, byte[] messageData)
        {
            // Multi-byte reads use the byte order given to the constructor; a first byte of 0xFF
            // marks a response.
            DataStream stream = new MemoryDataStream(messageData, _isLittleEndian, true);
            PacketType packetId = (PacketType)stream.ReadUInt8();

            switch (packetId)
            {
                case PacketType.Response:
                    _listener.AcceptResponsePacket(transportChannel, stream);
                    break;

                case PacketType.Error:
                {
                    byte errorCode = stream.ReadUInt8();
                    // Codes not defined in ErrorCode never reach the listener, so
                    // AcceptErrorPacket only sees known values.
                    if (!Enum.IsDefined(typeof(ErrorCode), errorCode))
                        _listener.DiagnosticEventOccurred("Unexpected error code received. Packet ID: " + packetId + " Error Code: " + errorCode);
                    else
                        _listener.AcceptErrorPacket((ErrorCode)errorCode, stream);
                }
                    break;

                case PacketType.Event:
                {
                    byte eventCode = stream.ReadUInt8();
                    if (!Enum.IsDefined(typeof(EventCode), eventCode))
                        _listener.DiagnosticEventOccurred("Unexpected event code received. Packet ID: " + packetId + " Event Code: " + eventCode);
                    else
                        _listener.AcceptEventPacket((EventCode)eventCode, stream);
                }
                    break;

                case PacketType.ServiceRequest:
                {
                    byte serviceReqCode = stream.ReadUInt8();

                    // Service request codes are passed on without checking them against any enum.
                    _listener.AcceptServiceRequestPacket(serviceReqCode, stream);
                }
                    break;

                default:
                    _listener.DiagnosticEventOccurred(String.Format("Message with unexpected packet ID ({0}) received.", packetId));
                    break;
            }
        }
        
        internal interface IListener
        {
            void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData);
            void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation);
            void AcceptEventPacket(EventCode eventCode, DataStream eventData);
            void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData);
            void DiagnosticEventOccurred(string message);
        }

        /// <summary>
        /// Values of the first byte of a received packet; any other value becomes a diagnostic
        /// message.
        /// </summary>
        internal enum PacketType
        {
            Response = 0xFF,
            Error = 0xFE,
            Event = 0xFD,
            ServiceRequest = 0xFC
        }
    }
}
