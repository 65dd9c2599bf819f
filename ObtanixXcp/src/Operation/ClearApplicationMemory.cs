/*
 * Clears a range of application memory in two steps: a SetMta command points the transfer address
 * at the start address, then a ProgramClear in absolute mode clears the range from there. The
 * State value records which reply is awaited, so CommandFinished knows whether to send the clear
 * or report success. On a timeout, the command still awaiting its reply is sent again rather than
 * restarting the sequence.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class ClearApplicationMemory : XcpOperation
    {
        enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForProgramClear,
            Finished,
        }

        public ClearApplicationMemory(uint address, uint clearRange, Action<XcpOperation> finished)
            :base(finished)
        {
            _address = address;
            _clearRange = clearRange;
        }

        /// <summary>
        /// The operation can start only once; after SignalFinished the state stays Finished.
        /// </summary>
        protected override bool CanExecute
        {
            get { return _currentState == State.Initialized; }
        }

        protected override void BeginExecute()
        {
            SendSetMta();
        }

        private void SendSetMta()
        {
            _currentState = State.WaitForSetMta;
            _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
            Send(_setMta);
        }

        /// <summary>
        /// Moving to Finished first means CommandFinished and ContinueAfterTimeOut fall through
        /// their switches for any later reply or timeout.
        /// </summary>
        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    // Created only after the SetMta reply, so the clear runs after the transfer
                    // address has been set.
                    _programClear = new ProgramClear(ProgramClear.ClearMode.Absolute, _clearRange, _address, ApplicationProtocolConfiguration);
                    _currentState = State.WaitForProgramClear;
                    Send(_programClear);
                    break;

                case State.WaitForProgramClear:
                    SignalFinished(true);
                    break;
            }
        }

        /// <summary>
        /// Resends the same command object that timed out; in Initialized or Finished nothing is
        /// sent.
        /// </summary>
        protected override void ContinueAfterTimeOut()
        {
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    Send(_setMta);
                    break;

                case State.WaitForProgramClear:
                    Send(_programClear);
                    break;
            }
        }

        private readonly uint _address;
        private readonly uint _clearRange;
        private SetMta _setMta;
        private ProgramClear _programClear;

        private State _currentState;
    }
}
