/*
 * Holds 16.16 fixed point numbers. Text is read as a double and rejected outside [-32768, 32768).
 * Every written or converted value is snapped to the nearest multiple of 1/65536 through Quantize.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Signed 16.16 fixed point numbers: from -32768 to just under 32768, in steps of 1/65536.
    /// </summary>
    [Serializable]
    public class FixedRealDescriptor : NumericDescriptor
    {
        private const double Scale = 65536;

        protected override double Resolution => 1 / Scale;

        protected override bool TryRead(string text, IFormatProvider formatProvider, out double number)
        {
            var isNumber = double.TryParse(text, NumberStyles.Float, formatProvider, out number);
            // The upper bound is exclusive because the largest value the type holds is just below
            // 32768.
            return isNumber && number >= -32768 && number < 32768;
        }

        protected override string Write(double number, string format, IFormatProvider formatProvider)
        {
            return Quantize(number).ToString(format, formatProvider);
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            return Quantize(Read(value));
        }

        /// <summary>The nearest value the type holds.</summary>
        private static decimal Quantize(double number)
        {
            // For example, 0.1 × 65536 = 6553.6 rounds to 6554, and 6554 / 65536 gives
            // 0.100006103515625.
            return (decimal)(Math.Round(number * Scale) / Scale);
        }
    }
}
