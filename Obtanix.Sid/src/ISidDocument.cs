using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess.Parameters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A device's SID: the description of its application and all its parameters. Each table maps
    /// a ParameterName to its descriptor.
    /// </summary>
    public interface ISidDocument
    {
        /// <summary>The SID's specification, which names its version.</summary>
        string Specification { get; }
        string ApplicationDescription { get; }

        /// <summary>Basic parameters: ParameterDescriptor.</summary>
        Hashtable ParameterDescriptors { get; }
        /// <summary>Array parameters: ParameterDescriptor whose data type is an IArrayDescriptor.</summary>
        Hashtable ArrayDescriptors { get; }
        Hashtable LookupTableDescriptors { get; }
        Hashtable LogicManagerDescriptors { get; }
        /// <summary>IFunctionDescriptor.</summary>
        Hashtable FunctionDescriptors { get; }
        Hashtable EventStatusDescriptors { get; }
        Hashtable BitVectorEventDescriptors { get; }
        Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; }

        /// <summary>The parameters that make up the device's settings.</summary>
        IList<IParameterDescriptor> Settings { get; }
        bool SupportsGroups { get; }

        NonVolatileProtocolType NonVolatileProtocol { get; }
        /// <summary>The groups that Save Values saves, in order.</summary>
        uint[] NonVolatileGroupIds { get; }
        FunctionCommandDescriptor SaveValuesCommand { get; }
        FunctionCommandDescriptor LockIOCommand { get; }

        SecurityDescriptor SecurityDescriptor { get; }
        bool SupportsServlinkSecurity { get; }
        bool SupportsXcpSecurity { get; }
    }
}
