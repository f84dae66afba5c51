/*
 * Reads booleans from text through one lenient reader, TryRead, which validation, comparison,
 * formatting and conversion all share; Read turns a failed read into a FormatException. Besides
 * any casing of True and False that bool.TryParse accepts, the texts 0 and 1 are read as false and
 * true.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>True or false, written "True" and "False"; "1" and "0" are read too.</summary>
    [Serializable]
    public class BooleanDescriptor : IFormatDescriptor, IBasicDataTypeDescriptor
    {
        public bool CanParse(TextValue value)
        {
            return TryRead(value.AsString(), out _);
        }

        public bool IsPartialInputValid(TextValue value)
        {
            var text = value.AsString();
            // Empty text is a prefix of both words, so an empty field passes. "tr" passes as the
            // start of True, and "2" fails.
            return bool.TrueString.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                || bool.FalseString.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                || text == "0" || text == "1";
        }

        public TextValue CreateValue(string text)
        {
            return new TextValue(text);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // False sorts before true. Text that is not a boolean throws instead of sorting.
            return Read(value1).CompareTo(Read(value2));
        }

        public string Format(TextValue value, string format, IFormatProvider formatProvider)
        {
            // The output is always the canonical word, whatever was typed, so "1" formats as
            // "True".
            return Read(value).ToString(formatProvider);
        }

        public string FormatValue(IFormattable value, IFormatProvider formatProvider)
        {
            // Any nonzero number converts to true, so 0.5 shows as "True".
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture).ToString(formatProvider);
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return Read(value);
        }

        private static bool Read(TextValue value)
        {
            if (!TryRead(value.AsString(), out var boolean))
            {
                throw new FormatException($"'{value.AsString()}' is not a Boolean value.");
            }
            return boolean;
        }

        private static bool TryRead(string text, out bool value)
        {
            if (bool.TryParse(text, out value))
            {
                return true;
            }
            // Setting the value before returning leaves it false for "0" and for every unreadable
            // text, such as "yes".
            value = text == "1";
            return text == "0" || text == "1";
        }
    }
}
