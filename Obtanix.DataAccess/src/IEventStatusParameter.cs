/*
 * Event status values are arrays of structures, delivered through EventStatusChangedDelegate. The
 * interface adds read and command authorization and a command sent with event ids.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public delegate void EventStatusChangedDelegate(IStructure[] values);

    public interface IEventStatusParameter : IEventParameter
    {
        /// <summary>
        /// new hides any inherited Descriptor with the event status type.
        /// </summary>
        new EventStatusDescriptor Descriptor { get; }

        bool IsReadAuthorized { get; }

        bool IsCommandAuthorized { get; }

        IStructure[] Value { get; }

        void Command(EventStatusDescriptor.CommandDescriptor command, int[] eventIds);
    }
}
