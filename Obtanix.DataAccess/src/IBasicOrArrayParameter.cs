/*
 * Members shared by basic and array parameters: descriptor, units, write-constraint text, current
 * value and a check of partially entered input.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IBasicOrArrayParameter : IUpdateValue, IParameter
    {
        ParameterDescriptor Descriptor { get; }

        string WriteConstraintString { get; }

        string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo);

        string Units { get; set; }

        TextValue TextValue { get; }
        bool IsValidPartialValue(TextValue inputValue);
    }
}
