/*
 * Opens device sessions over a named network, with subclasses for serial ports and TCP/IP that
 * supply the transport settings. A session request resolves a SID provider from a path, finds the
 * network by name in a collection built once per instance, and lets the subclass configure that
 * network. It then builds the Session with a hidden form as its dispatcher and throws the
 * Session's exception when one is reported. The IP subclass keeps host, port and protocol in
 * fields that each public method sets before CreateSession, because ConfigureNetwork reads them
 * during that call. Disposal closes the networks, the shared serial client and the form.
 */
namespace Obtanix.Automation {
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Windows.Forms;
    using Obtanix.DataAccess;
    using Obtanix.DataAccess.Security;
    using Obtanix.Servlink.Serial;
    using Obtanix.Sid;
    using Obtanix.ToolKit;
    using Obtanix.ToolKit.SidSelection;
    using Obtanix.ToolKit.Tool;
    using Obtanix.Utility;

    public abstract class Network : IDisposable {
        public Network(IServiceProvider serviceProvider) {
            _serviceProvider = serviceProvider;
        }

        public void Dispose() {
            // Disposal closes every created network, the shared serial client and the hidden
            // dispatcher form, last, as the networks report to it until they are closed.
            if (_networks != null) {
                foreach (INetwork network in _networks) {
                    ((IDisposable)network).Dispose();
                }
            }

            if (_sharedSerialClient != null) {
                _sharedSerialClient.Close();
            }

            if (_dispatcher != null) {
                _dispatcher.Close();
            }
        }

        private ISidDocumentProvider GetSidProvider(string sidFilePath) {
            // Only a ".wstool" extension, compared case-sensitively, opens a sealed tool document,
            // named after the file without its extension; any other path goes to a SID file store.
            if (Path.HasExtension(sidFilePath) && Path.GetExtension(sidFilePath).Equals(".wstool")) {
                if (!File.Exists(sidFilePath)) {
                    throw new ArgumentException("Invalid file path");
                }

                return SealedToolDocument.Open(sidFilePath, Path.GetFileNameWithoutExtension(sidFilePath));
            }

            // This constructor will try to load a SAP for the SID.
            return new SidFileStore(null, new [] { sidFilePath });
        }

        private NetworkCollection GetNetworks(ISynchronizeInvoke synchronizingObject) {
            // Built once per instance and reused, so every later lookup by name sees the same
            // network objects.
            if (_networks == null) {
                _networks = NetworkCollection.CreateNetworks(synchronizingObject, _sharedSerialClient, _serviceProvider);
            }

            return _networks;
        }

        private INetwork GetNetwork(string networkName, ISynchronizeInvoke synchronizingObject) {
            // A name that is a local serial port activates the shared serial host first, so when
            // this is the first lookup the new collection is created with that client.
            if (SerialPort.GetPortNames().Contains(networkName)) {
                _sharedSerialClient = SharedSerialHostActivation.ActivateHostSync(synchronizingObject);
            }

            INetwork network = GetNetworks(synchronizingObject)[networkName];
            // An unknown name or a network that cannot connect fails here with ArgumentException,
            // before any session is built.
            if (network == null || !network.CanConnect) {
                throw new ArgumentException("The specified network is not available", "networkName=" + networkName);
            }

            return network;
        }

        private Form Dispatcher {
            get {
                // Created on first use. Show is called because a Form can marshal calls through
                // Invoke or BeginInvoke only once its window handle exists; the form stays
                // minimized and off the taskbar.
                if (_dispatcher == null) {
                    _dispatcher = new Form();
                    _dispatcher.ShowInTaskbar = false;
                    _dispatcher.WindowState = FormWindowState.Minimized;
                    _dispatcher.Show();
                }
                return _dispatcher;
            }
        }

        protected Session CreateSession(string deviceId, string sidPath, string networkName,
            object securityCredentials) {
            // The provider is resolved first, so a missing .wstool file fails before any network
            // or serial host is touched.
            ISidDocumentProvider sidProvider = GetSidProvider(sidPath);

            return CreateSession(deviceId, sidProvider, networkName, securityCredentials);
        }

        protected Session CreateSession(string deviceId, ISidDocumentProvider sidProvider, string networkName, object securityCredentials) {
            INetwork network = GetNetwork(networkName, Dispatcher);
            // The subclass hook runs after the lookup and before the Session is constructed, so
            // its property changes are already in place when the network is handed to the Session.
            ConfigureNetwork(network);

            var session = new Session(network, deviceId, sidProvider, securityCredentials, Dispatcher, _serviceProvider);
            // The Session reports construction failures through its Exception property, so callers
            // receive either a Session whose Exception is null or that exception thrown.
            if (session.Exception != null) {
                throw session.Exception;
            }
            return session;
        }

        // ==========================================================================================
        // Private declarations
        // ==========================================================================================
        readonly IServiceProvider _serviceProvider;

        NetworkCollection _networks;

        //Dispose
        SharedSerialClient _sharedSerialClient;

        Form _dispatcher;

        /// <summary>
        /// Called once per CreateSession with the looked-up network; implementations cast its
        /// Properties to their transport's property type.
        /// </summary>
        protected abstract void ConfigureNetwork(INetwork network);
    }

