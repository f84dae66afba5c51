/*
 * Read-only adapters that expose parameters of a source settings file through the conversion
 * library's setting interfaces. Structure and logic manager wrappers return per-field wrappers,
 * lookup tables return array wrappers, and arrays return per-element wrappers, so a conversion
 * library can navigate down to basic values. Each basic read converts the parameter's current text
 * to a primitive through its basic data type descriptor. Because the wrappers hold only
 * references, a value is read when Value is read, not when the wrapper is created. Every setter
 * throws.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SourceArrayElementSetting1 : IBasicSetting1
    {
        private readonly IArrayParameter _setting;
        private readonly uint _index;

        public SourceArrayElementSetting1(IArrayParameter setting, uint index)
        {
            _setting = setting;
            _index = index;
        }

        public IConvertible Value
        {
            get
            {
                // The element text is read on each get and converted by the element type's
                // descriptor.
                return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]);
            }
            set
            {
                // Conversion libraries must not write to source settings, and writes go through
                // the Target classes instead.
                throw new InvalidOperationException("Cannot set source setting value!!!");
            }
        }

        private Sid.Descriptors.IBasicDataTypeDescriptor DataTypeDescriptor
        {
            get
            {
                // The cast requires an array descriptor and throws otherwise, and its element
                // descriptor is the basic type used to convert each element.
                return ((Sid.Descriptors.IArrayDescriptor)_setting.Descriptor.DataTypeDescriptor).DataTypeDescriptor as Sid.Descriptors.IBasicDataTypeDescriptor;
            }
        }
    }

    public class SourceArraySetting : IArraySetting1
    {
        private readonly IArrayParameter _setting;

        public SourceArraySetting(IArrayParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 this[uint i]
        {
            // Each access creates a new wrapper, and i is passed on as given.
            get { return new SourceArrayElementSetting1(_setting, i); }
        }

        public System.Collections.Generic.IEnumerator<IBasicSetting1> GetEnumerator()
        {
            // Builds one wrapper per element up to Size before enumerating, so an array of Size 0
            // gives an empty enumeration.
            var elements = new System.Collections.Generic.List<IBasicSetting1>();

            for (uint i = 0; i < _setting.Size; i++)
            {
                elements.Add(new SourceArrayElementSetting1(_setting, i));
            }

            return elements.GetEnumerator();
        }
    }

    public class SourceBasicSetting1 : IBasicSetting1
    {
        private readonly IBasicParameter _setting;

        public SourceBasicSetting1(IBasicParameter setting)
        {
            _setting = setting;
        }

        public IConvertible Value
        {
            get
            {
                // The result of the as cast is used directly, so the parameter's descriptor must
                // be a basic data type descriptor.
                return (_setting.Descriptor.DataTypeDescriptor as Sid.Descriptors.IBasicDataTypeDescriptor).ConvertToPrimitive(_setting.TextValue);
            }
            set
            {
                throw new InvalidOperationException("Cannot set source setting value!!!");
            }
        }
    }

    public class SourceLogicManagerFieldSetting1 : IBasicSetting1
    {
        private readonly ILogicManagerParameter _setting;
        private readonly uint _fieldIndex;

        public SourceLogicManagerFieldSetting1(ILogicManagerParameter setting, uint fieldIndex)
        {
            _setting = setting;
            _fieldIndex = fieldIndex;
        }


        public IConvertible Value
        {
            get
            {
                // The field is read by its index from the parameter's current logic manager value
                // each time Value is read.
                var logicManagerValue = _setting.Value as LogicManagerValue;
                return logicManagerValue[_fieldIndex];
            }
            set
            {
                throw new InvalidOperationException("Cannot set source setting value!!!");
            }
        }


    }

    public class SourceLogicManagerSetting1 : IStructureSetting1
    {
        private readonly LogicManagerParameter _setting;

        public SourceLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 Field(string name)
        {
            LogicFieldEnumerator fieldEnum;
            // The parse is case-sensitive, so "logic_en" is rejected, and Enum.TryParse also
            // accepts numeric strings such as "4".
            if (!Enum.TryParse(name, false, out fieldEnum))
            {
                throw new InvalidOperationException(string.Format("Invalid logic field {0} !!!", name));
            }
            // The field index is the enum ordinal: "Logic_Timer" gives 4 and "LogicFieldLut_2"
            // gives 10.
            return new SourceLogicManagerFieldSetting1(_setting, (uint)fieldEnum);
        }
    }

    public class SourceLookupTableSetting1 : ILookupTableSetting1
    {
        private readonly LookupTableParameter _setting;

        public SourceLookupTableSetting1(LookupTableParameter setting)
        {
            _setting = setting;
        }

        public IArraySetting1 OutputArray()
        {
            return new SourceArraySetting(_setting.OutputArray);
        }

        public IArraySetting1 IndexArray(string name)
        {
            IArrayParameter indexArray = null;
            // Every index array is scanned and the last one whose name matches is kept, so with no
            // match the wrapper holds null instead of throwing.
            foreach (var index in _setting.IndexArrays)
            {
                if (index.Descriptor.Name.ToString() == name)
                {
                    indexArray = index;
                }
            }

            return new SourceArraySetting(indexArray);
        }
    }

    public class SourceStructureSetting1 : IStructureSetting1
    {
        private readonly StructureParameter _setting;
        private readonly SettingsFile _settingsFile;

        public SourceStructureSetting1(StructureParameter setting, SettingsFile sourceSettingsFile)
        {
            _setting = setting;
            _settingsFile = sourceSettingsFile;
        }

        public IBasicSetting1 Field(string name)
        {
            // The field is looked up in the settings file under a name built from the structure
            // name and the field name, and the as cast gives null for a non-basic parameter.
            return new SourceBasicSetting1(
                _settingsFile.GetIParameter(new Sid.Descriptors.ParameterName(_setting.Name, name)) as IBasicParameter
                );
        }
    }
}
