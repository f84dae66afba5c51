/*
 * Contract for an array-valued parameter: element access and formatting by index, write
 * constraints per element, arithmetic on single elements that returns formatted strings, monotonic
 * checks, and range writes from a begin index. WriteValues takes no priority, while WriteValues2
 * adds one.
 */
using System.Globalization;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IArrayParameter : IBasicOrArrayParameter
    {
        void Dispose();

        int Size { get; }

        /// <summary>
        /// Returns int indexes from a comparison with another array parameter.
        /// </summary>
        int[] GetDifferenceIndexes(IArrayParameter otherArray);

        string[] FormattedValues(string numberFormat, CultureInfo cultureInfo);

        string GetValue(uint valueIndex, string numberFormat, CultureInfo cultureInfo);

        int AscendingLookup(TextValue value, bool isInclusive);

        string GetWriteConstraintString(uint valueIndex, string numberFormat, CultureInfo cultureInfo);

        IWriteConstraint GetWriteConstraint(uint valueIndex);

        bool IsMonotonicRestricted { get; }

        string GetAddedValue(uint valueIndex, TextValue addValue, string numberFormat, CultureInfo cultureInfo);

        string GetSubtractedValue(uint valueIndex, TextValue subtractValue, string numberFormat, CultureInfo cultureInfo);

        string GetMultipliedValue(uint valueIndex, TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo);

        string GetDividedValue(uint valueIndex, TextValue divideValue, string numberFormat, CultureInfo cultureInfo);

        bool IsMultiParameterArray { get; }

        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, object writeLock = null);

        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        bool IsValidValue(uint valueIndex, TextValue inputValue);

        bool CanWriteAtomically { get; }

        bool AreValuesMonotonic(TextValue inputValues);

        /// <summary>
        /// Unlike WriteValues, takes one TextValue for the whole array and no start index.
        /// </summary>
        void WriteMonotonicValues(TextValue newValues, WriteFinishedDelegate writeFinished, object writeLock = null);
    }
}
