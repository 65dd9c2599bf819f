/*
 * Creates one TCP transport channel for a device and hands it over once connected. CreateChannel
 * stores the callback and starts connecting. When the connection is made, the channel goes to the
 * callback and the builder drops its reference. After that handover, Abort no longer disposes it.
 * Abort clears the callback and disposes any channel not yet handed over.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using Obtanix.Tcp;
using static Obtanix.Tcp.NetworkProperties;
using Obtanix.Utility;


namespace Obtanix.Xcp.Tcp {
	internal class TransportChannelBuilder : ITransportChannelBuilder {
		readonly DeviceIdentifier _deviceId;
		readonly ISynchronizeInvoke _synchronizingObject;
		TransportChannel _transportChannel;
		Action<ITransportChannel> _channelCreated;


		public TransportChannelBuilder(DeviceIdentifier deviceId, ISynchronizeInvoke synchronizingObject) {
			_deviceId = deviceId;
			_synchronizingObject = synchronizingObject;
		}

		public void CreateChannel(Action<ITransportChannel> finished) {
			_channelCreated = finished;

			// A second CreateChannel replaces the field, so Abort then disposes only the newest
			// channel.
			_transportChannel = new TransportChannel(_deviceId, _synchronizingObject);

			_transportChannel.Connect(ChannelConnected);
		}

		public void Abort() {
			_channelCreated = null;

			if (_transportChannel != null) {
				_transportChannel.Dispose();
				_transportChannel = null;
			}
		}

		public string Identifer {
			get { return _deviceId.ToString(); }
		}


		private void ChannelConnected() {
			// A null callback means Abort ran first, so the late connection is ignored.
			if (_channelCreated == null) {
				return;
			}

			_channelCreated(_transportChannel);
			_transportChannel = null;
		}
	}
}
