/*
 * Starts a programming sequence: it sets the memory transfer address, then sends program start,
 * and finishes with success once that reply arrives. The state field records which reply is
 * pending, so a timeout resends that same command. Once finished, further replies or timeouts do
 * nothing. The block and transfer size properties come from the program-start reply. They throw
 * NullReferenceException if read before program start has been sent.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation {
	internal class StartProgramming : XcpOperation {
		private enum State {
			Initialized,
			WaitForSetMta,
			WaitForProgramStart,
			Finished
		};

		private readonly uint _address;
		private SetMta _setMta;
		private ProgramStart _programStart;
		private State _currentState;


		public StartProgramming(uint address, Action<XcpOperation> finished)
			: base(finished) {
			_address = address;
		}

		public bool BlockTransferSupported { get { return _programStart.BlockTransferSupported; } }
		public int MaximumBlockSize { get { return _programStart.MaximumBlockSize; } }
		public TimeSpan MinimumBlockSeperationTime { get { return _programStart.MinimumSeperationTime; } }
		public int MaximumCommandTransferObjectSize { get { return _programStart.MaximumCommandTransferObjectSize; } }


		/// <summary>
		/// Only an operation still in Initialized can run, so each instance executes once.
		/// </summary>
		protected override bool CanExecute {
			get { return _currentState == State.Initialized; }
		}

		protected override void BeginExecute() {
			SendSetMta();
		}

		private void SendSetMta() {
			_currentState = State.WaitForSetMta;
			_setMta = new SetMta(_address, ApplicationProtocolConfiguration);
			Send(_setMta);
		}

		protected override void SignalFinished(bool succeeded) {
			// Moving to Finished first makes later CommandFinished or timeout calls fall through
			// their switches.
			_currentState = State.Finished;
			base.SignalFinished(succeeded);
		}

		protected override void CommandFinished(Command.Command command) {
			switch (_currentState) {
				case State.WaitForSetMta:
					_programStart = new ProgramStart(ApplicationProtocolConfiguration);
					_currentState = State.WaitForProgramStart;
					Send(_programStart);
					return;

				case State.WaitForProgramStart:
					SignalFinished(true);
					return;
			}
		}

		protected override void ContinueAfterTimeOut() {
			switch (_currentState) {
				case State.WaitForSetMta:
					Send(_setMta);
					return;

				case State.WaitForProgramStart:
					Send(_programStart);
					return;
			}
		}
	}
}
