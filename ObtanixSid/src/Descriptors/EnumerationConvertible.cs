/*
 * Lets an enumeration element pass to code that expects IConvertible. Text conversions give the
 * element's name and numeric ones its stored number, while TypeCode.Object keeps Convert from
 * treating it as a built-in type.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An enumeration element as a primitive: its name as text, its value as a number.
    /// </summary>
    [Serializable]
    public class EnumerationConvertible : IConvertible
    {
        private readonly int _value;
        private readonly string _name;

        public EnumerationConvertible(int value, string name)
        {
            _value = value;
            _name = name;
        }

        public TypeCode GetTypeCode() => TypeCode.Object;
        public override string ToString() => _name;
        public string ToString(IFormatProvider provider) => _name;
        /// <summary>
        /// Any nonzero number, negative included, is true.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider) => _value != 0;
        /// <summary>
        /// Narrowing conversions go through Convert, which throws OverflowException when the number
        /// does not fit, for example -1 to ToByte or ToUInt32.
        /// </summary>
        public char ToChar(IFormatProvider provider) => Convert.ToChar(_value);
        public sbyte ToSByte(IFormatProvider provider) => Convert.ToSByte(_value);
        public byte ToByte(IFormatProvider provider) => Convert.ToByte(_value);
        public short ToInt16(IFormatProvider provider) => Convert.ToInt16(_value);
        public ushort ToUInt16(IFormatProvider provider) => Convert.ToUInt16(_value);
        public int ToInt32(IFormatProvider provider) => _value;
        public uint ToUInt32(IFormatProvider provider) => Convert.ToUInt32(_value);
        public long ToInt64(IFormatProvider provider) => _value;
        public ulong ToUInt64(IFormatProvider provider) => Convert.ToUInt64(_value);
        public float ToSingle(IFormatProvider provider) => _value;
        public double ToDouble(IFormatProvider provider) => _value;
        public decimal ToDecimal(IFormatProvider provider) => _value;
        public DateTime ToDateTime(IFormatProvider provider) => throw new InvalidCastException("An enumeration element is not a time.");
        /// <summary>
        /// ChangeType works on the number, so asking for string gives digits such as "2", not the
        /// name that ToString returns.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider) => Convert.ChangeType(_value, conversionType, provider);
    }
}
