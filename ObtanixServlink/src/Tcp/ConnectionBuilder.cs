/*
 * Build connects a TCP socket asynchronously and finishes on the synchronizing object, wrapping
 * the connected socket in a StreamTransport and a Connection for built, or passing the error to
 * failed. Only one attempt is current at a time: _socket holds its socket, and Abort, which Build
 * also calls, closes it. A late callback of a replaced attempt then finds a different socket and
 * returns.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// Opens a TCP connection to a Servlink device.
    /// </summary>
    public class ConnectionBuilder : IConnectionBuilder
    {
        /// <summary>
        /// The port of a device known by its host name only.
        /// </summary>
        public const int DefaultPort = 666;

        private readonly string _host;
        private readonly int _port;
        private Socket _socket;

        /// <summary>
        /// A device at the default port, known by its host name.
        /// </summary>
        public ConnectionBuilder(string host, ISynchronizeInvoke synchronizingObject)
            : this(host, DefaultPort, synchronizingObject)
        {
            // Replaces the identifier set by the chained constructor, so a device known by host
            // name alone is named without the port.
            Identifier = host;
        }

        public ConnectionBuilder(string host, int port, ISynchronizeInvoke synchronizingObject)
        {
            _host = host;
            _port = port;
            SynchronizingObject = synchronizingObject;
            Identifier = host + ":" + port;
        }

        public string Identifier { get; private set; }

        public ISynchronizeInvoke SynchronizingObject { get; private set; }

        public void Build(Action<Connection> built, Action<Exception> failed)
        {
            Abort();
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.NoDelay = true;
            _socket = socket;
            try
            {
                socket.BeginConnect(_host, _port, result => SynchronizingObject.BeginInvoke(new Action(() => Connected(socket, result, built, failed)), null), null);
            }
            catch (Exception exception) when (exception is SocketException || exception is ArgumentException)
            {
                _socket = null;
                socket.Close();
                // failed still goes through the synchronizing object, so callers get it on the
                // same thread as a failure reported from Connected.
                SynchronizingObject.BeginInvoke(failed, new object[] { exception });
            }
        }

        public void Abort()
        {
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }
        }

        private void Connected(Socket socket, IAsyncResult result, Action<Connection> built, Action<Exception> failed)
        {
            if (_socket != socket)
            {
                return;
            }
            // Cleared before EndConnect so that a later Abort does not close a socket the new
            // connection now owns.
            _socket = null;
            try
            {
                socket.EndConnect(result);
            }
            catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
            {
                socket.Close();
                failed(exception);
                return;
            }
            // The NetworkStream owns the socket (second argument true), so closing the stream also
            // closes the socket.
            built(new Connection(new StreamTransport(new NetworkStream(socket, true), SynchronizingObject, Identifier), SynchronizingObject));
        }
    }
}
