/*
 * Reads every number as a double. For single precision it narrows to float only on output and on
 * conversion. Precision therefore decides the range check, the digits written and the primitive
 * type returned.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>Floating point numbers of single or double precision.</summary>
    [Serializable]
    public class FloatDescriptor : NumericDescriptor
    {
        public enum PrecisionEnum
        {
            Single = 0,
            Double = 1
        }

        public PrecisionEnum Precision { get; set; }

        /// <summary>
        /// The resolution is the smallest positive value of the chosen type.
        /// </summary>
        protected override double Resolution => Precision == PrecisionEnum.Single ? float.Epsilon : double.Epsilon;

        protected override bool TryRead(string text, IFormatProvider formatProvider, out double number)
        {
            var isNumber = double.TryParse(text, NumberStyles.Float, formatProvider, out number);
            // Single precision rejects magnitudes above float.MaxValue, such as 1e39, which would
            // become infinity when narrowed.
            return isNumber && (Precision == PrecisionEnum.Double || Math.Abs(number) <= float.MaxValue);
        }

        protected override string Write(double number, string format, IFormatProvider formatProvider)
        {
            // In single precision the digits written are those of the float value, not of the
            // double that was read.
            return Precision == PrecisionEnum.Single ? ((float)number).ToString(format, formatProvider) : number.ToString(format, formatProvider);
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            // The cast to IConvertible gives both branches of the conditional one type.
            return Precision == PrecisionEnum.Single ? (IConvertible)(float)Read(value) : Read(value);
        }
    }
}
