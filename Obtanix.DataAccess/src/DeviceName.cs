/*
 * Holds one device's localized name and lets it round-trip through Json.NET, which reads and
 * writes the field as "Name", and through ISerializable, which uses "_name". Assigning
 * LocalizedName raises Renamed with the previous text, and both localization-index methods go
 * through that setter. Matches compares only the default text, while Equals and GetHashCode use
 * the whole LocalizedString.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.Localize;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceName : ISerializable, ILocalizable
    {
        // This class is the source for a serialized value and retains the field name used before introduction
        //  of folder attribute hierarchy.
        [JsonProperty(PropertyName = "Name")]
        private LocalizedString _name;

        /// <summary>
        /// The handler receives the old name's text; the new one is read from LocalizedName.
        /// </summary>
        public event Action<string> Renamed;

        public DeviceName(string name)
        {
            _name = new LocalizedString(name);
        }

        /// <summary>
        /// Used by Json.NET, which fills _name from "Name"; if that property is missing, _name
        /// stays null and most members then throw.
        /// </summary>
        [JsonConstructor]
        public DeviceName()
        {
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
        }

        public DeviceName(SerializationInfo info, StreamingContext context)
        {
            // Accepts either a LocalizedString or a plain string stored under "_name"; the string
            // is wrapped without a localization index.
            if (info.CanGetValue("_name", typeof(LocalizedString)))
                _name = (LocalizedString)info.GetValue("_name", typeof(LocalizedString));
            else
                _name = new LocalizedString(info.GetString("_name"));
        }

        public LocalizedString LocalizedName
        {
            get => _name;
            set
            {
                // The old text is taken before the field changes, and Renamed fires on every
                // assignment, even one with an equal value.
                var oldName = _name.ToString();
                _name = value;

                Renamed?.Invoke(oldName);
            }
        }

        /// <summary>
        /// Matching ignores translations and indices: "Pump" matches any DeviceName whose default
        /// text is exactly "Pump".
        /// </summary>
        public bool Matches(DeviceName name)
        {
            return DefaultName.Equals(name.DefaultName);
        }

        public bool Matches(string name)
        {
            return DefaultName.Equals(name);
        }

        public string DefaultName => _name.DefaultText;

        // This is the primary use of the name and should return the localized name
        public override string ToString()
        {
            return _name.ToString();
        }

        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeviceName otherName)) return false;

            return _name.Equals(otherName._name);
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(LocalizedName.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Rebuilt through the setter, so Renamed fires even though the default text stays the
            // same.
            LocalizedName = new LocalizedString(LocalizedName.DefaultText, LocalizationProvider.GetLocalizationIndex(null, LocalizedName.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            LocalizedName = new LocalizedString(LocalizedName.DefaultText);
        }
    }
}
