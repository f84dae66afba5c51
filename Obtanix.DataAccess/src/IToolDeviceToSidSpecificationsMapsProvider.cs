/*
 * Gives the full set of tool device to SID specification maps and looks up the single map for a
 * device name.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IToolDeviceToSidSpecificationsMapsProvider
    {
        ToolDeviceToSidSpecificationsMaps ToolDeviceToSidSpecificationsMaps { get; }
        ToolDeviceToSidSpecificationsMap GetToolDeviceToSidSpecificationsMap(DeviceName deviceName);
    }
}
