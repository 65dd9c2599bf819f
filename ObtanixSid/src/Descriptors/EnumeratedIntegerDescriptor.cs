/*
 * Maps an integer field's raw numbers to and from the element names of one EnumerationDescriptor,
 * reusing IntegerDescriptor's size, sign and raw stream access. Incoming text becomes a number
 * through the enumeration's GetValue, which takes either a name or plain digits. Outgoing text is
 * made with GetName, so an unnamed number shows as the Else text, or as its digits when there is
 * none. Range limits, comparison and parsing all work on the numbers, not on the names.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An integer whose values are shown by the names of an enumeration. A value's text is an
    /// element name; the number of a defined element is accepted too.
    /// </summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor : IntegerDescriptor
    {
        private readonly EnumerationDescriptor _enumeration;

        public EnumeratedIntegerDescriptor(int size, EnumerationDescriptor enumeration, bool isSigned)
            : base(size, isSigned)
        {
            _enumeration = enumeration;
        }

        public EnumerationDescriptor Enumeration => _enumeration;

        public override bool SupportsTextSearch => true;

        /// <summary>
        /// Both default limits come from the element values, not from the integer's bit width; with
        /// elements 3, -2 and 7 the minimum is -2 and the maximum 7.
        /// </summary>
        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => Limit(-1);

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => Limit(1);

        /// <summary>
        /// The smallest (direction -1) or largest element value.
        /// </summary>
        private RangeLimitDescriptor Limit(int direction)
        {
            int? limit = null;
            foreach (EnumerationDescriptor.EnumerationElement element in _enumeration.Elements)
            {
                // Int32.CompareTo returns exactly -1, 0 or 1, so matching the direction replaces
                // the limit only with a value strictly beyond it; with no elements the limit stays
                // null and no range limit is returned.
                if (limit == null || element.Value.CompareTo(limit.Value) == direction)
                {
                    limit = element.Value;
                }
            }
            return limit == null ? null : new RangeLimitDescriptor(true, new TextValue(limit.Value.ToString(CultureInfo.InvariantCulture)));
        }

        public override bool CanParse(TextValue value)
        {
            try
            {
                // GetEnumElement gives a made-up element, which IsDefined rejects, for a number no
                // element holds, so only defined names or their numbers pass; text that is neither
                // a name nor a number ends in one of the catches.
                return _enumeration.IsDefined(_enumeration.GetEnumElement(_enumeration.GetValue(value)));
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        public override bool IsPartialInputValid(TextValue value)
        {
            foreach (EnumerationDescriptor.EnumerationElement element in _enumeration.Elements)
            {
                // Only name prefixes are checked, ordinal and case-sensitive, so typed digits fail
                // unless a name starts with them; empty text passes whenever any element exists.
                if (element.Name.StartsWith(value.AsString(), StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            WriteRaw(dataStream, ByteCount, IsSigned, _enumeration.GetValue(value));
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return new TextValue(_enumeration.GetName((int)ReadRaw(dataStream, ByteCount, IsSigned), null));
        }

        public override int Compare(TextValue value1, TextValue value2)
        {
            // Orders by number, not by name: with Stop=0 and Run=1, Stop sorts first although Run
            // comes first alphabetically.
            return _enumeration.GetValue(value1).CompareTo(_enumeration.GetValue(value2));
        }

        public override string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            return _enumeration.GetName(Convert.ToInt32(value, cultureInfo), null);
        }

        /// <summary>
        /// numberFormat and provider are ignored; the text is normalised to the element's name, so
        /// "1" becomes the name of the element whose value is 1.
        /// </summary>
        public override string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return _enumeration.GetName(_enumeration.GetValue(value), null);
        }

        public override TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            return new TextValue(_enumeration.GetName(_enumeration.GetValue(value), null), cultureInfo);
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            int number = _enumeration.GetValue(value);
            return new EnumerationConvertible(number, _enumeration.GetName(number, null));
        }

        public override bool Equals(object obj)
        {
            // Equality also needs an equal enumeration; keeping only the base hash stays
            // consistent, since descriptors equal here are also equal under base.Equals.
            return base.Equals(obj) && Equals(((EnumeratedIntegerDescriptor)obj)._enumeration, _enumeration);
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => base.ToString() + " " + _enumeration;
    }
}
