using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// The thread of this process that opens, writes to and closes the serial lines of all its
    /// clients, so that slow serial writes never hold up their callers. It runs while it has
    /// clients. Reading is left to each line's own reader.
    /// </summary>
    internal class SharedSerialHost
    {
        private static readonly object ClientsLock = new object();
        private static SharedSerialHost _running;

        private readonly SynchronizedQueue<Work> _work = new SynchronizedQueue<Work>();
        private readonly Thread _thread;
        private int _clientCount;
        private volatile bool _isStopping;

        private SharedSerialHost()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "Shared serial host" };
            _thread.Start();
        }

        /// <summary>
        /// The running host, started for the first client.
        /// </summary>
        public static SharedSerialHost Attach()
        {
            lock (ClientsLock)
            {
                if (_running == null)
                {
                    _running = new SharedSerialHost();
                }
                _running._clientCount++;
                return _running;
            }
        }

        /// <summary>
        /// The host stops with its last client.
        /// </summary>
        public void Detach()
        {
            lock (ClientsLock)
            {
                if (--_clientCount > 0)
                {
                    return;
                }
                if (_running == this)
                {
                    _running = null;
                }
            }
            Post(state => _isStopping = true);
        }

        public void Post(Action<object> action, object state = null)
        {
            _work.Enqueue(new Work(new SendOrPostCallback(action), state));
        }

        /// <summary>
        /// Runs the action on the host and waits for it; what it throws is thrown here.
        /// </summary>
        public T Send<T>(Func<T> action)
        {
            T result = default(T);
            Exception exception = null;
            SendOrPostCallback call = state =>
            {
                try
                {
                    result = action();
                }
                catch (Exception e)
                {
                    exception = e;
                }
            };
            if (Thread.CurrentThread == _thread)
            {
                call(null);
            }
            else
            {
                var work = new Work(call, null);
                _work.Enqueue(work);
                work.WaitUntilDone();
            }
            if (exception != null)
            {
                throw exception;
            }
            return result;
        }

        /// <summary>
        /// Opens a serial port at the rate. A pseudo-terminal (/dev/pts/N) has no modem lines or
        /// baud rate, which SerialPort sets on opening; it is opened as a plain stream.
        /// </summary>
        public Stream Open(string portName, int baudRate)
        {
            return Send(() =>
            {
                if (portName.StartsWith("/dev/pts/", StringComparison.Ordinal))
                {
                    return (Stream)new FileStream(portName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                }
                var port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One) { ReadTimeout = StreamTransport.ReadWaitMilliseconds };
                port.Open();
                return port.BaseStream;
            });
        }

        private void Run()
        {
            while (!_isStopping)
            {
                Work work = _work.Dequeue();
                if (work != null)
                {
                    work.Execute();
                }
            }
        }
    }
}
