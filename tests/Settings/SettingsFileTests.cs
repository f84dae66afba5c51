/*
 * Tests for settings files, built on one SID that holds a setting of each kind: a ranged integer,
 * a string, a float array, a scaled array, a lookup table, a structure and a logic manager, plus
 * one integer that is not a setting. A simulated pump device and a connected simulated session
 * back a ParameterDocument. Some tests fill a file by hand, save it and load it again. Others read
 * the device into a file through the document's read settings and then write that file back
 * through its write settings. RunAll drives both of these step-by-step processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Simulation;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    /// <summary>Settings files: saved and loaded, read from a device and written to one.</summary>
    public class SettingsFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder,
        /// and Dispose deletes it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("settings").FullName;
        /// <summary>
        /// The tests expect these two strings back from a saved file, as SidSpecification and as
        /// ApplicationDescription.
        /// </summary>
        private readonly SidDocument _sid = new SidDocument("PUMP-2.1", "Pump control");
        private readonly SimulatedDevice _pump;
        private readonly ParameterDocument _document;

        public SettingsFileTests()
        {
            // Speed is the only setting with limits, 0 to 100; a loaded file must still refuse 101
            // with an ArgumentException.
            _sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Speed"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("10"), IsSetting = true,
                Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
            });
            // The initial text holds a comma and quotes, and it must come back unchanged after a
            // save and a load; at six characters it fits the limit of eight.
            _sid.Add(new ParameterDescriptor { Name = new ParameterName("Label"), DataTypeDescriptor = new StringDescriptor { MaximumLength = 8 }, InitialValue = new TextValue("a, \"b\""), IsSetting = true });
            // Hours is not flagged as a setting, so a device read leaves it out of the file and
            // the count of seven settings does not include it.
            _sid.Add(new ParameterDescriptor { Name = new ParameterName("Hours"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("0") });
            // Builds a float array setting whose length and initial value come from the given
            // values; Gains and both arrays of Curve use it.
            ParameterDescriptor Array(string name, params double[] values) => new ParameterDescriptor
            {
                Name = new ParameterName(name), DataTypeDescriptor = new ArrayDescriptor(values.Length) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(values), IsSetting = true
            };
            _sid.Add(Array("Gains", 1.5, 2));
            // The device holds ten times the shown value, as whole numbers.
            _sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Flow"), DataTypeDescriptor = new ArrayDescriptor(2) { DataTypeDescriptor = new FloatDescriptor(), DeviceDataType = new IntegerDescriptor(), Expression = new ExpressionDescriptor(10, 0) },
                InitialValue = new TextValue(new[] { 0.5, 1 }), IsSetting = true
            });
            // The table has no setting flag of its own and relies on its arrays, which carry the
            // flag; the device test overwrites Curve.Y directly on the pump.
            _sid.Add(new LookupTableDescriptor { Name = new ParameterName("Curve"), IndexArrayDescriptors = new[] { Array("Curve.X", 0, 50, 100) }, OutputArrayDescriptor = Array("Curve.Y", 5, 1, 3) });
            // A structure with two fields, an integer and a boolean, in the order its values are
            // given.
            var valve = new StructureDescriptor
            {
                Fields = { new StructureFieldDescriptor { Name = "Position", DataType = new IntegerDescriptor() }, new StructureFieldDescriptor { Name = "Open", DataType = new BooleanDescriptor() } }
            };
            // The device test expects this 40/True value back on the pump after a write, because
            // the read took place before the pump's Valve was changed.
            _sid.Add(new StructureParameterDescriptor { Name = new ParameterName("Valve"), DataType = valve, InitialValue = new TextValue(new[] { new TextValue("40"), new TextValue("True") }) });
            // Logic 2 has only a name; its values are set directly in the pump's LogicManagers
            // dictionary.
            _sid.Add(new LogicManagerDescriptor { Name = new ParameterName("Logic 2") });
            // The simulated device is built from the same SID, so it knows every name the document
            // and the files use.
            _pump = new SimulatedDevice("pump-1", _sid);
            var session = new SimulatedSession(_pump);
            // The session is connected before it is given to the document.
            session.Connect();
            // The host hands the document its device settings: reads go through a saver, writes through a loader.
            ParameterDocument.DeviceSettingsDelegate deviceSettings = (document, parameters, arrays, tables, logicManagers, structures, sid, _) =>
                new DeviceSettings(document, parameters, arrays, tables, logicManagers, structures, sid,
                    new SettingsSaver(document, parameters.Values, arrays.Values, tables.Values, logicManagers.Values, structures.Values));
            // The document maps the SID to the device name "Pump 1"; tests get their read and
            // write processes from GetSettingsForRead and GetSettingsForWrite.
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), _sid), session, new SimulatedParameterBuilder(), deviceSettings, new ChangeStatus());
        }

        public void Dispose()
        {
            // A recursive delete, because the tests leave their saved files inside the folder.
            Directory.Delete(_folder, true);
        }

        private string PathOf(string name) => Path.Combine(_folder, name);

        /// <summary>
        /// The success callback does nothing, and the failure callback records its message; any
        /// reported failure then fails the assertion.
        /// </summary>
        private static void Save(ISettingsFile file)
        {
            string failure = null;
            file.Save(() => { }, message => failure = message);
            Assert.Null(failure);
        }

        /// <summary>Calls next until it has nothing left, waiting each time for the setting's report.</summary>
        private static List<T> RunAll<T>(Func<Action<T>, bool> next)
        {
            var reports = new List<T>();
            // An AutoResetEvent clears itself after each successful wait, so each pass of the loop
            // waits for its own report. A report that arrives before the wait starts is not lost.
            var reported = new AutoResetEvent(false);
            // The loop ends when next returns false. Each callback stores its report before it
            // signals, so the list is complete when the loop ends.
            while (next(report => { reports.Add(report); reported.Set(); }))
            {
                // A report that does not come within five seconds fails the test instead of
                // hanging it.
                Assert.True(reported.WaitOne(5000));
            }
            return reports;
        }

        /// <summary>
        /// Reads every setting from the device into the given file, then saves the file. The
        /// settings are returned so that callers can check Count and ReadFailed.
        /// </summary>
        private IDeviceSettings ReadDeviceInto(SettingsFile file)
        {
            var settings = _document.GetSettingsForRead();
            settings.File = file;
            // Only the success flag of each step is kept, and every flag must be true.
            Assert.All(RunAll<bool>(report => settings.SaveNextSetting((succeeded, name) => report(succeeded))), Assert.True);
            string failure = null;
            settings.Save(() => { }, message => failure = message);
            Assert.Null(failure);
            return settings;
        }

        /// <summary>
        /// Writes each setting in the file to the device and returns one (result, name) pair per
        /// setting. When nonDefaultOnly is true, settings that still hold their default are
        /// expected to report Skipped.
        /// </summary>
        private List<(WriteSettingResult, ParameterName)> WriteToDevice(ISettingsFile file, bool nonDefaultOnly)
        {
            var settings = _document.GetSettingsForWrite();
            settings.File = file;
            settings.WriteNonDefaultSettingsOnly = nonDefaultOnly;
            var reports = RunAll<(WriteSettingResult, ParameterName)>(report => settings.WriteNextSetting((result, name) => report((result, name))));
            Assert.False(settings.WriteHasFailed);
            return reports;
        }

        /// <summary>
        /// Each kind is added in its own way: Speed and Gains with explicit values, Label and Curve
        /// with no value, so they keep their initial values, and a logic manager that is not in the
        /// SID.
        /// </summary>
        [Fact]
        public void SavedFileLoadsWithTheSameSettingsOfEveryKind()
        {
            var file = new SettingsFile(PathOf("all.settings")) { Notes = "commissioning" };
            file.AssociateWith(_sid);
            file.AddSetting((ParameterDescriptor)_sid.ParameterDescriptors[new ParameterName("Speed")], new TextValue("42"), _sid);
            file.AddSetting((ParameterDescriptor)_sid.ParameterDescriptors[new ParameterName("Label")], _sid);
            file.AddSetting((ParameterDescriptor)_sid.ArrayDescriptors[new ParameterName("Gains")], new TextValue(new[] { 3.25, 4 }), _sid);
            file.AddSetting((LookupTableDescriptor)_sid.LookupTableDescriptors[new ParameterName("Curve")]);
            file.AddSetting(_sid.StructureParameterDescriptors[new ParameterName("Valve")], new TextValue(new[] { new TextValue("75"), new TextValue("False") }));
            var logic = new LogicManagerDescriptor { Name = new ParameterName("Logic 1") };
            file.AddSetting(logic, new LogicManagerValue(new IConvertible[] { true, false, 3, "AND" }));
            Save(file);

            var loaded = SettingsFile.Load(file.FilePath);
            Assert.Equal("PUMP-2.1", loaded.SidSpecification);
            Assert.Equal("commissioning", loaded.Notes);
            // Six settings: Speed, Label, Gains, Curve, Valve and Logic 1.
            Assert.Equal(6, loaded.Cast<IParameter>().Count());
            foreach (IParameter setting in file)
            {
                // Where GetIParameter returns null, the copy is taken to be the Curve table, which
                // is the file's only table.
                var copy = loaded.GetIParameter(setting.Name) ?? loaded.GetTableParameter(new ParameterName("Curve"));
                Assert.True(copy.IsValued);
                Assert.True(setting.HasSameValueAs(copy), setting.Name.ToString());
            }
            Assert.Equal(new TextValue("42"), loaded.Parameter(new ParameterName("Speed")).TextValue);
            Assert.Equal(new TextValue("a, \"b\""), loaded.Parameter(new ParameterName("Label")).TextValue);
            // Index 3 of the four logic values is "AND".
            Assert.Equal("AND", loaded.GetLogicManagerParameter(logic.Name).Value is LogicManagerValue value ? value[3] : null);

            // A loaded setting is written like any other, and still checked against its SID rules.
            var gains = loaded.GetArrayParameter(new ParameterName("Gains"));
            // Index 1 replaces the second element, so {3.25, 4} becomes {3.25, 6}.
            gains.WriteValues(1, new[] { new TextValue("6") }, null);
            Assert.Equal(new TextValue(new[] { 3.25, 6 }), gains.TextValue);
            Assert.True(loaded.HasChanged);
            // 101 is above the maximum of 100 taken from the SID, so the write throws.
            Assert.Throws<ArgumentException>(() => loaded.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("101"), null));
        }

        [Fact]
        public void StructureKeepsItsFieldsOverSavesAndLoads()
        {
            var file = new SettingsFile(PathOf("valve.settings"));
            file.AddSetting(_sid.StructureParameterDescriptors[new ParameterName("Valve")], new TextValue(new[] { new TextValue("75"), new TextValue("False") }));
            Save(file);
            // Saving a loaded file again must not lose the structure's field definitions.
            Save(SettingsFile.Load(file.FilePath));
            var valve = SettingsFile.Load(file.FilePath).GetStructureParameter(new ParameterName("Valve"));
            // Both fields survive, so the later write of 60/True matches the structure's shape.
            Assert.Equal(2, valve.Descriptor.Fields.Count);
            valve.WriteValue(new TextValue(new[] { new TextValue("60"), new TextValue("True") }), null);
            Assert.Equal(new TextValue(new[] { new TextValue("60"), new TextValue("True") }), valve.TextValue);
        }

        [Fact]
        public void SettingsOfOneValueAreSavedAndLoaded()
        {
            // Trim and Seal are not in the SID, and each holds exactly one value.
            var trim = new ParameterDescriptor { Name = new ParameterName("Trim"), DataTypeDescriptor = new ArrayDescriptor(1) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(new[] { 0.5 }) };
            var seal = new StructureParameterDescriptor
            {
                Name = new ParameterName("Seal"), DataType = new StructureDescriptor { Fields = { new StructureFieldDescriptor { Name = "Wear", DataType = new IntegerDescriptor() } } },
                InitialValue = new TextValue(new[] { new TextValue("3") })
            };
            var file = new SettingsFile(PathOf("one.settings"));
            file.AddSetting(trim, new TextValue(new[] { 0.75 }), _sid);
            file.AddSetting(seal, new TextValue(new[] { new TextValue("4") }));
            Save(file);
            var loaded = SettingsFile.Load(file.FilePath);
            // A one-element array and a one-field structure each read back as the bare value,
            // "0.75" and "4".
            Assert.Equal("0.75", loaded.GetArrayParameter(trim.Name).TextValue.AsString());
            Assert.Equal("4", loaded.GetStructureParameter(seal.Name).TextValue.AsString());
        }

        [Fact]
        public void FileThatIsNotWholeIsRefused()
        {
            var file = new SettingsFile(PathOf("whole.settings"));
            file.AddSetting((ParameterDescriptor)_sid.ParameterDescriptors[new ParameterName("Speed")], _sid);
            Save(file);
            var bytes = File.ReadAllBytes(file.FilePath);

            // Cutting the last 20 bytes must cause a load failure whose message starts with the
            // data error.
            File.WriteAllBytes(PathOf("cut.settings"), bytes.Take(bytes.Length - 20).ToArray());
            var cut = Assert.Throws<Exception>(() => SettingsFile.Load(PathOf("cut.settings")));
            Assert.StartsWith("Unable to deserialize settings data", cut.Message);

            // Text that does not begin with a header is refused with the header error instead.
            File.WriteAllText(PathOf("text.settings"), "{\"Settings\":[]}");
            var headless = Assert.Throws<Exception>(() => SettingsFile.Load(PathOf("text.settings")));
            Assert.StartsWith("Unable to deserialize settings header data", headless.Message);
        }

        [Fact]
        public void DeviceSettingsReadIntoAFileAreWrittenBackToTheDevice()
        {
            // Speed is changed through the document, so the read below is expected to find 60 on
            // the device.
            _document.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("60"), null);
            _pump.Write(new ParameterName("Curve.Y"), new TextValue(new[] { 7.0, 8, 9 }));
            var logic = new ParameterName("Logic 2");
            _pump.LogicManagers[logic] = new LogicManagerValue(new IConvertible[] { 1, 0, 4 });
            var settings = ReadDeviceInto(new SettingsFile(PathOf("pump.settings")));
            // Seven settings are read; Hours is the only parameter left out.
            Assert.Equal(7, settings.Count);
            Assert.False(settings.ReadFailed);

            var file = SettingsFile.Load(PathOf("pump.settings"));
            Assert.Equal("Pump control", file.ApplicationDescription);
            Assert.Null(file.GetIParameter(new ParameterName("Hours")));
            Assert.Equal(new TextValue("60"), file.Parameter(new ParameterName("Speed")).TextValue);

            _pump.Write(new ParameterName("Speed"), new TextValue("20"));
            _pump.Write(new ParameterName("Curve.Y"), new TextValue(new[] { 0.0, 0, 0 }));
            _pump.Write(new ParameterName("Valve"), new TextValue(new[] { new TextValue("1"), new TextValue("False") }));
            _pump.LogicManagers[logic] = new LogicManagerValue(new IConvertible[] { 0, 0, 0 });
            var reports = WriteToDevice(file, false);
            // The order of the reports is not fixed, so the names are sorted on both sides before
            // they are compared.
            Assert.Equal(new[] { "Speed", "Label", "Gains", "Flow", "Curve", "Valve", "Logic 2" }.OrderBy(name => name), reports.Select(report => report.Item2.ToString()).OrderBy(name => name));
            Assert.All(reports, report => Assert.Equal(WriteSettingResult.Success, report.Item1));
            // Every value changed on the pump after the read is back at the value the file holds.
            Assert.Equal(new TextValue("60"), _pump.Read(new ParameterName("Speed")));
            Assert.Equal(new TextValue(new[] { 7.0, 8, 9 }), _pump.Read(new ParameterName("Curve.Y")));
            Assert.Equal(new TextValue(new[] { new TextValue("40"), new TextValue("True") }), _pump.Read(new ParameterName("Valve")));
            Assert.Equal(new LogicManagerValue(new IConvertible[] { 1, 0, 4 }), _pump.LogicManagers[logic]);
        }

        [Fact]
        public void ScaledArrayIsShownInTheFileAndWrittenBackInTheDevicesForm()
        {
            var flow = new ParameterName("Flow");
            // The device holds 15 and -3, which the file shows as 1.5 and -0.3.
            _pump.Write(flow, new TextValue(new[] { 15.0, -3 }));
            ReadDeviceInto(new SettingsFile(PathOf("flow.settings")));
            var file = SettingsFile.Load(PathOf("flow.settings"));
            Assert.Equal(new TextValue(new[] { 1.5, -0.3 }), file.GetArrayParameter(flow).TextValue);
            _pump.Write(flow, new TextValue(new[] { 0.0, 0 }));
            // The write turns 1.5 and -0.3 back into 15 and -3 on the device.
            WriteToDevice(file, false);
            Assert.Equal(new TextValue(new[] { 15.0, -3 }), _pump.Read(flow));
        }

        [Fact]
        public void OnlyChosenGroupsAreReadAndOnlyNonDefaultSettingsWritten()
        {
            var settings = _document.GetSettingsForRead();
            // The group names Speed, Gains and Hours, but Hours is not a setting, so Count is 2
            // and only Speed and Gains are read, in that order.
            settings.SaveSettingsGroups = new List<GroupDescriptor> { new GroupDescriptor { ParameterNames = { new ParameterName("Speed"), new ParameterName("Gains"), new ParameterName("Hours") } } };
            Assert.Equal(2, settings.Count);
            var file = new SettingsFile(PathOf("part.settings"));
            settings.File = file;
            var names = RunAll<ParameterName>(report => settings.SaveNextSetting((succeeded, name) => report(name)));
            Assert.Equal(new[] { new ParameterName("Speed"), new ParameterName("Gains") }, names);

            // The file read Speed at its default of 10; changing it to 30 makes it the only
            // setting in the file that is not at its default.
            file.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("30"), null);
            // Gains in the file keeps its default of {1.5, 2}, so it is skipped, and the device's
            // {9, 9} stays in place.
            _pump.Write(new ParameterName("Gains"), new TextValue(new[] { 9.0, 9 }));
            var reports = WriteToDevice(file, true);
            Assert.Equal(WriteSettingResult.Success, reports.Single(report => report.Item2.Equals(new ParameterName("Speed"))).Item1);
            // Every setting except Speed, including Gains, reports Skipped.
            Assert.All(reports.Where(report => !report.Item2.Equals(new ParameterName("Speed"))), report => Assert.Equal(WriteSettingResult.Skipped, report.Item1));
            Assert.Equal(new TextValue("30"), _pump.Read(new ParameterName("Speed")));
            Assert.Equal(new TextValue(new[] { 9.0, 9 }), _pump.Read(new ParameterName("Gains")));
        }
    }
}
