/*
 * Handler type taking only the sender; IChangeStatus.StatusChanged and IParameterDocument.Changed
 * use it.
 */
namespace Obtanix.DataAccess
{
    public delegate void ChangeStatusEventHandler(object        sender);
}
