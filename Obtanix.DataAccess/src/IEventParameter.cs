/*
 * Contract for an event parameter that extracts attribute values from structures, raises
 * StatusChanged, and joins or leaves a polling group on behalf of a user object.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IEventParameter : IUpdateValue
    {
        TextValue ExtractAttributeValue(IStructure structure, IEventAttributeDescriptor attribute);

        event EventStatusChangedDelegate StatusChanged;

        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);

        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);
    }
}
