/*
 * Contract for one named difference between two settings files: each side's text value and
 * parameter, plus HTML export in a given culture.
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    public interface IValueDifference
    {
        string Name { get; }
        string Value1 { get; }
        IParameter Parameter1 { get; }
        string Value2 { get; }
        IParameter Parameter2 { get; }
        void Export(HtmlSettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo);
    }
}
