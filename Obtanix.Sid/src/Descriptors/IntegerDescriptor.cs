/*
 * Fills in NumericDescriptor's rules for whole numbers: text reads as a long in the value's
 * culture, and arithmetic results are rounded back to whole numbers when written.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>Whole numbers; results of arithmetic are rounded to the nearest one.</summary>
    [Serializable]
    public class IntegerDescriptor : NumericDescriptor
    {
        /// <summary>
        /// A resolution of 1 makes Increment and Decrement move by at least one.
        /// </summary>
        protected override double Resolution => 1;

        protected override bool TryRead(string text, IFormatProvider formatProvider, out double number)
        {
            var isInteger = long.TryParse(text, NumberStyles.Integer, formatProvider, out var integer);
            number = integer;
            return isInteger;
        }

        protected override string Write(double number, string format, IFormatProvider formatProvider)
        {
            // Midpoints round away from zero, so 2.5 writes as 3 and -2.5 as -3.
            return ((long)Math.Round(number, MidpointRounding.AwayFromZero)).ToString(format, formatProvider);
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            return (long)Read(value);
        }
    }
}
