using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// Supports configuring a network prior to opening
    /// </summary>
    public interface INetworkConfiguration
    {
        /// <summary>
        /// Configure the specified network 
        /// </summary>
        void ConfigureNetwork(INetwork network);
    }
}
