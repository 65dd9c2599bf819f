/*
 * A Boolean data type held in 8, 16 or 32 device bits. Its text form is bool.TrueString or
 * bool.FalseString. It writes 1 or 0 as an unsigned whole number, and reads any non-zero raw value
 * as True.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// True or False, held in 8, 16 or 32 bits; any non-zero device value reads as True.
    /// </summary>
    [Serializable]
    public class BooleanDescriptor : BasicDataTypeDescriptor
    {
        private readonly int _size;

        public BooleanDescriptor(int size)
        {
            // Rejects sizes other than 8, 16 or 32 through CheckSize.
            _size = CheckSize(size);
        }

        /// <summary>
        /// Bits.
        /// </summary>
        public int Size => _size;

        /// <summary>
        /// For example, 16 bits give 2 bytes.
        /// </summary>
        public override int ByteCount => _size / 8;

        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => new RangeLimitDescriptor(true, new TextValue(bool.FalseString));

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => new RangeLimitDescriptor(true, new TextValue(bool.TrueString));

        public override bool CanParse(TextValue value)
        {
            try
            {
                // Parsing is tried through AsBoolean. Only a FormatException counts as invalid;
                // any other exception reaches the caller.
                value.AsBoolean();
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public override bool IsPartialInputValid(TextValue value)
        {
            string text = value.AsString();
            // Accepts any case-insensitive prefix of "True" or "False", such as "tr" or "FA", so a
            // user can still be typing.
            return bool.TrueString.StartsWith(text, StringComparison.OrdinalIgnoreCase) ||
                   bool.FalseString.StartsWith(text, StringComparison.OrdinalIgnoreCase) || CanParse(value);
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Always unsigned: True becomes 1 and False becomes 0, in ByteCount bytes.
            WriteRaw(dataStream, ByteCount, false, value.AsBoolean() ? 1 : 0);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Any non-zero bit pattern, such as 0x0100 in 16 bits, reads as True.
            return new TextValue((ReadRaw(dataStream, ByteCount, false) != 0).ToString());
        }

        public override int Compare(TextValue value1, TextValue value2) => value1.AsBoolean().CompareTo(value2.AsBoolean());

        public override string FormatValue(IFormattable value, CultureInfo cultureInfo) => Convert.ToBoolean(value).ToString();

        public override TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            return new TextValue(value.AsBoolean().ToString(), cultureInfo);
        }

        public override IConvertible ConvertToPrimitive(TextValue value) => value.AsBoolean();

        protected override byte ServlinkTypeId => 1;

        public override bool Equals(object obj)
        {
            BooleanDescriptor other = obj as BooleanDescriptor;
            // Requires the exact same runtime type, so a derived bit-field descriptor never equals
            // a plain Boolean of the same size.
            return other != null && other.GetType() == GetType() && other._size == _size;
        }

        public override int GetHashCode() => _size;

        public override string ToString() => "Boolean" + _size;
    }
}
