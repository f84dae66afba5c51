using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// The value of a structure parameter in a settings file: all its fields in one value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class StructureParameterValueCache : SettingsValueCache<TextValue>, IStructureParameterValueCache
    {
        public StructureParameterValueCache(TextValue value) : base(value)
        {
        }

        public TextValue TextValue => _value;

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            Write(value, writeFinished);
        }
    }
}
