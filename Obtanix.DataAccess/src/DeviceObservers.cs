/*
 * Snapshot of a Device's event delegates, pushed by SuspendObservers and read back by
 * RestoreObservers.
 */
using System;

namespace Obtanix.DataAccess
{
    public class DeviceObservers
    {
        public Action<Device> SecurityLevelChanged;
        public Action<Device> SecurityReLogInFailed;
        public Action<Device> SecurityReLoginSucceeded;
        public Action<Device> RequestForCredentials;
        public Action<Device> Disposed;

    }
}
