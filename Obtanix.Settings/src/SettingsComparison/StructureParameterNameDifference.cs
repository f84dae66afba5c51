/*
 * Holds a structure parameter's text value from one settings file for comparison, built from a
 * descriptor plus a raw value or from a loaded parameter. It shows a fixed placeholder, or the
 * hidden-parameter value when hidden. CanMap needs another instance whose value this descriptor's
 * data type can parse. MapValue then adds that value to a settings file under this descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class StructureParameterNameDifference : BaseNameDifference
    {
        private readonly StructureParameterDescriptor _descriptor;
        private TextValue _structureText = new TextValue("<Structure>");

        public StructureParameterNameDifference(StructureParameterDescriptor descriptor, TextValue value,
            string otherFileName)
            : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : _structureText;
            Value = value;
        }

        public StructureParameterNameDifference(StructureParameter parameter, string otherFileName)
            : base(parameter, parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            DisplayValue = parameter.IsHidden ? HiddenParamValue : _structureText;
            Value = parameter.TextValue;
        }

        public TextValue Value { get; }
        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            var diff = other as StructureParameterNameDifference;
            return diff != null && diff.Value != null && _descriptor.DataType.CanParse(diff.Value);
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        { 
            StructureParameterNameDifference diff = valueHolder as StructureParameterNameDifference;
            if (diff != null)
            {
                // Unlike the lookup table and logic manager cases, the sidDocument argument is
                // passed on to AddSetting along with the value.
                return settingsFile.AddSetting(_descriptor, sidDocument, diff.Value);
            }
            return null;
        }
    }
}
