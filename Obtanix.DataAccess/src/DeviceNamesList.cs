/*
 * A List of DeviceName whose two-argument Add and whose Remove also raise events; inherited List
 * members such as the one-argument Add raise nothing. The events are not serialized. GetName finds
 * entries by default text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceNamesList : List<DeviceName>
    {
        [field: NonSerialized] public event DeviceNameAddedDelegate DeviceNameAdded;
        [field: NonSerialized] public event Action<DeviceName> DeviceNameRemoved;

        public delegate void DeviceNameAddedDelegate(DeviceName deviceName, ISidDocument sidDocument);

        public void Add(DeviceName deviceName, ISidDocument sidDocument)
        {
            Add(deviceName);
            DeviceNameAdded?.Invoke(deviceName, sidDocument);
        }

        public void Remove(DeviceName deviceName)
        {
            // The event fires even when the name was not in the list, because the base result is
            // not checked.
            base.Remove(deviceName);
            DeviceNameRemoved?.Invoke(deviceName);
        }

        /// <summary>
        /// Returns the first entry whose default text equals the argument exactly, or null.
        /// </summary>
        public DeviceName GetName(string deviceName)
        {
            foreach (var name in this)
                if (name.Matches(deviceName)) return name;
            return null;
        }
    }
}
