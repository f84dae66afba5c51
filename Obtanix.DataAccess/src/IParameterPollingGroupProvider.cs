/*
 * Gives out polling groups by update priority, can be cleared, and is disposable.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IParameterPollingGroupProvider: System.IDisposable
    {
        IParameterPollingGroup GetParameterPollingGroup(Priority updatePriority);
        void Clear();
    }
}
