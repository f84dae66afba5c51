/*
 * Handles dates and times as DateTime text parsed in the value's culture, with Type choosing only
 * the default display format; parsing takes any date or time text whatever Type is. Compare,
 * Format and ConvertToPrimitive parse again through Read, which throws FormatException on text
 * that CanParse rejects.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A date, a time of day, or both, read and shown in the value's culture.</summary>
    [Serializable]
    public class WgTimeDescriptor : IFormatDescriptor, IBasicDataTypeDescriptor
    {
        public enum WgTimeType
        {
            Date = 0,
            Time = 1,
            DateTime = 2
        }

        public WgTimeType Type { get; set; } = WgTimeType.DateTime;

        /// <summary>
        /// Date uses "d" (short date), Time uses "T" (long time) and DateTime uses "G" (short date
        /// with long time).
        /// </summary>
        private string DefaultFormat => Type == WgTimeType.Date ? "d" : Type == WgTimeType.Time ? "T" : "G";

        public bool CanParse(TextValue value)
        {
            // Type is not checked here, so a bare time parses as well.
            return DateTime.TryParse(value.AsString(), value.CultureInfo, DateTimeStyles.None, out _);
        }

        /// <summary>Digits, separators and, for times, the AM/PM designators.</summary>
        public bool IsPartialInputValid(TextValue value)
        {
            // Any letter passes, which covers AM/PM designators and month names; empty text passes
            // too.
            return value.AsString().All(c => char.IsDigit(c) || char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsLetter(c));
        }

        public TextValue CreateValue(string text)
        {
            return new TextValue(text);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            return Read(value1).CompareTo(Read(value2));
        }

        public string Format(TextValue value, string format, IFormatProvider formatProvider)
        {
            return Read(value).ToString(format ?? DefaultFormat, formatProvider);
        }

        public string FormatValue(IFormattable value, IFormatProvider formatProvider)
        {
            return value.ToString(DefaultFormat, formatProvider);
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            // The DateTime itself is returned, boxed as IConvertible.
            return Read(value);
        }

        private static DateTime Read(TextValue value)
        {
            return DateTime.Parse(value.AsString(), value.CultureInfo, DateTimeStyles.None);
        }
    }
}
