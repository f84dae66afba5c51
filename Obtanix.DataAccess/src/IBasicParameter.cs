/*
 * Contract for a single-valued parameter that adds validation, string formatting, cloning and
 * three write overloads.
 */
using System;
using System.Globalization;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IBasicParameter : IBasicOrArrayParameter
    {
        IWriteConstraint WriteConstraint { get; }

        uint NonVolatileGroupId { get; }

        String ValueAsString(String numberFormat, CultureInfo cultureInfo);

        IBasicParameter Clone();

        /// <summary>
        /// The only overload without a priority; the other two take one explicitly.
        /// </summary>
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null);

        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        bool IsValidValue(TextValue inputValue);

        bool IsDerived { get; }
    }
}
