using System;
using Newtonsoft.Json;

namespace Obtanix.Localize
{
    /// <summary>
    /// A text in its default language, with the index under which its translations are found.
    /// Texts without an index are shown as they are.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        public LocalizedString(string defaultText) : this(defaultText, null)
        {
        }

        [JsonConstructor]
        public LocalizedString(string defaultText, string localizationIndex)
        {
            DefaultText = defaultText;
            LocalizationIndex = localizationIndex;
        }

        public string DefaultText { get; }

        public string LocalizationIndex { get; }

        public override string ToString()
        {
            return DefaultText;
        }

        public override bool Equals(object obj)
        {
            return obj is LocalizedString other && DefaultText == other.DefaultText && LocalizationIndex == other.LocalizationIndex;
        }

        public override int GetHashCode()
        {
            return (DefaultText ?? string.Empty).GetHashCode();
        }
    }
}
