/*
 * Tracks changes to watched parameters and items, raises StatusChanged, and returns changed group
 * ids through GetChangedNVGroupIds.
 */
namespace Obtanix.DataAccess
{
    public interface IChangeStatus
    {
        void ListenForChanges(IParameter parameter);
        bool HasChanges { get; }
        void ItemChanged(object item);
        void Reset();
        event ChangeStatusEventHandler StatusChanged;
        uint[] GetChangedNVGroupIds();
    }
}
