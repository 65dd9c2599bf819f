using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One bit of a bit-vector parameter, seen as a boolean. It is read from the vector's value
    /// and written by writing the vector with only that bit changed; listen to and poll
    /// BitVectorParameter for its updates.
    /// </summary>
    public class BitFieldParameter
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly IBasicParameter _bitVectorParameter;
        private readonly int _position;

        public BitFieldParameter(ParameterDescriptor bitDescriptor, IBasicParameter bitVectorParameter)
        {
            _descriptor = bitDescriptor;
            _bitVectorParameter = bitVectorParameter;
            _position = ((BitFieldBooleanDescriptor)bitDescriptor.DataTypeDescriptor).Position;
        }

        public ParameterName Name => _descriptor.Name;

        public ParameterDescriptor Descriptor => _descriptor;

        public IBasicParameter BitVectorParameter => _bitVectorParameter;

        public bool IsValued => _bitVectorParameter.IsValued;

        public bool Value => ((_bitVectorParameter.TextValue.AsLong() >> _position) & 1) != 0;

        public void WriteValue(bool value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            long vector = _bitVectorParameter.TextValue.AsLong();
            long bit = 1L << _position;
            long newVector = value ? vector | bit : vector & ~bit;
            _bitVectorParameter.WriteValue(new TextValue(newVector.ToString(CultureInfo.InvariantCulture)), writeFinished, writeLock);
        }
    }
}
