using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The base of every network (TCP, serial, CAN). A subclass connects in its own way and hands
    /// each session it opens to AddSession; this class keeps the sessions, the devices bound to
    /// them and their parameter documents, and tells listeners of changes. The subclass chooses
    /// the protocol: its polling groups, its factory and the security of a session.
    /// </summary>
    public abstract class NetworkBase : INetwork
    {
        private readonly List<ISession> _sessions = new List<ISession>();
        private readonly List<Device> _devices = new List<Device>();
        private readonly Dictionary<ISession, ISecurity> _securities = new Dictionary<ISession, ISecurity>();
        private NetworkCollaborators _suspendedCollaborators;

        public event Action<ISession> SessionCreated;
        public event Action<INetwork> StatusChanged;
        public event Action<INetwork> Disposed;
        public event Action<INetwork> Disconnected;
        public event Action<Device> DeviceCreated;
        public event PropertyChangedEventHandler PropertyChanged;

        protected NetworkBase(ISynchronizeInvoke synchronizingObject, IParameterDocumentBuilder parameterDocumentBuilder, INetworkPropertiesStore propertiesStore)
        {
            SynchronizingObject = synchronizingObject;
            PropertiesStore = propertiesStore;
            ParameterDocumentCache = new ParameterDocumentCache(parameterDocumentBuilder);
        }

        protected ISynchronizeInvoke SynchronizingObject { get; private set; }

        protected INetworkPropertiesStore PropertiesStore { get; private set; }

        protected ParameterDocumentCache ParameterDocumentCache { get; private set; }

        protected bool IsDisposed { get; private set; }

        #region Left to the protocol

        /// <summary>
        /// Opens sessions to the devices the properties name and passes each to AddSession.
        /// </summary>
        public abstract void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed);

        public abstract INetworkProperties Properties { get; }

        public abstract IParameterPollingGroup CreatePollingGroup();

        public abstract IApplicationProtocolFactory ApplicationProtocolFactory { get; }

        /// <summary>
        /// The security of a session, made once for its first device; null when it has none.
        /// </summary>
        protected abstract ISecurity CreateSecurity(ISession session);

        #endregion

        /// <summary>
        /// A single-device network can take no further connection while it has its device.
        /// </summary>
        public virtual bool CanConnect => !IsDisposed && (!IsSingleDeviceNetwork || _sessions.Count == 0);

        public virtual bool IsSingleDeviceNetwork => false;

        public virtual bool SupportsApplicationLoading => true;

        public ISession[] Sessions => _sessions.ToArray();

        public Device[] Devices => _devices.ToArray();

        public int ConnectedDeviceCount => _sessions.Count(session => session.IsConnected);

        public int ReconnectingDeviceCount => _sessions.Count(session => !session.IsConnected);

        public string CommunicationStatistics => string.Join(Environment.NewLine, _sessions.Select(session => session.CommunicationStatistics));

        /// <summary>
        /// Polling groups at the Default and Low rates, reading through the protocol's update
        /// groups once a protocol is chosen.
        /// </summary>
        public virtual IParameterPollingGroupProvider CreatePollingGroupProvider()
        {
            return ApplicationProtocolFactory == null
                ? new ParameterPollingGroupProvider(SynchronizingObject)
                : new ParameterPollingGroupProvider(SynchronizingObject, ApplicationProtocolFactory.CreateUpdateGroup);
        }

        public bool OwnsSession(ISession session) => _sessions.Contains(session);

        /// <summary>
        /// Sessions are known by their Identifier.
        /// </summary>
        public ISession GetSession(string sessionId) => _sessions.Find(session => session.Identifier == sessionId);

        protected bool ContainsSession(string sessionId) => GetSession(sessionId) != null;

        /// <summary>
        /// A session has at most one device: one made earlier for the session is destroyed first.
        /// </summary>
        public Device CreateDevice(DeviceBinding binding)
        {
            DestroyDevice(binding.Session);
            ISecurity security;
            if (!_securities.TryGetValue(binding.Session, out security))
            {
                security = CreateSecurity(binding.Session);
                _securities.Add(binding.Session, security);
            }
            Device device = new Device(binding, security, ParameterDocumentCache);
            device.Disposed += DeviceDisposed;
            _devices.Add(device);
            DeviceCreated?.Invoke(device);
            return device;
        }

        /// <summary>
        /// The device of the binding's session when it is bound to the binding's tool device.
        /// </summary>
        public Device GetDevice(DeviceBinding binding)
        {
            Device device = GetDevice(binding.Session);
            return device != null && device.BoundTo(binding.DesignedDevice) ? device : null;
        }

        public Device GetDevice(ISession session) => _devices.Find(device => device.Session == session);

        public void DestroyDevice(ISession session)
        {
            GetDevice(session)?.Dispose();
        }

        public IParameterDocument[] GetParameterDocumentsWithUnsavedChanges()
        {
            return _devices.Select(device => device.ParameterDocument).Where(document => document != null && document.HasChanged).Distinct().ToArray();
        }

        /// <summary>
        /// Closes every session and raises Disconnected.
        /// </summary>
        public void Disconnect()
        {
            Disconnect(Sessions);
            SignalDisconnected();
        }

        /// <summary>
        /// Closes the given sessions of this network: their devices are destroyed, their
        /// documents set aside for a later reconnect, and the sessions disposed.
        /// </summary>
        public void Disconnect(ISession[] sessions)
        {
            foreach (ISession session in sessions)
            {
                if (session == null || !RemoveSession(session))
                {
                    continue;
                }
                session.Dispose();
            }
            SignalStatusChanged();
        }

        /// <summary>
        /// Lends the network to a procedure (a wizard): the users of the documents are told they
        /// are gone and are set aside, and Disconnected is held back, until RestoreCommunications.
        /// </summary>
        public void SuspendCommunications()
        {
            if (_suspendedCollaborators != null)
            {
                return;
            }
            _suspendedCollaborators = new NetworkCollaborators();
            ParameterDocumentCache.RemoveCollaborators(_suspendedCollaborators);
        }

        /// <summary>
        /// Gives the documents back to the users set aside by SuspendCommunications; those whose
        /// session is still there hear at once that their document is available.
        /// </summary>
        public void RestoreCommunications()
        {
            if (_suspendedCollaborators == null)
            {
                return;
            }
            NetworkCollaborators collaborators = _suspendedCollaborators;
            _suspendedCollaborators = null;
            ParameterDocumentCache.RestoreCollaborators(collaborators);
            SignalStatusChanged();
        }

        /// <summary>
        /// Disconnects every session, then raises Disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            Disconnect(Sessions);
            ParameterDocumentCache.Dispose();
            IsDisposed = true;
            Disposed?.Invoke(this);
        }

        /// <summary>
        /// Takes a session the protocol opened and raises SessionCreated.
        /// </summary>
        protected void AddSession(ISession session)
        {
            _sessions.Add(session);
            session.Connected += SessionConnected;
            session.Reconnecting += SessionChanged;
            session.Aborted += SessionChanged;
            session.Disposed += SessionDisposed;
            SessionCreated?.Invoke(session);
            SignalStatusChanged();
        }

        protected void SignalStatusChanged()
        {
            StatusChanged?.Invoke(this);
        }

        /// <summary>
        /// Held back while communications are suspended.
        /// </summary>
        protected void SignalDisconnected()
        {
            if (_suspendedCollaborators == null)
            {
                Disconnected?.Invoke(this);
            }
        }

        /// <summary>
        /// For the subclass's properties: they are stored under the network's name, and
        /// listeners are told.
        /// </summary>
        protected void Properties_PropertyChanged()
        {
            PropertiesStore?.SaveNetworkProperties(ToString(), Properties);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Properties"));
            SignalStatusChanged();
        }

        private bool RemoveSession(ISession session)
        {
            if (!_sessions.Remove(session))
            {
                return false;
            }
            session.Connected -= SessionConnected;
            session.Reconnecting -= SessionChanged;
            session.Aborted -= SessionChanged;
            session.Disposed -= SessionDisposed;
            DestroyDevice(session);
            _securities.Remove(session);
            ParameterDocumentCache.Disconnect(session);
            return true;
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            SignalStatusChanged();
        }

        private void SessionChanged(ISession session)
        {
            SignalStatusChanged();
        }

        /// <summary>
        /// A session that ended on its own leaves the network; with it the last, the network is
        /// disconnected.
        /// </summary>
        private void SessionDisposed(ISession session)
        {
            RemoveSession(session);
            SignalStatusChanged();
            if (_sessions.Count == 0)
            {
                SignalDisconnected();
            }
        }

        private void DeviceDisposed(Device device)
        {
            device.Disposed -= DeviceDisposed;
            _devices.Remove(device);
        }
    }
}
