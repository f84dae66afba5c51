using System;
using Newtonsoft.Json;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The value of a logic manager: its fields by number (Obtanix.Settings.LogicFieldEnumerator
    /// names them). A value is not changed but replaced by a copy with one field changed.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicManagerValue
    {
        [JsonProperty("Fields")]
        private readonly IConvertible[] _fields;

        [JsonConstructor]
        public LogicManagerValue(IConvertible[] fields)
        {
            _fields = fields;
        }

        /// <summary>A copy of the logic manager's value with one field set to fieldValue.</summary>
        public LogicManagerValue(LogicManagerValue value, LogicManagerDescriptor descriptor, uint field, IConvertible fieldValue)
        {
            _fields = (IConvertible[])value._fields.Clone();
            _fields[field] = fieldValue;
        }

        public IConvertible this[uint field] => _fields[field];
    }
}
