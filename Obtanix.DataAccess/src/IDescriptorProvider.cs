/*
 * Contract that maps a tool parameter name to a descriptor of each kind. ArrayDescriptor returns a
 * ParameterDescriptor, the same type that ParameterDescriptor returns.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IDescriptorProvider
    {
        IParameterDescriptor Descriptor(ToolParameterName toolParameterName);
        ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName);
        LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName);
        ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName);
        EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName);
        IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName);
        LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName);
    }
}
