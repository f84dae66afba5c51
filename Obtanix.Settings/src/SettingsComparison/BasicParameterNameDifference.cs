/*
 * Records a basic or array setting found on one side only, built either from a descriptor and a
 * given value or from a parameter of a settings file. It keeps the real value apart from the value
 * shown. It maps another side's value onto this side by adding a setting under this side's
 * descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    /// <summary>
    /// Difference entry for a basic or array parameter, with its value carried as text.
    /// </summary>
    public class BasicParameterNameDifference : BaseNameDifference
    {
        private readonly ParameterDescriptor _descriptor;

        public BasicParameterNameDifference(ParameterDescriptor descriptor, TextValue value, string otherFileName)
            : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            // A hidden descriptor shows the hidden marker, while Value keeps the real value so
            // that mapping still carries it.
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : value;
            Value = value;
        }

        public BasicParameterNameDifference(IBasicOrArrayParameter parameter, string otherFileName)
            : base(parameter, parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            // An unvalued parameter gives a null Value, which CanMap on any other difference
            // refuses.
            Value = parameter.IsValued ? parameter.TextValue : null;
            DisplayValue = parameter.IsHidden ? HiddenParamValue : Value;
        }

        public TextValue Value { get; }
        public override TextValue DisplayValue { get; }

        /// <summary>The other value must parse under this side's descriptor.</summary>
        public override bool CanMap(BaseNameDifference other)
        {
            var diff = other as BasicParameterNameDifference;
            // The other side must be the same kind and hold a value that parses under this side's
            // descriptor.
            return diff != null && diff.Value != null && _descriptor.CanParse(diff.Value);
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            var diff = valueHolder as BasicParameterNameDifference;
            // The setting is added under this side's descriptor with the holder's value. A holder
            // of another kind gives null and adds nothing.
            return diff == null ? null : settingsFile.AddSetting(_descriptor, diff.Value, sidDocument);
        }
    }
}
