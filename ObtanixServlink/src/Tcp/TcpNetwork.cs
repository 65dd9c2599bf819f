/*
 * Provides the TCP/IP network. A factory first probes whether a TCP socket can be created and, if
 * so, builds the network. The network loads its persisted properties from the store under the key
 * "TCP/IP" and subscribes to their change event until Dispose. Connect reopens a session for each
 * saved device name and stops at the first failure after reporting it through the synchronizing
 * object. CreateSecurity chooses a security object per session from its SID document, and
 * NetworkProperties holds the serializable device lists, raising PropertyChanged from each setter.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using System.Net.Sockets;
using System.ComponentModel;
using System.Diagnostics;

namespace Obtanix.Servlink.Tcp
{
    public class TcpNetwork : NetworkBase
    {
        // Members:
        public const string Name = "TCP/IP";

        private NetworkProperties _properties;
        private readonly IApplicationProtocolFactory _applicationProtocolFactory;

        // Constructor:
        public TcpNetwork(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject)
            : base(synchronizingObject, new ParameterDocumentBuilder(new ApplicationProtocolFactory(synchronizingObject)), propertiesStore)
        {
            // The store is keyed by ToString(), which is "TCP/IP". The new NetworkProperties is
            // the default handed to the store, and the cast requires the store to return this
            // nested type.
            _properties = (NetworkProperties)this.PropertiesStore.GetNetworkProperties(this.ToString(), new NetworkProperties());
            _applicationProtocolFactory = new ApplicationProtocolFactory(synchronizingObject);

            // Dispose removes this handler with a fresh delegate. That works because delegates
            // compare equal when their target and method match.
            _properties.PropertyChanged += new Action(Properties_PropertyChanged);
        }

        // Dispose:
        public override void Dispose()
        {
            // Call base:
            base.Dispose();

            _properties.PropertyChanged -= new Action(Properties_PropertyChanged);
        }

        // Members:
        public static INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject)
        {
            try
            {
                // Opening and closing an IPv4 stream socket serves as a probe. Any exception is
                // taken to mean there is no TCP/IP, so callers receive either zero or one network.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Close();

                return new INetwork[] { new TcpNetwork(propertiesStore, synchronizingObject) };
            }
            catch (Exception)
            {
                // No Tcp/Ip:
                return new INetwork[] { };
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Names that already have a session are skipped. On the first failure the loop breaks, so
        /// later names are not tried. For example, with names {"A","B","C"} where A is connected
        /// and B throws: connectFailed("B") is queued, no disconnect is signalled because A's
        /// session exists, and C is never attempted.
        /// </summary>
        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            // Abort if there are no old connections:
            if (this._properties.LastConnectedDeviceNames.Length == 0)
            {
                return;
            }

            // Re-establish old connections:
            foreach (string lastConnectedDeviceName in _properties.LastConnectedDeviceNames)
            {
                if (!this.ContainsSession(lastConnectedDeviceName))
                {
                    try
                    {
                        // Open connection:
                        ConnectionBuilder connectionBuilder = new ConnectionBuilder(lastConnectedDeviceName, this.SynchronizingObject);
                        
                        // Open session:
                        this.AddSession(new Session(
                            interfaceDescriptoinRequired,
                            connectionBuilder));
                    }
                    catch (Exception e)
                    {
                        string message = "Unable to connect to: " + this.ToString() + "\n" + e;
                        Trace.WriteLine(message, "Servlink");
                        // BeginInvoke queues the callback on the synchronizing object, so
                        // connectFailed runs later rather than inside this loop.
                        this.SynchronizingObject.BeginInvoke(connectFailed, new object[] { lastConnectedDeviceName });

                        // Signal disconnection if there are no sessions, then abort:
                        if (this.Sessions.Length == 0)
                        {
                            // This runs only when the failure leaves no session at all, so
                            // listeners learn the network is idle.
                            this.SynchronizingObject.BeginInvoke(new Action(this.SignalDisconnected), new object[] { });
                        }
                        break;
                    }
                }
            }
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return new ServlinkParameterPollingGroup(this.SynchronizingObject);
        }

        public override IApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory; }
        }

        public override INetworkProperties Properties
        {
            get { return _properties; }
        }

        #region NetworkBase

        /// <summary>
        /// Returns null when the SID document reports no security support. The Password
        /// authentication type gets MessageBasedSecurity, and every other type gets DASecurity.
        /// </summary>
        protected override ISecurity CreateSecurity(Obtanix.DataAccess.ISession session)
        {
            // No security support:
            if (!session.SidDocument.SupportsSecurity)
            {
                return null;
            }

            // Security support:
            if (session.SidDocument.SecurityDescriptor.ServlinkAuthenticationType == Obtanix.Sid.SecurityDescriptor.ServlinkAuthenticationTypes.Password)
            {
                // The target ISession is not Obtanix.DataAccess.ISession. The cast throws
                // InvalidCastException if the session does not implement it.
                return new MessageBasedSecurity((ISession)session);
            }
            else
            {
                return new DASecurity(session, this.SynchronizingObject);
            }
        }

        #endregion

        #region NetworkProperties

        /// <summary>
        /// The event field is marked NonSerialized, so subscribers are not persisted. A
        /// deserialized instance starts with a null event, which is why the constructor subscribes
        /// on the loaded instance.
        /// </summary>
        [Serializable]
        public class NetworkProperties : Obtanix.DataAccess.INetworkProperties
        {
            [field: NonSerialized]
            public event Action PropertyChanged;

            private List<DeviceIdentifier> _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>();
            private string[] _lastConnectedDeviceNames = new string[0];

            public NetworkProperties()
            {
            }
            public NetworkProperties(List<DeviceIdentifier> lastUsedDeviceIdentifiers, string[] lastConnectedDeviceNames)
            {
                _lastUsedDeviceIdentifiers = lastUsedDeviceIdentifiers;
                _lastConnectedDeviceNames = lastConnectedDeviceNames;
            }

            [Serializable]
            public struct DeviceIdentifier
            {
                public string Name, Alias;

                public DeviceIdentifier(string name, string alias)
                {
                    this.Name = name;
                    this.Alias = alias;
                }
            }

            /// <summary>
            /// The getter returns a copy, and a null backing list yields an empty array. The setter
            /// copies value into a new list, so a null value throws ArgumentNullException before
            /// PropertyChanged is raised.
            /// </summary>
            public DeviceIdentifier[] LastUsedDeviceIdentifiers
            {
                get
                {
                    if (_lastUsedDeviceIdentifiers == null)
                    {
                        return new DeviceIdentifier[] { };
                    }
                    return _lastUsedDeviceIdentifiers.ToArray();
                }
                set
                {
                    _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>(value);
                    SignalPropertyChanged();
                }
            }

            /// <summary>
            /// The getter hands back the stored array itself, not a copy. Only assigning the
            /// property raises PropertyChanged, and a null assignment is stored as-is but read back
            /// as an empty array.
            /// </summary>
            public string[] LastConnectedDeviceNames
            {
                get
                {
                    if (_lastConnectedDeviceNames == null)
                    {
                        return new string[] { };
                    }

                    return _lastConnectedDeviceNames;
                }
                set
                {
                    _lastConnectedDeviceNames = value;
                    SignalPropertyChanged();
                }
            }

            /// <summary>
            /// True exactly when Connect would attempt at least one reconnection, since Connect
            /// returns early on an empty list.
            /// </summary>
            public bool AreValid
            {
                get { return this.LastConnectedDeviceNames.Length > 0; }
            }

            private void SignalPropertyChanged()
            {
                // The null check is needed because the event has no subscribers by default,
                // including after deserialization.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged();
                }
            }
        }

        #endregion
    }
}
