// Stand-in for a Servlink control device: its links. Each carries the requests to ServlinkDevice and
// its replies back, one frame each: 0xA5, the payload length (2 bytes, big-endian), the payload, and
// the sum of the payload bytes (1 byte). A frame whose sum does not match is dropped.
// ServlinkTcpServer listens on the loopback address only; ServlinkSerialLine serves one serial line
// (a pseudo-terminal, /dev/pts/N, is opened as a plain file).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Obtanix.Stubs
{
	public static class ServlinkLink
	{
		private const byte Start = 0xA5;

		/// <summary>
		/// Answers the requests that come on the stream until it ends or fails.
		/// </summary>
		public static void Serve(Stream stream, ServlinkDevice device)
		{
			try
			{
				while (true)
				{
					int first = stream.ReadByte();
					if (first < 0)
						return;
					if (first != Start)
						continue;
					var length = new byte[2];
					if (!ReadFully(stream, length))
						return;
					var payload = new byte[(length[0] << 8) | length[1]];
					var sum = new byte[1];
					if (!ReadFully(stream, payload) || !ReadFully(stream, sum))
						return;
					byte total = 0;
					foreach (byte b in payload)
						total += b;
					if (total != sum[0])
						continue;
					byte[] reply = device.Handle(payload);
					if (reply == null)
						continue;
					total = 0;
					foreach (byte b in reply)
						total += b;
					var frame = new List<byte> { Start, (byte)(reply.Length >> 8), (byte)reply.Length };
					frame.AddRange(reply);
					frame.Add(total);
					stream.Write(frame.ToArray(), 0, frame.Count);
					stream.Flush();
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = stream.Read(buffer, offset, buffer.Length - offset);
				if (read <= 0)
					return false;
				offset += read;
			}
			return true;
		}
	}

	public class ServlinkTcpServer
	{
		private readonly ServlinkDevice _device;
		private readonly List<TcpClient> _clients = new List<TcpClient>();
		private TcpListener _listener;

		public ServlinkTcpServer(ServlinkDevice device)
		{
			_device = device;
		}

		/// <summary>
		/// The port listened on; after Start(0) the one the system chose.
		/// </summary>
		public int Port { get; private set; }

		public void Start(int port)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			TcpListener listener = _listener;
			new Thread(() => AcceptClients(listener)) { IsBackground = true, Name = "ServlinkDevice accept" }.Start();
		}

		/// <summary>
		/// Stops listening and drops the clients, as a device that is switched off.
		/// </summary>
		public void Stop()
		{
			if (_listener == null)
				return;
			_listener.Stop();
			_listener = null;
			lock (_clients)
			{
				foreach (TcpClient client in _clients)
					client.Close();
				_clients.Clear();
			}
		}

		private void AcceptClients(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				catch (InvalidOperationException)
				{
					return;
				}
				lock (_clients)
					_clients.Add(client);
				new Thread(() =>
				{
					ServlinkLink.Serve(client.GetStream(), _device);
					client.Close();
					lock (_clients)
						_clients.Remove(client);
				}) { IsBackground = true, Name = "ServlinkDevice client" }.Start();
			}
		}
	}

	public class ServlinkSerialLine
	{
		private readonly Stream _stream;

		/// <summary>
		/// Opens the line; a serial port at the baud rate, a pseudo-terminal as it is.
		/// </summary>
		public ServlinkSerialLine(string path, int baudRate)
		{
			if (path.StartsWith("/dev/pts/", StringComparison.Ordinal))
			{
				_stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			}
			else
			{
				var port = new SerialPort(path, baudRate, Parity.None, 8, StopBits.One);
				port.Open();
				_stream = port.BaseStream;
			}
		}

		public void Start(ServlinkDevice device)
		{
			new Thread(() => ServlinkLink.Serve(_stream, device)) { IsBackground = true, Name = "ServlinkDevice serial" }.Start();
		}

		public void Close()
		{
			_stream.Close();
		}
	}
}
