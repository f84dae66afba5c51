/*
 * Holds a logic manager value from one settings file for comparison. It is built either from a
 * descriptor plus a raw value or from a loaded parameter. It displays a fixed placeholder, or the
 * hidden-parameter value when hidden, instead of the logic itself. CanMap accepts any same-kind
 * instance that has a value. MapValue adds that other instance's value to a settings file under
 * this instance's descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings.SettingsComparison
{
    public class LogicManagerParameterNameDifference : BaseNameDifference
    {
        private readonly LogicManagerDescriptor _descriptor;
        private TextValue _logicManagerText = new TextValue("<LogicsManager>");

        public LogicManagerParameterNameDifference(LogicManagerDescriptor descriptor, LogicManagerValue value,
            string otherFileName)
            : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : _logicManagerText;
            Value = value;
        }

        public LogicManagerParameterNameDifference(LogicManagerParameter parameter, string otherFileName)
            : base(parameter, parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            DisplayValue = parameter.IsHidden ? HiddenParamValue : _logicManagerText;
            // A value of another type becomes null here, and CanMap called with this instance as
            // the other side then returns false.
            Value = parameter.Value as LogicManagerValue;
        }

        public LogicManagerValue Value { get; }
        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            var diff = other as LogicManagerParameterNameDifference;
            return diff != null && diff.Value != null;
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            var diff = valueHolder as LogicManagerParameterNameDifference;
            if (diff != null)
            {
                return settingsFile.AddSetting(_descriptor, diff.Value);
            }

            return null;
        }

    }
}
