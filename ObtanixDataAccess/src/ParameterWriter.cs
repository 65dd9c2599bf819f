/*
 * Writes a list of parameters to one target document strictly one after another: each parameter's
 * completion callback writes the next, so only one write is outstanding at a time. Derived basic
 * parameters are skipped but counted, and a thrown exception counts as a failed write; after the
 * last parameter, any failure produces a failure message, otherwise the finished callback runs. If
 * the document's session reconnects or is disposed during the run, or Cancel is called, the run
 * fails and late callbacks are ignored.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    public class ParameterWriter
    {
        private readonly List<IParameter> _parameters;
        private readonly IParameterDocument _targetParameterDocument;
        private readonly Action _writeFinished;
        private Action<string> _writeFailed;
        /// <summary>
        /// A mutable struct enumerator kept in a field so each callback continues where the
        /// previous write stopped; changing the list during the run makes MoveNext throw
        /// InvalidOperationException.
        /// </summary>
        private List<IParameter>.Enumerator _parameterEnumerator;
        private int _writtenCount;
        private State _currentState;
        private bool _writeHasFailed;

        public ParameterWriter(
            List<IParameter> parameters, IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            _parameters = parameters;
            _targetParameterDocument = targetParameterDocument;
            _writeFailed = writeFailed;
            _writeFinished = writeFinished;
        }

        public void Dispose()
        {
            _currentState = State.WriteCancelledOrFailed;
            ParameterWritten = null;
            _writeFailed = null;
        }

        public event Action<int> ParameterWritten;

        /// <summary>
        /// Covers both end states, so a writer that failed or was cancelled counts as finished just
        /// like a successful one.
        /// </summary>
        public bool Finished { get { return _currentState == State.WriteCancelledOrFailed || _currentState == State.WriteSucceeded; } }

        public int ParameterCount { get { return _parameters.Count; } }

        public void Start()
        {
            // A writer runs once; a second Start, or Start after Cancel or Dispose, throws
            // InvalidOperationException.
            VerifyCurrentStateIs(State.Initial);

            if (_targetParameterDocument.Session == null || !_targetParameterDocument.Session.IsConnected)
            {
                SignalFailed("Connection was lost");
                return;
            }

            _targetParameterDocument.Session.Reconnecting += SessionReconnecting;
            _targetParameterDocument.Session.Disposed += SessionDisposed;
            WriteValues();
        }

        public void Cancel(string reason)
        {
            // Cancel after a failure calls SignalFailed again but sends no second message, because
            // _writeFailed is cleared after its first use.
            if (_currentState == State.WriteSucceeded)
            {
                return;
            }

            SignalFailed(reason);
        }

        private void WriteValues()
        {
            _currentState = State.WaitForWriteReply;
            _parameterEnumerator = _parameters.GetEnumerator();
            WriteNextParameter();
        }

        private void WriteNextParameter()
        {
            // An empty list reaches this on the first call and succeeds at once.
            if (!_parameterEnumerator.MoveNext())
            {
                Finish();
                return;
            }

            var parameter = _parameterEnumerator.Current;

            if (parameter is IBasicParameter && ((IBasicParameter)parameter).IsDerived)
            {
                WriteFinished(true);
                return;
            }

            try
            {
                // WriteFinished is the completion callback; if WriteValue calls it synchronously,
                // the next parameter is written inside this call.
                parameter.WriteValue(_targetParameterDocument, WriteFinished);
            }
            catch (Exception)
            {
                WriteFinished(false);
            }
        }

        private void WriteFinished(bool succeeded)
        {
            // Ignores callbacks from writes still in flight when the run was cancelled or failed,
            // which also ends the chain.
            if (_currentState == State.WriteCancelledOrFailed)
            {
                return;
            }

            if (!succeeded)
            {
                _writeHasFailed = true;
            }

            // Counts every parameter processed, whether written, failed or skipped; with three
            // parameters where the second is derived, ParameterWritten reports 1, 2 and 3.
            _writtenCount++;
            SignalParameterWritten();
            WriteNextParameter();
        }

        private void Finish()
        {
            if (_writeHasFailed)
            {
                SignalFailed("Some parameters could not be written.  See the diagnostic log for more information.");
                return;
            }

            SignalWriteSucceeded();
        }

        private void SignalFailed(string failure)
        {
            ClearSessionListeners();
            _currentState = State.WriteCancelledOrFailed;
            if (_writeFailed != null)
            {
                _writeFailed(failure);
                _writeFailed = null;
            }
        }

        private void SignalParameterWritten()
        {
            if (ParameterWritten != null)
            {
                ParameterWritten(_writtenCount);
            }
        }

        private void SignalWriteSucceeded()
        {
            _currentState = State.WriteSucceeded;
            ClearSessionListeners();
            if (_writeFinished != null)
            {
                _writeFinished();
            }
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }

        private void ClearSessionListeners()
        {
            if (_targetParameterDocument.Session != null)
            {
                _targetParameterDocument.Session.Disposed -= SessionDisposed;
                _targetParameterDocument.Session.Reconnecting -= SessionReconnecting;
            }
        }

        private void SessionDisposed(ISession obj)
        {
            SignalFailed("Connection lost");
        }

        private void SessionReconnecting(ISession obj)
        {
            SignalFailed("Connection lost");
        }

        private enum State
        {
            Initial,
            WaitForWriteReply,
            WriteCancelledOrFailed,
            WriteSucceeded
        }
    }
}
