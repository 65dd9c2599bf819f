/*
 * Unlocks a resource by sending the key in chunks, one Unlock command at a time, with each reply
 * triggering the next chunk until the whole key is sent. The state moves from Initialized to
 * WaitForUnlock, then to Finished or Aborted. The operation can only start from Initialized, which
 * is the default of the state field.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
	class UnlockResource : XcpOperation
	{
		private enum State
		{
			Initialized,
			WaitForUnlock,
			Finished,
			Aborted,
		}

		private readonly byte[] _key;
		private int _keyPosition;
		private Unlock _unlock;
		private State _currentState;

		public UnlockResource(byte[] key, Action<XcpOperation> finished)
			: base(finished)
		{
			_key = key;
		}

		public bool ResourceUnlocked(CurrentResourceProtection resource)
		{
			// Reads the protection flags from the reply of the most recently sent Unlock, so it is
			// meaningful only after that command has finished.
			return !_unlock.CurrentResourceProtection.HasFlag(resource);
		}

		public override void Abort()
		{
			_currentState = State.Aborted;
			base.Abort();
		}

		protected override bool CanExecute
		{
			get { return _currentState == State.Initialized; }
		}

		protected override void BeginExecute()
		{ 
			_keyPosition = 0;
			_currentState = State.WaitForUnlock;
			SendNextUnlock();
		}

		private void SendNextUnlock()
		{ 
			// The remaining length is taken before GetSubKey advances _keyPosition. With a 10-byte
			// key and 6 bytes of room per chunk, the first Unlock carries 10 and six bytes, and
			// the second carries 4 and four bytes.
			int remainingKeyLength = _key.Length - _keyPosition;
			_unlock = new Unlock(GetSubKey(), remainingKeyLength, ApplicationProtocolConfiguration);
			Send(_unlock);
		}

		private byte[] GetSubKey()
		{ 
			// A chunk is whatever is left of the key, capped at the request limit minus
			// Unlock.MessageStartSize.
			int subKeySize = System.Math.Min(_key.Length - _keyPosition, RequestByteCountLimit - Unlock.MessageStartSize);
			byte[] result = new byte[subKeySize];
			Array.Copy(_key, _keyPosition, result, 0, subKeySize);
			_keyPosition += subKeySize;

			return result;
		}

		protected override void CommandFinished(Command.Command command)
		{
			VerifyCurrentStateIs(State.WaitForUnlock);

			// Sends another chunk while key bytes remain, and finishes only after the last chunk
			// is acknowledged.
			if (_keyPosition < _key.Length)
			{ 
				SendNextUnlock();
				return;
			}

			SignalFinished(true);
		}

		protected override void SignalFinished(bool succeeded)
		{
			_currentState = State.Finished;
			base.SignalFinished(succeeded);
		}

		protected override void ContinueAfterTimeOut()
		{
			// After a timeout the whole key is sent again from its first byte, since BeginExecute
			// resets _keyPosition.
			BeginExecute();
		}

		private void VerifyCurrentStateIs(State expectedState)
		{
			if (_currentState != expectedState)
			{
				throw new InvalidOperationException();
			}
		}
	}
}
