using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>What every parameter of a SID has: its name, and whether users see it.</summary>
    public interface IParameterDescriptor
    {
        ParameterName Name { get; }
        bool IsHidden { get; }
    }
}
