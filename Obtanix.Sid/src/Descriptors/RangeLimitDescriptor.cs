using System;
using Newtonsoft.Json;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One end of a parameter's range: a constant, or the value of another parameter; the end
    /// itself is allowed when Inclusive.
    /// </summary>
    [Serializable]
    public class RangeLimitDescriptor
    {
        public RangeLimitDescriptor(bool inclusive, TextValue constantValue)
        {
            Inclusive = inclusive;
            ConstantValue = constantValue;
        }

        public RangeLimitDescriptor(bool inclusive, ParameterName parameterName)
        {
            Inclusive = inclusive;
            ParameterName = parameterName;
        }

        [JsonConstructor]
        private RangeLimitDescriptor(bool inclusive, TextValue constantValue, ParameterName parameterName)
        {
            Inclusive = inclusive;
            ConstantValue = constantValue;
            ParameterName = parameterName;
        }

        public bool Inclusive { get; }

        /// <summary>The limit, when it is a constant; otherwise null.</summary>
        public TextValue ConstantValue { get; }

        /// <summary>The parameter whose value is the limit, when it is not a constant.</summary>
        public ParameterName ParameterName { get; }
    }
}
