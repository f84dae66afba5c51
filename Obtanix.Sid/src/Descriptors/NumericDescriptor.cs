using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// What the numeric types share: values are read as numbers of the type in their culture,
    /// operands as any number, and results are written back as the type holds them.
    /// </summary>
    [Serializable]
    public abstract class NumericDescriptor : INumericDescriptor, IBasicDataTypeDescriptor
    {
        /// <summary>Reads the value as a number of this type.</summary>
        protected abstract bool TryRead(string text, IFormatProvider formatProvider, out double number);

        /// <summary>Writes the number as this type holds it.</summary>
        protected abstract string Write(double number, string format, IFormatProvider formatProvider);

        /// <summary>The smallest change of a value.</summary>
        protected abstract double Resolution { get; }

        public abstract IConvertible ConvertToPrimitive(TextValue value);

        public bool CanParse(TextValue value)
        {
            return TryRead(value.AsString(), value.CultureInfo, out _);
        }

        /// <summary>Empty, a sign, or a number that typing may complete, such as "1." or "2e".</summary>
        public bool IsPartialInputValid(TextValue value)
        {
            var text = value.AsString();
            return text.Length == 0 || text == "-" || text == "+" || CanParse(value) || TryRead(text + "0", value.CultureInfo, out _);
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
            return Write(Read(value), format, formatProvider);
        }

        public string FormatValue(IFormattable value, IFormatProvider formatProvider)
        {
            return Write(Convert.ToDouble(value, CultureInfo.InvariantCulture), null, formatProvider);
        }

        public string Add(TextValue value, string format, CultureInfo cultureInfo, TextValue operand)
        {
            return Write(Read(value) + operand.AsDouble(), format, cultureInfo);
        }

        public string Subtract(TextValue value, string format, CultureInfo cultureInfo, TextValue operand)
        {
            return Write(Read(value) - operand.AsDouble(), format, cultureInfo);
        }

        public string Multiply(TextValue value, string format, CultureInfo cultureInfo, TextValue operand)
        {
            return Write(Read(value) * operand.AsDouble(), format, cultureInfo);
        }

        public string Divide(TextValue value, string format, CultureInfo cultureInfo, TextValue operand)
        {
            var divisor = operand.AsDouble();
            if (divisor == 0)
            {
                throw new DivideByZeroException();
            }
            return Write(Read(value) / divisor, format, cultureInfo);
        }

        /// <summary>Adds the percentage of the value, and at least the type's resolution.</summary>
        public string Increment(TextValue value, string format, CultureInfo cultureInfo, double percentage)
        {
            var number = Read(value);
            return Write(number + Step(number, percentage), format, cultureInfo);
        }

        public string Decrement(TextValue value, string format, CultureInfo cultureInfo, double percentage)
        {
            var number = Read(value);
            return Write(number - Step(number, percentage), format, cultureInfo);
        }

        internal double Read(TextValue value)
        {
            if (!TryRead(value.AsString(), value.CultureInfo, out var number))
            {
                throw new FormatException($"'{value.AsString()}' is not a value of {GetType().Name}.");
            }
            return number;
        }

        private double Step(double number, double percentage)
        {
            return Math.Max(Math.Abs(number) * percentage / 100, Resolution);
        }
    }
}
