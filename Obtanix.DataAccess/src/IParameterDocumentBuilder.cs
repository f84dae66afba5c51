/*
 * Builds a parameter document for a session from a ToolDeviceToSidSpecificationsMap.
 */
namespace Obtanix.DataAccess
{
    public interface IParameterDocumentBuilder
    {
        IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap);
    }
}
