// Stand-in for a CAN bus (wiring between hardware nodes, not part of the product). It runs in the
// process: a frame one node sends reaches at once, on the sender's thread, every other node that
// is on the bus at the same bit rate. A frame that no such node takes is not acknowledged, which
// the sender learns as a CAN controller does.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obtanix.Stubs
{
	public class VirtualCanBus
	{
		public const int MaximumDataLength = 8;
		private readonly List<Node> _nodes = new List<Node>();

		public class Frame
		{
			public Frame(uint identifier, bool isExtended, byte[] data)
			{
				Identifier = identifier;
				IsExtended = isExtended;
				Data = data;
			}

			public uint Identifier { get; private set; }
			public bool IsExtended { get; private set; }
			public byte[] Data { get; private set; }
		}

		/// <summary>
		/// A device or adapter channel attached to the bus.
		/// </summary>
		public abstract class Node
		{
			private readonly VirtualCanBus _bus;

			protected Node(VirtualCanBus bus)
			{
				_bus = bus;
			}

			/// <summary>
			/// Bits per second.
			/// </summary>
			public int BitRate { get; set; }

			public void GoOn()
			{
				lock (_bus._nodes)
				{
					if (!_bus._nodes.Contains(this))
						_bus._nodes.Add(this);
				}
			}

			public void GoOff()
			{
				lock (_bus._nodes)
					_bus._nodes.Remove(this);
			}

			public bool IsOn
			{
				get
				{
					lock (_bus._nodes)
						return _bus._nodes.Contains(this);
				}
			}

			/// <summary>
			/// False when no other node acknowledged the frame.
			/// </summary>
			public bool Send(Frame frame)
			{
				if (frame.Data.Length > MaximumDataLength)
					throw new IOException("A CAN frame carries at most " + MaximumDataLength + " bytes.");
				List<Node> receivers;
				lock (_bus._nodes)
				{
					if (!_bus._nodes.Contains(this))
						throw new IOException("The node is off the bus.");
					receivers = _bus._nodes.Where(node => node != this && node.BitRate == BitRate).ToList();
				}
				foreach (Node node in receivers)
					node.Receive(frame);
				return receivers.Count > 0;
			}

			protected abstract void Receive(Frame frame);
		}
	}
}
