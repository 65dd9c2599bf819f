/*
 * Creates an IParameterDocument for a session and a ToolDeviceToSidSpecificationsMap.
 */
namespace Obtanix.DataAccess
{
    public interface IParameterDocumentBuilder
    {
        IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap);
    }
}
