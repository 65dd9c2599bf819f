/*
 * Holds the XCP device list a CAN network connects to, and reports it valid once at least one
 * device is listed. The list is copied on the way in and on the way out, so the stored array
 * changes only through the setter, which raises PropertyChanged.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    /// <summary>
    /// XCP on a CAN network: the devices to connect to, each by the identifier the master sends
    /// its commands on and the one the device answers on.
    /// </summary>
    [Serializable]
    public class XcpProtocolProperties : IProtocolProperties
    {
        [Serializable]
        public struct DeviceIdentifier
        {
            public CanIdentifier CommandId;
            public CanIdentifier ResponseId;
            public string Name;

            public DeviceIdentifier(CanIdentifier commandId, CanIdentifier responseId, string name)
            {
                CommandId = commandId;
                ResponseId = responseId;
                Name = name;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Starts as an empty array rather than null, so AreValid is false and the getter's Clone
        /// works before any set.
        /// </summary>
        private DeviceIdentifier[] _lastConnectedDeviceIdentifiers = new DeviceIdentifier[0];

        /// <summary>
        /// Not serialized, so handlers are not saved with the properties and the event is null
        /// after loading; the raise is null-conditional for that reason.
        /// </summary>
        [field: NonSerialized]
        public event Action PropertyChanged;

        public DeviceIdentifier[] LastConnectedDeviceIdentifiers
        {
            get { return (DeviceIdentifier[])_lastConnectedDeviceIdentifiers.Clone(); }
            set
            {
                _lastConnectedDeviceIdentifiers = (DeviceIdentifier[])value.Clone();
                PropertyChanged?.Invoke();
            }
        }

        public bool AreValid
        {
            get { return _lastConnectedDeviceIdentifiers.Length > 0; }
        }

        public bool SupportsMultipleConnections
        {
            get { return true; }
        }

        public bool SupportsLoadingApplication
        {
            get { return true; }
        }

        public override string ToString()
        {
            return "XCP";
        }
    }
}
