// Stand-in for an XCP control device: the XCP-on-TCP side of it. It listens on the loopback address
// only and frames each packet with the standard header, a 2-byte little-endian LEN and a 2-byte
// little-endian CTR (counting the packets sent on the connection), leaving the packets to XcpDevice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Obtanix.Stubs
{
	public class XcpTcpServer
	{
		private readonly XcpDevice _device;
		private readonly List<TcpClient> _clients = new List<TcpClient>();
		private TcpListener _listener;

		public XcpTcpServer(XcpDevice device)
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
			new Thread(AcceptClients) { IsBackground = true, Name = "XcpDevice accept" }.Start();
		}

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

		private void AcceptClients()
		{
			TcpListener listener = _listener;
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
					// Stopped (a disposed or no longer listening listener).
					return;
				}
				lock (_clients)
					_clients.Add(client);
				new Thread(() => Serve(client)) { IsBackground = true, Name = "XcpDevice client" }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				var header = new byte[4];
				ushort counter = 0;
				while (ReadFully(stream, header))
				{
					var packet = new byte[header[0] | (header[1] << 8)];
					if (!ReadFully(stream, packet))
						break;
					foreach (byte[] reply in _device.HandlePacket(packet))
					{
						var frame = new byte[4 + reply.Length];
						frame[0] = (byte)reply.Length;
						frame[1] = (byte)(reply.Length >> 8);
						frame[2] = (byte)counter;
						frame[3] = (byte)(counter >> 8);
						counter++;
						Buffer.BlockCopy(reply, 0, frame, 4, reply.Length);
						stream.Write(frame, 0, frame.Length);
					}
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			finally
			{
				client.Close();
				lock (_clients)
					_clients.Remove(client);
			}
		}

		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = stream.Read(buffer, offset, buffer.Length - offset);
				if (read == 0)
					return false;
				offset += read;
			}
			return true;
		}
	}
}
