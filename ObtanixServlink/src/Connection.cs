/*
 * Requests wait in a priority queue, and at most one, _current, is in flight. SendNext moves the
 * next one in whenever the link is free: after Execute, after a batch of replies and after
 * cancelling the request in flight. Each send arms a one-shot timer that posts TimedOut back
 * through the synchronizing object, tagged with the message and attempt number. Incoming bytes are
 * split into payloads by the frame and matched to the request in flight by its sequence and
 * command bytes. Fail and Dispose both stop all further sending.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Obtanix.Servlink.Request;
using Obtanix.Utility;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Carries a session's requests to its device over one link, one at a time: the most urgent
    /// (lowest priority number) first, in order within a priority. A request the device does not
    /// answer in time is sent again; once its attempts are spent the link counts as lost:
    /// CommunicationFailed is raised and every request not answered gets a NoAnswer reply.
    /// All of it runs on the synchronizing object.
    /// </summary>
    public class Connection : IDisposable
    {
        private readonly ITransport _transport;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly Frame _frame = new Frame();
        private readonly PriorityQueue<Message> _queue = new PriorityQueue<Message>();
        private Message _current;
        /// <summary>
        /// Tag of the request in flight. It wraps from 255 to 0, and a reply must echo it in its
        /// first byte to be accepted.
        /// </summary>
        private byte _sequence;
        /// <summary>
        /// Attempt number of the request in flight, starting at 1. A timer carries the number it
        /// was armed for, so a timer left from an earlier send is ignored.
        /// </summary>
        private int _attempt;
        private Timer _timer;
        /// <summary>
        /// These three counters feed Statistics. _missed counts timed-out attempts, not requests.
        /// </summary>
        private int _sent;
        private int _answered;
        private int _missed;
        private bool _isDisposed;

        public event Action<Connection> CommunicationFailed;

        public Connection(ITransport transport, ISynchronizeInvoke synchronizingObject)
        {
            _transport = transport;
            _synchronizingObject = synchronizingObject;
            _transport.Received += Received;
            _transport.Failed += Fail;
        }

        public bool IsFailed { get; private set; }

        public string Statistics => string.Format("Servlink messages sent: {0}, answered: {1}, unanswered: {2}", _sent, _answered, _missed);

        public void Execute(Message message)
        {
            Execute(message, (int)Obtanix.DataAccess.Priority.Default);
        }

        public void Execute(Message message, int priority)
        {
            if (IsFailed || _isDisposed)
            {
                // Even a dead link answers every request, posted through the synchronizing object
                // rather than called directly.
                _synchronizingObject.BeginInvoke(new Action<Reply>(message.Finish), new object[] { new Reply(Reply.NoAnswer, null) });
                return;
            }
            _queue.Enqueue(message, priority);
            SendNext();
        }

        /// <summary>
        /// Drops a request; no reply reaches it any more.
        /// </summary>
        public void Cancel(Message message)
        {
            if (_current == message)
            {
                // The next request gets a new sequence, so a late reply to the cancelled one no
                // longer matches.
                StopTimer();
                _current = null;
                SendNext();
            }
            else
            {
                _queue.Remove(message);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            StopTimer();
            _transport.Received -= Received;
            _transport.Failed -= Fail;
            _transport.Dispose();
        }

        private void SendNext()
        {
            if (_current != null || _queue.Count == 0 || IsFailed || _isDisposed)
            {
                return;
            }
            _current = _queue.Dequeue();
            // The sequence changes per request, not per attempt, so an answer to an earlier
            // attempt of the same request is still accepted.
            _sequence++;
            _attempt = 0;
            Send();
        }

        private void Send()
        {
            Message message = _current;
            int attempt = ++_attempt;
            _sent++;
            StopTimer();
            // The timer fires on a pool thread, and its callback only posts TimedOut.
            // Timeout.Infinite as period makes it fire once.
            _timer = new Timer(state => _synchronizingObject.BeginInvoke(new Action<Message, int>(TimedOut), new object[] { message, attempt }),
                null, message.TimeoutMilliseconds, Timeout.Infinite);
            _transport.Send(Frame.Encode(message.Encode(_sequence)));
        }

        private void Received(byte[] bytes)
        {
            // A payload is sequence, command, status, then results. For example, {5, cmd, 0, 0x12,
            // 0x34} with _sequence 5 gives status 0 and two result bytes. Payloads shorter than
            // three bytes are skipped.
            foreach (byte[] payload in _frame.Add(bytes, bytes.Length))
            {
                if (_current == null || _isDisposed || payload.Length < 3 || payload[0] != _sequence || payload[1] != (byte)_current.Command)
                {
                    continue;
                }
                Message message = _current;
                // The link is freed before Finish, so a Finish that executes or cancels requests
                // sees no request in flight.
                _current = null;
                StopTimer();
                _answered++;
                byte[] results = new byte[payload.Length - 3];
                Array.Copy(payload, 3, results, 0, results.Length);
                message.Finish(new Reply((ReplyStatus)payload[2], results));
            }
            SendNext();
        }

        private void TimedOut(Message message, int attempt)
        {
            // This drops a timeout for a request already answered or cancelled, or for an attempt
            // since resent.
            if (_isDisposed || IsFailed || _current != message || _attempt != attempt)
            {
                return;
            }
            _missed++;
            // With Attempts 3, the timeouts of attempts 1 and 2 resend the request, and the third
            // timeout fails the link.
            if (attempt < message.Attempts)
            {
                Send();
                return;
            }
            Fail(new TimeoutException("The device did not answer " + message.Command + "."));
        }

        private void Fail(Exception exception)
        {
            if (IsFailed || _isDisposed)
            {
                return;
            }
            IsFailed = true;
            StopTimer();
            Trace.WriteLine("Link lost: " + exception.Message, "Servlink");
            // All waiting requests are collected before anything is raised. CommunicationFailed
            // handlers then see IsFailed set, and any Execute made during Finish gets a posted
            // NoAnswer.
            var unanswered = new System.Collections.Generic.List<Message>();
            if (_current != null)
            {
                unanswered.Add(_current);
                _current = null;
            }
            while (_queue.Count > 0)
            {
                unanswered.Add(_queue.Dequeue());
            }
            CommunicationFailed?.Invoke(this);
            foreach (Message message in unanswered)
            {
                message.Finish(new Reply(Reply.NoAnswer, null));
            }
        }

        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
