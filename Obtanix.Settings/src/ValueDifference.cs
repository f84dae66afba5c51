using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Settings.SettingsComparison;

namespace Obtanix.Settings
{
    /// <summary>
    /// A setting whose value differs between two settings files; a side that lacks the setting
    /// has no parameter and shows no value.
    /// </summary>
    public class ValueDifference : IValueDifference
    {
        public ValueDifference(string name, IParameter parameter1, IParameter parameter2)
        {
            Name = name;
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        public string Name { get; }
        public IParameter Parameter1 { get; }
        public IParameter Parameter2 { get; }
        public string Value1 => Text(Parameter1, CultureInfo.CurrentCulture);
        public string Value2 => Text(Parameter2, CultureInfo.CurrentCulture);

        public void Export(HtmlSettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            formatter.RenderDifference(Name, Text(Parameter1, cultureInfo), Text(Parameter2, cultureInfo));
        }

        /// <summary>A basic value as its data type shows it; any other kind as its difference entry shows it.</summary>
        private static string Text(IParameter parameter, CultureInfo cultureInfo)
        {
            if (parameter == null)
            {
                return string.Empty;
            }
            if (parameter is IBasicParameter basic && !basic.IsHidden)
            {
                return basic.ValueAsString(null, cultureInfo);
            }
            return NameDifferenceFactory.BuildNameDifference(parameter, null).DisplayValue?.AsString() ?? string.Empty;
        }
    }
}
