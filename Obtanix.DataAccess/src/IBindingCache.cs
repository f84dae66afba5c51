/*
 * Contract for adding device bindings, saving them, restoring them for a set of sessions, and
 * removing them by session or by device network id.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.DataAccess
{
    public interface IBindingCache
    {
        void Add(DeviceBinding binding);

        void Save();

        Boolean RestoreBindings(ISession[] sessions);

        Boolean Remove(ISession session);

        bool Remove(string deviceNetworkId);
    }
}
