/*
 * Describes an IEEE float value that the device stores as an 8-byte double for Double precision
 * and as a 4-byte single for every other precision, Single, Standard and DEFAULT alike. Each
 * override branches on IsDouble, so rounding, range, text, stream layout and script values all go
 * through float unless the precision is Double.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An IEEE floating-point number: 8 bytes for Double precision, 4 bytes otherwise.
    /// </summary>
    [Serializable]
    public class FloatDescriptor : NumericDescriptor
    {
        public enum PrecisionEnum
        {
            Single,
            Double,
            /// <summary>A single-precision number shown in standard form, as scaled values are.</summary>
            Standard,
            DEFAULT,
        }

        private readonly PrecisionEnum _precision;

        public FloatDescriptor(PrecisionEnum precision)
        {
            _precision = precision;
        }

        public PrecisionEnum Precision => _precision;

        private bool IsDouble => _precision == PrecisionEnum.Double;

        public override int ByteCount => IsDouble ? 8 : 4;

        protected override double MinimumValue => IsDouble ? double.MinValue : float.MinValue;

        protected override double MaximumValue => IsDouble ? double.MaxValue : float.MaxValue;

        /// <summary>
        /// Casting to float rounds to the nearest single: 0.1 becomes 0.100000001490116, and
        /// numbers past float.MaxValue become infinity, which CanParse then rejects as out of
        /// range.
        /// </summary>
        protected override double Quantize(double number) => IsDouble ? number : (float)number;

        /// <summary>
        /// Without a format the shortest text that reads back to the same number.
        /// </summary>
        protected override string FormatNumber(double number, string numberFormat, IFormatProvider provider)
        {
            string format = string.IsNullOrEmpty(numberFormat) ? "R" : numberFormat;
            // Formatting the float itself keeps "R" short, so the single 0.1 writes as "0.1" and
            // not as its widened double digits.
            return IsDouble ? number.ToString(format, provider) : ((float)number).ToString(format, provider);
        }

        protected override void WriteNumber(double number, DataStream dataStream)
        {
            if (IsDouble)
            {
                dataStream.WriteDouble(number);
            }
            else
            {
                dataStream.WriteSingle((float)number);
            }
        }

        protected override double ReadNumber(DataStream dataStream) => IsDouble ? dataStream.ReadDouble() : dataStream.ReadSingle();

        protected override byte ServlinkTypeId => 32;

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            // The cast to IConvertible keeps the single branch a boxed float; without it the
            // conditional would widen both branches to double.
            return IsDouble ? (IConvertible)value.AsDouble() : (float)value.AsDouble();
        }

        public override bool Equals(object obj)
        {
            FloatDescriptor other = obj as FloatDescriptor;
            // Only IsDouble is compared, as in ByteCount, and GetHashCode returns that byte count,
            // so equal descriptors hash alike.
            return other != null && other.IsDouble == IsDouble;
        }

        public override int GetHashCode() => IsDouble ? 8 : 4;

        public override string ToString() => IsDouble ? "Double" : "Float";
    }
}
