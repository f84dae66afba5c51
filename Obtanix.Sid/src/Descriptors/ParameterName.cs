using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The name of a parameter in a SID. A name within another, such as a structure's field, is the
    /// two joined by the Delimiter. In a list of names joined by the Delimiter, a name that holds
    /// the Delimiter itself is written escaped (EscapedName), so that the list splits back into the
    /// same names.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ParameterName : ISerializable
    {
        public const char Delimiter = '.';
        public const char EscapeCharacter = '\\';

        public static readonly ParameterName NullParameterName = new ParameterName(string.Empty);

        [JsonProperty("Name")]
        private string _name;

        [JsonConstructor]
        public ParameterName(string name)
        {
            _name = name ?? string.Empty;
        }

        public ParameterName(ParameterName parameterName) : this(parameterName._name)
        {
        }

        /// <summary>The name of the part called name within parent.</summary>
        public ParameterName(ParameterName parent, string name) : this(ConcatinateWithDelimiter(parent._name, name))
        {
        }

        public ParameterName(SerializationInfo info, StreamingContext context) : this(info.GetString("_name"))
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
        }

        public string DisplayName => _name;

        /// <summary>The name with each Delimiter and EscapeCharacter in it escaped.</summary>
        public string EscapedName
        {
            get
            {
                var escaped = new StringBuilder();
                foreach (var c in _name)
                {
                    if (c == Delimiter || c == EscapeCharacter)
                    {
                        escaped.Append(EscapeCharacter);
                    }
                    escaped.Append(c);
                }
                return escaped.ToString();
            }
        }

        public ParameterName Clone()
        {
            return new ParameterName(this);
        }

        public static string ConcatinateWithDelimiter(params string[] names)
        {
            return string.Join(Delimiter.ToString(), names);
        }

        /// <summary>Splits at each Delimiter that is not escaped, and unescapes the parts.</summary>
        public static string[] UnconcatinateWithDelimiter(string names)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == EscapeCharacter && i + 1 < names.Length)
                {
                    part.Append(names[++i]);
                }
                else if (names[i] == Delimiter)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(names[i]);
                }
            }
            parts.Add(part.ToString());
            return parts.ToArray();
        }

        public override bool Equals(object obj)
        {
            return obj is ParameterName other && _name == other._name;
        }

        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
