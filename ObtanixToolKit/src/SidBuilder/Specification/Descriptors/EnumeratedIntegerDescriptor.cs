/*
 * An integer descriptor whose values come from an enumeration: its default range limits are the
 * enumeration's minimum and maximum, and text parses only if it equals an element's user name. The
 * converting constructor uses the document's enumeration of the same name when there is one, and
 * otherwise builds a new one from the source descriptor.
 */
using System;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    internal class EnumeratedIntegerDescriptor : Obtanix.Sid.Descriptors.IntegerDescriptor
    {
        EnumerationDescriptor _enumeration;

        public EnumeratedIntegerDescriptor(int size, EnumerationDescriptor enumeration, bool isSigned)
            : base(size, isSigned)
        {
            _enumeration = enumeration;
        }

        public EnumeratedIntegerDescriptor(
          Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor descriptor,
          SidSpecDocument sidSpecDoc)
            : base(descriptor.Size, descriptor.IsSigned)
        {
            // Reusing the document's entry lets descriptors that name the same enumeration share
            // it, rather than each holding its own copy.
            if (sidSpecDoc.EnumerationDescriptors.ContainsKey(descriptor.Enumeration.Name))
            {
                _enumeration = sidSpecDoc.EnumerationDescriptors[descriptor.Enumeration.Name];
            }
            else
            {
                _enumeration = new EnumerationDescriptor(descriptor.Enumeration);
            }
        }

        public EnumerationDescriptor Enumeration
        {
            get { return _enumeration; }
            set { _enumeration = value; }
        }

        public override Obtanix.Sid.Descriptors.RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return _enumeration.MinimumRangeLimit;
        }

        public override Obtanix.Sid.Descriptors.RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return _enumeration.MaximumRangeLimit;
        }

        public override bool CanParse(Obtanix.Sid.TextValue inputValue)
        {
            foreach (EnumerationDescriptor.EnumerationElement element in _enumeration.Elements.Values)
            {
                if (inputValue.AsString().Equals(element.UserName))
                    return true;
            }
            return false;
        }

        public bool IsValueUsed(Obtanix.Sid.TextValue inputValue)
        {
            foreach (EnumerationDescriptor.EnumerationElement element in _enumeration.Elements.Values)
            {
                // The first element whose user name matches decides; an unknown name also gives
                // false, so it looks the same as an unused one.
                if (inputValue.AsString().Equals(element.UserName))
                    return element.IsUsed;
            }
            return false;
        }

        public override string ToString()
        {
            // For example, size 16 unsigned gives "UInt16 Enum".
            if (IsSigned == false)
                return "UInt" + Size + " Enum";
            else
                return "Int" + Size + " Enum";
        }
    }
}
