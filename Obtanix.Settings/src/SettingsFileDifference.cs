/*
 * Compares two collections of settings by setting name and builds a row for each name whose values
 * differ or that only one side holds, plus a name-difference entry for each one-sided setting.
 * Compare must run before Export. Each call appends to the lists without clearing them. Export
 * sends a header with both file names, then every row in sorted order, then closes the formatter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Settings.SettingsComparison;

namespace Obtanix.Settings
{
    /// <summary>
    /// The comparison of two settings files: a row for each setting whose value differs or that
    /// one file holds alone, and the settings each holds alone as entries that can be mapped onto
    /// one another.
    /// </summary>
    public class SettingsFileDifference
    {
        public SettingsFileDifference(string filePath1, string filePath2)
        {
            FilePath1 = filePath1;
            FilePath2 = filePath2;
        }

        public string FilePath1 { get; }
        public string FilePath2 { get; }

        /// <summary>By setting name.</summary>
        public List<IValueDifference> Differences { get; } = new List<IValueDifference>();

        public List<BaseNameDifference> OnlyInFile1 { get; } = new List<BaseNameDifference>();
        public List<BaseNameDifference> OnlyInFile2 { get; } = new List<BaseNameDifference>();

        /// <summary>Compares the settings of the first file with those of the second.</summary>
        public void Compare(IEnumerable settings1, IEnumerable settings2)
        {
            // Every item must cast to IParameter. ToDictionary throws on a duplicate setting name.
            var byName1 = settings1.Cast<IParameter>().ToDictionary(SettingsSaver.SettingName);
            var byName2 = settings2.Cast<IParameter>().ToDictionary(SettingsSaver.SettingName);
            foreach (var setting in byName1)
            {
                if (!byName2.TryGetValue(setting.Key, out var other))
                {
                    Differences.Add(new ValueDifference(setting.Key.ToString(), setting.Value, null));
                    // The entry for a setting only in the first file is built with the second
                    // file's name.
                    OnlyInFile1.Add(NameDifferenceFactory.BuildNameDifference(setting.Value, Path.GetFileName(FilePath2)));
                }
                else if (!setting.Value.IsComparableTo(other) || !setting.Value.HasSameValueAs(other))
                {
                    // This covers values that cannot be compared as well as comparable values that
                    // differ; both parameters are kept.
                    Differences.Add(new ValueDifference(setting.Key.ToString(), setting.Value, other));
                }
            }
            // Names already handled in the first loop are skipped, so a setting in both files
            // yields at most one row.
            foreach (var setting in byName2.Where(setting => !byName1.ContainsKey(setting.Key)))
            {
                Differences.Add(new ValueDifference(setting.Key.ToString(), null, setting.Value));
                OnlyInFile2.Add(NameDifferenceFactory.BuildNameDifference(setting.Value, Path.GetFileName(FilePath1)));
            }
            // Ordinal order compares character codes, so "Zeta" sorts before "alpha".
            Differences.Sort((difference1, difference2) => string.CompareOrdinal(difference1.Name, difference2.Name));
        }

        public void Export(HtmlSettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            formatter.RenderHeader(Path.GetFileName(FilePath1), Path.GetFileName(FilePath2));
            foreach (var difference in Differences)
            {
                difference.Export(formatter, cultureInfo);
            }
            // The formatter is closed only after every row has been rendered.
            formatter.Close();
        }
    }
}
