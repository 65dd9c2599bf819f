/*
 * Runs one firmware load over a Servlink session as a chain of requests, each sent from the reply
 * to the one before. GetPlatformId binds the session and must come first, then StartLoading. After
 * the ProgramRequest reply, and any password exchange, `_firmware.Load(this)` hands control to the
 * firmware. The firmware calls PrepareForLoading, then Write for each block, then FinishLoad,
 * waiting each time for PrepareFinished or WriteFinished. Every request goes through Send, which
 * checks `_currentState` so late replies are ignored. Every failure path runs through
 * SignalFailed, which releases the session, firmware and callbacks.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Servlink.Request;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Loads a Servlink application (<see cref="ScpFirmware"/>) as a state machine: the device
    /// stops its application for programming and may ask for a password (its seed names it);
    /// then the firmware drives the steps: the memory is erased, each block programmed in pieces,
    /// and the device starts the new application. The network is disconnected at the end, as the
    /// device is another application now.
    /// </summary>
    public class FirmwareLoader : IFirmwareLoader
    {
        /// <summary>
        /// Data bytes per Program request, so a piece plus its address stays within
        /// Frame.MaximumPayload of 1024.
        /// </summary>
        private const int PieceSize = 512;
        /// <summary>
        /// Per-attempt timeout for Erase and Program, in place of Message's 1000 ms default, since
        /// these take longer on the device.
        /// </summary>
        private const int ProgrammingMilliseconds = 5000;

        /// <summary>
        /// The order matters: StartedLoading uses `&gt;= WaitForEraseReply`, so a new state must go
        /// where it is meant to count as before or after the erase.
        /// </summary>
        private enum State
        {
            Initial,
            WaitForStartLoadRequest,
            WaitForProgramRequestReply,
            WaitForSecurityLogin,
            WaitForSecurityLoginReply,
            WaitForEraseReply,
            Prepared,
            WaitForProgramReply,
            WaitForProgramEndReply,
            LoadCancelledOrFailed,
            LoadSucceeded,
        }

        private readonly Action _loadFinished;
        /// <summary>
        /// Not readonly because SignalFailed clears it once it has been used.
        /// </summary>
        private Action<string> _loadFailed;
        private State _currentState = State.Initial;
        private IFirmware _firmware;
        private INetwork _network;
        private Session _session;
        /// <summary>
        /// The one request in flight, since each request is sent only from the previous reply;
        /// DisposeReferences disposes it on failure.
        /// </summary>
        private IDisposable _request;
        private byte[] _seed;
        /// <summary>
        /// A running total across all Write calls, not reset per block, so `_firmwareWrite` sees
        /// overall progress.
        /// </summary>
        private int _loadedByteCount;
        private Action<string> _firmwareLoadingStateChange;
        private Action<byte[], DataAccess.ISession> _requestSecurityLogInCredentials;
        private Action<byte[], DataAccess.ISession> _securityLoginFailed;
        private Action<int> _firmwareWrite;

        public FirmwareLoader(Action loadFinished, Action<string> loadFailed)
        {
            _loadFinished = loadFinished;
            _loadFailed = loadFailed;
        }

        /// <summary>
        /// Soft-boot firmware is refused here because WriteSoftBoot and StartSoftBoot only fail the
        /// load.
        /// </summary>
        public bool IsCompatible(IFirmware firmware)
        {
            return !firmware.RequiresSoftBootLoading;
        }

        /// <summary>
        /// True from the erase on, once the device may no longer hold a working application; it
        /// stays true after success. Send uses it to add the reload warning.
        /// </summary>
        public bool StartedLoading => _currentState >= State.WaitForEraseReply && _currentState != State.LoadCancelledOrFailed;

        /// <summary>
        /// Only Servlink sessions are accepted; the platform is the one the device gave when it
        /// was identified.
        /// </summary>
        public void GetPlatformId(IFirmware firmware, INetwork network, DataAccess.ISession session, Action platformIdMatched, Action platformIdMismatched)
        {
            // Fails before anything is bound; the state becomes LoadCancelledOrFailed and neither
            // platform callback runs.
            if (!(session is Session))
            {
                SignalFailed("Application load failed ... Invalid protocol for file type.");
                return;
            }
            _firmware = firmware;
            _network = network;
            _session = (Session)session;
            // A reconnect or abort at any later step ends the load through SessionLost;
            // RemoveSessionListeners undoes both subscriptions.
            _session.Reconnecting += SessionLost;
            _session.Aborted += SessionLost;
            // Set before the platform check, so StartLoading can be called from inside
            // platformIdMatched.
            _currentState = State.WaitForStartLoadRequest;
            if (firmware.IsCompatible(_session.PlatformId))
            {
                platformIdMatched();
            }
            else
            {
                platformIdMismatched();
            }
        }

        public void StartLoading(Action<string> firmwareLoadingStateChange, Action<byte[], DataAccess.ISession> requestSecurityLogInCredentials,
                                 Action<byte[], DataAccess.ISession> securityLoginFailed, Action<int> firmwareWrite, Action clearCachedDeviceNetworkId)
        {
            // Throws unless GetPlatformId has bound a session and no load has started since.
            VerifyCurrentStateIs(State.WaitForStartLoadRequest);
            _firmwareLoadingStateChange = firmwareLoadingStateChange;
            _requestSecurityLogInCredentials = requestSecurityLogInCredentials;
            _securityLoginFailed = securityLoginFailed;
            _firmwareWrite = firmwareWrite;
            _currentState = State.WaitForProgramRequestReply;
            SignalStateChange("Starting programming...");
            Send(new Message(Command.ProgramRequest, null), State.WaitForProgramRequestReply, "The device did not start programming", reply =>
            {
                // An empty seed means no password; the firmware takes over at once. Otherwise the
                // seed goes to the credentials callback.
                _seed = reply.RemainingBytes;
                if (_seed.Length == 0)
                {
                    _firmware.Load(this);
                }
                else
                {
                    RequestSecurityLogIn(_requestSecurityLogInCredentials);
                }
            });
        }

        /// <summary>
        /// The key is the password the device's seed asks for.
        /// </summary>
        public void ContinueLoadWithSecurityLogin(string key)
        {
            VerifyCurrentStateIs(State.WaitForSecurityLogin);
            _currentState = State.WaitForSecurityLoginReply;
            var message = new Message(Command.ProgramLogIn, null);
            // Level 0 with the key gives the 4-byte code the request carries; a null key is taken
            // as empty.
            message.Arguments.WriteInt32(new Request.SecurityCredentials(0, key ?? string.Empty).AuthorizationCode);
            // Denied asks again through `_securityLoginFailed` with the same seed and returns to
            // WaitForSecurityLogin, so the user can retry. Any other failure ends the load.
            Send(message, State.WaitForSecurityLoginReply, "The programming log-in failed", reply => _firmware.Load(this),
                denied => RequestSecurityLogIn(_securityLoginFailed));
        }

        /// <summary>
        /// No state check here: the firmware calls this after `Load(this)`, from
        /// WaitForProgramRequestReply or WaitForSecurityLoginReply.
        /// </summary>
        public void PrepareForLoading(uint beginAddress, uint endAddress)
        {
            _currentState = State.WaitForEraseReply;
            SignalStateChange("Erasing device memory...");
            var message = new Message(Command.Erase, null) { TimeoutMilliseconds = ProgrammingMilliseconds };
            message.Arguments.WriteUInt32(beginAddress);
            message.Arguments.WriteUInt32(endAddress);
            Send(message, State.WaitForEraseReply, "Error erasing device memory", reply =>
            {
                // Prepared is the state Write and FinishLoad require; PrepareFinished lets the
                // firmware go on.
                _currentState = State.Prepared;
                _firmware.PrepareFinished();
            });
        }

        public void WriteSoftBoot(uint address, byte[] data, int byteCount)
        {
            SignalFailed("Servlink devices load no softboot.");
        }

        public void StartSoftBoot()
        {
            SignalFailed("Servlink devices load no softboot.");
        }

        public void Write(uint address, byte[] data, int byteCount)
        {
            // A second Write before WriteFinished throws, because the state is WaitForProgramReply
            // while pieces are under way.
            VerifyCurrentStateIs(State.Prepared);
            SignalStateChange("Loading application...");
            WritePiece(address, data, 0, byteCount);
        }

        /// <summary>
        /// Sends one piece and recurses from its reply. For byteCount 1200, pieces are 512 at
        /// offset 0, 512 at 512 and 176 at 1024; offset 1200 then ends the block. byteCount 0
        /// finishes without sending.
        /// </summary>
        private void WritePiece(uint address, byte[] data, int offset, int byteCount)
        {
            if (offset >= byteCount)
            {
                _currentState = State.Prepared;
                _firmware.WriteFinished();
                return;
            }
            int count = Math.Min(PieceSize, byteCount - offset);
            var message = new Message(Command.Program, null) { TimeoutMilliseconds = ProgrammingMilliseconds };
            // Each piece is addressed after the previous one: address + 0, + 512, + 1024.
            message.Arguments.WriteUInt32(address + (uint)offset);
            byte[] piece = new byte[count];
            Array.Copy(data, offset, piece, 0, count);
            message.Arguments.WriteBytes(piece);
            // Set per piece so Send's state check accepts this piece's reply.
            _currentState = State.WaitForProgramReply;
            Send(message, State.WaitForProgramReply, "Error loading application", reply =>
            {
                _loadedByteCount += count;
                _firmwareWrite?.Invoke(_loadedByteCount);
                WritePiece(address, data, offset + count, byteCount);
            });
        }

        public void FinishLoad()
        {
            VerifyCurrentStateIs(State.Prepared);
            _currentState = State.WaitForProgramEndReply;
            SignalStateChange("Starting application...");
            Send(new Message(Command.ProgramEnd, null), State.WaitForProgramEndReply, "Error starting the application", reply =>
            {
                // Unsubscribing first keeps any Reconnecting or Aborted raised by the disconnect
                // from calling SessionLost and failing a finished load.
                RemoveSessionListeners();
                _session = null;
                // The network is disconnected only while it still has sessions.
                if (_network != null && _network.Sessions.Length > 0)
                {
                    _network.Disconnect();
                }
                _currentState = State.LoadSucceeded;
                _loadFinished?.Invoke();
            });
        }

        /// <summary>
        /// The load ends; the first failure alone is reported.
        /// </summary>
        public void SignalFailed(string failure)
        {
            // Set first so that any reply still arriving fails Send's state check and is dropped.
            _currentState = State.LoadCancelledOrFailed;
            DisposeReferences();
            // Taken and cleared before the call, so a re-entrant or later SignalFailed finds null
            // and reports nothing.
            Action<string> loadFailed = _loadFailed;
            _loadFailed = null;
            loadFailed?.Invoke(failure);
        }

        /// <summary>
        /// Neither changes the state nor reports a failure; `_loadFailed` is kept.
        /// </summary>
        public void Dispose()
        {
            DisposeReferences();
        }

        private void RequestSecurityLogIn(Action<byte[], DataAccess.ISession> request)
        {
            // No callback to supply a password, so the load cannot go on.
            if (request == null)
            {
                SignalFailed("The device asks for a programming password.");
                return;
            }
            // Set before the callback, as it may call ContinueLoadWithSecurityLogin at once, which
            // checks this state.
            _currentState = State.WaitForSecurityLogin;
            request(_seed, _session);
        }

        /// <summary>
        /// Sends a request of the state; while the load is still in that state, the reply goes on
        /// to succeeded, or to denied when the device refuses a password. Any other answer ends
        /// the load with the failure.
        /// </summary>
        private void Send(Message message, State state, string failure, Action<Reply> succeeded, Action<Reply> denied = null)
        {
            // Highest priority puts load requests ahead of other requests queued on the session,
            // such as parameter reads.
            _request = _session.Execute(message, (int)Priority.Highest, reply =>
            {
                _request = null;
                // The load has moved on or failed since this request was sent, so its reply is
                // dropped.
                if (_currentState != state)
                {
                    return;
                }
                if (reply.DidSucceed)
                {
                    succeeded(reply);
                }
                else if (denied != null && reply.Status == ReplyStatus.Denied)
                {
                    denied(reply);
                }
                else
                {
                    // A timed-out erase gives "Error erasing device memory. The device did not
                    // answer. The device application may need to be loaded again."
                    SignalFailed(failure + ". " + reply.Describe() + "." + (StartedLoading ? " The device application may need to be loaded again." : string.Empty));
                }
            });
        }

        /// <summary>
        /// Bound to the session's Reconnecting and Aborted events; either one ends the load at
        /// whatever step it is in.
        /// </summary>
        private void SessionLost(DataAccess.ISession session)
        {
            RemoveSessionListeners();
            SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        private void SignalStateChange(string state)
        {
            _firmwareLoadingStateChange?.Invoke(state);
        }

        private void RemoveSessionListeners()
        {
            if (_session != null)
            {
                _session.Reconnecting -= SessionLost;
                _session.Aborted -= SessionLost;
            }
        }

        private void DisposeReferences()
        {
            // Disposing the handle Execute returned cancels the request in flight.
            _request?.Dispose();
            _request = null;
            RemoveSessionListeners();
            _session = null;
            // `_loadFailed` is not cleared here, so a later SignalFailed still reports.
            _firmware = null;
            _firmwareLoadingStateChange = null;
            _firmwareWrite = null;
        }

        /// <summary>
        /// A call in another state than the one expected throws rather than going on.
        /// </summary>
        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
