/*
 * Handler type that IEventParameter.StatusChanged raises with an array of event structures.
 */
namespace Obtanix.DataAccess
{
    public delegate void EventStatusChangedDelegate(IStructure[] values);

}
