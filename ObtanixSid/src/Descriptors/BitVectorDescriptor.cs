using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An integer whose bits have names; BitNames[i] names bit i and is null for an unnamed bit.
    /// </summary>
    [Serializable]
    public class BitVectorDescriptor : IntegerDescriptor
    {
        private readonly ParameterName[] _bitNames;

        public BitVectorDescriptor(int size, bool isSigned, ParameterName[] bitNames)
            : base(size, isSigned)
        {
            _bitNames = bitNames;
        }

        public ParameterName[] BitNames => _bitNames;

        public override string ToString() => "BitVector" + Size;
    }
}
