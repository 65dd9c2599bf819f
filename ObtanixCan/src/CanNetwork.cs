using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    /// <summary>
    /// The devices on the bus of one CAN adapter channel, reached through the protocol whose
    /// properties the network holds (XCP). The network is named after its channel. Connect puts
    /// the channel on the bus at the properties' rate when the network has no session yet. The
    /// channel is the network's: it goes off the bus and is disposed with the network.
    /// </summary>
    public class CanNetwork : NetworkBase
    {
        private readonly ICanChannel _channel;
        private readonly ICanApplicationProtocolFactory[] _applicationProtocolFactories;
        private readonly NetworkProperties _properties;
        private ICanApplicationProtocolFactory _applicationProtocolFactory;
        private Action<string> _connectFailed;

        public CanNetwork(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject, ICanChannel channel, ICanApplicationProtocolFactory[] applicationProtocolFactories)
            : base(synchronizingObject, new ParameterDocumentBuilder(), propertiesStore)
        {
            _channel = channel;
            _applicationProtocolFactories = applicationProtocolFactories;
            // Stored under the channel's name; the defaults when none are.
            _properties = (NetworkProperties)PropertiesStore.GetNetworkProperties(ToString(), new NetworkProperties());
            _properties.PropertyChanged += Properties_PropertyChanged;
        }

        /// <summary>
        /// One network for each channel of the CAN adapters.
        /// </summary>
        public static INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject, ICanChannel[] channels, ICanApplicationProtocolFactory[] applicationProtocolFactories)
        {
            return channels.Select(channel => (INetwork)new CanNetwork(propertiesStore, synchronizingObject, channel, applicationProtocolFactories)).ToArray();
        }

        public override string ToString()
        {
            return _channel.Name;
        }

        public override INetworkProperties Properties
        {
            get { return _properties; }
        }

        public override IApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory; }
        }

        /// <summary>
        /// Opens a session to each device the current protocol names that has none; connectFailed
        /// gets the network's name when the channel cannot go on the bus or a session cannot be
        /// made.
        /// </summary>
        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            // Nothing to connect to, so no failure is reported and no status change signalled.
            if (!_properties.AreValid)
                return;

            _connectFailed = connectFailed;
            _applicationProtocolFactory = _applicationProtocolFactories.FirstOrDefault(factory => factory.IsCompatible(_properties.CurrentProtocol));
            if (_applicationProtocolFactory == null)
                throw new Exception("No compatible protocols found for: " + _properties.CurrentProtocol);
            ((ParameterDocumentBuilder)ParameterDocumentCache.ParameterDocumentBuilder).ApplicationProtocolFactory = _applicationProtocolFactory;

            if (Sessions.Length == 0)
            {
                try
                {
                    _channel.Open(_properties.BaudRate);
                }
                catch (IOException e)
                {
                    ConnectRequestFailed(e);
                    return;
                }
            }

            _applicationProtocolFactory.ConfigureMessageFilter(_channel);
            _applicationProtocolFactory.BuildSessions(_channel, _properties.CurrentProtocol, interfaceDescriptoinRequired, ConnectRequestFailed, AddSession, ContainsSession);
            SignalStatusChanged();
        }

        /// <summary>
        /// Valid only after Connect has chosen a factory.
        /// </summary>
        public override IParameterPollingGroup CreatePollingGroup()
        {
            return new ParameterPollingGroup(SynchronizingObject, _applicationProtocolFactory.CreateUpdateGroup);
        }

        protected override ISecurity CreateSecurity(ISession session)
        {
            return _applicationProtocolFactory.CreateSecurity(session);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            _applicationProtocolFactory?.AbortBuildingSessions();
            base.Dispose();
            _properties.PropertyChanged -= Properties_PropertyChanged;
            _channel.Dispose();
        }

        private void ConnectRequestFailed(Exception e)
        {
            // Late failure callbacks after disposal are ignored.
            if (IsDisposed)
                return;

            Trace.WriteLine("Unable to connect to: " + this + "\n" + e, "Can");
            _connectFailed?.Invoke(ToString());
            if (Sessions.Length == 0)
                SignalDisconnected();
            SignalStatusChanged();
        }

        [Serializable]
        public class NetworkProperties : INetworkProperties
        {
            private BaudRateMode _baudRate = BaudRateMode.AutoDetection;
            private IProtocolProperties _currentProtocol;

            /// <summary>
            /// NonSerialized keeps subscribers such as the network out of the saved properties.
            /// </summary>
            [field: NonSerialized]
            public event Action PropertyChanged;

            public BaudRateMode BaudRate
            {
                get { return _baudRate; }
                set
                {
                    _baudRate = value;
                    PropertyChanged?.Invoke();
                }
            }

            /// <summary>
            /// The protocol the devices on the bus speak, with the devices to connect to.
            /// </summary>
            public IProtocolProperties CurrentProtocol
            {
                get { return _currentProtocol; }
                set
                {
                    _currentProtocol = value;
                    PropertyChanged?.Invoke();
                }
            }

            public bool AreValid
            {
                get { return Enum.IsDefined(typeof(BaudRateMode), _baudRate) && _currentProtocol != null && _currentProtocol.AreValid; }
            }
        }
    }
}
