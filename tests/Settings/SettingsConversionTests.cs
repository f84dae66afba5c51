/*
 * Converts settings files from one SID version to another through conversion plug-ins. A plug-in
 * is either found by SettingsConversionBuilder in a folder or handed directly to
 * SettingsConversion2 as a PlugIn wrapping the test's action. RunConversion calls Convert on a
 * fresh thread and waits for the success or failure callback to hand back the converted file.
 * UserMessages collects informations and warnings for the assertions. ConvertSavedFile saves and
 * reloads both the source and the converted file, so the values also pass through the file format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    /// <summary>Settings converted to another SID version through the conversion plug-in the stand-in library builds.</summary>
    public class SettingsConversionTests
    {
        /// <summary>
        /// Errors are stored with warnings, so the warning count includes both. ClearMessages and
        /// RemoveMessage touch only that list.
        /// </summary>
        private class UserMessages : IUserMessages
        {
            public readonly List<string> Informations = new List<string>();
            public readonly List<string> Warnings = new List<string>();
            public void AddError(string error) => Warnings.Add(error);
            public void AddWarning(string warning) => Warnings.Add(warning);
            public void AddInformation(string information) => Informations.Add(information);
            public void ClearMessages() => Warnings.Clear();
            public void RemoveMessage(string message) => Warnings.Remove(message);
        }

        /// <summary>
        /// Every integer starts at 10 with a range from 0 to the given maximum. That 10 is the
        /// value Speed keeps in the target when its own value is refused.
        /// </summary>
        private static ParameterDescriptor Integer(string name, int maximum) => new ParameterDescriptor
        {
            Name = new ParameterName(name), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("10"), IsSetting = true,
            Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue(maximum.ToString()))
        };

        private static SidDocument Sid(string specification, params ParameterDescriptor[] descriptors)
        {
            var sid = new SidDocument(specification, "Pump control");
            foreach (var descriptor in descriptors)
            {
                sid.Add(descriptor);
            }
            // Every SID gets a Gains array of two floats after the given descriptors, so source
            // and target always share it.
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Gains"), DataTypeDescriptor = new ArrayDescriptor(2) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(new[] { 1.5, 2 }), IsSetting = true
            });
            return sid;
        }

        /// <summary>Runs the conversion from a thread with no synchronization context, as a console host's, and gives the file it made.</summary>
        private static SettingsFile RunConversion(SettingsConversion conversion, string fileName, UserMessages messages)
        {
            SettingsFile converted = null;
            string failure = null;
            var finished = new ManualResetEventSlim();
            // Either callback stores its result and sets the event. Join waits only for Convert to
            // return, so the event wait also covers a callback that runs after that.
            var host = new Thread(() => conversion.Convert(fileName, messages, file => { converted = file; finished.Set(); }, message => { failure = message; finished.Set(); }));
            host.Start();
            host.Join();
            Assert.True(finished.Wait(5000));
            // Any failure message fails the test before the converted file is used.
            Assert.Null(failure);
            return converted;
        }

        [Fact]
        public void PlugInCarriesRenamedSettingsAndReportsWhatTheTargetLacksOrRefuses()
        {
            // Speed's maximum drops from 200 to 100, so its 150 is refused in the target. Delay
            // becomes Start Delay and keeps 7. Hours has no counterpart, and Mode is new.
            var oldSid = Sid("PUMP-2.1", Integer("Speed", 200), Integer("Delay", 100), Integer("Hours", 1000));
            var newSid = Sid("PUMP-2.2", Integer("Speed", 100), Integer("Start Delay", 100), Integer("Mode", 3));
            var source = new SettingsFile("old.settings") { Notes = "commissioning" };
            source.AssociateWith(oldSid);
            foreach (var (name, value) in new[] { ("Speed", "150"), ("Delay", "7"), ("Hours", "3") })
            {
                source.AddSetting((ParameterDescriptor)oldSid.ParameterDescriptors[new ParameterName(name)], new TextValue(value), oldSid);
            }
            source.AddSetting((ParameterDescriptor)oldSid.ArrayDescriptors[new ParameterName("Gains")], new TextValue(new[] { 3.0, 4 }), oldSid);

            // The builder looks for a plug-in in the test output folder.
            // NoPlugInForTheTargetGivesNoConversion shows it returns null when none fits.
            var conversion = new SettingsConversionBuilder(newSid, source, null, AppContext.BaseDirectory).Build();
            Assert.True(conversion.CanConvert);
            var messages = new UserMessages();
            var converted = RunConversion(conversion, "new.settings", messages);
            conversion.Dispose();

            Assert.Equal("PUMP-2.2", converted.SidSpecification);
            Assert.Equal("commissioning", converted.Notes);
            Assert.Equal(new TextValue("7"), converted.Parameter(new ParameterName("Start Delay")).TextValue);
            Assert.Equal(new TextValue(new[] { 3.0, 4 }), converted.GetArrayParameter(new ParameterName("Gains")).TextValue);
            Assert.Equal(new TextValue("10"), converted.Parameter(new ParameterName("Speed")).TextValue);
            Assert.Null(converted.GetIParameter(new ParameterName("Hours")));
            // The file is partial because Speed and Hours were not carried over.
            Assert.True(converted.IsPartial);
            Assert.Equal(new[] { "Delay is now Start Delay." }, messages.Informations);
            Assert.Equal(2, messages.Warnings.Count);
            Assert.Contains(messages.Warnings, warning => warning.StartsWith("Speed is not converted") && warning.Contains("Invalid value"));
            Assert.Contains(messages.Warnings, warning => warning.StartsWith("Hours is not converted") && warning.Contains("not found"));
            // The names are sorted because the order is not asserted. Speed appears in both lists,
            // since its value was not carried over.
            Assert.Equal(new[] { "Delay", "Hours", "Speed" }, converted.Difference.OnlyInFile1.Select(setting => setting.Descriptor.Name.DisplayName).OrderBy(name => name));
            Assert.Equal(new[] { "Mode", "Speed", "Start Delay" }, converted.Difference.OnlyInFile2.Select(setting => setting.Descriptor.Name.DisplayName).OrderBy(name => name));
        }

        /// <summary>A second-generation plug-in that runs the test's conversion.</summary>
        private class PlugIn : ISettingsConversionLibrary2
        {
            /// <summary>
            /// The action gets only the settings access. The source specification and the messages
            /// are ignored.
            /// </summary>
            private readonly Action<ISettingsAccess2> _convert;
            public PlugIn(Action<ISettingsAccess2> convert) => _convert = convert;
            public string Specification => "PUMP-2.2";
            /// <summary>
            /// This plug-in converts only from PUMP-2.1 to PUMP-2.2.
            /// </summary>
            public bool CanConvertFrom(string specification) => specification == "PUMP-2.1";
            public void Convert(string sourceSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages) => _convert(settingsAccess);
        }

        private static readonly ParameterName Valve = new ParameterName("Valve");

        /// <summary>The SIDs' Valve, whose fields the parameter table lists too.</summary>
        private static SidDocument SidWithValve(string specification)
        {
            var sid = Sid(specification);
            var fields = new[] { new StructureFieldDescriptor { Name = "Position", DataType = new IntegerDescriptor() }, new StructureFieldDescriptor { Name = "Open", DataType = new BooleanDescriptor() } };
            sid.Add(new StructureParameterDescriptor { Name = Valve, DataType = new StructureDescriptor { Fields = fields.ToList() }, InitialValue = new TextValue(new[] { new TextValue("10"), new TextValue("False") }) });
            for (var i = 0; i < fields.Length; i++)
            {
                // Each field is also listed as its own parameter, named under Valve, with its
                // index in the structure and Valve as its base.
                sid.Add(new StructureFieldParameterDescriptor { Name = new ParameterName(Valve, fields[i].Name), DataTypeDescriptor = fields[i].DataType, Index = i, BaseParameterName = Valve });
            }
            sid.Add(new LogicManagerDescriptor { Name = new ParameterName("Logic 1") });
            // Builds arrays of the given size filled with zeros.
            ParameterDescriptor Array(string name, int size) => new ParameterDescriptor { Name = new ParameterName(name), DataTypeDescriptor = new ArrayDescriptor(size) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(new double[size]) };
            // Map has index arrays of 3 and 2 values, and its output array holds 3 × 2 = 6 values.
            sid.Add(new LookupTableDescriptor { Name = new ParameterName("Map"), IndexArrayDescriptors = new[] { Array("Map.X", 3), Array("Map.Z", 2) }, OutputArrayDescriptor = Array("Map.Y", 6) });
            return sid;
        }

        /// <summary>A PUMP-2.1 file with Valve [40, True], saved and loaded, converted by the plug-in, then saved and loaded.</summary>
        private static SettingsFile ConvertSavedFile(Action<ISettingsAccess2> convert)
        {
            // The folder is deleted at the end, but only when nothing before that fails.
            var folder = Directory.CreateTempSubdirectory("conversion").FullName;
            var oldSid = SidWithValve("PUMP-2.1");
            var source = new SettingsFile(Path.Combine(folder, "old.settings"));
            source.AssociateWith(oldSid);
            source.AddSetting(oldSid.StructureParameterDescriptors[Valve], oldSid, new TextValue(new[] { new TextValue("40"), new TextValue("True") }));
            // An empty action is passed for success, and Assert.Fail for failure, so a failed save
            // fails the test.
            source.Save(() => { }, Assert.Fail);
            // The source is read back from disk, so the plug-in sees the saved values and not the
            // objects in memory.
            var conversion = new SettingsConversion2(SidWithValve("PUMP-2.2"), SettingsFile.Load(source.FilePath), null, new PlugIn(convert));
            var converted = RunConversion(conversion, Path.Combine(folder, "new.settings"), new UserMessages());
            converted.Save(() => { }, Assert.Fail);
            var loaded = SettingsFile.Load(converted.FilePath);
            Directory.Delete(folder, true);
            return loaded;
        }

        [Fact]
        public void PlugInReadsAndWritesAStructuresFields()
        {
            var read = new List<IConvertible>();
            Exception refused = null;
            var converted = ConvertSavedFile(access =>
            {
                var valve = access.SourceStructureSetting("Valve");
                read.Add(valve.Field("Position").Value);
                read.Add(valve.Field("Open").Value);
                // A dictionary with one value for a two-field structure throws. Record.Exception
                // keeps that exception for the assertion below instead of letting it end the
                // conversion.
                refused = Record.Exception(() => access.AddTargetStructureSetting("Valve", new Dictionary<string, IConvertible> { ["Position"] = 45 }));
                access.AddTargetStructureSetting("Valve", new Dictionary<string, IConvertible> { ["Position"] = 45, ["Open"] = true });
                // The value read back from the target is True, the value just written to Open, and
                // not the source's value.
                read.Add(access.TargetStructureSetting("Valve").Field("Open").Value);
            });
            Assert.Equal("40, True, True", string.Join(", ", read));
            Assert.Contains("fieldValues length", refused.Message);
            Assert.Equal(new TextValue(new[] { new TextValue("45"), new TextValue("True") }), converted.GetStructureParameter(Valve).TextValue);
        }

        [Fact]
        public void PlugInAddsALogicManagerAndSetsItsFields()
        {
            // There are ten fields, in the order the logic manager's value indexes them.
            // Logic_Inv1 is written as 1 and then overwritten with 4.
            var names = new[] { "Logic_En", "Logic_Latch", "Logic_Inv1", "Logic_Inv2", "Logic_Timer", "Logic_Out_Pre", "Logic_Out", "Logic_unused_field", "LogicFieldLut_0", "LogicFieldLut_1" };
            var values = new IConvertible[] { 1, 0, 1, 0, 2.5, 0, 1, 0, 3, 5 };
            var converted = ConvertSavedFile(access =>
            {
                access.AddTargetStructureSetting("Logic 1", names.Zip(values).ToDictionary(field => field.First, field => field.Second));
                access.TargetStructureSetting("Logic 1").Field("Logic_Inv1").Value = 4;
            });
            var logic = (LogicManagerValue)converted.GetLogicManagerParameter(new ParameterName("Logic 1")).Value;
            // Fields are read by position through a uint index. Invariant culture formats 2.5 with
            // a decimal point.
            Assert.Equal("1, 0, 4, 0, 2.5, 0, 1, 0, 3, 5", string.Join(", ", Enumerable.Range(0, 10).Select(field => Convert.ToString(logic[(uint)field], System.Globalization.CultureInfo.InvariantCulture))));
        }

        [Fact]
        public void PlugInWritesATablesIndexArraysByName()
        {
            // The dictionary lists Map.Z before Map.X, but each array lands at its descriptor's
            // place, X at index 0 and Z at index 1.
            var converted = ConvertSavedFile(access => access.AddTargetLookupTableSetting("Map", new IConvertible[] { 1, 2, 3, 4, 5, 6 },
                new Dictionary<string, IEnumerable<IConvertible>> { ["Map.Z"] = new IConvertible[] { 7, 8 }, ["Map.X"] = new IConvertible[] { 1, 2, 3 } }));
            var map = converted.GetTableParameter(new ParameterName("Map"));
            Assert.Equal(new TextValue(new[] { 1.0, 2, 3 }), map.IndexArrays[0].TextValue);
            Assert.Equal(new TextValue(new[] { 7.0, 8 }), map.IndexArrays[1].TextValue);
        }

        /// <summary>A host that clears its listeners before the posted report runs hears nothing of it.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClearedListenersHearNothingOfAnEndedConversion(bool fails)
        {
            // The source holds no settings. Whether the conversion ends well or badly depends only
            // on the plug-in throwing.
            var source = new SettingsFile("old.settings");
            source.AssociateWith(SidWithValve("PUMP-2.1"));
            var conversion = new SettingsConversion2(SidWithValve("PUMP-2.2"), source, null, new PlugIn(access =>
            {
                if (fails)
                    throw new Exception("refused");
            }));
            var context = new FoundationTests.RecordingContext();
            var heard = false;
            var host = new Thread(() =>
            {
                // Installing the context on the host thread means the end of the conversion is
                // posted to that context instead of running right away.
                SynchronizationContext.SetSynchronizationContext(context);
                conversion.Convert("new.settings", new UserMessages(), _ => heard = true, _ => heard = true);
            });
            host.Start();
            host.Join();
            // The test waits until something has been posted, clears the listeners, and only then
            // runs what was posted. Neither the success nor the failure callback may run.
            Assert.True(context.Posted.Wait(5000));
            conversion.ClearListeners();
            context.RunPosted();
            Assert.False(heard);
        }

        [Fact]
        public void NoPlugInForTheTargetGivesNoConversion()
        {
            var source = new SettingsFile("old.settings");
            // A folder that does not exist gives no plug-in. In the output folder, nothing
            // converts to PUMP-3.0, so both builds return null.
            Assert.Null(new SettingsConversionBuilder(Sid("PUMP-2.2"), source, null, "no such folder").Build());
            Assert.Null(new SettingsConversionBuilder(Sid("PUMP-3.0"), source, null, AppContext.BaseDirectory).Build());
        }
    }
}
