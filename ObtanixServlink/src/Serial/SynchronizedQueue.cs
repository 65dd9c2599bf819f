/*
 * A blocking queue locked on its inner queue: Enqueue wakes one waiter, Dequeue blocks while
 * empty, and ReleaseWaitingThreads wakes every current waiter, which returns default(T) if nothing
 * is queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
    class SynchronizedQueue<T>
    {
        Queue<T> _queue = new Queue<T>();
        int _releaseCount;

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
        }

        public T Dequeue()
        {
            lock (_queue)
            {
                // Waiters present at a release exit, while later callers see the new count and
                // block.
                int release = _releaseCount;
                while (_queue.Count <= 0 && _releaseCount == release)
                    Monitor.Wait(_queue);

                // Only reached empty after a release.
                if (_queue.Count <= 0)
                    return default(T);

                return _queue.Dequeue();
            }
        }

        public void ReleaseWaitingThreads()
        {
            lock (_queue)
            {
                _releaseCount++;
                Monitor.PulseAll(_queue);
            }
        }
    }
}
