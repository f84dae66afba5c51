using Newtonsoft.Json;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// The values of a multi-parameter array (one whose elements are parameters of their own) in a
    /// settings file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MultiParameterArrayParameterValueCache : ArrayParameterValueCache
    {
        public MultiParameterArrayParameterValueCache(TextValue value) : base(value)
        {
        }

        public override bool IsMultiParameterArray => true;
    }
}
