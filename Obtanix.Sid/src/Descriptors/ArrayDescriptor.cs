using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of an array parameter: Size values of one type. The device may hold them in
    /// another type than users see; an expression then converts between the two. Checks,
    /// comparisons, formats and arithmetic apply to each value, as its type has them.
    /// </summary>
    public interface IArrayDescriptor : IDataTypeDescriptor
    {
        int Size { get; }

        /// <summary>Whether each value must be greater than the one before it.</summary>
        bool IsMonotonicRestricted { get; }

        /// <summary>The type of the values as users see them.</summary>
        IDataTypeDescriptor DataTypeDescriptor { get; }

        /// <summary>The type of the values as the device holds them.</summary>
        IDataTypeDescriptor DeviceDataType { get; }

        TextValue DeviceToUser(TextValue deviceValues, string format, CultureInfo cultureInfo);
        TextValue UserToDevice(TextValue userValues);
    }

    [Serializable]
    public abstract class BaseArrayDescriptor : IArrayDescriptor, INumericDescriptor
    {
        public abstract int Size { get; }
        public bool IsMonotonicRestricted { get; set; }
        public IDataTypeDescriptor DataTypeDescriptor { get; set; }
        public IDataTypeDescriptor DeviceDataType { get; set; }

        /// <summary>From device values to user values: device = Scale × user + Offset. None when both hold the same.</summary>
        public ExpressionDescriptor Expression { get; set; }

        /// <summary>Whether each value, of one or of Size, is a value of the type.</summary>
        public bool CanParse(TextValue value)
        {
            return (value.ElementCount == 1 || value.ElementCount == Size) && value.Elements.All(DataTypeDescriptor.CanParse);
        }

        public bool IsPartialInputValid(TextValue value)
        {
            return value.Elements.All(DataTypeDescriptor.IsPartialInputValid);
        }

        public int Compare(TextValue value1, TextValue value2) => ValueFormat.Compare(value1, value2);
        public string Format(TextValue value, string format, IFormatProvider formatProvider) => ValueFormat.Format(value, format, formatProvider);
        public string FormatValue(IFormattable value, IFormatProvider formatProvider) => ValueFormat.FormatValue(value, formatProvider);
        public string Add(TextValue value, string format, CultureInfo cultureInfo, TextValue operand) => NumericValue.Add(value, format, cultureInfo, operand);
        public string Subtract(TextValue value, string format, CultureInfo cultureInfo, TextValue operand) => NumericValue.Subtract(value, format, cultureInfo, operand);
        public string Multiply(TextValue value, string format, CultureInfo cultureInfo, TextValue operand) => NumericValue.Multiply(value, format, cultureInfo, operand);
        public string Divide(TextValue value, string format, CultureInfo cultureInfo, TextValue operand) => NumericValue.Divide(value, format, cultureInfo, operand);
        public string Increment(TextValue value, string format, CultureInfo cultureInfo, double percentage) => NumericValue.Increment(value, format, cultureInfo, percentage);
        public string Decrement(TextValue value, string format, CultureInfo cultureInfo, double percentage) => NumericValue.Decrement(value, format, cultureInfo, percentage);

        private IFormatDescriptor ValueFormat => DataTypeDescriptor as IFormatDescriptor
            ?? throw new InvalidOperationException("The values of the array have no order or format.");

        private INumericDescriptor NumericValue => DataTypeDescriptor as INumericDescriptor
            ?? throw new InvalidOperationException("The values of the array are not numbers.");

        /// <summary>The values from text that lists them separated by ", ", as an array's text is written.</summary>
        public TextValue CreateValue(string text)
        {
            return new TextValue(text.Split(new[] { ", " }, StringSplitOptions.None).Select(DataTypeDescriptor.CreateValue).ToArray());
        }

        public TextValue DeviceToUser(TextValue deviceValues, string format, CultureInfo cultureInfo)
        {
            return new TextValue(deviceValues.Elements.Select(value =>
            {
                var user = Expression == null ? value : Expression.InverseEvaluate(value, CultureInfo.InvariantCulture, DataTypeDescriptor);
                var text = DataTypeDescriptor is IFormatDescriptor formatDescriptor ? formatDescriptor.Format(user, format, cultureInfo) : user.AsString();
                return new TextValue(text, cultureInfo);
            }).ToArray());
        }

        public TextValue UserToDevice(TextValue userValues)
        {
            var deviceType = DeviceDataType ?? DataTypeDescriptor;
            return new TextValue(userValues.Elements.Select(value =>
            {
                var formatDescriptor = deviceType as IFormatDescriptor;
                string text;
                if (Expression != null)
                {
                    var device = Expression.Evaluate(value);
                    text = formatDescriptor != null ? formatDescriptor.FormatValue(device, CultureInfo.InvariantCulture) : device.ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    text = formatDescriptor != null ? formatDescriptor.Format(value, null, CultureInfo.InvariantCulture) : value.AsString();
                }
                return deviceType.CreateValue(text);
            }).ToArray());
        }
    }

    /// <summary>An array of Size values of one type.</summary>
    [Serializable]
    public class ArrayDescriptor : BaseArrayDescriptor
    {
        private readonly int _size;

        public ArrayDescriptor(int size)
        {
            _size = size;
        }

        public override int Size => _size;
    }

    /// <summary>An array whose values are each held by a parameter of their own.</summary>
    [Serializable]
    public class MultiParameterArrayDescriptor : BaseArrayDescriptor
    {
        public List<MultiParamArrayElementDescriptor> Elements { get; set; } = new List<MultiParamArrayElementDescriptor>();

        public override int Size => Elements.Count;
    }

    /// <summary>The parameter that holds one value of a multi-parameter array.</summary>
    [Serializable]
    public class MultiParamArrayElementDescriptor
    {
        public ParameterName ParameterName { get; set; }
    }
}
