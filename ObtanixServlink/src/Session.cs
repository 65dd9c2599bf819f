/*
 * Moves one device link through a fixed order: Open asks the connection builder for a Connection,
 * ConnectionBuilt hooks LinkLost and sends Identify at the highest priority, and Identified either
 * raises SidRequested and waits or calls SignalConnected. _wasConnected separates the two failure
 * paths. Before the first SignalConnected a failure ends in ConnectFailed. After it, a failure
 * schedules a one-shot timer whose callback marshals Reopen onto the synchronizing object.
 * Requests go through Execute, which wraps each one in a PendingRequest so the caller can drop its
 * callback. Security, saving values, reading the SID and reading the symbol table are all built on
 * Execute.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using Obtanix.Servlink.Request;
using Obtanix.Sid;

namespace Obtanix.Servlink
{
    /// <summary>
    /// A session with one Servlink device. It opens the link through its connection builder and
    /// asks the device who it is; with a SID (asked for through SidRequested when the session
    /// needs one) it is connected. A lost link is opened again every second until the session is
    /// disposed, and the device identified again; only the first connection failing ends the
    /// session's attempts (ConnectFailed). Everything runs on the builder's synchronizing object.
    /// </summary>
    public class Session : ISession
    {
        /// <summary>
        /// Delay of the one-shot reconnect timer; each retry after a lost link waits this long
        /// before Reopen.
        /// </summary>
        private const int ReconnectMilliseconds = 1000;

        private readonly bool _interfaceDescriptionRequired;
        private readonly IConnectionBuilder _connectionBuilder;
        private Connection _connection;
        /// <summary>
        /// Kept across reconnects; Identified clears it only when the device reports a different
        /// application id.
        /// </summary>
        private ISidDocument _sidDocument;
        private ApplicationIdentifier _applicationId = new ApplicationIdentifier();
        /// <summary>
        /// Bits from the last byte of the Identify reply; the IsSidAvailable,
        /// IsSymbolTableSupported and IsLittleEndian properties each test one of them.
        /// </summary>
        private DeviceFlags _flags;
        private Status _status = Status.DetectingDevice;
        /// <summary>
        /// Set by the first SignalConnected and never cleared. It decides between ConnectFailed and
        /// retrying, and whether Connected reports a reconnection.
        /// </summary>
        private bool _wasConnected;
        /// <summary>
        /// True between a successful Identify and the SID arriving. The SidDocument setter uses it
        /// to finish connecting, and LinkLost clears it.
        /// </summary>
        private bool _waitingForSid;
        /// <summary>
        /// Non-null only while a retry is pending.
        /// </summary>
        private Timer _reconnectTimer;

        public event Action<DataAccess.ISession> IdentifyingDevice;
        public event Action<DataAccess.ISession> SidRequested;
        public event SessionConnectedDelegate Connected;
        public event Action<DataAccess.ISession> Reconnecting;
        public event Action<DataAccess.ISession> Disposed;
        public event Action<DataAccess.ISession> Aborted;
        public event Action<DataAccess.ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The first connection could not be made; the session makes no further attempt.
        /// </summary>
        public event Action<Session, Exception> ConnectFailed;

        /// <param name="interfaceDescriptionRequired">The session is connected only once it has a SID.</param>
        public Session(bool interfaceDescriptionRequired, IConnectionBuilder connectionBuilder)
        {
            _interfaceDescriptionRequired = interfaceDescriptionRequired;
            _connectionBuilder = connectionBuilder;
            // Connecting starts in the constructor; there is no separate start call.
            Open();
        }

        #region Identity

        public string Identifier => _connectionBuilder.Identifier;

        /// <summary>
        /// DeviceId and DeviceNetworkId return the same value as Identifier.
        /// </summary>
        public string DeviceId => Identifier;

        public string DeviceNetworkId => Identifier;

        public ApplicationIdentifier ApplicationId => _applicationId;

        public string PlatformId { get; private set; }

        public bool IsSidAvailable => (_flags & DeviceFlags.Sid) != 0;

        public bool IsSymbolTableSupported => (_flags & DeviceFlags.SymbolTable) != 0;

        public bool IsLittleEndian => (_flags & DeviceFlags.LittleEndian) != 0;

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                _sidDocument = value;
                SignalPropertyChanged("SidDocument");
                // Connects only while waiting after Identify, with a non-null SID and the link
                // still open. Any other set just stores the value and raises PropertyChanged.
                if (_waitingForSid && value != null && _connection != null)
                {
                    SignalConnected();
                }
            }
        }

        #endregion

        #region State

        public Status Status => _status;

        public bool IsConnected { get; private set; }

        public bool IsDisposed { get; private set; }

        public Connection Connection => _connection;

        public ISynchronizeInvoke SynchronizingObject => _connectionBuilder.SynchronizingObject;

        public string CommunicationStatistics => _connection == null ? string.Empty : _connection.Statistics;

        /// <summary>
        /// IsDisposed is set first because ConnectionBuilt, ConnectionFailed, Identified and Reopen
        /// all check it. Callbacks that arrive after disposal then do nothing, or dispose the late
        /// connection.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            _connectionBuilder.Abort();
            StopReconnecting();
            CloseConnection();
            IsConnected = false;
            SetStatus(Status.DeviceNotFound);
            Disposed?.Invoke(this);
        }

        private void Open()
        {
            _connectionBuilder.Build(ConnectionBuilt, ConnectionFailed);
        }

        private void ConnectionBuilt(Connection connection)
        {
            // A connection built after Dispose has no other owner, so it is disposed here.
            if (IsDisposed)
            {
                connection.Dispose();
                return;
            }
            _connection = connection;
            _connection.CommunicationFailed += LinkLost;
            // Identified is the reply callback carried by the message; the highest priority puts
            // identification before any queued request.
            _connection.Execute(new Message(Command.Identify, Identified), (int)Priority.Highest);
        }

        private void Identified(Reply reply)
        {
            if (IsDisposed || _connection == null || reply.Status == Reply.NoAnswer)
            {
                // A link lost on the way is handled by LinkLost.
                return;
            }
            if (!reply.DidSucceed)
            {
                // A refused Identify takes the same path as a failed build: ConnectFailed before
                // the first connection, a retry afterwards.
                ConnectionFailed(new IOException("The device did not identify itself: " + reply.Describe()));
                return;
            }
            // The reply is parsed in order: application id text, platform id text, one flag byte.
            // Reordering these reads breaks the parse.
            var applicationId = new ApplicationIdentifier(reply.ReadText());
            PlatformId = reply.ReadText();
            _flags = (DeviceFlags)reply.Data.ReadUInt8();
            // Only compared after a first connection, so the first Identify never counts as a
            // change.
            bool identityChanged = _wasConnected && !applicationId.Equals(_applicationId);
            _applicationId = applicationId;
            IdentifyingDevice?.Invoke(this);
            if (identityChanged)
            {
                // Dropping the SID forces SidRequested below when a SID is required; otherwise the
                // session connects without one.
                _sidDocument = null;
                DeviceIdentityChanged?.Invoke(this);
            }
            // Example: if a SID is required and none is held, the session waits; if no SID is
            // required, it connects with or without one.
            if (_sidDocument == null && _interfaceDescriptionRequired)
            {
                _waitingForSid = true;
                SidRequested?.Invoke(this);
            }
            else
            {
                SignalConnected();
            }
        }

        private void SignalConnected()
        {
            _waitingForSid = false;
            // Connected receives true for every connection after the first, e.g. after LinkLost
            // and Reopen.
            bool isReconnecting = _wasConnected;
            _wasConnected = true;
            IsConnected = true;
            SetStatus(Status.Connected);
            Connected?.Invoke(this, isReconnecting);
        }

        private void ConnectionFailed(Exception exception)
        {
            if (IsDisposed)
            {
                return;
            }
            // The link is closed before either branch, so Reopen later finds _connection null and
            // opens again.
            CloseConnection();
            if (_wasConnected)
            {
                ReconnectLater();
                return;
            }
            SetStatus(Status.DeviceNotFound);
            ConnectFailed?.Invoke(this, exception);
        }

        private void LinkLost(Connection connection)
        {
            // Failures reported by a connection that has been replaced or closed are ignored.
            if (connection != _connection)
            {
                return;
            }
            _waitingForSid = false;
            // Losing the link before the first connection, including while waiting for the SID,
            // ends in ConnectFailed with no retry.
            if (!_wasConnected)
            {
                ConnectionFailed(new IOException("The device does not answer."));
                return;
            }
            CloseConnection();
            // Reconnecting fires once per loss of a connected session. Retries that fail
            // afterwards go through ConnectionFailed and raise no further event, and the status
            // stays DetectingDevice.
            bool wasConnected = IsConnected;
            IsConnected = false;
            SetStatus(Status.DetectingDevice);
            if (wasConnected)
            {
                Reconnecting?.Invoke(this);
            }
            ReconnectLater();
        }

        private void ReconnectLater()
        {
            StopReconnecting();
            // The timer fires once on a thread-pool thread; BeginInvoke moves Reopen onto the
            // synchronizing object, where all other state is touched. StopReconnecting first
            // leaves only one timer pending.
            _reconnectTimer = new Timer(state => SynchronizingObject.BeginInvoke(new Action(Reopen), null), null, ReconnectMilliseconds, Timeout.Infinite);
        }

        private void Reopen()
        {
            // Skips the retry if the session was disposed or a connection already exists.
            if (!IsDisposed && _connection == null)
            {
                Open();
            }
        }

        private void StopReconnecting()
        {
            if (_reconnectTimer != null)
            {
                _reconnectTimer.Dispose();
                _reconnectTimer = null;
            }
        }

        private void CloseConnection()
        {
            if (_connection != null)
            {
                // Unhooked before disposing, because _connection still points at this connection.
                // A CommunicationFailed raised during disposal would otherwise pass LinkLost's
                // check.
                _connection.CommunicationFailed -= LinkLost;
                _connection.Dispose();
                _connection = null;
            }
        }

        private void SetStatus(Status status)
        {
            _status = status;
            SignalPropertyChanged("Status");
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Security

        /// <summary>
        /// Without a SID there is no security descriptor, so the session reports no security.
        /// </summary>
        public bool SupportsSecurity => _sidDocument != null && _sidDocument.SupportsSecurity;

        /// <summary>
        /// Set by CreateSecurity, which the network's protocol factory calls for the session's
        /// device.
        /// </summary>
        public ISecurity Security { get; private set; }

        /// <summary>
        /// The security the SID names: a log-in message for a password and level, or the data
        /// access parameters; none for another kind.
        /// </summary>
        public void CreateSecurity()
        {
            SecurityDescriptor.ServlinkAuthenticationTypes type = SupportsSecurity
                ? _sidDocument.SecurityDescriptor.ServlinkAuthenticationType
                : SecurityDescriptor.ServlinkAuthenticationTypes.None;
            // Password gives message-based log-in and DataAccess gives DASecurity; any other type,
            // or no SID, leaves Security null.
            switch (type)
            {
                case SecurityDescriptor.ServlinkAuthenticationTypes.Password:
                    Security = new MessageBasedSecurity(this);
                    break;
                case SecurityDescriptor.ServlinkAuthenticationTypes.DataAccess:
                    Security = new DASecurity(this, SynchronizingObject);
                    break;
                default:
                    Security = null;
                    break;
            }
        }

        public bool IsLoggedIn => Security != null && Security.IsLoggedIn;

        public bool AuthorizedAt(int level)
        {
            // Example: level 0 is always authorized. Level 2 with no Security object is authorized
            // only when the SID names no security. With a Security object, the answer is that
            // object's.
            return level <= 0 || (Security != null ? Security.AuthorizedAt(level) : !SupportsSecurity);
        }

        #endregion

        #region Requests

        /// <summary>
        /// Every Servlink device takes SaveValues.
        /// </summary>
        public bool SupportsSaveValues => true;

        public bool SupportsLockIO => false;

        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed)
        {
            // An empty list is sent as a count byte of 0, which means all groups.
            return SaveValues(new uint[0], saveFinished, saveFailed);
        }

        /// <summary>
        /// Saves the values of the given non-volatile groups (all for none). Disposing the result
        /// drops the callbacks.
        /// </summary>
        public IDisposable SaveValues(uint[] groupIds, Action saveFinished, Action<string> saveFailed)
        {
            var message = new Message(Command.SaveValues, null);
            // Arguments are one count byte, then each group id as four bytes.
            message.Arguments.WriteUInt8((byte)groupIds.Length);
            foreach (uint groupId in groupIds)
            {
                message.Arguments.WriteUInt32(groupId);
            }
            return Execute(message, (int)Priority.High, reply =>
            {
                if (reply.DidSucceed)
                {
                    saveFinished?.Invoke();
                }
                else
                {
                    saveFailed?.Invoke("The values were not saved. " + reply.Describe() + ".");
                }
            });
        }

        /// <summary>
        /// Reads the SID file the device holds; when it has been read, it becomes this session's
        /// SID. False when the device holds none.
        /// </summary>
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            if (!IsSidAvailable || _connection == null)
            {
                return false;
            }
            // A fresh stream is used for each read; ReadSid appends to it across requests.
            ReadSid(new MemoryStream(), failed);
            return true;
        }

        private void ReadSid(MemoryStream sid, Action<string> failed)
        {
            var message = new Message(Command.ReadSid, null);
            // Each request sends the number of bytes already read as the offset; the reply holds
            // the total size, then the next chunk.
            message.Arguments.WriteUInt32((uint)sid.Length);
            Execute(message, (int)Priority.High, reply =>
            {
                if (!reply.DidSucceed)
                {
                    failed?.Invoke("The SID could not be read from the device. " + reply.Describe() + ".");
                    return;
                }
                uint size = reply.Data.ReadUInt32();
                byte[] bytes = reply.RemainingBytes;
                sid.Write(bytes, 0, bytes.Length);
                // Asks again while the data is short and the last chunk was non-empty. Example:
                // with a size of 1000 and chunks of 400, 400 and 200, three requests are made. An
                // empty chunk ends the loop, and whatever was read is then parsed.
                if (sid.Length < size && bytes.Length > 0)
                {
                    ReadSid(sid, failed);
                    return;
                }
                try
                {
                    sid.Position = 0;
                    // Set through the property, so PropertyChanged is raised and a session waiting
                    // for its SID connects.
                    SidDocument = new Obtanix.Sid.SidDocument(sid);
                }
                catch (Exception exception) when (exception is FormatException || exception is XmlException || exception is InvalidDataException)
                {
                    failed?.Invoke("The SID read from the device is not valid: " + exception.Message);
                }
            });
        }

        /// <summary>
        /// Sends a request whose reply goes to replied, unless the result is disposed first; a
        /// session without a link replies NoAnswer.
        /// </summary>
        public IDisposable Execute(Message message, int priority, Action<Reply> replied)
        {
            // PendingRequest installs itself as the message's reply callback, so every reply
            // passes through it and can be dropped.
            var request = new PendingRequest(_connection, message, replied);
            if (_connection == null)
            {
                // Without a link, the NoAnswer reply is posted through BeginInvoke instead of
                // being called directly, so it arrives after Execute has returned.
                SynchronizingObject.BeginInvoke(new Action<Reply>(request.Replied), new object[] { new Reply(Reply.NoAnswer, null) });
            }
            else
            {
                _connection.Execute(message, priority);
            }
            return request;
        }

        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed)
        {
            lockIOFailed?.Invoke("Servlink devices cannot lock their inputs and outputs.");
            // Returns no handle, since nothing was started.
            return null;
        }

        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            resetFinished?.Invoke(SessionRequestResult.NotSupported);
        }

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished?.Invoke(SessionRequestResult.NotSupported, false);
        }

        /// <summary>
        /// A request under way; disposing it cancels it.
        /// </summary>
        private sealed class PendingRequest : IDisposable
        {
            private readonly Connection _connection;
            private readonly Message _message;
            private Action<Reply> _replied;

            public PendingRequest(Connection connection, Message message, Action<Reply> replied)
            {
                _connection = connection;
                _message = message;
                _replied = replied;
                message.Replied = Replied;
            }

            public void Replied(Reply reply)
            {
                // Take-and-clear runs the callback at most once, and makes a reply after Dispose
                // do nothing.
                Action<Reply> replied = _replied;
                _replied = null;
                replied?.Invoke(reply);
            }

            public void Dispose()
            {
                _replied = null;
                // A request made without a link has no connection, so there is nothing to cancel.
                _connection?.Cancel(_message);
            }
        }

        #endregion
    }
}
