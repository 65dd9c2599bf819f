/*
 * An integer descriptor for bit-field parameters that carries a name for each field and reports no
 * range constraint. Without names, it generates Size names; for example, Size 8 gives BitField0
 * through BitField7. The other constructor keeps the given array as it is.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    internal class BitFieldsDescriptor : IntegerDescriptor
    {
        public BitFieldsDescriptor(int size, bool isSigned) : base(size, isSigned)
        {
            InitializeBitFieldNames();
        }

        public BitFieldsDescriptor(int size, bool isSigned, string[] bitFieldNames)
            : base(size, isSigned)
        {
            // Stores the caller's array reference, so later changes to that array show through
            // BitFieldNames.
            _bitFieldNames = bitFieldNames;
        }

        private void InitializeBitFieldNames()
        {
            _bitFieldNames = new string[Size];

            for (int i = 0; i < _bitFieldNames.Length; i++)
            {
                _bitFieldNames[i] = "BitField" + i;
            }
        }

        public string[] BitFieldNames
        {
            get { return _bitFieldNames; }
        }

        private string[] _bitFieldNames;

        public override string ToString()
        {
            // For example, Size 16 gives "BitFields 16".
            return "BitFields " + Size;
        }

        /// <summary>
        /// Returns false, since bit field parameters do not support min and max values
        /// </summary>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns>false</returns>
        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }
    }
}
