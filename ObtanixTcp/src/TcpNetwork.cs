/*
 * Exposes TCP/IP as a network whose settings come from a properties store and whose sessions are
 * built by the protocol factory selected in those settings. CreateNetworks checks for a TCP stack
 * before constructing the network. Connect fixes the active factory, which CreatePollingGroup,
 * CreateSecurity and the document builder use from then on. ConnectRequestFailed handles sessions
 * that fail while they are being built.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using Obtanix.DataAccess;

namespace Obtanix.Tcp
{
    public class TcpNetwork : NetworkBase
    {
        public const string Name = "TCP/IP";

        private NetworkProperties _properties;
        private readonly ITcpApplicationProtocolFactory[] _applicationProtocolFactories;
        private ITcpApplicationProtocolFactory _applicationProtocolFactory;
        private Action<string> _connectFailed;

        public TcpNetwork(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject, ITcpApplicationProtocolFactory[] applicationProtocolFactories) : base(synchronizingObject, new ParameterDocumentBuilder(), propertiesStore)
        {
            _applicationProtocolFactories = applicationProtocolFactories;

            NetworkProperties networkDefaultProperties = new NetworkProperties(_applicationProtocolFactories);
            // Stored settings are looked up under the name "TCP/IP", with fresh defaults when none
            // exist. Because the protocol array is not serialized, it is reassigned here, before
            // the handler is attached, so this assignment never reaches
            // Properties_PropertyChanged.
            _properties = (NetworkProperties)PropertiesStore.GetNetworkProperties(ToString(), networkDefaultProperties);

            _properties.Protocols = _applicationProtocolFactories;
            _properties.PropertyChanged += Properties_PropertyChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaching the handler stops later changes to the properties object from reaching
            // this network after it is disposed.
            _properties.PropertyChanged -= Properties_PropertyChanged;
        }

        public static INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject, ITcpApplicationProtocolFactory[] applicationProtocolFactories)
        {
            try
            {
                //Ensure the tcp stack exists.
                Socket tempSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Creating and closing an IPv4 TCP socket throws where there is no TCP stack; any
                // exception, including one from the constructor, yields an empty array instead.
                tempSocket.Close();

                return new INetwork[] { new TcpNetwork(propertiesStore, synchronizingObject, applicationProtocolFactories) };
            }
            catch (Exception)
            {
                return new INetwork[0];
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            if (_properties.LastConnectedDeviceIdentifiers.Length == 0)
                return;

            // Kept for ConnectRequestFailed, which reports each failed session id through it.
            _connectFailed = connectFailed;
            // This must run before BuildSessions, CreatePollingGroup or CreateSecurity, because
            // they all use the factory it stores; until the first Connect, that field is null.
            SetApplicationProtocolFactory();
            _applicationProtocolFactory.BuildSessions(_properties.LastConnectedDeviceIdentifiers, interfaceDescriptoinRequired, ConnectRequestFailed, AddSession, ContainsSession);
            SignalStatusChanged();
        }

        private void SetApplicationProtocolFactory()
        {
            if (_properties.SelectedProtocol == null) throw new Exception("No compatible protocols found for: " + _properties.SelectedProtocol);

            // The document cache's builder is given the same factory that builds the sessions.
            _applicationProtocolFactory = _properties.SelectedProtocol;
            ((ParameterDocumentBuilder)ParameterDocumentCache.ParameterDocumentBuilder).ApplicationProtocolFactory = _applicationProtocolFactory;
        }

        private void ConnectRequestFailed(Exception e, string sessionId)
        {
            // Callbacks that arrive after disposal are dropped.
            if (IsDisposed) return;

            string message = "Unable to connect to: " + this + "\n";
            System.Diagnostics.Trace.WriteLine(message + e, "Tcp");

            if (ContainsSession(sessionId))
            {
                // A session already added for the failed id is disconnected before the caller is
                // told. The whole network is signalled as disconnected only when no sessions
                // remain.
                Disconnect(new ISession[] { GetSession(sessionId) });
            }

            _connectFailed(sessionId);
            if (Sessions.Length == 0)
            {
                SignalDisconnected();
            }

            SignalStatusChanged();
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return _applicationProtocolFactory.CreatePollingGroup();
        }

        public override INetworkProperties Properties
        {
            get { return _properties; }
        }

        public override IApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory; }
        }

        protected override ISecurity CreateSecurity(ISession session)
        {
            return _applicationProtocolFactory.CreateSecurity(session);
        }
    }
}
