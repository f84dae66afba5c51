using System;
using System.Collections.Generic;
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
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Gains"), DataTypeDescriptor = new ArrayDescriptor(2) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(new[] { 1.5, 2 }), IsSetting = true
            });
            return sid;
        }

        [Fact]
        public void PlugInCarriesRenamedSettingsAndReportsWhatTheTargetLacksOrRefuses()
        {
            var oldSid = Sid("PUMP-2.1", Integer("Speed", 200), Integer("Delay", 100), Integer("Hours", 1000));
            var newSid = Sid("PUMP-2.2", Integer("Speed", 100), Integer("Start Delay", 100), Integer("Mode", 3));
            var source = new SettingsFile("old.settings") { Notes = "commissioning" };
            source.AssociateWith(oldSid);
            foreach (var (name, value) in new[] { ("Speed", "150"), ("Delay", "7"), ("Hours", "3") })
            {
                source.AddSetting((ParameterDescriptor)oldSid.ParameterDescriptors[new ParameterName(name)], new TextValue(value), oldSid);
            }
            source.AddSetting((ParameterDescriptor)oldSid.ArrayDescriptors[new ParameterName("Gains")], new TextValue(new[] { 3.0, 4 }), oldSid);

            var conversion = new SettingsConversionBuilder(newSid, source, null, AppContext.BaseDirectory).Build();
            Assert.True(conversion.CanConvert);
            var messages = new UserMessages();
            SettingsFile converted = null;
            string failure = null;
            var finished = new ManualResetEventSlim();
            // Started from a thread with no synchronization context, as a console host's.
            var host = new Thread(() => conversion.Convert("new.settings", messages, file => { converted = file; finished.Set(); }, message => { failure = message; finished.Set(); }));
            host.Start();
            host.Join();
            Assert.True(finished.Wait(5000));
            Assert.Null(failure);
            conversion.Dispose();

            Assert.Equal("PUMP-2.2", converted.SidSpecification);
            Assert.Equal("commissioning", converted.Notes);
            Assert.Equal(new TextValue("7"), converted.Parameter(new ParameterName("Start Delay")).TextValue);
            Assert.Equal(new TextValue(new[] { 3.0, 4 }), converted.GetArrayParameter(new ParameterName("Gains")).TextValue);
            Assert.Equal(new TextValue("10"), converted.Parameter(new ParameterName("Speed")).TextValue);
            Assert.Null(converted.GetIParameter(new ParameterName("Hours")));
            Assert.True(converted.IsPartial);
            Assert.Equal(new[] { "Delay is now Start Delay." }, messages.Informations);
            Assert.Equal(2, messages.Warnings.Count);
            Assert.Contains(messages.Warnings, warning => warning.StartsWith("Speed is not converted") && warning.Contains("Invalid value"));
            Assert.Contains(messages.Warnings, warning => warning.StartsWith("Hours is not converted") && warning.Contains("not found"));
            Assert.Equal(new[] { "Delay", "Hours", "Speed" }, converted.Difference.OnlyInFile1.Select(setting => setting.Descriptor.Name.DisplayName).OrderBy(name => name));
            Assert.Equal(new[] { "Mode", "Speed", "Start Delay" }, converted.Difference.OnlyInFile2.Select(setting => setting.Descriptor.Name.DisplayName).OrderBy(name => name));
        }

        [Fact]
        public void NoPlugInForTheTargetGivesNoConversion()
        {
            var source = new SettingsFile("old.settings");
            Assert.Null(new SettingsConversionBuilder(Sid("PUMP-2.2"), source, null, "no such folder").Build());
            Assert.Null(new SettingsConversionBuilder(Sid("PUMP-3.0"), source, null, AppContext.BaseDirectory).Build());
        }
    }
}