    public class SerialNetwork : Network {
        /// <summary>
        /// The port name also serves as the network name handed to CreateSession.
        /// </summary>
        internal SerialNetwork(string portName, SerialBaudRate baudRate, IServiceProvider serviceProvider) : base(serviceProvider) {
            _port = portName;

            // Enum.IsDefined rejects values outside the declared members, such as an arbitrary
            // integer cast to the enum.
            if (!Enum.IsDefined(typeof(SerialBaudRate), baudRate)) {
                throw new ArgumentException("Baud rate is invalid.");
            }

            // Mapping goes by member name: the SerialBaudRate member's text is parsed as a
            // BaudRateMode member, so each allowed SerialBaudRate needs an identically spelled
            // BaudRateMode member, or Enum.Parse throws ArgumentException.
            _baudRate = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), baudRate.ToString());
        }

        public Session CreateServlinkSession(string sidPath, string password, int securityLevel) {
            // Both serial methods pass an empty device id; the level and password travel as
            // SecurityCredentials.
            return CreateSession(string.Empty, sidPath, _port, new SecurityCredentials(securityLevel, password));
        }

        public void ProgramDeviceServlink(string filePath, ISecurityPasswordProvider securityPasswordProvider, Action<Progress> progressListener) {
            // No SID provider and no credentials are given; the using block disposes the session
            // once LoadApplication returns or throws.
            using (var session = CreateSession(string.Empty, (ISidDocumentProvider)null, _port, null)) {
                session.LoadApplication(filePath, securityPasswordProvider, progressListener);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the network found under the port name does not
        /// carry Servlink serial network properties.
        /// </summary>
        protected override void ConfigureNetwork(INetwork network) {
            ((global::Obtanix.Servlink.Serial.ServlinkSerialNetwork.NetworkProperties)network.Properties).BaudRateMode = _baudRate;
        }

        // ==========================================================================================
        // Private declarations
        // ==========================================================================================

        private BaudRateMode GetBaudRateMode(string baudRate) {
            var mode = default(BaudRateMode);
            if (string.IsNullOrEmpty(baudRate)) {
                return mode;
            }

            foreach (var modeName in Enum.GetNames(typeof(BaudRateMode))) {
                if (modeName.Contains(baudRate)) {
                    mode = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), modeName);
                    break;
                }
            }
            return mode;
        }

        private string _port;
        private BaudRateMode _baudRate;
    }

    // ==============================================================================================

    public class IpNetwork : Network {
        private enum SupportedProtocols {
            Servlink,
            XCP
        }

        /// <summary>
        /// The name under which the TCP/IP network is looked up in the collection for every IP
        /// session.
        /// </summary>
        private const string TCP_IP = "TCP/IP";

        private string _hostAddress;
        private Type _protocol;
        /// <summary>
        /// Used by both Servlink TCP methods, which never set the port, so a port set by an earlier
        /// XCP call on the same instance stays in effect for them.
        /// </summary>
        private int _port = 666;

        internal IpNetwork(IServiceProvider serviceProvider) : base(serviceProvider) { }

        public Session CreateServlinkTcpSession(string hostAddress, string sidPath, string accountName, string password) {
            _hostAddress = hostAddress;
            _protocol = typeof(global::Obtanix.Servlink.Tcp.ApplicationProtocolFactory);

            return CreateSession(string.Empty, sidPath, TCP_IP, new AccountBasedSecurityCredentials(accountName, password));
        }

        public Session CreateServlinkTcpSession(string hostAddress, string sidPath, string password, int securityLevel) {
            _hostAddress = hostAddress;
            _protocol = typeof(global::Obtanix.Servlink.Tcp.ApplicationProtocolFactory);

            return CreateSession(string.Empty, sidPath, TCP_IP, new SecurityCredentials(securityLevel, password));
        }

        public Session CreateXcpTcpSession(string hostAddress, int port, string sidPath) {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(global::Obtanix.Xcp.Tcp.ApplicationProtocolFactory);

            return CreateSession(string.Empty, sidPath, TCP_IP, null);
        }

        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, Action<Progress> progressListener) {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(global::Obtanix.Xcp.Tcp.ApplicationProtocolFactory);

            using (var session = CreateSession(string.Empty, (ISidDocumentProvider)null, TCP_IP, null)) {
                // No password provider is passed; the session is disposed once loading returns or
                // throws.
                session.LoadApplication(filePath, null, progressListener);
            }
        }

        protected override void ConfigureNetwork(INetwork network) {
            // The target host and port become the only last-connected device identifier, replacing
            // any earlier list.
            global::Obtanix.Tcp.NetworkProperties.DeviceIdentifier[] lastConnectedDeviceIds = {new global::Obtanix.Tcp.NetworkProperties.DeviceIdentifier(_hostAddress, _port)};

            ((global::Obtanix.Tcp.NetworkProperties)network.Properties).LastConnectedDeviceIdentifiers =
            lastConnectedDeviceIds;

            foreach (global::Obtanix.Tcp.ITcpApplicationProtocolFactory protocol in
            ((global::Obtanix.Tcp.NetworkProperties)network.Properties).Protocols) {
                // Matches the exact runtime type, so a subclass of the wanted factory does not
                // count; if no factory matches, SelectedProtocol keeps its previous value.
                if (protocol.GetType().Equals(_protocol)) {
                    ((global::Obtanix.Tcp.NetworkProperties)network.Properties).SelectedProtocol = protocol;
                    break;
                }

            }
        }
    }
}
