/*
 * Disposable factory contract that supplies a parameter builder, tests protocol properties for
 * compatibility and creates update groups with a callback.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IApplicationProtocolFactory : IDisposable
    {
        IParameterBuilder ParameterBuilder { get; }

        bool IsCompatible(IProtocolProperties protocolProperties);

        IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated);
    }
}
