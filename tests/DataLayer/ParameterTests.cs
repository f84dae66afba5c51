using System;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    /// <summary>Parameters as a ParameterDocument builds them over a device session.</summary>
    public class ParameterTests
    {
        private readonly InTestSession _session;
        private readonly ParameterDocument _document;

        public ParameterTests()
        {
            var sid = new SidDocument("PUMP-2.1", "Pump control");
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Speed"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("10"), WriteSecurityLevel = 2,
                Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
            });
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Label"), DataTypeDescriptor = new StringDescriptor { MaximumLength = 4 }, InitialValue = new TextValue("ab") });
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Flow"), DataTypeDescriptor = new FloatDescriptor(), ComputedBaseParameterName = new ParameterName("Speed"),
                ExpressionDescriptor = new ExpressionDescriptor(0.5, 1)
            });
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Status"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("2") });
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Running"), DataTypeDescriptor = new BitFieldBooleanDescriptor(), BitFieldBaseParameterName = new ParameterName("Status") });
            _session = new InTestSession(sid);
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), sid), _session, new InTestParameterBuilder(), null, new ChangeStatus());
        }

        private IBasicParameter Read(string name)
        {
            var parameter = _document.Parameter(new ParameterName(name));
            parameter.UpdateValue();
            Assert.True(parameter.IsValued);
            return parameter;
        }

        [Fact]
        public void BasicParameterWritesOnlyValuesItsConstraintAllows()
        {
            var speed = Assert.IsType<BasicParameter>(Read("Speed"));
            Assert.Equal(new TextValue("10"), speed.TextValue);
            var updates = 0;
            speed.ValueUpdated += _ => updates++;
            Assert.Equal(1, updates);

            bool? written = null;
            speed.WriteValue(new TextValue("50"), succeeded => written = succeeded);
            Assert.True(written);
            Assert.Equal(new TextValue("50"), speed.TextValue);
            Assert.Equal(2, updates);

            Assert.False(speed.IsValidValue(new TextValue("101")));
            Assert.False(speed.IsValidValue(new TextValue("5.5")));
            Assert.Throws<ArgumentException>(() => speed.WriteValue(new TextValue("101"), null));
            speed.WriteValue(new TextValue("100"), null);
            Assert.Equal("100", speed.GetIncrementedValue(null, CultureInfo.InvariantCulture, 10));
            Assert.Equal("90", speed.GetDecrementedValue(null, CultureInfo.InvariantCulture, 10));

            _session.SecurityLevel = 1;
            Assert.True(speed.IsWriteRestricted);
            Assert.Throws<InvalidOperationException>(() => speed.WriteValue(new TextValue("20"), null));

            var label = Read("Label");
            Assert.True(label.IsValidValue(new TextValue("abcd")));
            Assert.False(label.IsValidValue(new TextValue("abcde")));
        }

        [Fact]
        public void ComputedParameterFollowsAndWritesItsBase()
        {
            var flow = Assert.IsType<ComputedParameter>(Read("Flow"));
            Assert.Equal(new TextValue("6"), flow.TextValue);
            flow.WriteValue(new TextValue("26"), null);
            Assert.Equal(new TextValue("50"), _document.Parameter(new ParameterName("Speed")).TextValue);
            Assert.Equal(new TextValue("26"), flow.TextValue);
        }

        [Fact]
        public void BitFieldWritesItsBitsIntoTheBase()
        {
            var running = Assert.IsType<BitFieldParameter>(Read("Running"));
            Assert.Equal(new TextValue("False"), running.TextValue);
            running.WriteValue(new TextValue("True"), null);
            Assert.Equal(new TextValue("3"), _document.Parameter(new ParameterName("Status")).TextValue);
            Assert.False(running.IsValidValue(new TextValue("2")));
        }
    }
}
