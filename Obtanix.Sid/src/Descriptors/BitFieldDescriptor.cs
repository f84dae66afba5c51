using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A field's value, as the bits it holds within a whole number.</summary>
    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        bool IsValidValue(TextValue fieldValue);
        bool IsValidValue(TextValue fieldValue, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum);
        bool IsValidPartialValue(TextValue fieldValue);

        /// <summary>The field's value within the base value.</summary>
        string ExtractFieldValue(TextValue baseValue);

        /// <summary>The base value with the field's bits set to the field value.</summary>
        TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue);
    }

    /// <summary>
    /// A field of BitCount bits from StartBit (0 is the lowest) of a whole number. The base value
    /// is written in the invariant culture; the field's value is written as its kind shows it.
    /// </summary>
    [Serializable]
    public abstract class BitFieldDescriptor : IBitFieldDataTypeDescriptor
    {
        public int StartBit { get; set; }
        public int BitCount { get; set; } = 1;

        private ulong FieldMask => BitCount >= 64 ? ulong.MaxValue : (1UL << BitCount) - 1;

        /// <summary>The text of the field's raw bits.</summary>
        protected abstract string ToText(ulong bits);

        /// <summary>The raw bits of a field's value.</summary>
        protected abstract bool TryToBits(TextValue fieldValue, out ulong bits);

        public string ExtractFieldValue(TextValue baseValue)
        {
            return ToText((ReadBase(baseValue) >> StartBit) & FieldMask);
        }

        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            if (!TryToBits(fieldValue, out var bits) || bits > FieldMask)
            {
                throw new FormatException($"'{fieldValue.AsString()}' does not fit the bit field.");
            }
            var cleared = ReadBase(baseValue) & ~(FieldMask << StartBit);
            return new TextValue(unchecked((long)(cleared | (bits << StartBit))).ToString(CultureInfo.InvariantCulture));
        }

        public bool IsValidValue(TextValue fieldValue)
        {
            return TryToBits(fieldValue, out var bits) && bits <= FieldMask;
        }

        /// <summary>A valid value within the constant limits that are given.</summary>
        public bool IsValidValue(TextValue fieldValue, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            if (!TryToBits(fieldValue, out var bits) || bits > FieldMask)
            {
                return false;
            }
            return Admits(minimum, limit => bits > limit || (minimum.Inclusive && bits == limit))
                && Admits(maximum, limit => bits < limit || (maximum.Inclusive && bits == limit));
        }

        public virtual bool IsValidPartialValue(TextValue fieldValue)
        {
            return fieldValue.AsString().Length == 0 || IsValidValue(fieldValue);
        }

        public bool CanParse(TextValue value)
        {
            return IsValidValue(value);
        }

        public bool IsPartialInputValid(TextValue value)
        {
            return IsValidPartialValue(value);
        }

        public TextValue CreateValue(string text)
        {
            return new TextValue(text);
        }

        private bool Admits(RangeLimitDescriptor limit, Func<ulong, bool> within)
        {
            return limit?.ConstantValue == null || !TryToBits(limit.ConstantValue, out var bits) || within(bits);
        }

        private static ulong ReadBase(TextValue baseValue)
        {
            return unchecked((ulong)long.Parse(baseValue.AsString(), NumberStyles.Integer, baseValue.CultureInfo));
        }
    }

    /// <summary>A one-bit field read and shown as True or False.</summary>
    [Serializable]
    public class BitFieldBooleanDescriptor : BitFieldDescriptor
    {
        protected override string ToText(ulong bits) => (bits != 0).ToString();

        protected override bool TryToBits(TextValue fieldValue, out ulong bits)
        {
            var isBoolean = new BooleanDescriptor().CanParse(fieldValue);
            bits = isBoolean && fieldValue.AsBoolean() ? 1UL : 0UL;
            return isBoolean;
        }

        public override bool IsValidPartialValue(TextValue fieldValue)
        {
            return new BooleanDescriptor().IsPartialInputValid(fieldValue);
        }
    }

    /// <summary>A field read and shown as an unsigned whole number.</summary>
    [Serializable]
    public class BitFieldIntegerDescriptor : BitFieldDescriptor
    {
        protected override string ToText(ulong bits) => bits.ToString(CultureInfo.InvariantCulture);

        protected override bool TryToBits(TextValue fieldValue, out ulong bits)
        {
            return ulong.TryParse(fieldValue.AsString(), NumberStyles.None, fieldValue.CultureInfo, out bits);
        }
    }

    /// <summary>A field whose numbers have names; a name is read as its number and shown in its place.</summary>
    [Serializable]
    public class BitFieldEnumeratedIntegerDescriptor : BitFieldIntegerDescriptor
    {
        public System.Collections.Generic.List<EnumerationDescriptor.EnumerationElement> Elements { get; set; } = new System.Collections.Generic.List<EnumerationDescriptor.EnumerationElement>();

        protected override string ToText(ulong bits)
        {
            return Elements.Find(e => (ulong)e.Value == bits)?.Text ?? base.ToText(bits);
        }

        protected override bool TryToBits(TextValue fieldValue, out ulong bits)
        {
            var element = Elements.Find(e => e.Text == fieldValue.AsString());
            bits = element != null ? (ulong)element.Value : 0;
            return element != null || base.TryToBits(fieldValue, out bits);
        }
    }
}
