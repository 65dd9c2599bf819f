/*
 * Loads and saves INetworkProperties by network name, taking default properties for the load, and
 * returns the last used network name.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface INetworkPropertiesStore
    {
        INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties);
        void SaveNetworkProperties(string networkName, INetworkProperties properties);
        string GetLastUsedNetworkName();
        event Action NetworkPropertiesChanged;
    }
}
