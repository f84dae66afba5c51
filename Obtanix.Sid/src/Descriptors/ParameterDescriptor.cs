using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A parameter of a SID: its name and data type, how users see it, who may read and write it,
    /// its initial value and range, and, for a computed or bit field parameter, the parameter it
    /// derives from.
    /// </summary>
    [Serializable]
    public class ParameterDescriptor : IParameterDescriptor
    {
        public ParameterName Name { get; set; }
        public IDataTypeDescriptor DataTypeDescriptor { get; set; }
        public string Units { get; set; } = string.Empty;
        public bool IsHidden { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>Whether the value belongs to the device's settings.</summary>
        public bool IsSetting { get; set; }

        public int ReadSecurityLevel { get; set; }
        public int WriteSecurityLevel { get; set; }
        public TextValue InitialValue { get; set; }
        public RangeLimitDescriptor Minimum { get; set; }
        public RangeLimitDescriptor Maximum { get; set; }

        /// <summary>The group of values the device saves together.</summary>
        public uint NonVolatileGroupId { get; set; }

        /// <summary>For a computed parameter: its base and how it follows it.</summary>
        public ParameterName ComputedBaseParameterName { get; set; }
        public ExpressionDescriptor ExpressionDescriptor { get; set; }

        /// <summary>For a bit field: the parameter whose bits it is.</summary>
        public ParameterName BitFieldBaseParameterName { get; set; }

        public bool IsComputed => ComputedBaseParameterName != null;
        public bool IsBitField => BitFieldBaseParameterName != null;

        /// <summary>Whether the value comes from another parameter's.</summary>
        public bool IsDerived => IsComputed || IsBitField;

        public bool CanParse(TextValue value)
        {
            return DataTypeDescriptor.CanParse(value);
        }

        public bool IsPartialInputValid(TextValue value)
        {
            return DataTypeDescriptor.IsPartialInputValid(value);
        }
    }
}
