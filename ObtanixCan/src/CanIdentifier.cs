/*
 * Holds a CAN identifier as a value paired with its frame format. It rejects values too wide for
 * that format at construction, and it compares, hashes and prints the two together, so the same
 * number in standard and extended form gives two different identifiers.
 */
using System;

namespace Obtanix.Can
{
    /// <summary>
    /// The identifier of a CAN frame: 11 bits in a standard frame, 29 in an extended one.
    /// </summary>
    [Serializable]
    public struct CanIdentifier : IEquatable<CanIdentifier>
    {
        public const uint MaximumStandard = 0x7FF;
        public const uint MaximumExtended = 0x1FFFFFFF;

        private readonly uint _value;
        private readonly bool _isExtended;

        public CanIdentifier(uint value, bool isExtended)
        {
            // Example: 0x800 throws for a standard frame but is accepted for an extended one,
            // whose limit is 0x1FFFFFFF.
            if (value > (isExtended ? MaximumExtended : MaximumStandard))
                throw new ArgumentOutOfRangeException("value", value, "Beyond the identifiers of " + (isExtended ? "an extended" : "a standard") + " CAN frame.");
            _value = value;
            _isExtended = isExtended;
        }

        public uint Value
        {
            get { return _value; }
        }

        public bool IsExtended
        {
            get { return _isExtended; }
        }

        public bool Equals(CanIdentifier other)
        {
            return _value == other._value && _isExtended == other._isExtended;
        }

        public override bool Equals(object obj)
        {
            return obj is CanIdentifier && Equals((CanIdentifier)obj);
        }

        public override int GetHashCode()
        {
            // Extended identifiers set the sign bit, which no valid value uses, so 5 standard and
            // 5 extended hash differently.
            return (int)_value ^ (_isExtended ? int.MinValue : 0);
        }

        /// <summary>
        /// Hexadecimal; an extended identifier with all its eight digits.
        /// </summary>
        public override string ToString()
        {
            return "0x" + _value.ToString(_isExtended ? "X8" : "X3");
        }
    }
}
