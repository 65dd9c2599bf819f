using System;
using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
   /// <summary>
   /// ConfigureNetwork for XcpCan usage.
   /// </summary>
   internal class XcpCanConfig : INetworkConfiguration
   {
      /// <summary>
      /// Creates an XcpCanConfig
      /// </summary>
      /// <param name="baudRate">The baud rate use for XCP communication.</param>
      /// <param name="commandId">The command identifier used for XCP communication.</param>
      /// <param name="responseId">The response identifier used for XCP communication.</param>
      public XcpCanConfig(BaudRateMode baudRate, CanIdentifier commandId, 
                          CanIdentifier responseId)
      {
         // A cast integer outside the enum values would otherwise only show up when the network is
         // configured.
         if (!Enum.IsDefined(typeof(BaudRateMode), baudRate))
            throw new Exception("Baud rate is invalid");

         _baudRate = baudRate;
         _commandId = commandId;
         _responseId = responseId;
      }

      /// <summary>
      /// Configures CAN network.
      /// </summary>
      public void ConfigureNetwork(INetwork network)
      {
         
         // The cast requires a CAN network; any other network type throws an InvalidCastException
         // here.
         Obtanix.Can.CanNetwork.NetworkProperties properties = (Obtanix.Can.CanNetwork.NetworkProperties)network.Properties;
         properties.BaudRate = _baudRate;

         XcpProtocolProperties protocol = new XcpProtocolProperties();
         // Sets a single command/response identifier pair as the last connected device, labelled
         // with the command identifier's text.
         protocol.LastConnectedDeviceIdentifiers =
         new XcpProtocolProperties.DeviceIdentifier[]
            {
                new XcpProtocolProperties.DeviceIdentifier(
                    _commandId, 
                    _responseId,
                    _commandId.ToString()
                )
            };

         // The protocol is assigned last, after its device identifiers are filled in.
         properties.CurrentProtocol = protocol; 
      }

      private BaudRateMode _baudRate;
      private CanIdentifier _commandId;
      private CanIdentifier _responseId;
   }
}
