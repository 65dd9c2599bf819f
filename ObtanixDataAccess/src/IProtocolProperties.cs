/*
 * Protocol settings reporting validity and whether multiple connections and application loading
 * are supported, and raising PropertyChanged.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface IProtocolProperties
    {
        bool AreValid { get; }
        bool SupportsMultipleConnections { get; }
        bool SupportsLoadingApplication { get; }
        event Action PropertyChanged;
    }
}
