/*
 * Declares a callback that receives a renamed device and its previous name.
 */
namespace Obtanix.DataAccess
{
    public delegate void ToolDeviceRenamedEventHandler( DesignedDeviceApplication toolDevice, string oldName );
}
