/*
 * Fetches the seed for one resource with GetSeed, collecting it over as many requests as the
 * packet size demands. The first request asks for the first part. Each reply adds at most
 * RequestByteCountLimit minus GetSeed.MessageStartSize seed bytes to one stream. Further requests
 * ask for the remaining part until the reported remaining length fits in one reply. A timeout
 * throws away the partial seed and starts again from the first part.
 */
using System;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class GetResourceSeed : XcpOperation
    {
        private GetSeed _getSeed;
        private MemoryDataStream _seed;
        private readonly Resource _resource;
        private State _currentState;

        private enum State
        {
            Initialized,
            WaitForGetSeed,
            Finished,
            Aborted,
        }

        public GetResourceSeed(Resource resource, Action<XcpOperation> finished) : base(finished)
        {
            _resource = resource;
        }

        public MemoryDataStream Seed { get { return _seed; } }

        public override void Abort()
        {
            _currentState = State.Aborted;
            base.Abort();
        }

        protected override bool CanExecute
        {
            // Only an operation that has not started can execute, so each instance runs once.
            get { return (_currentState == State.Initialized); }
        }

        protected override void BeginExecute()
        {
            SendFirstGetSeed();
        }

        private void SendFirstGetSeed()
        {
            _currentState = State.WaitForGetSeed;
            _getSeed = new GetSeed(_resource, GetSeed.GetSeedMode.FirstPart, ApplicationProtocolConfiguration);
            Send(_getSeed);
        }

        protected override void CommandFinished(Command.Command command)
        {
            VerifyCurrentStateIs(State.WaitForGetSeed);

            // Takes the smaller of the bytes still outstanding and the room in one reply; e.g. 10
            // outstanding with 5 bytes of room copies 5 and requests the rest.
            int byteCount = System.Math.Min(_getSeed.RemainingSeedLength, RequestByteCountLimit - GetSeed.MessageStartSize);
            CopySeedData(byteCount);

            if (_getSeed.RemainingSeedLength > byteCount)
            {
                _getSeed = new GetSeed(_resource, GetSeed.GetSeedMode.RemainingPart, ApplicationProtocolConfiguration);
                Send(_getSeed);
            }
            else
            {
                // Rewound so the caller reads Seed from its first byte.
                _seed.Position = 0;
                SignalFinished(true);
            }
        }

        private void CopySeedData(int numBytes)
        {
            // The stream is created on the first reply and takes its byte order from that reply's
            // seed.
            if (_seed == null)
                _seed = new MemoryDataStream(_getSeed.Seed.IsLittleEndian, true);
            for (int i = 0; i < numBytes; ++i)
                _seed.WriteUInt8(_getSeed.Seed.ReadUInt8());
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut()
        {
            // Dropping the partial seed makes the restarted request rebuild it from the first
            // part.
            _seed = null;
            BeginExecute();
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            // A reply arriving in any state other than waiting for GetSeed throws, and
            // XcpOperation turns that into a failed finish.
            if (_currentState != expectedState)
                throw new System.InvalidOperationException();
        }
    }
}
