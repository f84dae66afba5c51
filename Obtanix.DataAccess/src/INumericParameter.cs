/*
 * Extends a basic parameter with arithmetic whose results come back as formatted strings. Every
 * operation takes a number format and culture, so the result is text ready for display or entry.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface INumericParameter : IBasicParameter, IBasicOrArrayParameter, IUpdateValue
    {
        string Format(TextValue value, string numberFormat, CultureInfo cultureInfo);
        /// <summary>
        /// Increment and decrement take an unsigned percentage, so the step size is never negative.
        /// The direction comes from which method is called.
        /// </summary>
        string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);
        string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);
        /// <summary>
        /// The operand of add, subtract, multiply and divide is a TextValue, not a number.
        /// </summary>
        string GetAddedValue(TextValue addValue, string numberFormat, CultureInfo cultureInfo);
        string GetSubtractedValue(TextValue subtractValue, string numberFormat, CultureInfo cultureInfo);
        string GetMultipliedValue(TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo);
        string GetDividedValue(TextValue divideValue, string numberFormat, CultureInfo cultureInfo);
    }

}
