/*
 * Holds a lookup table value from one settings file for comparison, built from a descriptor plus a
 * raw value or from a loaded parameter. It shows a fixed placeholder, or the hidden-parameter
 * value, instead of the table. CanMap accepts another instance only when that table matches this
 * descriptor's array count and its texts parse. MapValue then adds that table to a settings file
 * under this instance's descriptor.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class LookupTableParameterNameDifference : BaseNameDifference
    {
        private readonly LookupTableDescriptor _descriptor;
        private TextValue _lookupTableText = new TextValue("<Table>");

        public LookupTableParameterNameDifference(LookupTableDescriptor descriptor, LookupTableValue value,
            string otherFileName)
            : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : _lookupTableText;
            Value = value;
        }

        public LookupTableParameterNameDifference(LookupTableParameter parameter, string otherFileName)
            : base(parameter, parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            DisplayValue = parameter.IsHidden ? HiddenParamValue : _lookupTableText;
            Value = parameter.Value;
        }

        public LookupTableValue Value { get; }
        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            var diff = other as LookupTableParameterNameDifference;
            if (diff != null && diff.Value != null)
            {
                // Tables with a different number of arrays cannot map, whatever their contents.
                if (_descriptor.LookupTableArrayDescriptors.Count() !=
                    diff._descriptor.LookupTableArrayDescriptors.Count())
                {
                    return false;
                }
                if (
                    !_descriptor.OutputArrayDescriptor.CanParse(diff.Value.OutputArray.TextValue))
                {
                    return false;
                }

                // Each index array is checked against the descriptor at the same position. With
                // two index descriptors, IndexArrays[0] and IndexArrays[1] of the other value must
                // both parse, and a single failure refuses the mapping.
                for (var i = 0; i < _descriptor.IndexArrayDescriptors.Count(); i++)
                {
                    if (
                        !_descriptor.IndexArrayDescriptors[i].CanParse(
                            diff.Value.IndexArrays[i].TextValue))
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
        

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            LookupTableParameterNameDifference diff = valueHolder as LookupTableParameterNameDifference;
            if (diff != null)
            {
                var value = diff.Value;

                // The output array text and the index array texts, kept in their order, are handed
                // to AddSetting, whose result is returned.
                return settingsFile.AddSetting(_descriptor, value.OutputArray.TextValue,
                    value.IndexArrays.Select(array => array.TextValue).ToList());
            }

            return null;
        }
    }
}
