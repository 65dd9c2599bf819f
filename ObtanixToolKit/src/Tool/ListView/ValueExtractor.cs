/*
 * Turns an event-status attribute into a display text value, either unchanged or as a single bit
 * of its unsigned-integer value.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    public class ValueExtractor : IValueExtractor
    {
        public ValueExtractor()
        {

        }

        /// <summary>
        /// Passes straight through to the parameter's own extraction with no conversion.
        /// </summary>
        public TextValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure, IEventAttributeDescriptor attribute)
        {
            return param.ExtractAttributeValue(eventStatusStructure, attribute);

        }

    }

    public class BitValueExtractor : IValueExtractor
    {
        /// <summary>
        /// Index of the tested bit, where 0 is the least significant bit.
        /// </summary>
        private readonly int _bitPosition;

        public BitValueExtractor(int bitPosition)
        {
            _bitPosition = bitPosition;
        }

        public TextValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure, IEventAttributeDescriptor attribute)
        {
            var ret = param.ExtractAttributeValue(eventStatusStructure, attribute).AsUInt();
            // Example: bit position 3 gives mask 8, and a value of 10 (binary 1010) has that bit
            // set, so the result is "True".
            var n = (uint) (1 << _bitPosition);
            return new TextValue((ret & n) == 0 ? false.ToString() : true.ToString());
        }
    }
}
