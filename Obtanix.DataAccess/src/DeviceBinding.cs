/*
 * Ties a session to an optional designed-device map. Two bindings are equal when their network ids
 * match and both maps are null, or the maps' ToString texts match. Different map objects with the
 * same text therefore count as equal, and the hash is built from the same text to agree with that.
 */
namespace Obtanix.DataAccess
{
    public sealed class DeviceBinding
    {
        private readonly ISession _session;
        /// <summary>
        /// This field is writable, and both Equals and GetHashCode depend on it, so changing it
        /// while the binding sits in a hashed collection makes it unreachable there.
        /// </summary>
        private ToolDeviceToSidSpecificationsMap _toolDeviceToSpecificationsMap;

        public DeviceBinding(ISession session, ToolDeviceToSidSpecificationsMap designedDevice)
        {
            _session = session;
            _toolDeviceToSpecificationsMap = designedDevice;
        }

        public ISession Session => _session;

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSpecificationsMap
        {
            get => _toolDeviceToSpecificationsMap;
            set => _toolDeviceToSpecificationsMap = value;
        }

        public override string ToString()
        {
            return _session.DeviceNetworkId + " -> " + _toolDeviceToSpecificationsMap;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeviceBinding otherBinding)) return false;
            if (!_session.DeviceNetworkId.Equals(otherBinding._session.DeviceNetworkId)) return false;
            // Exactly one side null means unequal; both null means equal, because the network ids
            // already matched.
            if ((_toolDeviceToSpecificationsMap == null && otherBinding._toolDeviceToSpecificationsMap != null) ||
                (_toolDeviceToSpecificationsMap != null && otherBinding._toolDeviceToSpecificationsMap == null)) return false;
            if (_toolDeviceToSpecificationsMap == null && otherBinding._toolDeviceToSpecificationsMap == null) return true;

            return _toolDeviceToSpecificationsMap.ToString().Equals(otherBinding._toolDeviceToSpecificationsMap.ToString());
        }

        public override int GetHashCode()
        {
            // The hash is built from "networkId -> map", the same parts Equals compares, so equal
            // bindings give the same hash; a null map yields "networkId -> ".
            return ToString().GetHashCode();
        }
    }
}
