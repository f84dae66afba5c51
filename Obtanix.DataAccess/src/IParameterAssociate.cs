/*
 * Binds a device associate to one parameter, identified by a name that can be read and reassigned.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IParameterAssociate : IDeviceAssociate
    {
        ParameterName ParameterName { get; set; }
    }
}
