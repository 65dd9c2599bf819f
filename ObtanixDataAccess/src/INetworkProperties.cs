/*
 * Network settings that report validity and raise PropertyChanged.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface INetworkProperties
    {
        bool AreValid { get; }
        event Action PropertyChanged;
    }
}
