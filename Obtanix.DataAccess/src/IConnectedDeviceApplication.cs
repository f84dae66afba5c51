/*
 * Contract for checking whether a parameter name exists and for getting that parameter as a basic
 * parameter.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IConnectedDeviceApplication
    {
        bool ContainsParameter(ParameterName parameterName);
        IBasicParameter Parameter(ParameterName parameterName);
    }
}
