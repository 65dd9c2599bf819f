/*
 * Keeps one XCP device session going across broken links by rebuilding the chain of transport
 * channel, ConnectionBuilder and Connection each time communication fails. The constructor and
 * CommunicationFailed both start at CreateChannel. ChannelCreated builds the connection, and
 * ConnectionEstablished hooks failure reporting, applies SID timings and sends GET_ID.
 * IdentificationReceived then chooses between identity change, waiting for a SID and
 * SignalConnected. _hasConnected separates first connects from reconnects in the Connected event,
 * _waitingForSidDocument links IdentificationReceived to the SidDocument setter, and IsDisposed
 * stops asynchronous callbacks after Dispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// The link to one XCP device. It opens a transport channel, connects (CONNECT until the device
    /// answers), reads the application identifier (GET_ID, ASCII text) and, when an interface
    /// description is required and none is set yet, raises SidRequested and waits for SidDocument;
    /// then it is Connected. When communication fails it raises Reconnecting and connects again
    /// to the same device (expecting the same CONNECT reply); a device that cannot be reached
    /// again aborts the session, and one that answers with another application ends it
    /// (DeviceIdentityChanged). XCP devices have no session security and no non-volatile save.
    /// </summary>
    public class Session : ISession
    {
        /// <summary>
        /// Opens each channel and supplies the Identifier shown for the device.
        /// </summary>
        private readonly ITransportChannelBuilder _transportChannelBuilder;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly bool _interfaceDescriptionRequired;
        private ITransportChannel _transportChannel;
        private ConnectionBuilder _connectionBuilder;
        private Connection _connection;
        /// <summary>
        /// Null for the first ConnectionBuilder; CloseConnection keeps it, so each later builder
        /// gets the reply of the previous connect.
        /// </summary>
        private byte[] _connectReply;
        private ISidDocument _sidDocument;
        private ApplicationIdentifier _applicationId;
        private Status _status = Status.DetectingDevice;
        /// <summary>
        /// Set by the first SignalConnected and never cleared, so every later Connected event
        /// carries isReconnecting true.
        /// </summary>
        private bool _hasConnected;
        /// <summary>
        /// Set only while IdentificationReceived waits for a SID; cleared by SignalConnected and by
        /// CommunicationFailed, so a SID set after the link broke does not raise Connected.
        /// </summary>
        private bool _waitingForSidDocument;

        public event Action<ISession> IdentifyingDevice;
        public event Action<ISession> SidRequested;
        public event SessionConnectedDelegate Connected;
        public event Action<ISession> Reconnecting;
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted;
        public event Action<ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Throws when the channel to the device cannot be opened.
        /// </summary>
        internal Session(ITransportChannelBuilder transportChannelBuilder, ISynchronizeInvoke synchronizingObject, bool interfaceDescriptionRequired)
        {
            _transportChannelBuilder = transportChannelBuilder;
            _synchronizingObject = synchronizingObject;
            _interfaceDescriptionRequired = interfaceDescriptionRequired;
            // ChannelCreated continues the connect; a failure to open the channel throws out of
            // this constructor.
            _transportChannelBuilder.CreateChannel(ChannelCreated);
        }

        internal Connection Connection
        {
            get { return _connection; }
        }

        public Status Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Its XCP timings apply to the connection. Set while the session waits for it (after
        /// SidRequested), it completes the connect.
        /// </summary>
        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                _sidDocument = value;
                // Applied even when not waiting; a null value, or one without XCP settings, leaves
                // the connection's settings as they were.
                ApplyProtocolConfiguration();
                SignalPropertyChanged("SidDocument");
                // Setting null while waiting keeps the session waiting.
                if (_waitingForSidDocument && value != null)
                    SignalConnected();
            }
        }

        public bool IsConnected
        {
            get { return _status == Status.Connected; }
        }

        public bool IsDisposed { get; private set; }

        public string Identifier
        {
            get { return _transportChannelBuilder.Identifer; }
        }

        public string DeviceId
        {
            get { return Identifier; }
        }

        public string DeviceNetworkId
        {
            get { return Identifier; }
        }

        /// <summary>
        /// Null until the device has been identified.
        /// </summary>
        public ApplicationIdentifier ApplicationId
        {
            get { return _applicationId; }
        }

        public ISynchronizeInvoke SynchronizingObject
        {
            get { return _synchronizingObject; }
        }

        public string CommunicationStatistics
        {
            // Empty between a failure and the next connection, when no Connection exists.
            get { return _connection == null ? string.Empty : _connection.CommunicationStatistics; }
        }

        public bool SupportsSaveValues
        {
            get { return false; }
        }

        public bool SupportsLockIO
        {
            get { return false; }
        }

        public bool SupportsSecurity
        {
            get { return false; }
        }

        public ISecurity Security
        {
            get { return null; }
        }

        public bool IsLoggedIn
        {
            get { return false; }
        }

        /// <summary>
        /// Without session security every level is open.
        /// </summary>
        public bool AuthorizedAt(int level)
        {
            return true;
        }

        /// <summary>
        /// XCP devices hold no SID.
        /// </summary>
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            return false;
        }

        /// <summary>
        /// There is no session security to create; protected XCP resources are unlocked by seed
        /// and key (XcpSecurityLoginOperation).
        /// </summary>
        public void CreateSecurity()
        {
        }

        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed)
        {
            throw new NotSupportedException("XCP devices have no IO lock.");
        }

        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed)
        {
            throw new NotSupportedException("XCP devices have no non-volatile save.");
        }

        /// <summary>
        /// Both requests answer synchronously through their callback with NotSupported.
        /// </summary>
        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            resetFinished(SessionRequestResult.NotSupported);
        }

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished(SessionRequestResult.NotSupported, false);
        }

        /// <summary>
        /// Tells a connected device that the session ends, then closes the channel.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so Disposed is raised once.
            if (IsDisposed)
                return;

            IsDisposed = true;
            // Aborts first so a channel still being opened is dropped; ChannelCreated also
            // disposes any channel that arrives later.
            _transportChannelBuilder.Abort();
            // DISCONNECT goes out only when a connection exists, and before CloseConnection
            // disposes the channel it is sent on.
            if (_connection != null)
                SendDisconnect();
            CloseConnection();
            SetStatus(Status.DeviceNotFound);
            if (Disposed != null)
                Disposed(this);
        }

        private void ChannelCreated(ITransportChannel transportChannel)
        {
            if (IsDisposed)
            {
                transportChannel.Dispose();
                return;
            }

            _transportChannel = transportChannel;
            // _connectReply is null here on the first connect.
            _connectionBuilder = new ConnectionBuilder(transportChannel, _connectReply, _synchronizingObject);
            _connectionBuilder.CreateConnection(ConnectionEstablished);
        }

        private void ConnectionEstablished(Connection connection, byte[] connectReply)
        {
            _connection = connection;
            _connectReply = connectReply;
            // Unhooked again in CloseConnection.
            _connection.CommunicationFailed += CommunicationFailed;
            // Covers a SID set before this connection existed, such as one kept from an earlier
            // connect.
            ApplyProtocolConfiguration();

            if (IdentifyingDevice != null)
                IdentifyingDevice(this);
            _connection.Execute(new GetIdentification(GetId.GetIdRequestIdType.AsciiText, IdentificationReceived));
        }

        /// <summary>
        /// A device that gives no identification is taken with an empty one.
        /// </summary>
        private void IdentificationReceived(XcpOperation operation)
        {
            // A reply arriving after Dispose is ignored.
            if (IsDisposed)
                return;

            string identification = string.Empty;
            if (operation.DidSucceed)
                identification = ((GetIdentification)operation).Identification;
            else
                Trace.WriteLine("No application identifier from " + Identifier + ".", "XCP");

            ApplicationIdentifier applicationId = new ApplicationIdentifier(identification);
            // The first identification is always accepted because _applicationId is still null;
            // only after a reconnect can it differ, when the device answers with an identifier
            // other than the one it gave before.
            if (_applicationId != null && !_applicationId.Equals(applicationId))
            {
                // Stored before the event so its handlers read the new identifier.
                _applicationId = applicationId;
                if (DeviceIdentityChanged != null)
                    DeviceIdentityChanged(this);
                Dispose();
                return;
            }

            _applicationId = applicationId;
            // A SID kept from an earlier connect skips the wait on reconnect.
            if (_sidDocument == null && _interfaceDescriptionRequired)
            {
                _waitingForSidDocument = true;
                if (SidRequested != null)
                    SidRequested(this);
                // The connect pauses here until the SidDocument setter receives a non-null SID.
                return;
            }

            SignalConnected();
        }

        private void SignalConnected()
        {
            _waitingForSidDocument = false;
            // Read before _hasConnected is set, so the first Connected carries false.
            bool isReconnecting = _hasConnected;
            _hasConnected = true;
            // Status is Connected before handlers run, so IsConnected is already true for them.
            SetStatus(Status.Connected);
            if (Connected != null)
                Connected(this, isReconnecting);
        }

        private void CommunicationFailed()
        {
            if (IsDisposed)
                return;

            Trace.WriteLine("Communication with " + Identifier + " failed. " + CommunicationStatistics, "XCP");
            // Unhooks this handler and releases builder, connection and channel before a new
            // channel is asked for.
            CloseConnection();
            _waitingForSidDocument = false;
            SetStatus(Status.DetectingDevice);
            if (Reconnecting != null)
                Reconnecting(this);
            // A Reconnecting handler may have disposed the session; no new channel is opened then.
            if (IsDisposed)
                return;

            try
            {
                // Throws when the device cannot be reached, which ends the session as Aborted
                // instead of retrying.
                _transportChannelBuilder.CreateChannel(ChannelCreated);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Unable to reconnect to " + Identifier + ": " + exception.Message, "XCP");
                SetStatus(Status.Aborted);
                if (Aborted != null)
                    Aborted(this);
            }
        }

        private void SendDisconnect()
        {
            try
            {
                // Encoded with the connection's byte order and default XCP settings, and sent
                // straight on the channel with no reply awaited.
                MemoryDataStream request = new MemoryDataStream(_connection.IsLittleEndian, false);
                new Disconnect(new XcpApplicationProtocolConfiguration()).WriteRequestTo(request);
                _transportChannel.Send(request.EncodedData);
            }
            catch (IOException exception)
            {
                // Only IOException, which Send throws when the link is broken, is caught, so
                // Dispose still closes the channel in that case.
                Trace.WriteLine("DISCONNECT not sent to " + Identifier + ": " + exception.Message, "XCP");
            }
        }

        /// <summary>
        /// Each part is set to null once released, so a second call finds nothing to release.
        /// </summary>
        private void CloseConnection()
        {
            if (_connectionBuilder != null)
            {
                _connectionBuilder.Dispose();
                _connectionBuilder = null;
            }

            if (_connection != null)
            {
                _connection.CommunicationFailed -= CommunicationFailed;
                _connection.Dispose();
                _connection = null;
            }

            if (_transportChannel != null)
            {
                _transportChannel.Dispose();
                _transportChannel = null;
            }
        }

        private void ApplyProtocolConfiguration()
        {
            // Called from both the setter and ConnectionEstablished, so the settings apply
            // whichever of SID and connection arrives last.
            if (_connection != null && _sidDocument != null && _sidDocument.XcpApplicationProtocolConfiguration != null)
                _connection.SetXcpApplicationProtocolConfiguration(_sidDocument.XcpApplicationProtocolConfiguration);
        }

        private void SetStatus(Status status)
        {
            _status = status;
            // PropertyChanged is raised even when the status is unchanged.
            SignalPropertyChanged("Status");
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
