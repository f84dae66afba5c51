/*
 * Unit tests of the SID descriptors and of the maps from devices to their SIDs. Each test builds
 * its descriptors in code and checks results against worked numbers: bit fields packed into an
 * integer, arrays scaled between device and user units, structures with one value per field, event
 * status attributes and commands, and the finding of parameter descriptors through device names.
 * The tests share only the German culture, whose decimal comma shows which culture a conversion
 * used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Xunit;

namespace Tests
{
    public class CompoundDescriptorTests
    {
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        [Fact]
        public void BitFieldsReadAndWriteTheirBitsOfTheBase()
        {
            // Bits 4 to 6 hold the mode, so the field holds 0 to 7, and only 5 has a name.
            var mode = new BitFieldEnumeratedIntegerDescriptor
            {
                StartBit = 4, BitCount = 3,
                Elements = new List<EnumerationDescriptor.EnumerationElement> { new(5, "Auto") }
            };
            // 95 is 1011111 in binary; bits 6, 5 and 4 read 101, which is 5 and is shown by its
            // name Auto.
            Assert.Equal("Auto", mode.ExtractFieldValue(new TextValue("95")));
            // In two's complement -96 ends in 10100000, so the field reads 010, which is 2; a
            // value with no element is shown as its number.
            Assert.Equal("2", mode.ExtractFieldValue(new TextValue("-96")));
            // -97 ends in 10011111; writing 3 (011) sets bit 5 and leaves every bit outside the
            // field as it was, giving ...10111111, which is -65.
            Assert.Equal(new TextValue("-65"), mode.InsertFieldValue(new TextValue("3"), new TextValue("-97")));
            // A name is accepted as input: Auto (101) written over the empty field of 15 gives 15
            // + 16 + 64 = 95.
            Assert.Equal(new TextValue("95"), mode.InsertFieldValue(new TextValue("Auto"), new TextValue("15")));
            // 8 needs a fourth bit, so it is refused, and writing it throws instead of being cut
            // to three bits.
            Assert.False(mode.IsValidValue(new TextValue("8")));
            Assert.Throws<FormatException>(() => mode.InsertFieldValue(new TextValue("8"), new TextValue("0")));
            // The upper limit is given by the name Auto and the lower one by the number 1; with
            // them Auto passes and 1 fails.
            var limits = (new RangeLimitDescriptor(false, new TextValue("1")), new RangeLimitDescriptor(true, new TextValue("Auto")));
            Assert.True(mode.IsValidValue(new TextValue("Auto"), limits.Item1, limits.Item2));
            Assert.False(mode.IsValidValue(new TextValue("1"), limits.Item1, limits.Item2));

            var flag = new BitFieldBooleanDescriptor { StartBit = 0 };
            Assert.Equal("True", flag.ExtractFieldValue(new TextValue("3")));
            // Lowercase false is accepted and clears bit 0 alone, so 3 becomes 2.
            Assert.Equal(new TextValue("2"), flag.InsertFieldValue(new TextValue("false"), new TextValue("3")));
        }

        [Fact]
        public void ArraysConvertBetweenDeviceAndUserValues()
        {
            var array = new ArrayDescriptor(2)
            {
                DataTypeDescriptor = new FloatDescriptor(),
                DeviceDataType = new IntegerDescriptor(),
                Expression = new ExpressionDescriptor(10, 0)
            };
            // Here each device value comes out divided by 10: 15 becomes 1,50 and -3 becomes
            // -0,30, formatted with 0.00 in German and joined by a comma and a space.
            var user = array.DeviceToUser(new TextValue(new[] { 15.0, -3 }), "0.00", German);
            Assert.Equal("1,50, -0,30", user.AsString());
            Assert.Equal(new TextValue(new[] { 15.0, -3 }), array.UserToDevice(user));
            // German 0,17 becomes 1.7 on the device scale, and the integer device value is 2.
            Assert.Equal(new TextValue("2"), array.UserToDevice(new TextValue(new[] { new TextValue("0,17", German) }))[0]);
        }

        [Fact]
        public void StructuresHoldOneValueForEachField()
        {
            var structure = new StructureDescriptor
            {
                Fields = { new StructureFieldDescriptor { Name = "Id", DataType = new IntegerDescriptor() }, new StructureFieldDescriptor { Name = "On", DataType = new BooleanDescriptor() } }
            };
            var value = new TextValue(new[] { new TextValue("7"), new TextValue("True") });
            Assert.True(structure.CanParse(value));
            // Parsing needs one value per field, each valid for its field's type, so a single
            // value fails, and so does x in the integer field.
            Assert.False(structure.CanParse(new TextValue(new[] { new TextValue("7") })));
            Assert.False(structure.CanParse(new TextValue(new[] { new TextValue("x"), new TextValue("True") })));
            Assert.Equal(new TextValue("True"), structure.ExtractFieldValue(value, 1));
            // Inserting returns a new value with field 0 replaced, and the original keeps its 7.
            var changed = structure.InsertFieldValue(value, new TextValue("8"), 0);
            Assert.Equal(new TextValue(new[] { new TextValue("8"), new TextValue("True") }), changed);
            Assert.Equal(new TextValue("7"), value[0]);

            var stream = new DataStream();
            // BinaryWriter writes each string in UTF-8 after a length prefix, and the structure
            // reads one per field; the stream is left open and rewound so that it can be read.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write("9");
                writer.Write("False");
            }
            stream.Position = 0;
            Assert.Equal(new TextValue(new[] { new TextValue("9"), new TextValue("False") }), structure.ReadValueFromStream(stream));
        }

        [Fact]
        public void EventStatusResolvesAttributesAndSendsCommands()
        {
            // Severity is constant, so its value comes from each event's descriptor; Time is
            // variable and has none.
            var severity = new EventStatusDescriptor.AttributeDescriptor { Name = new ParameterName("Severity"), IsConstant = true };
            var time = new EventStatusDescriptor.AttributeDescriptor { Name = new ParameterName("Time") };
            var events = new EventStatusDescriptor
            {
                Attributes = { severity, time },
                Events = { new EventStatusDescriptor.EventDescriptor { Id = 3, ConstantAttributeValues = { [severity.Name] = new TextValue("High") } } }
            };
            Assert.Equal(new TextValue("High"), events.ConstantAttributeValue(3, severity));
            // An undescribed event id or a variable attribute gives null, not an exception.
            Assert.Null(events.ConstantAttributeValue(4, severity));
            Assert.Null(events.ConstantAttributeValue(3, time));
            // Time is at position 1 of Attributes, counting the constant Severity before it; a
            // constant attribute gives -1.
            Assert.Equal(1, events.IndexOfVariableAttribute(time));
            Assert.Equal(-1, events.IndexOfVariableAttribute(severity));

            var sent = new List<string>();
            var acknowledge = new EventStatusDescriptor.CommandDescriptor();
            // With the default selector the command goes out once for each event id through the
            // first callback; with AllEvents it goes once through the second callback, with no id.
            acknowledge.Execute((c, id) => sent.Add("event " + id), c => sent.Add("all"), new[] { 3, 5 });
            acknowledge.Selector = EventStatusDescriptor.CommandDescriptor.SelectorType.AllEvents;
            acknowledge.Execute((c, id) => sent.Add("event " + id), c => sent.Add("all"), new[] { 3, 5 });
            Assert.Equal(new[] { "event 3", "event 5", "all" }, sent);
        }

        [Fact]
        public void DeviceMapsFindTheDescriptorsOfTheirDevicesSid()
        {
            var sid = new SidDocument("PUMP-2.1", "Pump control");
            var speed = new ParameterDescriptor { Name = new ParameterName("Motor.Speed"), DataTypeDescriptor = new IntegerDescriptor(), IsSetting = true };
            var hidden = new ParameterDescriptor { Name = new ParameterName("Debug"), DataTypeDescriptor = new IntegerDescriptor(), IsHidden = true };
            ParameterDescriptor Array(string name) => new ParameterDescriptor { Name = new ParameterName(name), DataTypeDescriptor = new ArrayDescriptor(4) { DataTypeDescriptor = new FloatDescriptor() } };
            var table = new LookupTableDescriptor { Name = new ParameterName("Curve"), IndexArrayDescriptors = new[] { Array("Curve.X") }, OutputArrayDescriptor = Array("Curve.Y") };
            sid.Add(speed);
            sid.Add(hidden);
            sid.Add(Array("Gains"));
            sid.Add(table);

            var pump = new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), sid);
            var maps = new ToolDeviceToSidSpecificationsMaps(pump);
            // The device name holds a space and the parameter name holds a dot, so the parser must
            // find the device Pump 1 through the provider before it takes the rest as the
            // parameter name.
            var name = ToolParameterName.CreateToolParameterName("Pump 1." + speed.Name.EscapedName, new MapsProvider(maps));
            Assert.Equal(speed.Name, name.ParameterName);
            Assert.Equal("Pump 1.Motor.Speed", name.DefaultName);
            Assert.Same(speed, maps.ParameterDescriptor(name));
            Assert.Same(table, maps.Descriptor(new ToolParameterName(pump.Name, new ParameterName("Curve"))));
            Assert.Null(maps.ParameterDescriptor(new ToolParameterName(new DeviceName("Pump 2"), speed.Name)));
            Assert.True(maps.SpecificationSupported("PUMP-2.1"));
            // The hidden Debug is left out, and so are the table's X and Y arrays, which were
            // never added to the SID; the names are sorted because their order is not under test.
            Assert.Equal(new[] { "Curve", "Gains", "Motor.Speed" },
                pump.DefaultSidDescriptionToSidDocumentMap.VisibleParameters.Select(d => d.Name.DisplayName).OrderBy(n => n));
            // Settings holds the speed marked as a setting and also the lookup table, in the order
            // they were added.
            Assert.Equal(new IParameterDescriptor[] { speed, table }, sid.Settings);
        }

        [Fact]
        public void DeviceMapsFollowTheirNamesAndReportEveryMapThatComesOrGoes()
        {
            var sid = new SidDocument("PUMP-2.1", "Pump control");
            var pump = new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), sid);
            var shared = new DeviceName("Pump 1");
            string renamed = null;
            pump.Renamed += (map, oldName) => renamed = oldName;
            // The map now follows the list's name object, so renaming that object raises Renamed
            // with the old name.
            pump.FixDeviceName(new DeviceNamesList { shared });
            shared.LocalizedName = new Obtanix.Localize.LocalizedString("Pump A");
            Assert.Equal("Pump 1", renamed);

            var maps = new ToolDeviceToSidSpecificationsMaps(pump);
            var events = new List<string>();
            maps.ToolDeviceToSidSpecificationsMapAdded += map => events.Add("added " + map.Name);
            maps.ToolDeviceToSidSpecificationsMapRemoved += map => events.Add("removed " + map.Name);
            maps.Changed += () => events.Add("changed");
            var valve = new ToolDeviceToSidSpecificationsMap(new DeviceName("Valve 1"), sid);
            // Replacing the map at index 0 reports the old map as removed, under its new name Pump
            // A, and then the new map as added.
            maps[0] = valve;
            // This sets the default map again on a map that has left the collection; the expected
            // list holds one changed, after the removal and the addition.
            pump.DefaultSidDescriptionToSidDocumentMap = pump.DefaultSidDescriptionToSidDocumentMap;
            Assert.Equal(new[] { "removed Pump A", "added Valve 1", "changed" }, events);

            events.Clear();
            Assert.True(((ICollection<ToolDeviceToSidSpecificationsMap>)maps).Remove(valve));
            valve.DefaultSidDescriptionToSidDocumentMap = valve.DefaultSidDescriptionToSidDocumentMap;
            Assert.Equal(new[] { "removed Valve 1", "changed" }, events);

            // Taking the default map out of its list leaves the default null.
            valve.SidDescriptionToSidDocumentMaps.Remove(valve.DefaultSidDescriptionToSidDocumentMap);
            Assert.Null(valve.DefaultSidDescriptionToSidDocumentMap);
        }

        /// <summary>
        /// Hands the maps to the parameter name parser and finds a device's map by name through
        /// their indexer.
        /// </summary>
        private class MapsProvider : IToolDeviceToSidSpecificationsMapsProvider
        {
            public MapsProvider(ToolDeviceToSidSpecificationsMaps maps)
            {
                ToolDeviceToSidSpecificationsMaps = maps;
            }

            public ToolDeviceToSidSpecificationsMaps ToolDeviceToSidSpecificationsMaps { get; }

            public ToolDeviceToSidSpecificationsMap GetToolDeviceToSidSpecificationsMap(DeviceName deviceName)
            {
                return ToolDeviceToSidSpecificationsMaps[deviceName];
            }
        }
    }
}
