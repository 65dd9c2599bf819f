/*
 * Serialises parameter writes: queued requests run one at a time in arrival order, and the running
 * request is passed a lock object that lets writes scheduled under it run at once instead of
 * queuing. Callers must report each finished write through WriteFinished for the queue to move on.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    public class ParameterWriteScheduler
    {
        /// <summary>
        /// The request most recently started from the queue; ScheduleWrite compares a caller's lock
        /// with it by reference.
        /// </summary>
        private object _writeLock;
        private Queue<WriteScheduleRequest> _writeRequestQueue = new Queue<WriteScheduleRequest>();
        private List<WriteScheduleRequest> _executingRequests = new List<WriteScheduleRequest>();

        public ParameterWriteScheduler()
        {
        }

        public void ScheduleWrite(object requestOwner, Action<object> executeRequest, object writeLock)
        {
            var writeScheduleRequest = new WriteScheduleRequest(requestOwner, executeRequest);

            // Example: request A starts from the queue and receives A as its lock; if A's work
            // schedules B with that lock, B runs immediately alongside A, while C scheduled with
            // null waits until both A and B are reported finished.
            if (writeLock != null && _writeLock == writeLock)
            {
                _executingRequests.Add(writeScheduleRequest);
                writeScheduleRequest.ExecuteRequest(_writeLock);
            }
            else
            {
                _writeRequestQueue.Enqueue(writeScheduleRequest);
                ExecuteNextWrite();
            }
        }

        public void WriteFinished(object requestOwner)
        {
            if (_executingRequests.Count == 0)
            {
                return;
            }

            // Removes the first executing request with that owner; when none matches, Find returns
            // null and nothing is removed.
            _executingRequests.Remove(_executingRequests.Find(writeScheduleRequest => writeScheduleRequest.IsRequestOwner(requestOwner)));

            // The lock is released only when the object passed as owner is the lock object itself.
            if (_writeLock == requestOwner)
            {
                _writeLock = null;
            }
            ExecuteNextWrite();
        }

        public void Clear()
        {
            _writeRequestQueue.Clear();
            _executingRequests.Clear();
            _writeLock = null;
        }

        private void ExecuteNextWrite()
        {
            // Gated on executing requests rather than on the lock, so nothing queued starts while
            // any request, nested ones included, is still running.
            if (_executingRequests.Count > 0 || _writeRequestQueue.Count == 0)
            {
                return;
            }

            var request = _writeRequestQueue.Dequeue();
            _executingRequests.Add(request);
            _writeLock = request;
            // Runs synchronously; if the request reports completion from inside this call, the
            // next queued write starts before this call returns.
            request.ExecuteRequest(_writeLock);
        }

        private class WriteScheduleRequest
        {
            private readonly object _requestOwner;
            private readonly Action<object> _executeRequest;

            public WriteScheduleRequest(object requestOwner, Action<object> executeRequest)
            {
                _requestOwner = requestOwner;
                _executeRequest = executeRequest;
            }

            public void ExecuteRequest(object writeLock)
            {
                _executeRequest(writeLock);
            }

            public bool IsRequestOwner(object requestOwner)
            {
                return requestOwner == _requestOwner;
            }
        }
    }
}
