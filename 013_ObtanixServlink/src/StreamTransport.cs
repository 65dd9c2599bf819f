using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Obtanix.Servlink
{
    /// <summary>
    /// A link over a stream (a socket's or a serial line's): a background thread reads, and hands
    /// what arrives to the synchronizing object.
    /// </summary>
    internal class StreamTransport : ITransport
    {
        private readonly Stream _stream;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private volatile bool _isDisposed;

        public event Action<byte[]> Received;
        public event Action<Exception> Failed;

        public StreamTransport(Stream stream, ISynchronizeInvoke synchronizingObject, string name)
        {
            _stream = stream;
            _synchronizingObject = synchronizingObject;
            new Thread(Read) { IsBackground = true, Name = "Servlink " + name }.Start();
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

        protected virtual void Close()
        {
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
                    count = _stream.Read(buffer, 0, buffer.Length);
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
    }
}
