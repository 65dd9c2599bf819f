using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Obtanix.Sid
{
    /// <summary>
    /// A parameter value as text written in a culture, for example "1,5" in de-DE. A compound value
    /// (an array or a structure) holds its elements instead of text; each element is a TextValue
    /// of its own, and the text of the whole is the elements' texts separated by spaces. A simple
    /// value counts as one element, itself.
    /// </summary>
    [Serializable]
    public class TextValue
    {
        private const NumberStyles NumberStyle = NumberStyles.Float;

        private readonly string _text;
        private readonly TextValue[] _elements;
        private readonly CultureInfo _cultureInfo;

        /// <summary>
        /// A value written in the invariant culture.
        /// </summary>
        public TextValue(string value)
            : this(value, CultureInfo.InvariantCulture)
        {
        }

        public TextValue(string value, CultureInfo cultureInfo)
        {
            _text = value;
            _cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
        }

        public TextValue(string[] values, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
            _elements = Array.ConvertAll(values, value => new TextValue(value, _cultureInfo));
        }

        /// <summary>
        /// A compound value in the culture of its first element.
        /// </summary>
        public TextValue(TextValue[] values)
        {
            _elements = (TextValue[])values.Clone();
            _cultureInfo = values.Length > 0 ? values[0].CultureInfo : CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// A compound value with one element per primitive, each written by toText.
        /// </summary>
        public static TextValue From(IConvertible[] values, Func<IConvertible, string> toText, CultureInfo cultureInfo)
        {
            return new TextValue(Array.ConvertAll(values, value => toText(value)), cultureInfo);
        }

        /// <summary>
        /// A compound value of the invariant-culture words of the text: "1 2.5  3" gives three
        /// elements.
        /// </summary>
        public static TextValue FromSpaceDelimited(string text)
        {
            return new TextValue(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries), CultureInfo.InvariantCulture);
        }

        public CultureInfo CultureInfo => _cultureInfo;

        public TextValue[] Elements => _elements ?? new[] { this };

        internal bool IsCompound => _elements != null;

        public int ElementCount => _elements?.Length ?? 1;

        public TextValue this[int index] => Elements[index];

        public TextValue this[uint index] => Elements[index];

        /// <summary>
        /// True for a simple value whose text is a number in its culture.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                double number;
                return _elements == null && double.TryParse(_text, NumberStyle, _cultureInfo, out number);
            }
        }

        public string AsString() => ToString();

        /// <summary>
        /// Throws FormatException when the text is not a number in the value's culture.
        /// </summary>
        public double AsDouble() => double.Parse(ToString(), NumberStyle, _cultureInfo);

        public float AsFloat() => Convert.ToSingle(AsDouble());

        /// <summary>
        /// Whole numbers only: "7" and "7.0" give 7, "7.5" or "x" throw FormatException. The
        /// narrower conversions throw OverflowException when the number does not fit.
        /// </summary>
        public long AsLong()
        {
            long number;
            if (long.TryParse(ToString(), NumberStyles.Integer, _cultureInfo, out number))
            {
                return number;
            }
            double real = AsDouble();
            if (real != Math.Floor(real) || real < long.MinValue || real > long.MaxValue)
            {
                throw new FormatException(string.Format("The value {0} is not a whole number.", ToString()));
            }
            return (long)real;
        }

        public int AsInt() => Convert.ToInt32(AsLong());

        public uint AsUInt() => Convert.ToUInt32(AsLong());

        public ushort AsUShort() => Convert.ToUInt16(AsLong());

        public byte AsByte() => Convert.ToByte(AsLong());

        /// <summary>
        /// "True"/"False" in any letter case, or a number (non-zero is true).
        /// </summary>
        public bool AsBoolean()
        {
            bool value;
            return bool.TryParse(ToString(), out value) ? value : AsDouble() != 0;
        }

        public DateTime AsDateTime() => DateTime.Parse(ToString(), _cultureInfo, DateTimeStyles.RoundtripKind);

        /// <summary>
        /// The texts of the simple values (of every element, for a compound value) that the
        /// regular expression matches.
        /// </summary>
        public string[] GetMatches(Regex regex)
        {
            List<string> matches = new List<string>();
            foreach (TextValue element in Elements)
            {
                if (element._elements != null)
                {
                    matches.AddRange(element.GetMatches(regex));
                }
                else if (regex.IsMatch(element.ToString()))
                {
                    matches.Add(element.ToString());
                }
            }
            return matches.ToArray();
        }

        public override string ToString()
        {
            return _elements == null ? _text ?? string.Empty : string.Join(" ", Array.ConvertAll(_elements, element => element.ToString()));
        }

        /// <summary>
        /// Values of the same culture are equal when their texts are. Numbers written in different
        /// cultures are equal when they are the same number, so "1.5" (invariant) equals "1,5"
        /// (de-DE). Compound values are equal element by element.
        /// </summary>
        public override bool Equals(object obj)
        {
            TextValue other = obj as TextValue;
            if (other == null || (_elements == null) != (other._elements == null))
            {
                return false;
            }
            if (_elements != null)
            {
                if (_elements.Length != other._elements.Length)
                {
                    return false;
                }
                for (int i = 0; i < _elements.Length; i++)
                {
                    if (!_elements[i].Equals(other._elements[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (_cultureInfo.Equals(other._cultureInfo) || !IsNumeric || !other.IsNumeric)
            {
                return string.Equals(ToString(), other.ToString());
            }
            return AsDouble() == other.AsDouble();
        }

        public override int GetHashCode()
        {
            if (_elements != null)
            {
                int hash = 17;
                foreach (TextValue element in _elements)
                {
                    hash = hash * 31 + element.GetHashCode();
                }
                return hash;
            }
            return IsNumeric ? AsDouble().GetHashCode() : ToString().GetHashCode();
        }
    }
}
