/*
 * Holds a SID in memory as keyed tables of descriptors plus a Settings list; the Add overloads
 * route each descriptor to its table by kind and, for settings, also append it to Settings. Each
 * table is keyed by the descriptor's Name, so adding a second descriptor with an equal name
 * replaces the first in its table. Settings is a plain list, so a repeated Add appends a second
 * entry there.
 */
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess.Parameters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A SID held in memory. Whoever reads a device's description fills it: the tables through
    /// their Add methods and the rest through its properties.
    /// </summary>
    public class SidDocument : ISidDocument
    {
        public SidDocument(string specification, string applicationDescription)
        {
            Specification = specification;
            ApplicationDescription = applicationDescription;
        }

        public string Specification { get; }
        public string ApplicationDescription { get; }

        public Hashtable ParameterDescriptors { get; } = new Hashtable();
        public Hashtable ArrayDescriptors { get; } = new Hashtable();
        public Hashtable LookupTableDescriptors { get; } = new Hashtable();
        public Hashtable LogicManagerDescriptors { get; } = new Hashtable();
        public Hashtable FunctionDescriptors { get; } = new Hashtable();
        public Hashtable EventStatusDescriptors { get; } = new Hashtable();
        public Hashtable BitVectorEventDescriptors { get; } = new Hashtable();
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; } = new Dictionary<ParameterName, StructureParameterDescriptor>();

        public IList<IParameterDescriptor> Settings { get; } = new List<IParameterDescriptor>();
        public bool SupportsGroups { get; set; }

        public NonVolatileProtocolType NonVolatileProtocol { get; set; }
        /// <summary>
        /// Empty by default, so callers can enumerate it without a null check when no groups are
        /// set.
        /// </summary>
        public uint[] NonVolatileGroupIds { get; set; } = new uint[0];
        public FunctionCommandDescriptor SaveValuesCommand { get; set; }
        public FunctionCommandDescriptor LockIOCommand { get; set; }

        public SecurityDescriptor SecurityDescriptor { get; set; }
        public bool SupportsServlinkSecurity { get; set; }
        public bool SupportsXcpSecurity { get; set; }

        /// <summary>Adds a basic or array parameter to its table, and to the settings when it is one.</summary>
        public void Add(ParameterDescriptor descriptor)
        {
            (descriptor.DataTypeDescriptor is IArrayDescriptor ? ArrayDescriptors : ParameterDescriptors)[descriptor.Name] = descriptor;
            // The descriptor went to ArrayDescriptors when its data type is an IArrayDescriptor
            // and to ParameterDescriptors otherwise; it joins Settings only when flagged
            // IsSetting.
            if (descriptor.IsSetting)
            {
                Settings.Add(descriptor);
            }
        }

        /// <summary>Adds a lookup table, which is a setting, with its index and output arrays.</summary>
        public void Add(LookupTableDescriptor descriptor)
        {
            LookupTableDescriptors[descriptor.Name] = descriptor;
            // The index arrays and the output array are also stored as array parameters, so each
            // can be found by its own name in ArrayDescriptors.
            foreach (var array in descriptor.LookupTableArrayDescriptors)
            {
                ArrayDescriptors[array.Name] = array;
            }
            // The table itself, not its arrays, is what Settings gets.
            Settings.Add(descriptor);
        }

        /// <summary>Adds a logic manager, which is a setting.</summary>
        public void Add(LogicManagerDescriptor descriptor)
        {
            LogicManagerDescriptors[descriptor.Name] = descriptor;
            Settings.Add(descriptor);
        }

        public void Add(IFunctionDescriptor descriptor)
        {
            // Functions, event statuses, bit vectors and structure parameters are stored by name
            // only and are not added to Settings here.
            FunctionDescriptors[descriptor.Name] = descriptor;
        }

        public void Add(EventStatusDescriptor descriptor)
        {
            EventStatusDescriptors[descriptor.Name] = descriptor;
        }

        public void Add(BitVectorDescriptor descriptor)
        {
            BitVectorEventDescriptors[descriptor.Name] = descriptor;
        }

        public void Add(StructureParameterDescriptor descriptor)
        {
            StructureParameterDescriptors[descriptor.Name] = descriptor;
        }
    }
}
