/*
 * Holds the saved TCP connection settings: the devices used before, the devices to connect to, and
 * the selected protocol factory. DeviceIdentifier and the outer class each write the current
 * serialized form but can also read an older one. For the outer class, the legacy host-name list
 * is read in the deserialization constructor and matched to identifiers in OnDeserialized, once
 * the whole graph exists. The protocol array is never serialized, so it has to be assigned through
 * Protocols before SelectedProtocol can resolve a stored index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.Tcp
{
    [Serializable]
    public class NetworkProperties : INetworkProperties, ISerializable
    {
        [Serializable]
        public struct DeviceIdentifier : ISerializable
        {
            private const int LegacyDefaultPort = 666;
            public const int SshPort = 22;
            
            public string Host;
            public int Port;
            public string Alias;
            public string Username;

            public DeviceIdentifier(string host, int port)
            {
                Host = host;
                Port = port;
                Username = string.Empty;

                Alias = string.Concat(host, ":", port);
            }

            /// <summary>
            /// Data with a Name entry is the legacy form, which stored only a host, so the port
            /// falls back to LegacyDefaultPort; Username is not persisted in either form and always
            /// comes back empty.
            /// </summary>
            private DeviceIdentifier(SerializationInfo info, StreamingContext context)
            {
                //Check for legacy format
                if (info.Exists("Name"))
                {
                    Host = info.GetString("Name");
                    Port = LegacyDefaultPort;
                }
                else
                {
                    Host = info.GetString("Host");
                    Port = info.GetInt32("Port");
                }

                Alias = info.GetString("Alias");
                Username = string.Empty;
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Host", Host);
                info.AddValue("Port", Port);
                info.AddValue("Alias", Alias);
            }

            public override string ToString()
            {
                return Alias;
            }
        }
        
        public event Action PropertyChanged;

        private List<DeviceIdentifier> _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>();

        private List<DeviceIdentifier> _lastConnectedDeviceIds = new List<DeviceIdentifier>();

        private int _selectedProtocolIndex = -1;

        private ITcpApplicationProtocolFactory[] _protocols;

        /// <summary>
        /// Set only when legacy data is deserialized; it holds host names until OnDeserialized
        /// turns them into identifiers.
        /// </summary>
        private string[] _legacySerializedLastConnectedDeviceNames;

        public NetworkProperties(ITcpApplicationProtocolFactory[] applicationProtocols)
        {
            _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>();
            _lastConnectedDeviceIds = new List<DeviceIdentifier>();

            // Only the array's length is used here: the index points at the first factory when
            // there are any, and otherwise stays -1 so SelectedProtocol yields null.
            if (applicationProtocols.Length > 0)
            {
                _selectedProtocolIndex = 0;
            }
        }

        private NetworkProperties(SerializationInfo info, StreamingContext context)
        {
            _lastUsedDeviceIdentifiers = (List<DeviceIdentifier>)info.GetValue("_lastUsedDeviceIdentifiers", typeof(List<DeviceIdentifier>));

            // Legacy data stored connected devices as plain names and had no selection index, so
            // the first protocol is selected and the names are kept for OnDeserialized; the
            // last-connected list then starts as the empty list from its field initializer.
            if (info.Exists("_lastConnectedDeviceNames"))
            {
                _legacySerializedLastConnectedDeviceNames = (string[])info.GetValue("_lastConnectedDeviceNames", typeof(string[]));
                _selectedProtocolIndex = 0;
            }
            else
            {
                _lastConnectedDeviceIds = (List<DeviceIdentifier>)info.GetValue("_lastConnectedDeviceIds", typeof(List<DeviceIdentifier>));
                _selectedProtocolIndex = info.GetInt32("_selectedProtocolIndex");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_lastUsedDeviceIdentifiers", _lastUsedDeviceIdentifiers);
            info.AddValue("_lastConnectedDeviceIds", _lastConnectedDeviceIds);
            info.AddValue("_selectedProtocolIndex", _selectedProtocolIndex);
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Each legacy name adds every last-used identifier whose Host equals it; with names
            // ["a"] and last-used [a:666, b:666], the connected list becomes [a:666]. A name with
            // no match adds nothing, and two entries that share a host are both added.
            if (_legacySerializedLastConnectedDeviceNames != null)
            {
                foreach (string serializedName in _legacySerializedLastConnectedDeviceNames)
                {
                    foreach (DeviceIdentifier deviceId in _lastUsedDeviceIdentifiers)
                    {
                        if (deviceId.Host.Equals(serializedName))
                        {
                            _lastConnectedDeviceIds.Add(deviceId);    
                        }
                    }
                }
            }
        }
        
        public ITcpApplicationProtocolFactory[] Protocols
        {
            get { return _protocols; }
            set
            {
                _protocols = value;
                SignalPropertyChanged();
            }
        }
        
        public ITcpApplicationProtocolFactory SelectedProtocol
        {
            get
            {
                // -1 means nothing is selected; any other index is applied to whatever array
                // Protocols holds at the time of the call.
                if (_selectedProtocolIndex == -1)
                    return null;

                return _protocols[_selectedProtocolIndex];
            }
            set
            {                
                // FindIndex compares items with Equals; a factory that is not in the array gives
                // -1, after which the getter returns null.
                _selectedProtocolIndex = _protocols.ToList().FindIndex(item => item.Equals(value));

                SignalPropertyChanged();
            }
        }

        public NetworkProperties.DeviceIdentifier[] LastUsedDeviceIdentifiers
        {
            // Both list getters hand out a fresh array, so callers cannot change the stored list,
            // and both setters copy the given array into a new list before raising
            // PropertyChanged.
            get
            {
                if (_lastUsedDeviceIdentifiers == null)
                {
                    return new DeviceIdentifier[0];
                }

                return _lastUsedDeviceIdentifiers.ToArray();           
            }
            set
            {
                _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>(value);
                SignalPropertyChanged();
            }
        }
        
        public DeviceIdentifier[] LastConnectedDeviceIdentifiers
        {
            get
            {
                if (_lastConnectedDeviceIds == null)
                {
                    return new DeviceIdentifier[0];
                }

                return _lastConnectedDeviceIds.ToArray();
            }
            set
            {
                _lastConnectedDeviceIds = new List<DeviceIdentifier>(value);
                SignalPropertyChanged();
            }
        }

        public bool AreValid
        {
            // The settings count as usable once at least one device is chosen for connection.
            get { return LastConnectedDeviceIdentifiers.Length > 0; }
        }
        
        private void SignalPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged();
            }
        }
    }
}
