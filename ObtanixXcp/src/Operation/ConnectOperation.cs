/*
 * Runs the connection handshake as a small state machine. BeginExecute sends CONNECT, and each
 * answered command comes back to CommandFinished, which picks the next step from the current
 * state. The result properties read through the Connect and GetCommModeInfo commands, so they mean
 * something only after the operation has finished with success; before BeginExecute the Connect is
 * null. Every finish goes through the overridden SignalFinished, which marks the state Finished.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Connects to the device: CONNECT, then GET_COMM_MODE_INFO when the device offers it. A
    /// device without master block mode takes one frame per block. When an expected reply is
    /// given (the one of the earlier connection), a device answering otherwise is not taken. The
    /// CONNECT is not repeated after a timeout: the connection builder starts a new attempt.
    /// </summary>
    internal class ConnectOperation : XcpOperation
    {
        private enum State
        {
            Initialized,
            WaitForConnect,
            WaitForCommModeInfo,
            Finished,
        }

        /// <summary>
        /// Null accepts any device. Otherwise it is compared byte for byte with Connect.Reply, the
        /// reply after the PID, so a changed resource set, byte order or packet size also counts as
        /// a different answer.
        /// </summary>
        private readonly byte[] _expectedConnectReply;
        private Connect _connect;
        private GetCommModeInfo _getCommModeInfo;
        private State _currentState;

        public ConnectOperation(byte[] expectedConnectReply, Action<XcpOperation> finished)
            : base(finished)
        {
            _expectedConnectReply = expectedConnectReply;
            // Block size stays 1 and separation time stays zero unless GET_COMM_MODE_INFO is asked
            // and reports master block mode.
            MaximumBlockSize = 1;
        }

        public byte[] ConnectReply
        {
            get { return _connect.Reply; }
        }

        public int MaximumCommandTransferObjectSize
        {
            get { return _connect.MaximumCommandTransferObjectSize; }
        }

        public int MaximumDataTransferObjectSize
        {
            get { return _connect.MaximumDataTransferObjectSize; }
        }

        public bool SupportsProgramming
        {
            get { return _connect.Resources.HasFlag(Resource.Pgm); }
        }

        public bool IsLittleEndian
        {
            get { return _connect.IsLittleEndian; }
        }

        public bool SupportsBlockTransfer { get; private set; }

        public int MaximumBlockSize { get; private set; }

        public TimeSpan MinimumSeperationTime { get; private set; }

        protected override bool CanExecute
        {
            get { return _currentState == State.Initialized; }
        }

        protected override void BeginExecute()
        {
            _connect = new Connect(ApplicationProtocolConfiguration);
            _currentState = State.WaitForConnect;
            SendNoRetry(_connect);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForConnect:
                    if (_expectedConnectReply != null && !_expectedConnectReply.SequenceEqual(_connect.Reply))
                    {
                        Trace.WriteLine("The device answered CONNECT otherwise than before.", "XCP");
                        SignalFinished(false);
                    }
                    else if (_connect.CommModeBasic.HasFlag(CommModeBasic.Optional))
                    {
                        _getCommModeInfo = new GetCommModeInfo(ApplicationProtocolConfiguration);
                        _currentState = State.WaitForCommModeInfo;
                        Send(_getCommModeInfo);
                    }
                    else
                        SignalFinished(true);
                    break;

                case State.WaitForCommModeInfo:
                    SupportsBlockTransfer = _getCommModeInfo.CommModeOptional.HasFlag(CommModeOptional.MasterBlockMode);
                    if (SupportsBlockTransfer)
                    {
                        // A reported block size of 0 is raised to 1, so 0 gives 1 and 8 stays 8.
                        MaximumBlockSize = Math.Max(1, _getCommModeInfo.MaximumBlockSize);
                        MinimumSeperationTime = _getCommModeInfo.MinimumSeperationTime;
                    }
                    SignalFinished(true);
                    break;
            }
        }

        /// <summary>
        /// The state is set first, so anything the base call runs already sees CanExecute as false,
        /// and any later reply falls through the switch in CommandFinished.
        /// </summary>
        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            // A new Connect is built and the state is reset to WaitForConnect, so a timeout while
            // GET_COMM_MODE_INFO is outstanding also starts again from CONNECT.
            BeginExecute();
        }
    }
}
