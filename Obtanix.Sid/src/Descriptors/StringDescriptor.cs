/*
 * Accepts any non-null text no longer than MaximumLength, which defaults to int.MaxValue, so only
 * null is refused until a limit is set.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>Texts of up to MaximumLength characters.</summary>
    [Serializable]
    public class StringDescriptor : IBasicDataTypeDescriptor
    {
        public int MaximumLength { get; set; } = int.MaxValue;

        public bool IsValid(string text)
        {
            return text != null && text.Length <= MaximumLength;
        }

        /// <summary>The rule IsValid applies, for users.</summary>
        public string WriteConstraintAsString()
        {
            return $"Up to {MaximumLength} characters";
        }

        public bool CanParse(TextValue value)
        {
            return IsValid(value.AsString());
        }

        public bool IsPartialInputValid(TextValue value)
        {
            // Partial input is held to the same rule as a full value, since a text that is already
            // too long cannot become valid by typing more.
            return CanParse(value);
        }

        public TextValue CreateValue(string text)
        {
            return new TextValue(text);
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsString();
        }
    }
}
