using Newtonsoft.Json;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// What a settings file says about itself: its format version, the SID it was made for, and
    /// whether it holds all of the settings.
    /// </summary>
    [JsonObject]
    public class SettingsHeader
    {
        public int Version { get; set; }
        public string SidSpecification { get; set; }
        public ApplicationIdentifier SidIdentifier { get; set; }
        public string ApplicationDescription { get; set; }
        public bool StrictSpecificationCompatibility { get; set; }
        public PartialSettingsAllowed PartialSettingsCreationAllowed { get; set; }
        public bool IsPartial { get; set; }
        public string Notes { get; set; }
    }
}
