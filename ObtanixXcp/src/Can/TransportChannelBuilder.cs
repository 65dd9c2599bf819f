/*
 * Builds a CAN transport channel from a fixed CAN channel, device identifier and synchronizing
 * object, and hands it to the caller's callback at once instead of waiting on any setup.
 */
using System;
using System.ComponentModel;
using Obtanix.Can;
using XcpProperties = Obtanix.Can.XcpProtocolProperties;

namespace Obtanix.Xcp.Can
{
    class TransportChannelBuilder : ITransportChannelBuilder
    {
        #region Member References

        private readonly ICanChannel _channel;
        private readonly XcpProperties.DeviceIdentifier _deviceId;
        private readonly ISynchronizeInvoke _synchronizingObject;

        #endregion

        public TransportChannelBuilder(ICanChannel channel, XcpProperties.DeviceIdentifier deviceId, ISynchronizeInvoke synchronizingObject)
        {
            _channel = channel;
            _deviceId = deviceId;
            _synchronizingObject = synchronizingObject;
        }

        /// <summary>
        /// The callback runs synchronously, before this method returns.
        /// </summary>
        public void CreateChannel(Action<ITransportChannel> finished)
        {
            finished(new TransportChannel(_channel, _deviceId, _synchronizingObject));
        }

        /// <summary>
        /// Empty because channel creation completes inside CreateChannel, so nothing can be pending
        /// when this is called.
        /// </summary>
        public void Abort()
        {
        }

        public string Identifer
        {
            get { return _deviceId.CommandId.ToString(); }
        }
    }
}
