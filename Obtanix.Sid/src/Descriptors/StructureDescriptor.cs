using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of a structure: named fields of their own types. A structure's value holds one
    /// value for each field, in the order of the fields.
    /// </summary>
    [Serializable]
    public class StructureDescriptor
    {
        public IList<StructureFieldDescriptor> Fields { get; set; } = new List<StructureFieldDescriptor>();

        public bool CanParse(TextValue value)
        {
            return value.ElementCount == Fields.Count && Fields.Select((field, i) => field.DataType.CanParse(value[i])).All(canParse => canParse);
        }

        public TextValue ExtractFieldValue(TextValue value, int index)
        {
            return value[index];
        }

        /// <summary>The structure's value with the field at index set to fieldValue.</summary>
        public TextValue InsertFieldValue(TextValue value, TextValue fieldValue, int index)
        {
            var fields = value.Elements.ToArray();
            fields[index] = fieldValue;
            return new TextValue(fields);
        }

        /// <summary>Reads a value as the device sends it: each field's text in turn, as length-prefixed UTF-8.</summary>
        public TextValue ReadValueFromStream(DataStream stream)
        {
            using (var reader = new System.IO.BinaryReader(stream, System.Text.Encoding.UTF8, true))
            {
                return new TextValue(Fields.Select(field => field.DataType.CreateValue(reader.ReadString())).ToArray());
            }
        }
    }

    [Serializable]
    public class StructureFieldDescriptor
    {
        public string Name { get; set; }
        public IDataTypeDescriptor DataType { get; set; }
    }

    /// <summary>How the device exchanges a structure parameter's value.</summary>
    [Serializable]
    public class CommunicationProperties
    {
    }

    /// <summary>A parameter whose value is a structure.</summary>
    [Serializable]
    public class StructureParameterDescriptor : IParameterDescriptor
    {
        public ParameterName Name { get; set; }
        public StructureDescriptor DataType { get; set; }
        public bool IsHidden { get; set; }
        public bool IsReadOnly { get; set; }
        public int ReadSecurityLevel { get; set; }
        public int WriteSecurityLevel { get; set; }
        public TextValue InitialValue { get; set; }
        public CommunicationProperties Communication { get; set; }
        /// <summary>The data type's fields; JSON carries them with the data type only.</summary>
        [JsonIgnore]
        public IList<StructureFieldDescriptor> Fields => DataType.Fields;
    }

    /// <summary>A parameter that is one field, at Index, of a structure parameter.</summary>
    [Serializable]
    public class StructureFieldParameterDescriptor : ParameterDescriptor
    {
        public int Index { get; set; }
        public ParameterName BaseParameterName { get; set; }
    }
}
