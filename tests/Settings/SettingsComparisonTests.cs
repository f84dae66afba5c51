/*
 * Builds one SID document in the constructor with integer, text, array, lookup-table, structure
 * and logic-manager descriptors, and makes settings files from name/value pairs checked against
 * it. The tests compare two files with SettingsFileDifference and check which name differences can
 * carry a value onto another, by descriptor kind and by array size. Other tests export differences
 * as HTML and settings as delimited text. Descriptor resolves a name only among parameter and
 * array descriptors, so File adds only those kinds. Table, structure and logic settings are built
 * from the SID's own collections.
 */
using System;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Settings;
using Obtanix.Settings.SettingsComparison;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    /// <summary>Two settings files compared, differences mapped, and settings exported as text.</summary>
    public class SettingsComparisonTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh SID.
        /// </summary>
        private readonly SidDocument _sid = new SidDocument("PUMP-2.1", "Pump control");

        public SettingsComparisonTests()
        {
            _sid.Add(Integer("Speed", "10"));
            _sid.Add(Integer("Delay", "5"));
            _sid.Add(Integer("Start Delay", "5"));
            // The initial value holds a comma and quotes, which the delimited export has to quote.
            _sid.Add(new ParameterDescriptor { Name = new ParameterName("Label"), DataTypeDescriptor = new StringDescriptor { MaximumLength = 8 }, InitialValue = new TextValue("a, \"b\"") });
            _sid.Add(Array("Curve.X", 0, 50, 100));
            _sid.Add(Array("Curve.Y", 5, 1, 3));
            // Curve.X and Curve.Y are added first so that Descriptor can resolve them. Both hold 3
            // values, so the table has three points.
            _sid.Add(new LookupTableDescriptor { Name = new ParameterName("Curve"), IndexArrayDescriptors = new[] { Descriptor("Curve.X") }, OutputArrayDescriptor = Descriptor("Curve.Y") });
            var valve = new StructureDescriptor { Fields = { new StructureFieldDescriptor { Name = "Position", DataType = new IntegerDescriptor() } } };
            // Valve is a structure with one integer field, Position, whose initial value is 40.
            _sid.Add(new StructureParameterDescriptor { Name = new ParameterName("Valve"), DataType = valve, InitialValue = new TextValue(new[] { new TextValue("40") }) });
            _sid.Add(new LogicManagerDescriptor { Name = new ParameterName("Logic 1") });
        }

        /// <summary>
        /// Integer settings are limited to 0 and 100, which is what lets two integer differences
        /// map onto each other.
        /// </summary>
        private static ParameterDescriptor Integer(string name, string initial) => new ParameterDescriptor
        {
            Name = new ParameterName(name), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue(initial),
            Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
        };

        /// <summary>
        /// The array's size is the number of values given. The "%" unit appears at the end of each
        /// exported array row.
        /// </summary>
        private static ParameterDescriptor Array(string name, params double[] values) => new ParameterDescriptor
        {
            Name = new ParameterName(name), DataTypeDescriptor = new ArrayDescriptor(values.Length) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(values), Units = "%"
        };

        /// <summary>
        /// A name that is not a parameter descriptor falls back to the array descriptors. A name
        /// that is in neither gives null.
        /// </summary>
        private ParameterDescriptor Descriptor(string name) =>
            (ParameterDescriptor)(_sid.ParameterDescriptors[new ParameterName(name)] ?? _sid.ArrayDescriptors[new ParameterName(name)]);

        private SettingsFile File(string path, params (string Name, string Value)[] settings)
        {
            var file = new SettingsFile(path);
            foreach (var setting in settings)
            {
                // Each value is added against the shared SID.
                file.AddSetting(Descriptor(setting.Name), new TextValue(setting.Value), _sid);
            }
            return file;
        }

        [Fact]
        public void ComparisonRowsChangedValuesAndSettingsOfOneFileOnly()
        {
            // Speed changes, Label is equal, Delay exists only in the old file and Start Delay
            // only in the new one.
            var old = File("old.settings", ("Speed", "42"), ("Label", "x"), ("Delay", "7"));
            var renamed = File("new.settings", ("Speed", "43"), ("Label", "x"), ("Start Delay", "5"));

            var difference = new SettingsFileDifference(old.FilePath, renamed.FilePath);
            difference.Compare(old, renamed);
            // Rows are sorted by name, and Label is left out because its values match. A setting
            // found in one file only has an empty value on the other side, for example "Delay|7|".
            Assert.Equal(new[] { "Delay|7|", "Speed|42|43", "Start Delay||5" },
                difference.Differences.Select(row => row.Name + "|" + row.Value1 + "|" + row.Value2));
            // OtherFileName names the file that lacks the setting. For Delay, found only in the
            // old file, that is new.settings.
            var removed = Assert.Single(difference.OnlyInFile1);
            Assert.Equal("new.settings", removed.OtherFileName);
            var added = Assert.Single(difference.OnlyInFile2);

            // The setting renamed between the files takes the old one's value.
            Assert.True(added.CanMap(removed));
            // MapValue writes Delay's 7 into the renamed file under Start Delay and returns the
            // parameter now stored there.
            var mapped = (IBasicParameter)added.MapValue(removed, renamed, _sid);
            Assert.Equal(new TextValue("7"), renamed.Parameter(new ParameterName("Start Delay")).TextValue);
            Assert.Same(mapped, renamed.Parameter(new ParameterName("Start Delay")));
        }

        [Fact]
        public void EachDifferenceKindMapsOnlyValuesItsDescriptorTakes()
        {
            var target = new SettingsFile("target.settings");
            var speed = NameDifferenceFactory.BuildNameDifference(Descriptor("Speed"), new TextValue("12"), "a");
            // An integer difference refuses a text value, and it also refuses a difference that
            // carries no value.
            Assert.False(speed.CanMap(NameDifferenceFactory.BuildNameDifference(Descriptor("Label"), new TextValue("fast"), "a")));
            Assert.False(speed.CanMap(NameDifferenceFactory.BuildNameDifference(Descriptor("Speed"), null, "a")));

            var table = (LookupTableDescriptor)_sid.LookupTableDescriptors[new ParameterName("Curve")];
            var source = File("source.settings");
            // AddSetting on a table returns the table parameter with its initial points. Its
            // difference displays "<Table>" instead of values.
            var tableDifference = NameDifferenceFactory.BuildNameDifference(source.AddSetting(table), "a");
            Assert.Equal(new TextValue("<Table>"), tableDifference.DisplayValue);
            Assert.True(tableDifference.CanMap(tableDifference));
            Assert.False(tableDifference.CanMap(speed));
            // A difference of another kind maps to nothing and returns null.
            Assert.Null(tableDifference.MapValue(speed, target, _sid));
            // An output array of 2 values cannot take the 3 values of Curve.Y.
            var shorter = new LookupTableDescriptor { Name = table.Name, OutputArrayDescriptor = Array("Curve.Y", 1, 2) };
            Assert.False(NameDifferenceFactory.BuildNameDifference(shorter, null, "a").CanMap(tableDifference));
            // Mapping the table onto itself copies its output array 5, 1, 3 into the target file.
            tableDifference.MapValue(tableDifference, target, _sid);
            Assert.Equal(new TextValue(new[] { 5.0, 1, 3 }), target.GetTableParameter(table.Name).OutputArray.TextValue);

            var logic = (LogicManagerDescriptor)_sid.LogicManagerDescriptors[new ParameterName("Logic 1")];
            // A logic manager value made of true and 2 maps. A difference with a null value does
            // not.
            var logicDifference = NameDifferenceFactory.BuildNameDifference(logic, new LogicManagerValue(new IConvertible[] { true, 2 }), "a");
            Assert.False(logicDifference.CanMap(NameDifferenceFactory.BuildNameDifference(logic, null, "a")));
            logicDifference.MapValue(logicDifference, target, _sid);
            Assert.Equal(new LogicManagerValue(new IConvertible[] { true, 2 }), target.GetLogicManagerParameter(logic.Name).Value);

            var valve = _sid.StructureParameterDescriptors[new ParameterName("Valve")];
            var valveDifference = NameDifferenceFactory.BuildNameDifference(valve, new TextValue(new[] { new TextValue("60") }), "a");
            // "open" is not a valid value for the integer Position field, so it cannot map, while
            // "60" can.
            Assert.False(valveDifference.CanMap(NameDifferenceFactory.BuildNameDifference(valve, new TextValue(new[] { new TextValue("open") }), "a")));
            valveDifference.MapValue(valveDifference, target, _sid);
            Assert.Equal(new TextValue(new[] { new TextValue("60") }), target.GetStructureParameter(valve.Name).TextValue);
        }

        [Fact]
        public void ArraysAndTablesOfAnotherSizeAreNotMapped()
        {
            var table = (LookupTableDescriptor)_sid.LookupTableDescriptors[new ParameterName("Curve")];
            var threePoints = NameDifferenceFactory.BuildNameDifference(new SettingsFile("source.settings").AddSetting(table), "a");
            // This table has two points against the original's three, so it cannot take its
            // values.
            var twoPoints = new LookupTableDescriptor { Name = table.Name, IndexArrayDescriptors = new[] { Array("Curve.X", 0, 100) }, OutputArrayDescriptor = Array("Curve.Y", 5, 3) };
            Assert.False(NameDifferenceFactory.BuildNameDifference(twoPoints, null, "a").CanMap(threePoints));

            // Array size decides the mapping, not the values. A size-2 array refuses three values,
            // while a size-3 array takes them even though its own values differ.
            var steps = NameDifferenceFactory.BuildNameDifference(Array("Steps", 15, 25, 35), new TextValue(new[] { 15.0, 25, 35 }), "a");
            Assert.False(NameDifferenceFactory.BuildNameDifference(Array("Steps", 10, 20), null, "a").CanMap(steps));
            Assert.True(NameDifferenceFactory.BuildNameDifference(Array("Steps", 10, 20, 30), null, "a").CanMap(steps));
        }

        [Fact]
        public void DifferencesAsHtmlAndSettingsAsDelimitedTextQuoteTheirValues()
        {
            var file1 = File("one.settings", ("Label", "a, \"b\""), ("Speed", "1"));
            // Speed is equal in both files, so the HTML table has only the Label row. The file
            // name's "&" becomes "&amp;", quotes become "&quot;" and angle brackets are escaped
            // too.
            var file2 = File("two & three.settings", ("Label", "<c>"), ("Speed", "1"));
            var difference = new SettingsFileDifference(file1.FilePath, file2.FilePath);
            difference.Compare(file1, file2);
            var html = new StringWriter();
            difference.Export(new HtmlSettingsFileDifferenceFormatter(html), null);
            Assert.Equal("<html><body><table>\n<tr><th>Setting</th><th>one.settings</th><th>two &amp; three.settings</th></tr>\n"
                + "<tr><td>Label</td><td>a, &quot;b&quot;</td><td>&lt;c&gt;</td></tr>\n</table></body></html>\n", html.ToString().Replace("\r\n", "\n"));

            // Curve is added after the comparison, so it appears only in the text export.
            file1.AddSetting((LookupTableDescriptor)_sid.LookupTableDescriptors[new ParameterName("Curve")]);
            var text = new MemoryStream();
            var formatter = new DelimitedTextExportFormatter(new DelimitedTextWriter(text, ';'));
            // The header writes the title line, then one separator-joined row for each pair in the
            // two-dimensional array.
            formatter.RenderHeader("Pump 1", new[,] { { "SID", "PUMP-2.1" } }, null);
            foreach (var name in new[] { "Label", "Speed", "Curve" })
            {
                // Each parameter writes itself with invariant culture. Label is quoted with its
                // inner quotes doubled and has an empty unit field. Curve writes one row for each
                // of its arrays, each ending with "%".
                file1.GetIParameter(new ParameterName(name)).Export(formatter, null, System.Globalization.CultureInfo.InvariantCulture);
            }
            formatter.Close();
            // Windows line endings are normalized so the same expected text holds on any platform.
            Assert.Equal("Pump 1\nSID;PUMP-2.1\nLabel;\"a, \"\"b\"\"\";\nSpeed;1;\nCurve.X;0;50;100;%\nCurve.Y;5;1;3;%\n",
                System.Text.Encoding.UTF8.GetString(text.ToArray()).Replace("\r\n", "\n"));
        }
    }
}
