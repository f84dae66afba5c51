namespace Obtanix.DataAccess
{
    /// <summary>
    /// This class is the key data format for passing SID sepcification credentials i.e. passwords
    /// </summary>
    public class DeviceIdAndSidSpecification
    {
        public readonly string DeviceId;
        public readonly string SidSpecification;
        /// <summary>
        /// Both fields must be non-null, or Equals and hashing throw.
        /// </summary>
        public DeviceIdAndSidSpecification(string deviceId, string sidSpecification)
        {
            DeviceId = deviceId;
            SidSpecification = sidSpecification;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeviceIdAndSidSpecification otherObj)) return false;

            return DeviceId.Equals(otherObj.DeviceId) && SidSpecification.Equals(otherObj.SidSpecification);
        }

        public override int GetHashCode()
        {
            // Concatenation means "ab"+"c" and "a"+"bc" share a hash; Equals still tells them
            // apart.
            return (DeviceId + SidSpecification).GetHashCode();
        }
    }
}
