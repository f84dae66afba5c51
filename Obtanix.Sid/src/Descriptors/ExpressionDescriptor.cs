using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// How a computed parameter follows its base parameter: value = Scale × base + Offset.
    /// </summary>
    [Serializable]
    public class ExpressionDescriptor
    {
        public ExpressionDescriptor(double scale, double offset)
        {
            if (scale == 0)
            {
                throw new ArgumentException("A scale of zero has no inverse.", nameof(scale));
            }
            Scale = scale;
            Offset = offset;
        }

        public double Scale { get; }
        public double Offset { get; }

        public double Evaluate(TextValue baseValue)
        {
            return Scale * baseValue.AsDouble() + Offset;
        }

        /// <summary>The base value that gives this value, written as the base's data type holds it.</summary>
        public TextValue InverseEvaluate(TextValue value, CultureInfo cultureInfo, IDataTypeDescriptor baseDataType)
        {
            var baseValue = (value.AsDouble() - Offset) / Scale;
            var text = baseDataType is IFormatDescriptor format ? format.FormatValue(baseValue, cultureInfo) : baseValue.ToString(cultureInfo);
            return new TextValue(text, cultureInfo);
        }
    }
}
