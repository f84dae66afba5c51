/*
 * Shapes settings for JSON as a header plus a flat list of name/value entries built from a
 * Hashtable. When reading, Json.NET creates the object through the parameterless constructor and
 * fills it back through the setters.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.Serialization
{
    [JsonObject]
    internal class SerializableSettingsFile
    {
        public SettingsHeader Header { get; set; }

        public List<SerializableSettingsEntry> Settings { get; set; }

        [JsonConstructor]
        public SerializableSettingsFile()
        {
        }

        public SerializableSettingsFile(SettingsHeader header, Hashtable settingParams)
        {
            Header = header;
            Settings = new List<SerializableSettingsEntry>();
            // Entries follow the Hashtable's enumeration order, which is unspecified. Every key
            // must be a ParameterName, or the cast throws InvalidCastException.
            foreach (DictionaryEntry entry in settingParams)
            {
                Settings.Add(new SerializableSettingsEntry
                {
                    ParameterName = (ParameterName) entry.Key,
                    Value = entry.Value,
                });
            }
        }
    }

    [JsonObject]
    internal class SerializableSettingsEntry
    {
        public ParameterName ParameterName { get; set; }

        public object Value { get; set; }
    }
}
