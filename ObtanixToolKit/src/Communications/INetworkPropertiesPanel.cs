/*
 * Contract for a panel that is given an INetwork through SetNetworkProperties and raises
 * PropertyChanged.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    public interface INetworkPropertiesPanel
    {
        event Action PropertyChanged;

        void SetNetworkProperties(INetwork network);
    }
}
