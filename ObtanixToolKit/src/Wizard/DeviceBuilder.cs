using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Connects to a device for a wizard (or a script): picks the network, connects it, finds each
    /// device's SID, picks the device, opens its parameters and logs it in. Where it needs a choice
    /// it raises a request and waits for the matching Continue call; the wizard's DeviceSelector
    /// answers them through the user, the Automation library from its script's arguments.
    /// </summary>
    public class DeviceBuilder : IDisposable
    {
        /// <summary>
        /// The device is ready: parameterDocument is null unless parameters were asked for.
        /// </summary>
        public delegate void DeviceBuilderFinishedDelegate(INetwork network, ISession session, IParameterDocument parameterDocument);

        private readonly bool _provideParameters;
        private readonly DeviceBuilderFinishedDelegate _finished;
        private readonly Action<string> _failed;
        private readonly IServiceProvider _serviceProvider;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly List<ISession> _sessions = new List<ISession>();
        private INetwork _network;
        private NetworkCollection _networks;
        private ISession _sessionWaitingForSid;
        private ISession _selectedSession;
        private Device _device;
        private bool _finishedOrFailed;
        private bool _disposed;

        /// <summary>
        /// The user is to pick the network to connect on (no network was given); answer with
        /// ContinueWithNetwork. The networks are the handler's to dispose.
        /// </summary>
        public event Action<NetworkCollection> RequestForNetworkSelection;

        /// <summary>
        /// No SID was found for the session's application; answer with ContinueWithSidDocument.
        /// </summary>
        public event Action<ISession> RequestForSidDocument;

        /// <summary>
        /// A device of the network is ready (raised again as more are); answer with
        /// ContinueWithDevice.
        /// </summary>
        public event Action<INetwork> RequestToSelectDevice;

        public event Action<INetwork> DeviceReconnecting;

        /// <summary>
        /// The device is secured and not logged in; answer with ContinueWithSecurity.
        /// </summary>
        public event Action<Device> RequestForSecurityLogin;

        /// <summary>
        /// The device wants an account before it connects.
        /// </summary>
        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        public DeviceBuilder(INetwork network, bool provideParameters, DeviceBuilderFinishedDelegate finished, Action<string> failed,
                             IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _network = network;
            _provideParameters = provideParameters;
            _finished = finished;
            _failed = failed;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// The network id of the device chosen last; a device of that id is chosen again without
        /// asking (as after an application load, when the device comes back).
        /// </summary>
        public string PreviouslyUsedDeviceNetworkId { get; set; }

        public void Build()
        {
            if (_network == null)
            {
                _networks = NetworkCollection.CreateNetworks(_synchronizer, ToolKitApplication.Singleton.SharedSerialClient, _serviceProvider);
                RequestForNetworkSelection?.Invoke(_networks);
            }
            else
            {
                ContinueWithNetwork(_network);
            }
        }

        /// <summary>
        /// Connects the network, or, when it is connected, uses the devices it has.
        /// </summary>
        public void ContinueWithNetwork(INetwork network)
        {
            _network = network;
            _network.SessionCreated += SessionCreated;
            if (_network.Sessions.Length > 0)
            {
                foreach (ISession session in _network.Sessions)
                {
                    Watch(session);
                }
                SelectDevice();
                return;
            }
            _network.Connect(_provideParameters, ConnectFailed);
            if (_network.Sessions.Length == 0 && !_finishedOrFailed)
            {
                Fail("There is no device to connect to on " + _network + ".");
            }
        }

        public void ContinueWithSidDocument(ISidDocument sidDocument)
        {
            ISession session = _sessionWaitingForSid;
            _sessionWaitingForSid = null;
            if (session != null && !session.IsDisposed)
            {
                session.SidDocument = sidDocument;
            }
        }

        /// <summary>
        /// Opens the device's parameters (when asked for) and logs it in when it is secured.
        /// </summary>
        public void ContinueWithDevice(DeviceBinding binding)
        {
            if (_finishedOrFailed)
            {
                return;
            }
            _selectedSession = binding.Session;
            PreviouslyUsedDeviceNetworkId = _selectedSession.DeviceNetworkId;
            if (!_provideParameters)
            {
                Finish(null);
                return;
            }
            _device = _network.GetDevice(_selectedSession) ?? _network.CreateDevice(binding);
            if (_device.ParameterDocument == null)
            {
                _device.OpenParameterDocument();
            }
            if (!_device.SupportsSecurity || _device.IsLoggedIn || RequestForSecurityLogin == null)
            {
                Finish(_device.ParameterDocument);
            }
            else if (_device.Security.IsInitialized)
            {
                RequestForSecurityLogin(_device);
            }
            else
            {
                _device.SecurityInitialized += DeviceSecurityInitialized;
            }
        }

        public void ContinueWithSecurity(ISecurity security)
        {
            if (_device != null)
            {
                Finish(_device.ParameterDocument);
            }
        }

        public void Dispose()
        {
            _disposed = true;
            if (_network != null)
            {
                _network.SessionCreated -= SessionCreated;
            }
            foreach (ISession session in _sessions)
            {
                Unwatch(session);
            }
            _sessions.Clear();
            if (_device != null)
            {
                _device.SecurityInitialized -= DeviceSecurityInitialized;
            }
        }

        private void SessionCreated(ISession session)
        {
            Watch(session);
        }

        private void Watch(ISession session)
        {
            if (_sessions.Contains(session))
            {
                return;
            }
            _sessions.Add(session);
            session.SidRequested += SidRequested;
            session.Connected += SessionConnected;
            session.Reconnecting += SessionReconnecting;
            session.CredentialsRequested += SessionCredentialsRequested;
            session.Disposed += SessionGone;
            session.Aborted += SessionGone;
        }

        private void Unwatch(ISession session)
        {
            session.SidRequested -= SidRequested;
            session.Connected -= SessionConnected;
            session.Reconnecting -= SessionReconnecting;
            session.CredentialsRequested -= SessionCredentialsRequested;
            session.Disposed -= SessionGone;
            session.Aborted -= SessionGone;
        }

        private void ConnectFailed(string deviceId)
        {
            Trace.WriteLine("Unable to connect to " + deviceId + " on " + _network, "Wizard");
            if (_network.Sessions.Length == 0)
            {
                Fail("Unable to connect to " + deviceId + ".");
            }
        }

        /// <summary>
        /// The SID is looked for as the program does for its tool: the SID provider, then the
        /// device itself (unless the provider is the only source), then the user.
        /// </summary>
        private void SidRequested(ISession session)
        {
            if (_finishedOrFailed)
            {
                return;
            }
            try
            {
                var provider = _serviceProvider == null ? null : (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
                ISidDocument sidDocument = provider == null ? null : provider.GetSidDocument(session.ApplicationId);
                if (sidDocument != null)
                {
                    session.SidDocument = sidDocument;
                    return;
                }
                if ((provider == null || !provider.IsOneAndOnlySidProvider) && session.GetSidFromDevice(provider, Fail))
                {
                    return;
                }
                if (RequestForSidDocument != null)
                {
                    _sessionWaitingForSid = session;
                    RequestForSidDocument(session);
                    return;
                }
                Fail("Failed to find SID: " + session.ApplicationId);
            }
            catch (FormatException e)
            {
                Fail("Failed to open interface to device (SID): " + e.Message);
            }
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            if (!_finishedOrFailed && _selectedSession == null)
            {
                SelectDevice();
            }
        }

        private void SessionReconnecting(ISession session)
        {
            if (!_finishedOrFailed && (_selectedSession == null || _selectedSession == session))
            {
                DeviceReconnecting?.Invoke(_network);
            }
        }

        private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (CredentialsRequested != null)
            {
                CredentialsRequested(session, credentialsSupplied);
            }
            else
            {
                credentialsSupplied(null);
            }
        }

        private void SessionGone(ISession session)
        {
            Unwatch(session);
            _sessions.Remove(session);
            if (_sessionWaitingForSid == session)
            {
                _sessionWaitingForSid = null;
            }
            if (!_finishedOrFailed && !_disposed && (_selectedSession == session || _network.Sessions.All(s => s == session || s.IsDisposed)))
            {
                Fail("The connection to " + session.DeviceNetworkId + " was lost.");
            }
        }

        /// <summary>
        /// The device used last is taken again without asking.
        /// </summary>
        private void SelectDevice()
        {
            ISession[] connected = _network.Sessions.Where(session => session.IsConnected && (session.SidDocument != null || !_provideParameters)).ToArray();
            if (connected.Length == 0)
            {
                return;
            }
            ISession previous = connected.FirstOrDefault(session => session.DeviceNetworkId == PreviouslyUsedDeviceNetworkId);
            if (previous != null)
            {
                ContinueWithDevice(new DeviceBinding(previous, null));
            }
            else if (RequestToSelectDevice != null)
            {
                RequestToSelectDevice(_network);
            }
            else if (connected.Length == 1)
            {
                ContinueWithDevice(new DeviceBinding(connected[0], null));
            }
        }

        private void DeviceSecurityInitialized(Device device)
        {
            device.SecurityInitialized -= DeviceSecurityInitialized;
            if (!_finishedOrFailed && !device.IsLoggedIn && RequestForSecurityLogin != null)
            {
                RequestForSecurityLogin(device);
            }
            else
            {
                Finish(device.ParameterDocument);
            }
        }

        private void Finish(IParameterDocument parameterDocument)
        {
            if (_finishedOrFailed)
            {
                return;
            }
            _finishedOrFailed = true;
            _finished(_network, _selectedSession, parameterDocument);
        }

        private void Fail(string reason)
        {
            if (_finishedOrFailed)
            {
                return;
            }
            _finishedOrFailed = true;
            _failed(reason);
        }
    }
}
