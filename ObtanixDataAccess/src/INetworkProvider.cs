/*
 * Exposes the current INetwork and raises NetworkChanged with an INetwork.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface INetworkProvider
    {
        event Action<INetwork> NetworkChanged;
        INetwork Network { get; }
    }
}
