/*
 * Converts device times between their text form and the bytes exchanged with the device, in one of
 * three layouts fixed by the WgTimeType given at construction. Every text-side operation goes
 * through ToDateTime to parse and CreateValue to format, so parsing, comparing and culture
 * conversion share one representation. Time-of-day values are anchored at DateTime.MinValue so
 * that they can be compared and converted like full DateTime values.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A time of the device clock. DateTime is 32-bit unsigned seconds since 1970-01-01;
    /// TimeOfDay is 32-bit unsigned milliseconds since midnight; WgFullPacked is a 16-bit year and
    /// one byte each for month, day, hour, minute and second, then a zero byte. Values are written
    /// as "yyyy-MM-ddTHH:mm:ss", and as "HH:mm:ss.fff" for TimeOfDay.
    /// </summary>
    [Serializable]
    public class WgTimeDescriptor : BasicDataTypeDescriptor
    {
        public enum WgTimeType
        {
            DateTime,
            TimeOfDay,
            WgFullPacked,
        }

        /// <summary>
        /// Kind is Unspecified, and seconds are counted from this value with no time-zone
        /// conversion.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);
        private const string DateTimeFormat = "s";
        /// <summary>
        /// A TimeSpan format with escaped separators: 3,723,004 ms formats as "01:02:03.004".
        /// </summary>
        private const string TimeOfDayFormat = @"hh\:mm\:ss\.fff";

        private readonly WgTimeType _type;

        public WgTimeDescriptor()
            : this(WgTimeType.DateTime)
        {
        }

        public WgTimeDescriptor(WgTimeType type)
        {
            _type = type;
        }

        public WgTimeType Type => _type;

        /// <summary>
        /// The packed layout is a two-byte year plus six bytes; the other two layouts are a single
        /// 32-bit count.
        /// </summary>
        public override int ByteCount => _type == WgTimeType.WgFullPacked ? 8 : 4;

        public TextValue CreateValue(DateTime dateTime)
        {
            return new TextValue(_type == WgTimeType.TimeOfDay
                ? dateTime.TimeOfDay.ToString(TimeOfDayFormat, CultureInfo.InvariantCulture)
                : dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// For DateTime the lower limit is the epoch itself; the other types start at
        /// DateTime.MinValue, which a TimeOfDay formats as "00:00:00.000".
        /// </summary>
        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => new RangeLimitDescriptor(true, CreateValue(_type == WgTimeType.DateTime ? Epoch : DateTime.MinValue));

        public override RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            // Epoch plus uint.MaxValue seconds is the largest count the 32-bit field holds;
            // TimeOfDay's upper limit formats as "23:59:59.999".
            return new RangeLimitDescriptor(true, CreateValue(_type == WgTimeType.DateTime ? Epoch.AddSeconds(uint.MaxValue) : DateTime.MaxValue));
        }

        public override bool CanParse(TextValue value)
        {
            // Only a FormatException counts as unparseable; any other exception thrown while
            // parsing propagates to the caller.
            try
            {
                ToDateTime(value);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// No check is made on partial input; any text is accepted while it is being typed.
        /// </summary>
        public override bool IsPartialInputValid(TextValue value) => true;

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            DateTime time = ToDateTime(value);
            switch (_type)
            {
                case WgTimeType.DateTime:
                    // checked makes a time before the epoch, or past the 32-bit range, throw
                    // OverflowException instead of wrapping; the cast drops fractional seconds.
                    dataStream.WriteUInt32(checked((uint)(time - Epoch).TotalSeconds));
                    break;
                case WgTimeType.TimeOfDay:
                    // A time of day stays below 86,400,000 ms, so it always fits the 32-bit count.
                    dataStream.WriteUInt32((uint)time.TimeOfDay.TotalMilliseconds);
                    break;
                default:
                    dataStream.WriteUInt16((ushort)time.Year);
                    // Month, day, hour, minute and second take one byte each, followed by the zero
                    // byte that fills the field to eight bytes.
                    dataStream.WriteBytes(new[] { (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second, (byte)0 });
                    break;
            }
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            switch (_type)
            {
                case WgTimeType.DateTime:
                    return CreateValue(Epoch.AddSeconds(dataStream.ReadUInt32()));
                case WgTimeType.TimeOfDay:
                    // Counts of a day or more roll into the next day, and only the time part is
                    // kept: 86,400,500 reads as "00:00:00.500".
                    return CreateValue(DateTime.MinValue.AddMilliseconds(dataStream.ReadUInt32()));
                default:
                    int year = dataStream.ReadUInt16();
                    // The sixth byte is read to consume the whole field but is not used;
                    // out-of-range field values make the DateTime constructor throw.
                    byte[] fields = dataStream.ReadBytes(6);
                    return CreateValue(new DateTime(year, fields[0], fields[1], fields[2], fields[3], fields[4]));
            }
        }

        public override int Compare(TextValue value1, TextValue value2) => ToDateTime(value1).CompareTo(ToDateTime(value2));

        public override string FormatValue(IFormattable value, CultureInfo cultureInfo) => CreateValue(Convert.ToDateTime(value, cultureInfo)).AsString();

        public override TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            // Reparses the value in its own culture and reformats it in the invariant pattern
            // before tagging it with the new culture, so the text stays culture-independent.
            return new TextValue(CreateValue(ToDateTime(value)).AsString(), cultureInfo);
        }

        public override IConvertible ConvertToPrimitive(TextValue value) => ToDateTime(value);

        /// <summary>
        /// Servlink has no time type.
        /// </summary>
        protected override byte ServlinkTypeId
        {
            get { throw new NotSupportedException("Servlink has no type for device times."); }
        }

        private DateTime ToDateTime(TextValue value)
        {
            return _type == WgTimeType.TimeOfDay
                ? DateTime.MinValue + TimeSpan.Parse(value.AsString(), value.CultureInfo)
                : value.AsDateTime();
        }

        public override bool Equals(object obj)
        {
            WgTimeDescriptor other = obj as WgTimeDescriptor;
            // Descriptors are equal when they share the same layout type, which matches
            // GetHashCode.
            return other != null && other._type == _type;
        }

        public override int GetHashCode() => (int)_type;

        public override string ToString() => _type.ToString();
    }
}
