/*
 * Reads an identification string from the device. A GetId request is sent first, and if its reply
 * carries the text directly, that text becomes Identification. Otherwise the reply gives the
 * identifier length, and an UploadData helper fetches that many bytes over as many upload commands
 * as needed. The result is decoded as ASCII. A timeout restarts the whole exchange with a fresh
 * GetId.
 */
using System;
using System.Text;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class GetIdentification : XcpOperation
    {
        private enum State
        {
            Initialized,
            WaitForGetId,
            WaitForUpload,
            Finished,
        }

        public GetIdentification(GetId.GetIdRequestIdType requestType, Action<XcpOperation> finished)
            :base(finished)
        {
            _requestType = requestType;
        }

        /// <summary>
        /// Set only just before a successful finish; stays null until then.
        /// </summary>
        public string Identification { get; private set; }

        protected override bool CanExecute
        {
            get { return _currentState == State.Initialized; }
        }

        protected override void BeginExecute()
        {
            SendGetId();
        }

        private void SendGetId()
        {
            _getId = new GetId(_requestType, ApplicationProtocolConfiguration);
            _currentState = State.WaitForGetId;
            Send(_getId);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForGetId:
                    // The GetId reply says whether the identifier was returned inline or must be
                    // fetched with uploads.
                    if (_getId.RequiresUploadToFinish)
                        UploadId();
                    else
                    {
                        Identification = _getId.Identification;
                        SignalFinished(true);
                    }
                    break;

                case State.WaitForUpload:
                    // The helper consumes each reply first, then reports whether all bytes have
                    // arrived or supplies the next upload command.
                    _uploadData.CommandFinished(command);
                    if (_uploadData.Finished)
                    {
                        Identification = _uploadData.Data.ReadString(Encoding.ASCII);
                        SignalFinished(true);
                    }
                    else
                        Send(_uploadData.NextCommand);
                    break;
            }
        }

        private void UploadId()
        {
            _currentState = State.WaitForUpload;
            // Sized from the identifier length reported in the GetId reply.
            _uploadData = new UploadData(_getId.IdentifierLength, ApplicationProtocolConfiguration);

            Send(_uploadData.NextCommand);
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            // Restarts from GetId even if the timeout happened during the upload phase, so partial
            // upload data is discarded.
            BeginExecute();
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }

        private readonly GetId.GetIdRequestIdType _requestType;
        private GetId _getId;
        private UploadData _uploadData;

        private State _currentState;
    }
}
