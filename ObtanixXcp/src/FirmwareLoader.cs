/*
 * Loads firmware that needs a softboot onto an XCP device. Each load step becomes a device
 * operation, and each operation's completion leads to the next step. GetPlatformId sends a
 * platform-id GET_ID over the session's connection and reports a match or a mismatch. StartLoading
 * then gives this loader to the firmware, and the firmware's calls reach the public steps below.
 * Completion callbacks check and advance _currentState, and report back with PrepareFinished,
 * WriteFinished or SoftbootStarted. An operation built in one step runs in the next callback, and
 * the start reply's block settings are reused for every application block; any failure ends in
 * SignalFailed.
 */
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Drives the firmware load as a state machine. Each callback checks the state it expects and
    /// then starts the next device operation, while the firmware object decides the order of
    /// prepare, softboot, write and finish calls.
    /// </summary>
    public class FirmwareLoader : IFirmwareLoader, IDisposable
    {
        /// <summary>
        /// Members are listed in load order and StartedLoading compares them with &gt;, so a new
        /// state must go at its place in the sequence; for example WaitForSoftBootLoadReply counts
        /// as started while WaitForProgramPrepareReply does not.
        /// </summary>
        private enum State
        {
            Initial,
            WaitForGetPlatformIdReply,
            WaitForStartLoadRequest,
            WaitForProgramPrepareReply,
            WaitForSoftBootLoadReply,
            /// <summary>
            /// Reached when the softboot bytes are written; StartSoftBoot moves on from here
            /// without checking for it.
            /// </summary>
            SoftbootLoaded,
            WaitForProgramStartReply,
            /// <summary>
            /// Also returned to after each application block while more remain, so Write is
            /// accepted again.
            /// </summary>
            SoftbootStarted,
            WaitForClearApplicationMemoryReply,
            WaitForLoadApplicationReply,
            /// <summary>
            /// Reached only when the firmware reports all blocks loaded; FinishLoad requires it.
            /// </summary>
            ApplicationLoaded,
            WaitForProgramVerifyReply,
            WaitForProgramResetReply,
            /// <summary>
            /// Set by SignalFailed from any state; it differs from every state a callback expects,
            /// so a device callback arriving afterwards fails VerifyCurrentStateIs.
            /// </summary>
            LoadCancelledOrFailed,
            LoadSucceeded,
        }

        /// <summary>
        /// Either callback may be null; both are checked before they are called.
        /// </summary>
        public FirmwareLoader(Action loadFinished, Action<string> loadFailed)
        {
            _loadFailed = loadFailed;
            _loadFinished = loadFinished;
        }

        #region Public Methods
        public void Dispose()
        {
            DisposeReferences();
        }

        /// <summary>
        /// Releases the firmware, the progress and write callbacks and the session; _loadFailed is
        /// left so SignalFailed can still report after calling this.
        /// </summary>
        private void DisposeReferences()
        {
            _firmware = null;
            _firmwareLoadingStateChange = null;
            _firmwareWrite = null;

            // Must run before _session is cleared, because it unhooks the handlers through
            // _session.
            RemoveSessionListeners();

            if (_session != null)
                _session = null;
        }

        private void RemoveSessionListeners()
        {
            if (_session != null)
            {
                _session.Aborted -= SessionAborted;
                _session.Reconnecting -= SessionReconnecting;
            }
        }

        private void SetSession(Session session)
        {
            // Unhooks any earlier session first, so a loader given a second session does not hear
            // the first one's events.
            RemoveSessionListeners();

            _session = session;
            _session.Reconnecting += SessionReconnecting;
            _session.Aborted += SessionAborted;
        }

        /// <summary>
        /// A reconnect ends the load just as an abort does; both report the same lost-connection
        /// failure.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            NotifyConnectionLost();
        }

        private void SessionAborted(ISession session)
        {
            NotifyConnectionLost();
        }

        /// <summary>
        /// Listeners are removed before signalling so that a later reconnect or abort event cannot
        /// report the failure again.
        /// </summary>
        private void NotifyConnectionLost()
        {
            RemoveSessionListeners();
            SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        public bool IsCompatible(IFirmware firmware)
        {
            // Only firmware that needs a softboot is handled by this loader.
            return firmware.RequiresSoftBootLoading == true;
        }

        public bool StartedLoading
        {
            // True once programming has been prepared and real memory writes may have begun.
            get { return _currentState > State.WaitForProgramPrepareReply; }
        }

        /// <summary>
        /// Only XCP sessions are accepted. The session is kept and its loss events are watched
        /// until the load ends.
        /// </summary>
        public void GetPlatformId(IFirmware firmware, INetwork network, ISession session, Action platformIdMatched, Action platformIdMismatched)
        {
            // Also true for a null session; no session is held yet, so SignalFailed only records
            // the failure and reports it.
            if(session is Session == false)
            {
                SignalFailed("Application load failed ... Invalid protocol for file type.");
                return;
            }

            _firmware = firmware;
            _network = network;
            _platformIdMatched = platformIdMatched;
            _platformIdMismatched = platformIdMismatched;

            SetSession((Session)session);

            // Set before the request goes out, because GetPlatformIdReceived checks for exactly
            // this state.
            _currentState = State.WaitForGetPlatformIdReply;

            GetIdentification getPlatformId = new GetIdentification(GetId.GetIdRequestIdType.PlatformId, GetPlatformIdReceived);
            _session.Connection.Execute(getPlatformId);
        }

        private void GetPlatformIdReceived(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForGetPlatformIdReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error requesting platform id.");
                return;
            }
            // The state moves on before the callbacks, because a match callback may call
            // StartLoading directly.
            _currentState = State.WaitForStartLoadRequest;

            // The cast holds because this callback is registered only on the GetIdentification
            // built in GetPlatformId.
            GetIdentification getIdentification = (GetIdentification)operation;
            if (_firmware.IsCompatible(getIdentification.Identification))
                _platformIdMatched();
            else
                _platformIdMismatched();
        }

        /// <summary>
        /// Accepted only in WaitForStartLoadRequest, after a platform-id reply; the callbacks are
        /// stored before the firmware is given control.
        /// </summary>
        public void StartLoading(Action<string> firmwareLoadingStateChange, Action<byte[], ISession> requestSecurityLogInCredentials, Action<byte[], ISession> securityLoginFailed, Action<int> firmwareWrite, Action clearCachedDeviceNetworkId)
        {
            VerifyCurrentStateIs(State.WaitForStartLoadRequest);

            _firmwareLoadingStateChange = firmwareLoadingStateChange;
            _requestSecurityLogInCredentials = requestSecurityLogInCredentials;
            _securityLoginFailed = securityLoginFailed;
            _firmwareWrite = firmwareWrite;
            _clearCachedDeviceNetworkId = clearCachedDeviceNetworkId;

            // The state does not change again until WriteSoftBoot; PrepareForLoading leaves it as
            // it is.
            _firmware.Load(this);
        }

        /// <summary>
        /// The address range is not used here; this only checks that application loading is
        /// supported.
        /// </summary>
        public void PrepareForLoading(uint beginAddress, uint endAddress)
        {
            // Checked before any memory is touched; the state stays WaitForStartLoadRequest, so
            // StartedLoading is still false here.
            if (_session.Connection.SupportsApplicationLoading == false)
            {
                SignalFailed("The device does not support application loading.");
                return;
            }

            _firmware.PrepareFinished();
        }

        public void ContinueLoadWithSecurityLogin(string key)
        {
            throw new NotSupportedException("Security login is not supported.");
        }

        /// <summary>
        /// The softboot operation is built now but executed only after program-prepare succeeds.
        /// </summary>
        public void WriteSoftBoot(uint address, byte[] data, int byteCount)
        {
            // Built with the connection's block size and separation time, since the softboot is
            // not running yet; the progress callback gets the softboot length once all of it is
            // written.
            _loadSoftboot = new LoadSoftboot(address,
                                             _session.Connection.IsLittleEndian,
                                             _session.Connection.MaximumBlockSize,
                                             _session.Connection.MinimumBlockSeperationTime,
                                             data,
                                             SignalFirmwareWrite,
                                             LoadSoftbootFinished);

            _currentState = State.WaitForProgramPrepareReply;
            // The cast means the softboot length must fit in 16 bits.
            _programPrepare = new ProgramPrepare((ushort)data.Length, address, XcpConfiguration);

            SignalFirmwareLoadingStateChanged("Preparing Device Memory...");

            // SingleCommandOperation resends PROGRAM_PREPARE after a timeout and finishes on its
            // reply.
            _session.Connection.Execute(new SingleCommandOperation(_programPrepare, ProgramPrepareFinished));
        }

        private void ProgramPrepareFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramPrepareReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error preparing programming.");
                return;
            }

            _currentState = State.WaitForSoftBootLoadReply;

            SignalFirmwareLoadingStateChanged("Loading softboot...");
            // Runs the LoadSoftboot built in WriteSoftBoot, whose callback is
            // LoadSoftbootFinished.
            _session.Connection.Execute(_loadSoftboot);
        }

        private void LoadSoftbootFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForSoftBootLoadReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error loading softboot.");
                return;
            }

            _currentState = State.SoftbootLoaded;

            // Tells the firmware the softboot is written; the loader waits in SoftbootLoaded for
            // StartSoftBoot.
            _firmware.WriteFinished();
        }

        /// <summary>
        /// Needs WriteSoftBoot to have run, since the start address is the softboot's load address
        /// held by _loadSoftboot.
        /// </summary>
        public void StartSoftBoot()
        {
            SignalFirmwareLoadingStateChanged("Starting softboot...");

            _currentState = State.WaitForProgramStartReply;
            // Kept in a field because its reply values are read again in StartProgrammingFinished
            // and in every Write.
            _startProgramming = new StartProgramming(_loadSoftboot.Address, StartProgrammingFinished);
            _session.Connection.Execute(_startProgramming);
        }

        private void StartProgrammingFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramStartReply);

            if (operation.DidSucceed == false)
            {
                SignalFailed("Error starting softboot.");
                return;
            }

            // The loader depends on block transfer mode, so a device without it fails here even
            // though the softboot started.
            if(_startProgramming.BlockTransferSupported == false)
            {
                Trace.WriteLine("Application loading failed because the device does not support master block mode.", "XCP");
                SignalFailed("The device does not support application loading.");
                return;
            }

            _currentState = State.SoftbootStarted;

            // Hands control back to the firmware, and Write is accepted from this state.
            _firmware.SoftbootStarted();
        }

        /// <summary>
        /// Each call loads one firmware block. The target range is cleared first and then written.
        /// </summary>
        public void Write(uint address, byte[] data, int byteCount)
        {
            // Reached after the softboot starts and again after each finished block, so a Write
            // issued while a block is still loading throws.
            VerifyCurrentStateIs(State.SoftbootStarted);

            SignalFirmwareLoadingStateChanged("Preparing Device Memory...");

            // Block size and separation time come from the softboot's start reply, not from the
            // connection, because the softboot now handles the transfer.
            _loadApplication = new LoadApplication(address,
                                                   _session.Connection.IsLittleEndian,
                                                   _startProgramming.MaximumBlockSize,
                                                   _startProgramming.MinimumBlockSeperationTime,
                                                   data,
                                                   SignalFirmwareWrite,
                                                   LoadApplicationFinished);

            // The cleared range matches the block exactly: a 0x400-byte block at 0x8000 clears
            // 0x8000 through 0x83FF.
            _clearApplicationMemory = new ClearApplicationMemory(address, (uint)data.Length, ClearApplicationMemoryFinished);

            _currentState = State.WaitForClearApplicationMemoryReply;

            // The LoadApplication built above runs only in ClearApplicationMemoryFinished, after
            // the clear succeeds.
            _session.Connection.Execute(_clearApplicationMemory);
        }

        private void ClearApplicationMemoryFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForClearApplicationMemoryReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error clearing application memory.");
                return;
            }

            _currentState = State.WaitForLoadApplicationReply;

            SignalFirmwareLoadingStateChanged("Loading application...");
            _session.Connection.Execute(_loadApplication);
        }

        private void LoadApplicationFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForLoadApplicationReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error loading application.");
                return;
            }

            // While more blocks remain, the state returns to SoftbootStarted so the next Write
            // call is accepted.
            if (_firmware.AllBlocksLoaded() == true)
                _currentState = State.ApplicationLoaded;
            else
                _currentState = State.SoftbootStarted;

            // Called whether or not blocks remain; the state set above decides whether the next
            // accepted step is Write or FinishLoad.
            _firmware.WriteFinished();
        }

        public void FinishLoad()
        {
            VerifyCurrentStateIs(State.ApplicationLoaded);

            // Verify, and the reset after it, use the SID's XCP settings or the defaults.
            _programVerify = new ProgramVerify(XcpConfiguration);

            SignalFirmwareLoadingStateChanged("Verifying application...");
            _currentState = State.WaitForProgramVerifyReply;
            _session.Connection.Execute(new SingleCommandOperation(_programVerify, ProgramVerifyFinished));
        }

        private void ProgramVerifyFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramVerifyReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error verifying application.");
                return;
            }

            _programReset = new ProgramReset(XcpConfiguration);

            SignalFirmwareLoadingStateChanged("Resetting application...");
            _currentState = State.WaitForProgramResetReply;
            _session.Connection.Execute(new SingleCommandOperation(_programReset, ProgramResetFinished));
        }

        private void ProgramResetFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramResetReply);
            if (operation.DidSucceed == false)
            {
                SignalFailed("Error resetting application.");
                return;
            }

            // A reset drops the device connection, so the session is released before reporting
            // success.
            Disconnect();
            _currentState = State.LoadSucceeded;

            if (_loadFinished != null)
                _loadFinished();
        }

        /// <summary>
        /// Listeners are removed before the network disconnects, so the resulting connection loss
        /// does not reach NotifyConnectionLost and report a failure after success.
        /// </summary>
        private void Disconnect()
        {
            RemoveSessionListeners();
            _session = null;

            // Disconnects only when the network still has sessions; a null network is skipped.
            if (_network != null && _network.Sessions.Length > 0)
                _network.Disconnect();
        }

        /// <summary>
        /// Softboot and application progress both add here: a 2048-byte softboot reports 2048, and
        /// a later 4096-byte report from a block brings the total to 6144.
        /// </summary>
        private void SignalFirmwareWrite(uint byteCount)
        {
            // This is a running total across softboot and all application blocks.
            _loadedByteCount += byteCount;
            if (_firmwareWrite != null)
                _firmwareWrite((int)_loadedByteCount);
        }

        private void SignalFirmwareLoadingStateChanged(string message)
        {
            if(_firmwareLoadingStateChange != null)
                _firmwareLoadingStateChange(message);
        }

        /// <summary>
        /// _loadFailed is cleared after its first use, so a load reports failure at most once.
        /// </summary>
        public void SignalFailed(string failure)
        {
            // Set first, so the state already reads failed while references are released and the
            // callback runs.
            _currentState = State.LoadCancelledOrFailed;
            DisposeReferences();
            if (_loadFailed != null)
            {
                _loadFailed(failure);
                _loadFailed = null;
            }
        }
        #endregion

        #region Private and Protected Methods

        /// <summary>
        /// A callback arriving in an unexpected state throws instead of continuing the sequence.
        /// </summary>
        private void VerifyCurrentStateIs(State expectedState)
        {
            // Throws without a message; it marks a step or reply out of order, not a device error.
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }

        #endregion

        #region Private Members

        private Session _session;

        /// <summary>
        /// The XCP settings of the session's SID; the defaults where the session was opened
        /// without one, only to load an application.
        /// </summary>
        private Obtanix.Sid.XcpApplicationProtocolConfiguration XcpConfiguration
        {
            // A new default configuration is built on each read when the session has no SID or the
            // SID has no XCP settings.
            get { return _session.SidDocument?.XcpApplicationProtocolConfiguration ?? new Obtanix.Sid.XcpApplicationProtocolConfiguration(); }
        }
        private INetwork _network;
        private IFirmware _firmware;
        private Action _platformIdMatched;
        private Action _platformIdMismatched;

        /// <summary>
        /// No step or callback checks for Initial, so every checked one throws until GetPlatformId
        /// moves the state on.
        /// </summary>
        private State _currentState = State.Initial;

        private Action<string> _firmwareLoadingStateChange;
        private Action<int> _firmwareWrite;
        private Action _loadFinished;
        private Action<string> _loadFailed;
        private Action _clearCachedDeviceNetworkId;

        private ProgramPrepare _programPrepare;
        /// <summary>
        /// Built in WriteSoftBoot and executed in ProgramPrepareFinished; its Address is reused by
        /// StartSoftBoot.
        /// </summary>
        private LoadSoftboot _loadSoftboot;
        /// <summary>
        /// Its reply supplies block transfer support, block size and separation time for all
        /// application blocks.
        /// </summary>
        private StartProgramming _startProgramming;
        private ClearApplicationMemory _clearApplicationMemory;
        /// <summary>
        /// Replaced on every Write and executed only after that block's memory clear succeeds.
        /// </summary>
        private LoadApplication _loadApplication;
        private ProgramVerify _programVerify;
        private ProgramReset _programReset;

        /// <summary>
        /// Accumulates over the whole load and is cast to int when reported.
        /// </summary>
        private uint _loadedByteCount;

        private Action<byte[], ISession> _requestSecurityLogInCredentials;
        private Action<byte[], ISession> _securityLoginFailed;
        #endregion
    }
}
