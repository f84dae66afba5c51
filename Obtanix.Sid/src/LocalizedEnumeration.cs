/*
 * Maps each element text of an enumeration to a LocalizedString that carries that text and its
 * localization index, and answers display lookups by the raw element text.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    /// <summary>The texts of an enumeration's elements, each with the index of its translations.</summary>
    public class LocalizedEnumeration
    {
        [JsonProperty("Texts")]
        private readonly Dictionary<string, LocalizedString> _texts;

        [JsonConstructor]
        private LocalizedEnumeration(Dictionary<string, LocalizedString> texts)
        {
            _texts = texts;
        }

        public static LocalizedEnumeration Get(EnumerationDescriptor descriptor)
        {
            // ToDictionary throws ArgumentException if two elements share a text.
            return new LocalizedEnumeration(descriptor.Elements.ToDictionary(
                e => e.Text,
                e => new LocalizedString(e.Text, LocalizationProvider.GetLocalizationIndex(null, e.Text))));
        }

        /// <summary>How an element's text is shown.</summary>
        public string Text(string elementText)
        {
            // An unknown element text gives null rather than an exception.
            return _texts.TryGetValue(elementText, out var text) ? text.ToString() : null;
        }
    }
}
