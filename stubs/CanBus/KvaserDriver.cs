// Stand-in for the Kvaser CAN driver (the adapter maker's library, outside the product): the calls
// of Obtanix.Can.Kvaser.IKvaserDriver over a VirtualCanBus. Each channel number is one adapter
// channel; each handle opened on it is a node of its own on the bus, with its own queue of received
// frames. A frame written that no node acknowledges comes back to the writer's queue as an error
// frame.
//
// Notification: the driver posts the window given to SetNotify the message 0x43E2 for each frame
// queued (WParam the handle, LParam the event code), to be handled on the window's thread. Mono's
// Windows Forms has no Win32 PostMessage, so the stand-in posts through the window's control
// instead: Control.BeginInvoke puts a call on the control's thread, which builds the Message and
// hands it to the control's WindowTarget, the path by which Windows Forms gives a window message to
// the control's WndProc.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Obtanix.Can.Kvaser;

namespace Obtanix.Stubs
{
	public class KvaserDriver : IKvaserDriver
	{
		private readonly VirtualCanBus _bus;
		private readonly int _channelCount;
		private readonly Dictionary<int, Channel> _handles = new Dictionary<int, Channel>();
		private int _nextHandle;

		public KvaserDriver(VirtualCanBus bus, int channelCount)
		{
			_bus = bus;
			_channelCount = channelCount;
		}

		public int ChannelCount
		{
			get { return _channelCount; }
		}

		public string GetChannelName(int channel)
		{
			CheckChannel(channel);
			return "Virtual CAN " + (channel + 1);
		}

		public int OpenChannel(int channel)
		{
			CheckChannel(channel);
			lock (_handles)
			{
				int handle = _nextHandle++;
				_handles.Add(handle, new Channel(_bus, handle));
				return handle;
			}
		}

		public void SetBusParameters(int handle, int bitRate)
		{
			if (bitRate <= 0)
				throw new IOException("Invalid bit rate " + bitRate + ".");
			Get(handle).BitRate = bitRate;
		}

		public void SetNotify(int handle, IntPtr window, KvaserNotifyEvents events)
		{
			Channel channel = Get(handle);
			channel.Window = window;
			channel.Events = events;
		}

		public void BusOn(int handle)
		{
			Get(handle).GoOn();
		}

		public void BusOff(int handle)
		{
			Channel channel = Get(handle);
			channel.GoOff();
			channel.Clear();
		}

		public void Write(int handle, uint identifier, byte[] data, KvaserMessageFlags flags)
		{
			Channel channel = Get(handle);
			if (!channel.IsOn)
				throw new IOException("The channel is off the bus.");
			if (!channel.Send(new VirtualCanBus.Frame(identifier, (flags & KvaserMessageFlags.Extended) != 0, data)))
				channel.Queue(null);
		}

		public bool Read(int handle, out uint identifier, out byte[] data, out KvaserMessageFlags flags)
		{
			return Get(handle).Dequeue(out identifier, out data, out flags);
		}

		public void Close(int handle)
		{
			BusOff(handle);
			lock (_handles)
				_handles.Remove(handle);
		}

		private void CheckChannel(int channel)
		{
			if (channel < 0 || channel >= _channelCount)
				throw new IOException("No channel " + channel + ".");
		}

		private Channel Get(int handle)
		{
			lock (_handles)
			{
				Channel channel;
				if (!_handles.TryGetValue(handle, out channel))
					throw new IOException("Invalid handle " + handle + ".");
				return channel;
			}
		}

		private class Channel : VirtualCanBus.Node
		{
			private readonly int _handle;
			// A null frame is an error frame.
			private readonly ConcurrentQueue<VirtualCanBus.Frame> _frames = new ConcurrentQueue<VirtualCanBus.Frame>();

			public Channel(VirtualCanBus bus, int handle) : base(bus)
			{
				_handle = handle;
			}

			public IntPtr Window { get; set; }

			public KvaserNotifyEvents Events { get; set; }

			public void Queue(VirtualCanBus.Frame frame)
			{
				_frames.Enqueue(frame);
				KvaserNotifyEvents notifyEvent = frame == null ? KvaserNotifyEvents.Error : KvaserNotifyEvents.Receive;
				if ((Events & notifyEvent) != 0)
					Notify(frame == null ? KvaserNotification.NotifyErrorEvent : KvaserNotification.NotifyReceiveEvent);
			}

			public bool Dequeue(out uint identifier, out byte[] data, out KvaserMessageFlags flags)
			{
				VirtualCanBus.Frame frame = null;
				identifier = 0;
				data = null;
				flags = 0;
				if (!_frames.TryDequeue(out frame))
					return false;
				if (frame == null)
				{
					flags = KvaserMessageFlags.ErrorFrame;
					data = new byte[0];
					return true;
				}
				identifier = frame.Identifier;
				data = frame.Data;
				flags = frame.IsExtended ? KvaserMessageFlags.Extended : KvaserMessageFlags.Standard;
				return true;
			}

			public void Clear()
			{
				VirtualCanBus.Frame frame;
				while (_frames.TryDequeue(out frame))
				{
				}
			}

			protected override void Receive(VirtualCanBus.Frame frame)
			{
				Queue(frame);
			}

			private void Notify(int eventCode)
			{
				IntPtr window = Window;
				Control control = Control.FromHandle(window);
				if (control == null)
					return;
				try
				{
					control.BeginInvoke(new Action(() =>
					{
						Message message = Message.Create(window, KvaserNotification.NotifyMessage, (IntPtr)_handle, (IntPtr)eventCode);
						control.WindowTarget.OnMessage(ref message);
					}));
				}
				catch (InvalidOperationException)
				{
					// The window is gone.
				}
			}
		}
	}
}
