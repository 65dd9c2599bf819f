using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// A client's hold on the shared serial host: the serial ports it offers and the lines opened
    /// through it. Closing the client closes its lines.
    /// </summary>
    public class SharedSerialClient
    {
        private readonly SharedSerialHost _host;
        private readonly List<SerialTransport> _lines = new List<SerialTransport>();
        private bool _isClosed;

        internal SharedSerialClient(SharedSerialHost host, ISynchronizeInvoke synchronizingObject)
        {
            _host = host;
            SynchronizingObject = synchronizingObject;
        }

        /// <summary>
        /// Where the client's lines and networks report.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject { get; private set; }

        public string[] PortNames => SerialPort.GetPortNames();

        public void Close()
        {
            if (_isClosed)
            {
                return;
            }
            _isClosed = true;
            foreach (SerialTransport line in _lines.ToArray())
            {
                line.Dispose();
            }
            _host.Detach();
        }

        internal ITransport Open(string portName, int baudRate)
        {
            if (_isClosed)
            {
                throw new ObjectDisposedException("SharedSerialClient");
            }
            var line = new SerialTransport(_host, _host.Open(portName, baudRate), SynchronizingObject, portName);
            _lines.Add(line);
            line.Closed += () => _lines.Remove(line);
            return line;
        }

        /// <summary>
        /// A serial line: written to and closed by the host.
        /// </summary>
        private class SerialTransport : StreamTransport
        {
            private readonly SharedSerialHost _host;

            public event Action Closed;

            public SerialTransport(SharedSerialHost host, Stream stream, ISynchronizeInvoke synchronizingObject, string portName)
                : base(stream, synchronizingObject, portName)
            {
                _host = host;
            }

            protected override void Write(byte[] bytes)
            {
                _host.Post(state => base.Write(bytes));
            }

            protected override void Close()
            {
                _host.Post(state => base.Close());
                Closed?.Invoke();
            }
        }
    }
}
