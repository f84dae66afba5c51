using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A table that gives an output from one or two inputs: an array of index values for each
    /// input, and the array of outputs.
    /// </summary>
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor
    {
        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
        public ParameterDescriptor[] IndexArrayDescriptors { get; set; } = new ParameterDescriptor[0];
        public ParameterDescriptor OutputArrayDescriptor { get; set; }

        /// <summary>The parameters whose values the table is looked up with, one for each index.</summary>
        public ParameterName[] InputParameterNames { get; set; } = new ParameterName[0];

        public int IndexCount => IndexArrayDescriptors.Length;

        /// <summary>The index arrays, then the output array.</summary>
        public IEnumerable<ParameterDescriptor> LookupTableArrayDescriptors => IndexArrayDescriptors.Concat(new[] { OutputArrayDescriptor });
    }

    /// <summary>A group of parameters that the device reads and writes together.</summary>
    [Serializable]
    public class GroupDescriptor
    {
        public ParameterName Name { get; set; }
        public List<ParameterName> ParameterNames { get; set; } = new List<ParameterName>();
    }
}
