/*
 * Describes limits on values that may be written: a minimum and maximum, a validity test, and
 * whether the constraint is ready. WriteConstraintReady signals readiness through a delegate that
 * returns a bool.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public delegate bool WriteConstraintReadyDelegate();

    public interface IWriteConstraint
    {
        void Dispose();
        string ToString(string numberFormat, CultureInfo cultureInfo);
        /// <summary>
        /// Redeclared with new so the parameterless ToString belongs to this interface. The other
        /// overload adds a number format and culture.
        /// </summary>
        new string ToString();
        TextValue Minimum { get; }
        TextValue Maximum { get; }
        bool IsValid(TextValue value);
        bool IsReady();
        event WriteConstraintReadyDelegate WriteConstraintReady;
    }
}
