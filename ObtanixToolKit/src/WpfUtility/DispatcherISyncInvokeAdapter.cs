/*
 * Implements ISynchronizeInvoke over a WPF Dispatcher, so code written against that interface can
 * move calls onto the dispatcher's thread. Invoke blocks until the delegate has run there.
 * BeginInvoke queues it at Normal priority and returns an AsyncResult wrapping the
 * DispatcherOperation. EndInvoke waits on that operation and returns the delegate's result.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// A WPF dispatcher as the synchronizing object of the networks, sessions and wizards: calls
    /// made from other threads run on the dispatcher's thread.
    /// </summary>
    public class DispatcherISyncInvokeAdapter : ISynchronizeInvoke
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherISyncInvokeAdapter(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool InvokeRequired
        {
            // CheckAccess is true on the dispatcher's own thread, so invoking is needed only from
            // other threads.
            get { return !_dispatcher.CheckAccess(); }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            // Null arguments become an empty array before the delegate is queued.
            return new AsyncResult(_dispatcher.BeginInvoke(method, DispatcherPriority.Normal, args ?? new object[0]));
        }

        public object EndInvoke(IAsyncResult result)
        {
            DispatcherOperation operation = ((AsyncResult)result).Operation;
            // Blocks the caller until the queued delegate has run, then hands back its return
            // value.
            operation.Wait();
            return operation.Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return _dispatcher.Invoke(method, args ?? new object[0]);
        }

        /// <summary>
        /// A dispatcher operation as the result of BeginInvoke.
        /// </summary>
        private class AsyncResult : IAsyncResult
        {
            private readonly ManualResetEvent _completed = new ManualResetEvent(false);

            public AsyncResult(DispatcherOperation operation)
            {
                Operation = operation;
                // Either completion or abort signals the wait handle. The status check below
                // covers an operation that ended before these handlers were attached.
                operation.Completed += delegate { _completed.Set(); };
                operation.Aborted += delegate { _completed.Set(); };
                if (operation.Status == DispatcherOperationStatus.Completed || operation.Status == DispatcherOperationStatus.Aborted)
                {
                    _completed.Set();
                }
            }

            public DispatcherOperation Operation { get; private set; }

            public bool IsCompleted
            {
                get { return Operation.Status == DispatcherOperationStatus.Completed || Operation.Status == DispatcherOperationStatus.Aborted; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return _completed; }
            }

            public object AsyncState
            {
                // BeginInvoke takes no state object, so there is none to return.
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }
        }
    }
}
