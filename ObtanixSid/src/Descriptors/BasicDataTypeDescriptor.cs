/*
 * Base class for single-value data types. Derived types supply parsing, formatting, range defaults
 * and stream I/O. The shared helpers turn SID text into validated values and move whole numbers to
 * and from the stream in 1, 2 or 4 bytes, signed or unsigned. ReadRaw mirrors WriteRaw, so a type
 * must read with the same byte count and sign that it writes with.
 */
using System;
using System.Globalization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// What the types of single values share: creating values from SID text, range checks and the
    /// raw integer layout in device memory.
    /// </summary>
    [Serializable]
    public abstract class BasicDataTypeDescriptor : IBasicDataTypeDescriptor
    {
        public abstract int ByteCount { get; }

        public virtual bool SupportsTextSearch => false;

        public abstract RangeLimitDescriptor DefaultMinimumRangeLimit();
        public abstract RangeLimitDescriptor DefaultMaximumRangeLimit();
        public abstract bool CanParse(TextValue value);
        public abstract bool IsPartialInputValid(TextValue value);
        public abstract void WriteValueToStream(TextValue value, DataStream dataStream);
        public abstract TextValue ReadValueFromStream(DataStream dataStream);
        public abstract int Compare(TextValue value1, TextValue value2);
        public abstract string FormatValue(IFormattable value, CultureInfo cultureInfo);
        public abstract TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo);
        public abstract IConvertible ConvertToPrimitive(TextValue value);

        /// <summary>
        /// The type's code in Servlink messages and handles.
        /// </summary>
        protected abstract byte ServlinkTypeId { get; }

        /// <summary>
        /// The code goes out as a single unsigned byte.
        /// </summary>
        public void WriteServlinkTypeIdToStream(DataStream dataStream) => dataStream.WriteUInt8(ServlinkTypeId);

        /// <summary>
        /// A missing limit stands for the type's own.
        /// </summary>
        public virtual bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // A given limit makes the range constrained only when it differs from the type's
            // default. With both limits null, the result is false.
            return (minimum != null && !minimum.Equals(DefaultMinimumRangeLimit())) ||
                   (maximum != null && !maximum.Equals(DefaultMaximumRangeLimit()));
        }

        public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo)
        {
            // Formats each value through the derived type's FormatValue with the same culture.
            return Array.ConvertAll(values, value => FormatValue(value, cultureInfo));
        }

        public TextValue CreateValue(string value)
        {
            // Text from the SID is held in the invariant culture, so "1.5" parses the same way on
            // any machine.
            TextValue textValue = new TextValue(value, CultureInfo.InvariantCulture);
            if (!CanParse(textValue))
            {
                // The message includes this type's ToString, for example "Boolean16".
                throw new ArgumentException(string.Format("The value \"{0}\" is not valid for {1}.", value, this));
            }
            return textValue;
        }

        /// <summary>
        /// Writes a whole number in byteCount bytes; OverflowException when it does not fit.
        /// </summary>
        protected static void WriteRaw(DataStream dataStream, int byteCount, bool isSigned, long raw)
        {
            // A negative key marks a signed width. For example, 2 signed bytes give -2, so the
            // value goes through a checked short cast and 40000 throws OverflowException. Any byte
            // count outside 1, 2 and 4 writes a full Int64 with no range check.
            switch (byteCount * (isSigned ? -1 : 1))
            {
                case -1: dataStream.WriteInt8(checked((sbyte)raw)); break;
                case 1: dataStream.WriteUInt8(checked((byte)raw)); break;
                case -2: dataStream.WriteInt16(checked((short)raw)); break;
                case 2: dataStream.WriteUInt16(checked((ushort)raw)); break;
                case -4: dataStream.WriteInt32(checked((int)raw)); break;
                case 4: dataStream.WriteUInt32(checked((uint)raw)); break;
                default: dataStream.WriteInt64(raw); break;
            }
        }

        protected static long ReadRaw(DataStream dataStream, int byteCount, bool isSigned)
        {
            // Unsigned reads widen to long without a sign, so a 4-byte 0xFFFFFFFF reads as
            // 4294967295, not -1.
            switch (byteCount * (isSigned ? -1 : 1))
            {
                case -1: return dataStream.ReadInt8();
                case 1: return dataStream.ReadUInt8();
                case -2: return dataStream.ReadInt16();
                case 2: return dataStream.ReadUInt16();
                case -4: return dataStream.ReadInt32();
                case 4: return dataStream.ReadUInt32();
                default: return dataStream.ReadInt64();
            }
        }

        /// <summary>
        /// Bit sizes the device types come in.
        /// </summary>
        protected static int CheckSize(int size)
        {
            // Any other size throws, so ByteCount (size / 8) is always 1, 2 or 4 for the types
            // that call this.
            if (size != 8 && size != 16 && size != 32)
            {
                throw new ArgumentOutOfRangeException("size", size, "The size must be 8, 16 or 32 bits.");
            }
            return size;
        }
    }
}
