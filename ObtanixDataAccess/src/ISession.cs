using System;
using System.ComponentModel;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Outcome passed to Reset callbacks; SecurityLockout is kept apart from Failed so callers can
    /// tell a rejected request from a broken one.
    /// </summary>
    public enum SessionRequestResult
    {
        Succeeded,
        Failed,
        SecurityLockout,
        NotSupported
    }

    public delegate void WriteFinishedDelegate( bool succeeded );
    public delegate void ReadValueFinishedDelegate( bool succeeded, TextValue value );
    public delegate void SessionConnectedDelegate( ISession session, bool isReconnecting );
    /// <summary>
    /// The handler must invoke CredentialsSupplied to hand credentials back to the session that
    /// asked for them.
    /// </summary>
    public delegate void SessionCredentialsRequiredDelegate( ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied );

    /// <summary>
    /// A session is one connection to one device; it raises property-change notifications and owns
    /// resources released by Dispose.
    /// </summary>
    public interface ISession : IDisposable, INotifyPropertyChanged
    {

        /// <summary> Fires before the session communicates with the device's SID file to check if the Device Id exists </summary>>
        event Action<ISession> IdentifyingDevice;

        /// <summary> Fires before the session communicates outside of its network to check the latest SID specification (used by the mobile tool during IAB loading) </summary>>
        event Action<ISession> SidRequested;

        /// <summary>If this event is invoked immediately after subscription, then on-connect operations may be performed synchronously (e.g. prior to a packet send).</summary>
        event SessionConnectedDelegate Connected;

        event Action<ISession> Reconnecting;
        event Action<ISession> Disposed;
        event Action<ISession> Aborted;
        event Action<ISession> DeviceIdentityChanged;
        event SessionCredentialsRequiredDelegate CredentialsRequested;


        /// <summary>
        /// Normally set to Status.DetectingDevice on creation.
        /// When the session connects: Becomes null then triggers SynchronizeAll method.
        /// When all files are synchronized: Becomes Status.Connected.
        /// If asynchronous communications are aborted on disconnect: Becomes Status.Aborted.
        /// If synchronization fails: Becomes Status.SettingsWrongId, Status.SidWrongId or Status.SynchronizationFailed.
        /// When the session disconnects fully: Becomes Status.DeviceNotFound.
        /// </summary>
        Status Status { get; }

        ISidDocument SidDocument { get; set; }

        bool IsConnected { get; }
        bool IsDisposed { get; }
        /// <summary>
        /// Two sessions with equal Identifier values stand for the same device.
        /// </summary>
        string Identifier { get; } // to decide whether two sessions represent the same device

        string DeviceId { get; }
        string DeviceNetworkId { get; }
	    bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed);

        ApplicationIdentifier ApplicationId { get; }

        /// <summary> For Windows Forms. Allows the communication object to fire events back to the Thread that instantiated it.</summary>>
        ISynchronizeInvoke SynchronizingObject { get; }

        string CommunicationStatistics { get; }



        /// <summary>
        /// Disables IO from the tool to the device.
        /// DataTableSets are restored their previous enabled/disabled state when the object is disposed.
        /// (i.e. issue a "using" statement coupled with this method to restore communication operations)
        /// </summary>
        IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed);

        void Reset(Action<SessionRequestResult> resetFinished);

        void GetRunStatus(GetRunStatusResult getRunStatusFinished);

        /// <summary>
        /// Check this before calling SaveValues; SupportsLockIO and SupportsSecurity play the
        /// same role for LockIO and security login.
        /// </summary>
        bool SupportsSaveValues { get; }
        bool SupportsLockIO { get; }
        bool SupportsSecurity { get; }

        ISecurity Security { get; }



        void CreateSecurity();

        bool IsLoggedIn { get; }

        /// <summary>
        /// Level is a plain integer; comparing it against the current access is left to the
        /// implementation.
        /// </summary>
        bool AuthorizedAt( Int32 level );

        /// <summary>
        /// Like LockIO, returns a handle for the caller to dispose; success and failure arrive
        /// through the callbacks.
        /// </summary>
        IDisposable SaveValues( Action saveFinished, Action<string> saveFailed );
    }
}
