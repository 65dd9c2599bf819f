using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace Obtanix.Servlink
{
    /// <summary>
    /// A link over a stream (a socket's or a serial line's): a background thread reads, and hands
    /// what arrives to the synchronizing object.
    /// </summary>
    internal class StreamTransport : ITransport
    {
        /// <summary>
        /// How long a read of a file or a serial port waits for bytes before the reader looks
        /// whether the transport is disposed.
        /// </summary>
        internal const int ReadWaitMilliseconds = 100;

        private const short PollIn = 1;

        private readonly Stream _stream;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly Thread _reader;
        private readonly int _fileDescriptor;
        private volatile bool _isDisposed;

        public event Action<byte[]> Received;
        public event Action<Exception> Failed;

        public StreamTransport(Stream stream, ISynchronizeInvoke synchronizingObject, string name)
        {
            _stream = stream;
            _synchronizingObject = synchronizingObject;
            _fileDescriptor = (stream as FileStream)?.SafeFileHandle.DangerousGetHandle().ToInt32() ?? -1;
            _reader = new Thread(Read) { IsBackground = true, Name = "Servlink " + name };
            _reader.Start();
        }

        public void Send(byte[] bytes)
        {
            if (!_isDisposed)
            {
                Write(bytes);
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                Close();
            }
        }

        protected virtual void Write(byte[] bytes)
        {
            try
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
            {
                SignalFailed(exception);
            }
        }

        /// <summary>
        /// Closes the stream where no read of it is under way. Closing a socket ends its read before
        /// the socket lets its descriptor go; closing a file (a pseudo-terminal) or a serial port does
        /// not, and the read, restarted, would take what comes through the next link opened under the
        /// same descriptor. Those are closed once the reader has seen the transport disposed and ended.
        /// </summary>
        protected virtual void Close()
        {
            if (!(_stream is NetworkStream))
            {
                _reader.Join();
            }
            _stream.Close();
        }

        private void SignalFailed(Exception exception)
        {
            if (!_isDisposed)
            {
                _synchronizingObject.BeginInvoke(new Action<Exception>(RaiseFailed), new object[] { exception });
            }
        }

        private void Read()
        {
            byte[] buffer = new byte[4096];
            while (!_isDisposed)
            {
                int count;
                try
                {
                    if (_fileDescriptor >= 0 && !HasBytes())
                    {
                        continue;
                    }
                    count = _stream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    // A serial port's read waits no longer than its read timeout.
                    continue;
                }
                catch (Exception exception)
                {
                    SignalFailed(exception);
                    return;
                }
                if (count <= 0)
                {
                    SignalFailed(new EndOfStreamException("The device closed the link."));
                    return;
                }
                byte[] bytes = new byte[count];
                Array.Copy(buffer, bytes, count);
                if (!_isDisposed)
                {
                    _synchronizingObject.BeginInvoke(new Action<byte[]>(RaiseReceived), new object[] { bytes });
                }
            }
        }

        /// <summary>
        /// Whether the file has bytes to read, waiting a while for them: a file's read waits as long
        /// as they take.
        /// </summary>
        private bool HasBytes()
        {
            var descriptor = new PollDescriptor { FileDescriptor = _fileDescriptor, Events = PollIn };
            return Poll(ref descriptor, 1, ReadWaitMilliseconds) > 0;
        }

        private void RaiseReceived(byte[] bytes)
        {
            if (!_isDisposed)
            {
                Received?.Invoke(bytes);
            }
        }

        private void RaiseFailed(Exception exception)
        {
            if (!_isDisposed)
            {
                Failed?.Invoke(exception);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollDescriptor
        {
            public int FileDescriptor;
            public short Events;
            public short ReturnedEvents;
        }

        [DllImport("libc", EntryPoint = "poll")]
        private static extern int Poll(ref PollDescriptor descriptor, uint count, int timeoutMilliseconds);
    }
}
