using System;
using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// A channel of a CAN adapter (the network of the channel's name) with XCP devices on its bus.
    /// </summary>
    public class CanNetwork : Network
    {
        private readonly string _adapterName;
        private readonly BaudRateMode _baudRate;
        private INetworkConfiguration _configuration;

        internal CanNetwork(string adapterName, CanBaudRate baudRate, IServiceProvider serviceProvider) : base(serviceProvider)
        {
            _adapterName = adapterName;

            if (!Enum.IsDefined(typeof(CanBaudRate), baudRate))
            {
                throw new ArgumentException("Baud rate is invalid.");
            }

            // Each CanBaudRate name is a BaudRateMode name.
            _baudRate = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), baudRate.ToString());
        }

        /// <summary>
        /// A session with the XCP device that takes its commands on commandId and answers on
        /// responseId (identifiers past 0x7FF are extended, 29 bits).
        /// </summary>
        public Session CreateXcpSession(uint commandId, uint responseId, string sidPath)
        {
            _configuration = new XcpCanConfig(_baudRate, Identifier(commandId), Identifier(responseId));

            return CreateSession(string.Empty, sidPath, _adapterName, null);
        }

        protected override void ConfigureNetwork(INetwork network)
        {
            _configuration.ConfigureNetwork(network);
        }

        private static CanIdentifier Identifier(uint value)
        {
            return new CanIdentifier(value, value > CanIdentifier.MaximumStandard);
        }
    }
}
