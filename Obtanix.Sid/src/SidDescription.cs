/*
 * Identifies a SID by its specification and application description, which Json.NET reads and
 * writes through the private fields alone; two descriptions are equal only when both texts match.
 */
using System;
using Newtonsoft.Json;

namespace Obtanix.Sid
{
    /// <summary>Which SID a document follows: its specification and the application it describes.</summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SidDescription
    {
        [JsonProperty("SidSpecification")]
        private readonly string _sidSpecification;

        [JsonProperty("ApplicationDescription")]
        private readonly string _applicationDescription;

        [JsonConstructor]
        public SidDescription(string sidSpecification, string applicationDescription)
        {
            _sidSpecification = sidSpecification;
            _applicationDescription = applicationDescription;
        }

        public string SidSpecification => _sidSpecification;

        public override bool Equals(object obj)
        {
            return obj is SidDescription other && _sidSpecification == other._sidSpecification && _applicationDescription == other._applicationDescription;
        }

        public override int GetHashCode()
        {
            // Hashes the specification alone, which agrees with Equals because equal descriptions
            // share it; a null specification hashes as empty text.
            return (_sidSpecification ?? string.Empty).GetHashCode();
        }
    }
}
