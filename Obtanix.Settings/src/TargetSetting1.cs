/*
 * Writable counterparts of the source setting wrappers, which a conversion library uses to fill a
 * target settings file. Reads work as on the source side. Writes turn the IConvertible into a
 * TextValue through the parameter's descriptor and write it back with WriteValue or WriteValues,
 * passing null for the last two arguments. Array elements are written one at a time at their
 * index, while SetValue writes a whole block from element 0. A logic manager field is written by
 * building a new LogicManagerValue from the current one and writing the whole value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class TargetArrayElementSetting1 : IBasicSetting1
    {
        private readonly IArrayParameter _setting;
        private readonly uint _index;

        public TargetArrayElementSetting1(IArrayParameter setting, uint index)
        {
            _setting = setting;
            _index = index;
        }

        public IConvertible Value
        {
            get
            {
                return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]);
            }
            set
            {
                // value.ToString() is turned into text by the parameter's own DataTypeDescriptor
                // and written as a one-element block starting at _index.
                var values = new Sid.TextValue[] { _setting.Descriptor.DataTypeDescriptor.CreateValue(value.ToString()) };
                _setting.WriteValues(_index, values, null, null);
            }
        }

        private Sid.Descriptors.IBasicDataTypeDescriptor DataTypeDescriptor
        {
            get
            {
                // This is the element descriptor used by the getter: the array descriptor's own
                // DataTypeDescriptor, cast to a basic type descriptor.
                return (_setting.Descriptor.DataTypeDescriptor as Sid.Descriptors.IArrayDescriptor).DataTypeDescriptor as Sid.Descriptors.IBasicDataTypeDescriptor;
            }
        }
    }

    public class TargetArraySetting1 : IArraySetting1
    {
        private readonly IArrayParameter _setting;

        public TargetArraySetting1(IArrayParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 this[uint i]
        {
            get { return new TargetArrayElementSetting1(_setting, i); }
        }

        public System.Collections.Generic.IEnumerator<IBasicSetting1> GetEnumerator()
        {
            var elements = new System.Collections.Generic.List<IBasicSetting1>();

            for (uint i = 0; i < _setting.Size; i++)
            {
                elements.Add(new TargetArrayElementSetting1(_setting, i));
            }

            return elements.GetEnumerator();
        }

        /// <summary>
        /// Writes all given values as a single block starting at element 0, with as many entries as
        /// the sequence yields.
        /// </summary>
        internal void SetValue(System.Collections.Generic.IEnumerable<IConvertible> values)
        {
            var textValues = new System.Collections.Generic.List<Sid.TextValue>();

            foreach (var value in values)
            {
                // Formattable values such as int or double are formatted by the descriptor with
                // InvariantCulture, so the machine's culture does not affect them. The cast
                // requires the array descriptor to implement IFormatDescriptor whenever a value is
                // formattable. Other values use a plain TextValue of their ToString.
                Sid.TextValue newTextValue = value is IFormattable ? GetFormattedTextValue((Sid.Descriptors.IFormatDescriptor)_setting.Descriptor.DataTypeDescriptor, (IFormattable)value) : new Sid.TextValue(value.ToString());
                textValues.Add(newTextValue);
            }

            _setting.WriteValues(0, textValues.ToArray(), null, null);
        }

        private Sid.TextValue GetFormattedTextValue(Sid.Descriptors.IFormatDescriptor descriptor, IFormattable value)
        {
            // The descriptor formats the value to text first and then builds the TextValue from
            // that text.
            return
                    descriptor.CreateValue(descriptor.FormatValue(value,
                        CultureInfo.InvariantCulture));
        }
    }

    public class TargetBasicSetting1 : IBasicSetting1
    {
        private readonly IBasicParameter _setting;

        public TargetBasicSetting1(IBasicParameter setting)
        {
            _setting = setting;
        }

        public IConvertible Value
        {
            get
            {
                return (_setting.Descriptor.DataTypeDescriptor as Sid.Descriptors.IBasicDataTypeDescriptor).ConvertToPrimitive(_setting.TextValue);
            }
            set
            {
                // The formatting path runs only if the descriptor is an IFormatDescriptor and the
                // value is IFormattable. An int goes through FormatValue, while a string, which is
                // not IFormattable, goes through ToString and CreateValue.
                Sid.TextValue newTextValue = _setting.Descriptor.DataTypeDescriptor is Sid.Descriptors.IFormatDescriptor && value is IFormattable ?
                    GetFormattedTextValue(_setting.Descriptor.DataTypeDescriptor as Sid.Descriptors.IFormatDescriptor, value as IFormattable) :
                    _setting.Descriptor.DataTypeDescriptor.CreateValue(value.ToString());
                // The basic parameter is written as a single value.
                _setting.WriteValue(newTextValue, null, null);
            }
        }

        private Sid.TextValue GetFormattedTextValue(Sid.Descriptors.IFormatDescriptor descriptor, IFormattable value)
        {
            return
                    descriptor.CreateValue(descriptor.FormatValue(value,
                        CultureInfo.InvariantCulture));
        }
    }

    public class TargetLogicManagerFieldSetting1 : IBasicSetting1
    {
        private readonly ILogicManagerParameter _setting;
        private readonly uint _fieldIndex;

        public TargetLogicManagerFieldSetting1(ILogicManagerParameter setting, uint fieldIndex)
        {
            _setting = setting;
            _fieldIndex = fieldIndex;
        }

        public IConvertible Value
        {
            get
            {
                var logicManagerValue = _setting.Value as LogicManagerValue;
                return logicManagerValue[_fieldIndex];
            }
            set
            {
                // Unlike the getter, this uses a direct cast, so a current value that is not a
                // LogicManagerValue throws InvalidCastException.
                var logicManagerValue = (LogicManagerValue)_setting.Value;
                // The new value is built from the current one, the descriptor, the field index and
                // the new field value.
                var changedValue = new LogicManagerValue(logicManagerValue, _setting.Descriptor, _fieldIndex, value);
                // The whole logic manager value is written back, not just the changed field.
                _setting.WriteValue(changedValue, null, null);
            }
        }


    }

    public class TargetLogicManagerSetting1 : IStructureSetting1
    {
        private readonly LogicManagerParameter _setting;

        public TargetLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 Field(string name)
        {
            LogicFieldEnumerator fieldEnum;
            // Uses the same case-sensitive name-to-index rule as the source logic manager wrapper.
            if (!Enum.TryParse(name, false, out fieldEnum))
            {
                throw new InvalidOperationException(String.Format("Invalid logic field {0} !!!", name));
            }
            return new TargetLogicManagerFieldSetting1(_setting, (uint)fieldEnum);
        }
    }

    public class TargetLookupTableSetting1 : ILookupTableSetting1
    {
        private readonly LookupTableParameter _setting;

        public TargetLookupTableSetting1(LookupTableParameter setting)
        {
            _setting = setting;
        }

        public IArraySetting1 OutputArray()
        {
            return new TargetArraySetting1(_setting.OutputArray);
        }

        public IArraySetting1 IndexArray(string name)
        {
            // Returns the first index array whose descriptor name equals name exactly, and throws
            // if none matches.
            foreach (var index in _setting.IndexArrays)
            {
                if (index.Descriptor.Name.ToString() == name)
                {
                    return new TargetArraySetting1(index);
                }
            }

            throw new Exception("Could not found Index array: " + name);
        }


    }

    public class TargetStructureSetting1 : IStructureSetting1
    {
        private readonly StructureParameter _setting;
        private readonly SettingsFile _settingsFile;

        public TargetStructureSetting1(StructureParameter setting, SettingsFile targetSettingsFile)
        {
            _setting = setting;
            _settingsFile = targetSettingsFile;
        }

        public IBasicSetting1 Field(string name)
        {
            // The field is resolved from the structure name and field name, and the wrapper holds
            // null if the parameter is not an IBasicParameter.
            return new TargetBasicSetting1(
                _settingsFile.GetIParameter(new Sid.Descriptors.ParameterName(_setting.Name, name)) as IBasicParameter
                );
        }
    }
}
