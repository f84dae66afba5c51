using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>A logic manager: a configurable logic function of the device, held as one setting.</summary>
    [Serializable]
    public class LogicManagerDescriptor : IParameterDescriptor
    {
        public ParameterName Name { get; set; }
        public bool IsHidden { get; set; }
    }
}
