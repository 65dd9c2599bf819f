/*
 * Presents the Servlink device on one serial port as a single-device network. CreateNetworks
 * builds one network for each port name the shared serial client reports. Each network loads its
 * properties from the store under its port name and listens for changes to them. Connect creates
 * at most one Session, handing it a ConnectionBuilder that carries the shared client, the port and
 * the baud rate mode stored at that moment. A failed first connection disconnects that session,
 * passes the port name to the caller and signals the network as disconnected.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// The Servlink device on one serial port, reached through the shared serial host; the
    /// network is named after its port.
    /// </summary>
    public class ServlinkSerialNetwork : NetworkBase
    {
        private readonly SharedSerialClient _sharedSerialClient;
        private readonly string _portName;
        private readonly ApplicationProtocolFactory _applicationProtocolFactory;
        private readonly NetworkProperties _properties;

        public ServlinkSerialNetwork(INetworkPropertiesStore propertiesStore, SharedSerialClient sharedSerialClient, string portName)
            : this(propertiesStore, sharedSerialClient, portName, new ApplicationProtocolFactory())
        {
        }

        /// <summary>
        /// One protocol factory instance is shared by the base's ParameterDocumentBuilder, the
        /// ApplicationProtocolFactory property and CreateSecurity, so all three see the same
        /// factory.
        /// </summary>
        private ServlinkSerialNetwork(INetworkPropertiesStore propertiesStore, SharedSerialClient sharedSerialClient, string portName, ApplicationProtocolFactory applicationProtocolFactory)
            : base(sharedSerialClient.SynchronizingObject, new ParameterDocumentBuilder(applicationProtocolFactory), propertiesStore)
        {
            _sharedSerialClient = sharedSerialClient;
            _portName = portName;
            _applicationProtocolFactory = applicationProtocolFactory;
            // Stored under the port's name; the defaults when none are.
            _properties = (NetworkProperties)PropertiesStore.GetNetworkProperties(ToString(), new NetworkProperties());
            // Dispose removes this handler; without that, the properties object would keep a
            // reference to the disposed network through its event.
            _properties.PropertyChanged += Properties_PropertyChanged;
        }

        /// <summary>
        /// One network for each serial port the host offers.
        /// </summary>
        public static INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, SharedSerialClient sharedSerialClient)
        {
            return sharedSerialClient.PortNames.Select(portName => (INetwork)new ServlinkSerialNetwork(propertiesStore, sharedSerialClient, portName)).ToArray();
        }

        /// <summary>
        /// The port name is also the key the properties are stored under and the text connectFailed
        /// receives, so changing what this returns moves where the properties are kept.
        /// </summary>
        public override string ToString()
        {
            return _portName;
        }

        public override bool IsSingleDeviceNetwork => true;

        public override INetworkProperties Properties => _properties;

        public override IApplicationProtocolFactory ApplicationProtocolFactory => _applicationProtocolFactory;

        /// <summary>
        /// Opens a session with the device on the port, unless it has one; connectFailed gets the
        /// port's name when the device cannot be reached.
        /// </summary>
        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            // Any existing session, connected or still trying, makes a repeated Connect do
            // nothing, which keeps the network at one device.
            if (Sessions.Length > 0)
            {
                return;
            }
            // The baud rate mode is read only here, so changing it affects only the next session
            // created.
            var session = new Session(interfaceDescriptoinRequired, new ConnectionBuilder(_sharedSerialClient, _portName, _properties.BaudRateMode));
            session.ConnectFailed += (failedSession, exception) =>
            {
                Trace.WriteLine("Unable to connect to: " + this + "\n" + exception, "Servlink");
                // After ConnectFailed the session makes no further attempt, so it is handed to
                // Disconnect rather than left among the sessions.
                Disconnect(new DataAccess.ISession[] { failedSession });
                connectFailed?.Invoke(ToString());
                SignalDisconnected();
            };
            AddSession(session);
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return new ServlinkParameterPollingGroup(SynchronizingObject);
        }

        protected override ISecurity CreateSecurity(DataAccess.ISession session)
        {
            return _applicationProtocolFactory.CreateSecurity(session);
        }

        public override void Dispose()
        {
            base.Dispose();
            _properties.PropertyChanged -= Properties_PropertyChanged;
        }

        [Serializable]
        public class NetworkProperties : INetworkProperties
        {
            /// <summary>
            /// Properties that were never stored start with automatic rate detection.
            /// </summary>
            private BaudRateMode _baudRateMode = BaudRateMode.AutoDetection;

            /// <summary>
            /// NonSerialized keeps subscribers such as the network out of the saved properties.
            /// </summary>
            [field: NonSerialized]
            public event Action PropertyChanged;

            public BaudRateMode BaudRateMode
            {
                get { return _baudRateMode; }
                set
                {
                    _baudRateMode = value;
                    // Subscribers are notified on every set, even when the value is unchanged.
                    PropertyChanged?.Invoke();
                }
            }

            /// <summary>
            /// False for a value outside the enum's members, e.g. a stored (BaudRateMode)4800.
            /// </summary>
            public bool AreValid => Enum.IsDefined(typeof(BaudRateMode), _baudRateMode);
        }
    }
}
