/*
 * Keeps DeviceBinding entries, saves them, restores bindings for sessions, and removes them by
 * session or device network id.
 */
using System.Xml.Serialization;

namespace Obtanix.DataAccess
{
    public interface IBindingCache
    {
        void Add(DeviceBinding binding);
        void Save();

        bool RestoreBindings(ISession[] sessions);
        bool Remove(ISession session);
        bool Remove(string deviceNetworkId);
    }
}
