/*
 * Describes a closed set of named elements whose stored value is an element's Text, matched
 * exactly. Find and Read provide the lookup used by parsing, comparison, formatting and
 * conversion. Order comes from each element's Value, not from its text. The text shown to users
 * goes through Translations when they are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Localize;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A choice among named elements. A value is an element's text; elements are ordered by their
    /// number, and shown in the language of their translations.
    /// </summary>
    [Serializable]
    public class EnumerationDescriptor : IFormatDescriptor, IBasicDataTypeDescriptor
    {
        [Serializable]
        public class EnumerationElement
        {
            public EnumerationElement(int value, string text)
            {
                Value = value;
                Text = text;
            }

            public int Value { get; }
            public string Text { get; }
        }

        public List<EnumerationElement> Elements { get; set; } = new List<EnumerationElement>();

        /// <summary>The elements' texts as they are shown to users.</summary>
        public LocalizedEnumeration Translations { get; set; }

        public bool CanParse(TextValue value)
        {
            return Find(value.AsString()) != null;
        }

        public bool IsPartialInputValid(TextValue value)
        {
            // Matching is an ordinal, case-sensitive prefix test. Empty text passes whenever there
            // is at least one element, and nothing passes when Elements is empty.
            return Elements.Any(e => e.Text.StartsWith(value.AsString(), StringComparison.Ordinal));
        }

        public TextValue CreateValue(string text)
        {
            return new TextValue(text);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // "Low" with value 1 sorts before "High" with value 2, although the texts sort the
            // other way.
            return Read(value1).Value.CompareTo(Read(value2).Value);
        }

        public string Format(TextValue value, string format, IFormatProvider formatProvider)
        {
            var element = Read(value);
            // Falls back to the element's own text when there are no translations or the lookup
            // returns null.
            return Translations?.Text(element.Text) ?? element.Text;
        }

        /// <summary>The text of the element with this number.</summary>
        public string FormatValue(IFormattable value, IFormatProvider formatProvider)
        {
            // Convert.ToInt32 rounds fractional numbers, so 1.6 looks up value 2. Unlike Format,
            // the returned text is not translated.
            var number = Convert.ToInt32(value, formatProvider);
            var element = Elements.FirstOrDefault(e => e.Value == number)
                ?? throw new FormatException($"No element has the value {number}.");
            return element.Text;
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return Read(value).Text;
        }

        private EnumerationElement Find(string text)
        {
            // With duplicate texts, the first element wins.
            return Elements.FirstOrDefault(e => e.Text == text);
        }

        private EnumerationElement Read(TextValue value)
        {
            return Find(value.AsString()) ?? throw new FormatException($"'{value.AsString()}' is not an element.");
        }
    }
}
