/*
 * Wraps a SendOrPostCallback with its state so one thread runs it through Execute while others
 * block in WaitUntilDone until it finishes.
 */
using System;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
    class Work
    {
        private readonly SendOrPostCallback _action;
        private Object _state;
        /// <summary>
        /// Manual reset, so once set it stays signalled and every WaitUntilDone returns at once,
        /// even when called after Execute finished.
        /// </summary>
        ManualResetEvent _actionCompleted = new ManualResetEvent(false);

        public Work(SendOrPostCallback action, Object state)
        {
            _action = action;
            _state = state;
        }

        public void Execute()
        {
            try
            {
                _action(_state);
            }
            finally
            {
                // Set once the callback returns or throws, so callers in WaitUntilDone are
                // released.
                _actionCompleted.Set();
            }
        }

        public void WaitUntilDone()
        {
            _actionCompleted.WaitOne();
        }
    }
}
