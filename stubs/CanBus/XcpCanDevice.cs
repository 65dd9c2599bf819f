// Stand-in for an XCP control device on a CAN bus (a host the product talks to, not part of the
// product): the XCP-on-CAN side of XcpDevice. Each frame on the command identifier is one request
// packet; each reply packet goes out in one frame on the response identifier. The device must be
// made with MAX_CTO 8, the data of one frame.
namespace Obtanix.Stubs
{
	public class XcpCanDevice : VirtualCanBus.Node
	{
		private readonly XcpDevice _device;
		private readonly uint _commandId;
		private readonly uint _responseId;
		private readonly bool _isExtended;

		public XcpCanDevice(VirtualCanBus bus, XcpDevice device, int bitRate, uint commandId, uint responseId, bool isExtended)
			: base(bus)
		{
			_device = device;
			_commandId = commandId;
			_responseId = responseId;
			_isExtended = isExtended;
			BitRate = bitRate;
		}

		protected override void Receive(VirtualCanBus.Frame frame)
		{
			if (frame.Identifier != _commandId || frame.IsExtended != _isExtended)
				return;
			foreach (byte[] reply in _device.HandlePacket(frame.Data))
				Send(new VirtualCanBus.Frame(_responseId, _isExtended, reply));
		}
	}
}
