using System;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
    class Work
    {
        private readonly SendOrPostCallback _action;
        private Object _state;
        ManualResetEvent _actionCompleted = new ManualResetEvent(false);

        public Work(SendOrPostCallback action, Object state)
        {
            _action = action;
            _state = state;
        }

        public void Execute()
        {
            _action(_state);
            // Set only after the callback returns; if it throws, callers in WaitUntilDone stay
            // blocked.
            _actionCompleted.Set();
        }

        public void WaitUntilDone()
        {
            _actionCompleted.WaitOne();
        }
    }
}
