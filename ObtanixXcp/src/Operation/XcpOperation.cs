/*
 * Runs one XCP operation as a sequence of commands and routes the device's answers back to it.
 * Execute makes the operation the Reader's listener and stores the channel, configuration, packet
 * limit and synchronizing object, then calls BeginExecute, where a subclass sends its first
 * command through Send. Replies, errors and events arrive through the Reader.IListener methods,
 * and a complete reply ends in the subclass's CommandFinished, which sends the next command or
 * calls SignalFinished. A response timer drives retries through Synch and ContinueAfterTimeOut. A
 * busy timer resends after busy errors. Once _finished is cleared, packets and timer events are
 * ignored.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal abstract class XcpOperation : IDisposable, Reader.IListener
    {
        /// <summary>
        /// Retries allowed per command; the count is restored on every reply, so with 2 the third
        /// timeout in a row fails the operation.
        /// </summary>
        private const int RetryLimit = 2;

        #region Member References

        private Action<XcpOperation> _finished;
        private Action<XcpOperation> _aborted;
        private Action _communicationFailed;
        private ITransportChannel _transportChannel;
        private Reader _reader;
        private readonly Timer _responseTimer;
        private readonly Timer _busyErrorTimer;
        private ISynchronizeInvoke _synchObject;
        private Command.Command _executingCommand;
        private int _remainingRetriesCount = RetryLimit;
        /// <summary>
        /// Set while a Synch sent after a timeout is outstanding; its reply then goes to
        /// ContinueAfterTimeOut instead of CommandFinished.
        /// </summary>
        private bool _resynching;

        #endregion Member References

        public event Action<XcpOperation> Finished
        {
            add
            {
                // Lock-free add: combines with a snapshot and loops if another thread changed the
                // field in between, so no concurrent subscription is lost; the other accessors use
                // the same loop.
                for (;;)
                {
                    Action<XcpOperation> original = _finished;
                    Action<XcpOperation> source = (Action<XcpOperation>)Delegate.Combine(original, value);
                    Action<XcpOperation> comparison = System.Threading.Interlocked.CompareExchange(ref _finished, source, original);
                    if (comparison == original) { break; }
                }
            }

            remove
            {
                for (;;)
                {
                    Action<XcpOperation> original = _finished;
                    Action<XcpOperation> source = (Action<XcpOperation>)Delegate.Remove(original, value);
                    Action<XcpOperation> comparison = System.Threading.Interlocked.CompareExchange(ref _finished, source, original);
                    if (comparison == original) { break; }
                }
            }
        }

        public event Action<XcpOperation> Aborted
        {
            add
            {
                for (;;)
                {
                    Action<XcpOperation> original = _aborted;
                    Action<XcpOperation> source = (Action<XcpOperation>)Delegate.Combine(original, value);
                    Action<XcpOperation> comparison = System.Threading.Interlocked.CompareExchange(ref _aborted, source, original);
                    if (comparison == original) { break; }
                }
            }

            remove
            {
                for (;;)
                {
                    Action<XcpOperation> original = _aborted;
                    Action<XcpOperation> source = (Action<XcpOperation>)Delegate.Remove(original, value);
                    Action<XcpOperation> comparison = System.Threading.Interlocked.CompareExchange(ref _aborted, source, original);
                    if (comparison == original) { break; }
                }
            }
        }

        public event Action CommunicationFailed
        {
            add
            {
                for (;;)
                {
                    Action original = _communicationFailed;
                    Action source = (Action)Delegate.Combine(original, value);
                    Action comparison = System.Threading.Interlocked.CompareExchange(ref _communicationFailed, source, original);
                    if (comparison == original) { break; }
                }
            }

            remove
            {
                for (;;)
                {
                    Action original = _communicationFailed;
                    Action source = (Action)Delegate.Remove(original, value);
                    Action comparison = System.Threading.Interlocked.CompareExchange(ref _communicationFailed, source, original);
                    if (comparison == original) { break; }
                }
            }
        }

        protected XcpOperation(Action<XcpOperation> finished)
        {
            // The constructor callback becomes the first Finished handler; IsFinished depends on
            // this field being non-null.
            _finished = finished;
            _responseTimer = CreateTimer(ResponseTimerElapsed);
            _busyErrorTimer = CreateTimer(BusyErrorTimerElapsed);
        }

        public void Dispose()
        {
            // Clearing _finished makes IsFinished true, so a disposed operation ignores later
            // packets and timer events.
            _finished = null;
            _communicationFailed = null;

            _responseTimer.Elapsed -= ResponseTimerElapsed;
            _responseTimer.Dispose();

            _busyErrorTimer.Elapsed -= BusyErrorTimerElapsed;
            _busyErrorTimer.Dispose();
        }

        protected abstract bool CanExecute { get; }

        public bool DidSucceed { get; private set; }

        public bool IsAborted { get; private set; }

        public int TimeOutCount { get; private set; }

        public void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData)
        {
            if (IsFinished)
                return;

            StopTimers();
            // Any reply shows the device is answering, so the retry allowance is restored before
            // parsing.
            _remainingRetriesCount = RetryLimit;
            ReadReply(transportChannel, responseData);
        }

        public void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation)
        {
            if (IsFinished)
                return;

            // An error packet without an error code is dropped unless the running command accepts
            // it.
            if (errorCode == ErrorCode.None && !_executingCommand.CanHandleError(errorCode, errorInformation))
                return;

            StopTimers();
            // A handled error counts as a reply: retries are restored and the flow continues as
            // after a normal response, including finishing a resynchronization.
            if (_executingCommand.CanHandleError(errorCode, errorInformation))
            {
                _remainingRetriesCount = RetryLimit;
                if (_resynching)
                {
                    _resynching = false;
                    ContinueAfterTimeOut();
                }
                else
                    CommandFinished(_executingCommand);
            }
            else if (errorCode == ErrorCode.ErrCmdBusy || errorCode == ErrorCode.ErrPgmActive)
                RecoverFromBusyError();
            else if (IsAborted)
                SignalAborted();
            else if (errorCode != ErrorCode.None)
            {
                Trace.WriteLine(String.Format("Communication error {0} in {1}", errorCode.ToString(), _executingCommand.GetType().Name), "XCP");
                // Other error codes end the operation as failed rather than retrying it.
                SignalFinished(false);
            }
            else
            {
                Trace.WriteLine("Error response recieved from device without a valid error code.");
                SignalCommunicationFailed();
            }
        }

        public void AcceptEventPacket(EventCode eventCode, DataStream eventData)
        {
            // Restarting with the unchanged interval gives the device a full response time again
            // from the moment the pending event arrives.
            if (eventCode == EventCode.CmdPending)
            {
                _responseTimer.Stop();
                _responseTimer.Start();
            }
            else if (eventCode == EventCode.SessionTerminated)
                SignalCommunicationFailed();
        }

        public void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData)
        {
        }

        public void DiagnosticEventOccurred(string message)
        {
            Trace.WriteLine(message, "XCP");
        }

        public virtual void Abort()
        {
            if (IsFinished)
                return;

            IsAborted = true;
            // With a command in flight, the abort is signaled later, when that command's reply,
            // error or timeout arrives and sees IsAborted.
            if (_executingCommand == null)
            {
                SignalAborted();
            }
        }

        private bool IsFinished
        {
            get { return (_finished == null); }
        }

        public void Execute(ITransportChannel transportChannel, Reader reader, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, int requestByteCountLimit, ISynchronizeInvoke synchronizingObject)
        {
            // CanExecute is the subclass's guard, e.g. the Initialized state only, so a second
            // Execute throws InvalidOperationException.
            if (!CanExecute)
                throw new InvalidOperationException();

            _transportChannel = transportChannel;
            _reader = reader;
            // Taking over the listener routes every following packet from this reader to this
            // operation.
            _reader.Listener = this;
            ApplicationProtocolConfiguration = xcpApplicationProtocolConfiguration;
            RequestByteCountLimit = requestByteCountLimit;
            SynchronizingObject = synchronizingObject;
            BeginExecute();
        }

        protected XcpApplicationProtocolConfiguration ApplicationProtocolConfiguration { get; private set; }

        protected int RequestByteCountLimit { get; private set; }

        protected ISynchronizeInvoke SynchronizingObject
        {
            get { return _synchObject; }
            // Both timers raise Elapsed through the object the caller passes to Execute.
            private set
            {
                _synchObject = value;
                _responseTimer.SynchronizingObject = _synchObject;
                _busyErrorTimer.SynchronizingObject = _synchObject;
            }
        }

        protected abstract void BeginExecute();

        protected void SendNoRetry(Command.Command command)
        {
            // With no retries left, the first timeout of this command fails the operation, unless
            // a reply arrives first and restores the allowance.
            _remainingRetriesCount = 0;
            Send(command, true);
        }

        protected void Send(Command.Command command)
        {
            Send(command, true);
        }

        protected void Send(Command.Command command, bool requiresTimeout)
        {
            // Stored first so replies, errors, timeouts and busy resends all refer to this
            // command.
            _executingCommand = command;

            try
            {
                MemoryDataStream stream = new MemoryDataStream(_reader.IsLittleEndian, false);

                _executingCommand.WriteRequestTo(stream);
                if (requiresTimeout)
                {
                    // The timeout comes from the command, e.g. MaxProgramTime for Program, and the
                    // timer is armed before the packet goes out.
                    _responseTimer.Interval = _executingCommand.MaxResponseTime.TotalMilliseconds;
                    _responseTimer.Start();
                }
                _transportChannel.Send(stream.EncodedData);
            }
            catch (Exception e)
            {
                // A failure while encoding or sending stops both timers and reports
                // CommunicationFailed instead of throwing to the caller.
                StopTimers();
                Trace.WriteLine(e.Message, "XCP");
                SignalCommunicationFailed();
            }
        }

        protected void Execute(XcpOperation operation)
        {
            // A child operation's communication failure is reported as this operation's own, and
            // the child becomes the reader's listener from here on.
            operation.CommunicationFailed += SignalCommunicationFailed;
            operation.Execute(_transportChannel, _reader, ApplicationProtocolConfiguration, RequestByteCountLimit, SynchronizingObject);
        }

        private void ReadReply(ITransportChannel transportChannel, DataStream responseData)
        {
            try
            {
                _executingCommand.ReadReplyArguments(transportChannel, responseData);
                // A reply split over several packets keeps the response timer running until the
                // command reports FinishedReading.
                if (!_executingCommand.FinishedReading)
                    _responseTimer.Start();
                else
                {
                    // Once the reply is complete, a pending abort takes precedence over
                    // resynchronization and normal completion.
                    if (IsAborted)
                    {
                        SignalAborted();
                    }
                    else if (_resynching)
                    {
                        _resynching = false;
                        ContinueAfterTimeOut();
                    }
                    else
                        CommandFinished(_executingCommand);
                }
            }
            catch (Exception e)
            {
                // Exceptions from CommandFinished in a subclass also land here, e.g. the
                // InvalidOperationException from GetResourceSeed's state check.
                ReadReplyFailed(e);
            }
        }

        protected virtual void ReadReplyFailed(Exception e)
        {
            Trace.WriteLine(String.Format("Error reading response to command {0}: {1}", _executingCommand.GetType().Name, e.Message), "Xcp");

            if (IsAborted)
            {
                SignalAborted();
            }
            else
            {
                SignalFinished(false);
            }
        }

        protected abstract void CommandFinished(Command.Command command);

        protected virtual void SignalFinished(bool succeeded)
        {
            DidSucceed = succeeded;

            if (_finished != null)
            {
                // The field is cleared before the callback runs, so IsFinished is already true
                // inside it and a second call only updates DidSucceed.
                Action<XcpOperation> finished = _finished;
                _finished = null;
                finished(this);
            }
        }

        protected void SignalCommunicationFailed()
        {
            // Raised through BeginInvoke, so handlers run later in the synchronizing object's
            // context rather than inside the current call.
            if (_communicationFailed != null)
                SynchronizingObject.BeginInvoke(_communicationFailed, null);
        }

        private void StopTimers()
        {
            _responseTimer.Stop();
            _busyErrorTimer.Stop();
        }

        private void RecoverFromBusyError()
        {
            _busyErrorTimer.Interval = ApplicationProtocolConfiguration.MinBusyDelay.TotalMilliseconds;
            _busyErrorTimer.Start();
        }

        private static Timer CreateTimer(ElapsedEventHandler timerElapsedDelegate)
        {
            Timer timer = new Timer();
            timer.Elapsed += timerElapsedDelegate;
            // One-shot timers: each wait is started explicitly by Send, ReadReply, a pending event
            // or the busy path.
            timer.AutoReset = false;

            return timer;
        }

        private void ResponseTimerElapsed(object source, ElapsedEventArgs args)
        {
            // Elapsed raised by any timer other than the response timer is ignored here.
            if (IsFinished || source != _responseTimer)
                return;
            if (IsAborted)
            {
                SignalAborted();
                return;
            }

            TimeOutCount += 1;

            // Out of retries: report CommunicationFailed and dispose, which also makes later
            // packets and timer events be ignored.
            if (_remainingRetriesCount <= 0)
            {
                SignalCommunicationFailed();
                Dispose();
            }
            else
            {
                _remainingRetriesCount--;
                _transportChannel.Clear();

                // A timed-out Synch goes straight to ContinueAfterTimeOut; any other command is
                // followed by a Synch whose reply later triggers ContinueAfterTimeOut.
                if (_executingCommand.IsSynchronizing)
                    ContinueAfterTimeOut();
                else
                {
                    _resynching = true;
                    Send(new Synch(ApplicationProtocolConfiguration));
                }
            }
        }

        protected abstract void ContinueAfterTimeOut();

        private void BusyErrorTimerElapsed(object source, ElapsedEventArgs args)
        {
            if (IsFinished)
                return;
            if (IsAborted)
            {
                SignalAborted();
            }
            else
            {
                // Resends the command that got the busy error, with a fresh response timeout.
                Send(_executingCommand);
            }
        }

        protected void SignalAborted()
        {
            // Clearing _finished first makes IsFinished true, so Finished never fires for this
            // operation and later packets are ignored; the Aborted handlers run once.
            _finished = null;
            if (_aborted != null)
            {
                Action<XcpOperation> aborted = _aborted;
                _aborted = null;
                aborted(this);
            }
        }
    }
}
