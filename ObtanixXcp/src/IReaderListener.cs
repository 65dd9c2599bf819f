/*
 * Callback contract for handing over received response, error, event and service-request packets
 * with their payload streams, plus free-text diagnostic messages.
 */
using Obtanix.Utility;

namespace Obtanix.Xcp
{
   internal interface IReaderListener
    {
       void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData);
       void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation);
       void AcceptEventPacket(EventCode eventCode, DataStream eventData);
       void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData);
       void DiagnosticEventOccurred(string message);
   }
}
