/*
 * Holds a logic manager's LogicManagerValue in a settings file. WriteValue hands the new value to
 * the base class's Write, with priority unused.
 */
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
    /// <summary>
    /// The value of a logic manager in a settings file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicManagerParameterValueCache : SettingsValueCache<LogicManagerValue>, ILogicManagerParameterValueCache
    {
        public LogicManagerParameterValueCache(LogicManagerValue value) : base(value)
        {
        }

        public LogicManagerValue Value => _value;

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writefinished, int priority)
        {
            Write(value, writefinished);
        }
    }
}
