using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Obtanix.Sid
{
    /// <summary>
    /// A parameter value as text, written in the culture it carries, or an array of such values.
    /// Numbers are read in that culture, so "1.5" in the invariant culture equals "1,5" in German.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class TextValue
    {
        [JsonProperty("Text")]
        private string _text;

        [JsonProperty("Elements")]
        private TextValue[] _elements;

        private CultureInfo _cultureInfo;

        /// <summary>A value written in the invariant culture.</summary>
        public TextValue(string text) : this(text, CultureInfo.InvariantCulture)
        {
        }

        public TextValue(string text, CultureInfo cultureInfo)
        {
            _text = text ?? string.Empty;
            _cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
        }

        /// <summary>An array of values.</summary>
        public TextValue(TextValue[] elements)
        {
            _elements = elements;
            _cultureInfo = elements.Length > 0 ? elements[0].CultureInfo : CultureInfo.InvariantCulture;
        }

        /// <summary>An array of numbers, written in the invariant culture so that they read back exactly.</summary>
        public TextValue(double[] values) : this(values.Select(v => new TextValue(v.ToString("R", CultureInfo.InvariantCulture))).ToArray())
        {
        }

        [JsonConstructor]
        private TextValue()
        {
            _cultureInfo = CultureInfo.InvariantCulture;
        }

        [JsonProperty("Culture")]
        private string CultureName
        {
            get { return _cultureInfo.Name; }
            set { _cultureInfo = CultureInfo.GetCultureInfo(value); }
        }

        public CultureInfo CultureInfo => _cultureInfo;

        /// <summary>The values of an array, or this value alone.</summary>
        public TextValue[] Elements => _elements ?? new[] { this };

        public int ElementCount => Elements.Length;

        public TextValue this[int index] => Elements[index];

        public TextValue this[uint index] => Elements[index];

        /// <summary>Whether every value reads as a number in its culture.</summary>
        public bool IsNumeric => _elements?.All(e => e.IsNumeric) ?? TryParseDouble(out _);

        /// <summary>The text; an array's values separated by ", ".</summary>
        public string AsString()
        {
            return _elements == null ? _text : string.Join(", ", _elements.Select(e => e.AsString()));
        }

        /// <summary>"true" or "false" in any case, or a number, which is true unless zero.</summary>
        public bool AsBoolean()
        {
            if (bool.TryParse(_text, out var value))
            {
                return value;
            }
            if (TryParseDouble(out var number))
            {
                return number != 0;
            }
            throw new FormatException($"'{_text}' is not a Boolean value.");
        }

        public byte AsByte() => byte.Parse(_text, NumberStyles.Integer, _cultureInfo);
        public short AsShort() => short.Parse(_text, NumberStyles.Integer, _cultureInfo);
        public ushort AsUShort() => ushort.Parse(_text, NumberStyles.Integer, _cultureInfo);
        public int AsInt() => int.Parse(_text, NumberStyles.Integer, _cultureInfo);
        public uint AsUInt() => uint.Parse(_text, NumberStyles.Integer, _cultureInfo);
        public float AsFloat() => float.Parse(_text, NumberStyles.Float, _cultureInfo);
        public decimal AsDecimal() => decimal.Parse(_text, NumberStyles.Float, _cultureInfo);
        internal double AsDouble() => double.Parse(_text, NumberStyles.Float, _cultureInfo);

        /// <summary>The parts of the values that the expression matches.</summary>
        public string[] GetMatches(Regex regex)
        {
            return Elements.SelectMany(e => regex.Matches(e.AsString()).Select(m => m.Value)).ToArray();
        }

        /// <summary>Equal values: arrays value by value, numbers by what they read as, other texts exactly.</summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TextValue other))
            {
                return false;
            }
            if (_elements != null || other._elements != null)
            {
                return Elements.Length == other.Elements.Length && Elements.Zip(other.Elements, (a, b) => a.Equals(b)).All(equal => equal);
            }
            if (TryParseDouble(out var number) && other.TryParseDouble(out var otherNumber))
            {
                return number == otherNumber;
            }
            return _text == other._text;
        }

        public override int GetHashCode()
        {
            if (_elements != null)
            {
                return _elements.Aggregate(17, (hash, e) => hash * 31 + e.GetHashCode());
            }
            return TryParseDouble(out var number) ? number.GetHashCode() : _text.GetHashCode();
        }

        public override string ToString()
        {
            return AsString();
        }

        private bool TryParseDouble(out double number)
        {
            number = 0;
            return _elements == null && double.TryParse(_text, NumberStyles.Float, _cultureInfo, out number);
        }
    }
}
