/*
 * Contract that tracks changes on parameters it listens to, reports whether any exist, can be
 * reset, and lists the changed NV group ids.
 */
using System;

namespace Obtanix.DataAccess
{
    public interface IChangeStatus
    {
        void ListenForChanges(IParameter parameter);

        void StopListeningForChanges(IParameter parameter);

        bool HasChanges { get; }

        void ItemChanged(object item);

        void Reset();

        event ChangeStatusEventHandler StatusChanged;

        uint[] GetChangedNVGroupIds();
    }

    public delegate void ChangeStatusEventHandler(Object sender);
}
