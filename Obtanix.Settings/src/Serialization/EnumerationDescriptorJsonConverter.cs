/*
 * Takes part only when reading enumeration descriptors from settings files of versions 25 and 26.
 * In that case it lets the serializer build the descriptor as usual and then fills in its
 * translations from the localization layer. For every other version CanRead is false, so Json.NET
 * reads the type without it. Writing never reaches WriteJson, because CanWrite is false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.Serialization
{
    public class EnumerationDescriptorJsonConverter : JsonConverter
    {
        private readonly int _version;

        /// <summary>
        /// Versions listed here switch reading on: a version 26 file gets its translations filled,
        /// a version 27 file does not.
        /// </summary>
        private readonly List<int> _versionsRequiredConversion = new List<int>()
        {
            25, 26
        };

        public EnumerationDescriptorJsonConverter(int settingsFileVersion)
        {
            _version = settingsFileVersion;
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(EnumerationDescriptor));
        }

        public override bool CanRead
        {
            get
            {
                if (_versionsRequiredConversion.Contains(_version))
                {
                    return true;
                }

                return false;
            }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // this is a dirty work around to handle the serialization from stream.  
            // Essentially we have to remove ourself to avoid a stack overflow. 
            serializer.Converters.Remove(this);
            EnumerationDescriptor descriptor = serializer.Deserialize<EnumerationDescriptor>(reader);
            // Re-adding appends the converter to the end of the converter list, so later
            // descriptors in the same read still pass through here.
            serializer.Converters.Add(this);
            
            descriptor.Translations = LocalizedEnumeration.Get(descriptor);
            return descriptor;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
