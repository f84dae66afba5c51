using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
        private readonly IConvertible[] _fields;

        public LogicManagerValue(IConvertible[] fields)
        {
            _fields = fields;
        }

        /// <summary>JSON has no IConvertible: the fields are written and read as plain values.</summary>
        [JsonConstructor]
        private LogicManagerValue(object[] fields) : this(fields.Cast<IConvertible>().ToArray())
        {
        }

        [JsonProperty("Fields")]
        private object[] SerializedFields => _fields;

        /// <summary>A copy of the logic manager's value with one field set to fieldValue.</summary>
        public LogicManagerValue(LogicManagerValue value, LogicManagerDescriptor descriptor, uint field, IConvertible fieldValue)
        {
            _fields = (IConvertible[])value._fields.Clone();
            _fields[field] = fieldValue;
        }

        public IConvertible this[uint field] => _fields[field];

        /// <summary>The fields as invariant text.</summary>
        internal IEnumerable<string> FieldTexts => _fields.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture));

        /// <summary>Fields compare by their invariant text, as a file read back holds them in the widest type of their kind.</summary>
        public override bool Equals(object obj)
        {
            return obj is LogicManagerValue other && ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            return _fields.Length;
        }

        public override string ToString()
        {
            return string.Join(", ", FieldTexts);
        }
    }
}
