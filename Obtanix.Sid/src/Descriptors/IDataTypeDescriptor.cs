using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>The type of a parameter's value: which texts are values of it.</summary>
    public interface IDataTypeDescriptor
    {
        /// <summary>Whether the text, read in its culture, is a value of this type.</summary>
        bool CanParse(TextValue value);

        /// <summary>Whether the text can still become a value as more is typed.</summary>
        bool IsPartialInputValid(TextValue value);

        /// <summary>A value of this type from text written in the invariant culture.</summary>
        TextValue CreateValue(string text);
    }

    /// <summary>A type whose values are ordered and shown in a format.</summary>
    public interface IFormatDescriptor : IDataTypeDescriptor
    {
        int Compare(TextValue value1, TextValue value2);
        string Format(TextValue value, string format, IFormatProvider formatProvider);
        string FormatValue(IFormattable value, IFormatProvider formatProvider);
    }

    /// <summary>A numeric type: arithmetic on values, with the result formatted.</summary>
    public interface INumericDescriptor : IFormatDescriptor
    {
        string Add(TextValue value, string format, CultureInfo cultureInfo, TextValue operand);
        string Subtract(TextValue value, string format, CultureInfo cultureInfo, TextValue operand);
        string Multiply(TextValue value, string format, CultureInfo cultureInfo, TextValue operand);
        string Divide(TextValue value, string format, CultureInfo cultureInfo, TextValue operand);
        string Increment(TextValue value, string format, CultureInfo cultureInfo, double percentage);
        string Decrement(TextValue value, string format, CultureInfo cultureInfo, double percentage);
    }

    /// <summary>A type whose values are one primitive each.</summary>
    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible ConvertToPrimitive(TextValue value);
    }
}
