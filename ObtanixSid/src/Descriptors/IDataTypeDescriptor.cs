using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of a SID value: how its text is checked, compared and formatted, and how the value
    /// is laid out in device memory.
    /// </summary>
    public interface IDataTypeDescriptor
    {
        /// <summary>
        /// Bytes the value takes in device memory.
        /// </summary>
        int ByteCount { get; }

        bool SupportsTextSearch { get; }

        RangeLimitDescriptor DefaultMinimumRangeLimit();
        RangeLimitDescriptor DefaultMaximumRangeLimit();

        bool CanParse(TextValue value);

        /// <summary>
        /// True while the text can still become a valid value by typing more, e.g. "-" or "1.".
        /// </summary>
        bool IsPartialInputValid(TextValue value);

        /// <summary>
        /// True when the limits narrow the type's own range.
        /// </summary>
        bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum);

        void WriteValueToStream(TextValue value, DataStream dataStream);
        TextValue ReadValueFromStream(DataStream dataStream);
        void WriteServlinkTypeIdToStream(DataStream dataStream);

        int Compare(TextValue value1, TextValue value2);

        string FormatValue(IFormattable value, CultureInfo cultureInfo);
        string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo);

        /// <summary>
        /// The same value written in another culture.
        /// </summary>
        TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo);

        /// <summary>
        /// A value from its invariant-culture text, as a SID file gives it; throws
        /// ArgumentException when the type cannot hold it.
        /// </summary>
        TextValue CreateValue(string value);
    }
}
