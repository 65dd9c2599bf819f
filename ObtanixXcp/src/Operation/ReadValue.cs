/*
 * Reads a typed value from device memory at a fixed address. If the descriptor's byte count fits
 * in one ShortUpload under the request byte limit, one command carries both the address and the
 * data. Otherwise a SetMta sets the transfer address, and an UploadData helper pulls the bytes in
 * as many uploads as needed. The bytes are decoded by the data type descriptor into Value. A
 * timeout restarts the read from the first command.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class ReadValue : XcpOperation
    {
        private enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForShortUpload,
            WaitForUploadData,
            Finished,
        }

        public ReadValue(uint address, IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        /// <summary>
        /// Holds the decoded value after a successful finish; the protected setter lets subclasses
        /// store it from their own SetValue.
        /// </summary>
        public TextValue Value { get; protected set; }

        protected override bool CanExecute
        {
            get { return _currentState == State.Initialized; }
        }

        protected override void BeginExecute()
        {
            SendFirstCommand();
        }

        private void SendFirstCommand()
        {
            // Chooses the path by data size: a small value needs only one round trip, and a larger
            // one needs the transfer address set first.
            if (ShortUpload.SupportsDataSize(_dataTypeDescriptor.ByteCount, RequestByteCountLimit) == false)
            {
                SendSetMta();
            }
            else
            {
                _shortUpload = new ShortUpload(_address, (uint)_dataTypeDescriptor.ByteCount, ApplicationProtocolConfiguration);
                _currentState = State.WaitForShortUpload;
                Send(_shortUpload);
            }
        }
        private void SendSetMta()
        {
            _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
            _currentState = State.WaitForSetMta;
            Send(_setMta);
        }


        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForShortUpload:
                    SetValue(_shortUpload.Data);
                    SignalFinished(true);
                    break;

                case State.WaitForSetMta:
                    // Uploads read from the transfer address just set, so the helper is created
                    // only after the SetMta reply.
                    _uploadData = new UploadData((uint) _dataTypeDescriptor.ByteCount, ApplicationProtocolConfiguration);
                    _currentState = State.WaitForUploadData;
                    Send(_uploadData.NextCommand);
                    break;

                case State.WaitForUploadData:
                    // The helper records the reply's bytes before deciding whether more uploads
                    // are needed.
                    _uploadData.CommandFinished(command);
                    if (_uploadData.Finished)
                    {
                        SetValue(_uploadData.Data);
                        SignalFinished(true);
                    }
                    else
                        Send(_uploadData.NextCommand);
                    break;
            }
        }

        /// <summary>
        /// Virtual hook for decoding the received bytes; both the short and the chunked upload
        /// paths end here.
        /// </summary>
        protected virtual void SetValue(DataStream stream)
        {
            Value = _dataTypeDescriptor.ReadValueFromStream(stream);
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            // Reselects the path and builds new commands, so any partly uploaded data is dropped.
            BeginExecute();
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }

        private readonly uint _address;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;

        private ShortUpload _shortUpload;
        private SetMta _setMta;
        private UploadData _uploadData;

        private State _currentState;
    }
}
