/*
 * Holds a basic parameter's value as a TextValue in a settings file. Every WriteValue overload
 * goes to the base class's Write in the same way, with priority and writeLock unused. A finished
 * read replaces the value only when it succeeded.
 */
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// The value of a basic parameter in a settings file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BasicParameterValueCache : SettingsValueCache<TextValue>, IBasicParameterValueCache
    {
        public BasicParameterValueCache(TextValue value) : base(value)
        {
        }

        public TextValue TextValue => _value;

        public IBasicParameterValueCache Clone()
        {
            // The new cache is given the same TextValue object this one holds.
            return new BasicParameterValueCache(_value);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
            Write(value, writeFinished);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(value, writeFinished);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(value, writeFinished);
        }

        public void ReadValueFinished(bool succeeded, TextValue value)
        {
            // A failed read keeps the previous value.
            if (succeeded)
            {
                _value = value;
            }
        }
    }
}
