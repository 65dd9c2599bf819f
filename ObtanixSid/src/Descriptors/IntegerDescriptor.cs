/*
 * Describes a whole-number device type by its bit count and sign. The range limits, rounding, text
 * formatting and raw stream reads and writes all come from those two fields and are handed to the
 * NumericDescriptor base through overrides.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A whole number of 8, 16 or 32 bits, signed or not.
    /// </summary>
    [Serializable]
    public class IntegerDescriptor : NumericDescriptor
    {
        private readonly int _size;
        private readonly bool _isSigned;

        public IntegerDescriptor(int size, bool isSigned)
        {
            _size = CheckSize(size);
            _isSigned = isSigned;
        }

        /// <summary>
        /// Bits.
        /// </summary>
        public int Size => _size;

        public bool IsSigned => _isSigned;

        /// <summary>
        /// Converts bits to bytes, so 16 bits take 2 bytes.
        /// </summary>
        public override int ByteCount => _size / 8;

        /// <summary>
        /// Signed 16 bits gives -32768 to 32767, and unsigned 16 bits gives 0 to 65535.
        /// </summary>
        protected override double MinimumValue => _isSigned ? -Math.Pow(2, _size - 1) : 0;

        protected override double MaximumValue => _isSigned ? Math.Pow(2, _size - 1) - 1 : Math.Pow(2, _size) - 1;

        protected override bool HoldsFractions => false;

        /// <summary>
        /// Halves round away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
        /// </summary>
        protected override double Quantize(double number) => Math.Round(number, MidpointRounding.AwayFromZero);

        protected override string FormatNumber(double number, string numberFormat, IFormatProvider provider)
        {
            // Convert.ToInt64 rounds any fraction left in the number to the nearest whole number,
            // with halves going to the even one.
            return Convert.ToInt64(number).ToString(numberFormat, provider);
        }

        protected override void WriteNumber(double number, DataStream dataStream)
        {
            WriteRaw(dataStream, ByteCount, _isSigned, Convert.ToInt64(number));
        }

        protected override double ReadNumber(DataStream dataStream) => ReadRaw(dataStream, ByteCount, _isSigned);

        protected override byte ServlinkTypeId
        {
            get
            {
                switch (_size)
                {
                    case 8: return (byte)(_isSigned ? 2 : 130);
                    case 16: return (byte)(_isSigned ? 3 : 131);
                    default: return (byte)(_isSigned ? 4 : 132);
                }
            }
        }

        /// <summary>
        /// The number as the .NET type of its size and sign (sbyte, ushort, int, ...).
        /// </summary>
        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            // Rounds before narrowing to the sized type. Convert.ChangeType throws
            // OverflowException when the whole number does not fit, e.g. 300 for an unsigned 8-bit
            // type.
            return (IConvertible)Convert.ChangeType(Convert.ToInt64(Quantize(value.AsDouble())), PrimitiveType);
        }

        private Type PrimitiveType
        {
            get
            {
                switch (_size)
                {
                    case 8: return _isSigned ? typeof(sbyte) : typeof(byte);
                    case 16: return _isSigned ? typeof(short) : typeof(ushort);
                    // Any size other than 8 or 16 maps to the 32-bit types.
                    default: return _isSigned ? typeof(int) : typeof(uint);
                }
            }
        }

        public override bool Equals(object obj)
        {
            IntegerDescriptor other = obj as IntegerDescriptor;
            // The exact-type check keeps a derived descriptor with the same size and sign from
            // being equal to this one.
            return other != null && other.GetType() == GetType() && other._size == _size && other._isSigned == _isSigned;
        }

        /// <summary>
        /// Each size and sign gives its own hash: signed 16 bits gives 33, and unsigned 32 bits
        /// gives 64.
        /// </summary>
        public override int GetHashCode() => _size * 2 + (_isSigned ? 1 : 0);

        public override string ToString() => (_isSigned ? "Int" : "UInt") + _size;
    }
}
