/*
 * Handles durations as TimeSpan text parsed in the value's culture; Compare, Format and
 * ConvertToPrimitive parse the text again through Read, which throws FormatException on text that
 * CanParse rejects.
 */
using System;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A duration, such as "1:30:00" or "2.00:00:00"; as a primitive, its seconds.</summary>
    [Serializable]
    public class TimerDescriptor : IFormatDescriptor, IBasicDataTypeDescriptor
    {
        public bool CanParse(TextValue value)
        {
            return TimeSpan.TryParse(value.AsString(), value.CultureInfo, out _);
        }

        public bool IsPartialInputValid(TextValue value)
        {
            // Checks characters only: digits and punctuation such as ':', '.' and '-' pass, so
            // empty text and "1:" pass while any letter fails.
            return value.AsString().All(c => char.IsDigit(c) || char.IsPunctuation(c) || c == '-');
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
            // "c" is the constant invariant format, so ninety minutes writes as "01:30:00".
            return Read(value).ToString(format ?? "c", formatProvider);
        }

        public string FormatValue(IFormattable value, IFormatProvider formatProvider)
        {
            return value.ToString("c", formatProvider);
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return Read(value).TotalSeconds;
        }

        private static TimeSpan Read(TextValue value)
        {
            return TimeSpan.Parse(value.AsString(), value.CultureInfo);
        }
    }
}
