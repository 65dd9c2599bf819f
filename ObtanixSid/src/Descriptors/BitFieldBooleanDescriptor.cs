using System;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The type of a parameter that is one bit of its base parameter. Read from the base's bytes
    /// it gives that bit; it is written by writing the base.
    /// </summary>
    [Serializable]
    public class BitFieldBooleanDescriptor : BooleanDescriptor, IBitFieldDataTypeDescriptor
    {
        private readonly ParameterName _baseParameterName;
        private readonly int _position;

        public BitFieldBooleanDescriptor(ParameterName baseParameterName, int position, int baseSize)
            : base(baseSize)
        {
            _baseParameterName = baseParameterName;
            _position = position;
        }

        public ParameterName BaseParameterName => _baseParameterName;

        public int Position => _position;

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return new TextValue((((ReadRaw(dataStream, ByteCount, false) >> _position) & 1) != 0).ToString());
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            throw new NotSupportedException("A bit field is written by writing its base parameter " + _baseParameterName + ".");
        }

        public override bool Equals(object obj)
        {
            BitFieldBooleanDescriptor other = obj as BitFieldBooleanDescriptor;
            return base.Equals(obj) && other._position == _position && Equals(other._baseParameterName, _baseParameterName);
        }

        public override int GetHashCode() => base.GetHashCode() * 64 + _position;
    }
}
