/*
 * Maps one XML element to a data-type descriptor by its element name, calling itself for an
 * Array's first child and for the children of MultiParamArray elements. Integer,
 * EnumeratedInteger, Float and FixedReal types also pass through WithPercentage for an optional
 * MaximumPercentageChange attribute. Any failure leaves ParseDataType as an XmlException, while an
 * element it does not know yields null and the caller decides what to do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Turns one data-type element of a SID into its descriptor: Integer or EnumeratedInteger,
    /// Float, FixedReal, Boolean, String, Timer, WGTime, BitVector, BitField(s), Array and
    /// MultiParamArray. Enumerations named by integers must already be in the table.
    /// </summary>
    internal class DataTypeParser
    {
        private readonly string _schemaVersion;
        /// <summary>
        /// May be null, as for constants; then any Enumeration attribute fails.
        /// </summary>
        private readonly IDictionary _enumerationDescriptors;

        public DataTypeParser(string schemaVersion, IDictionary enumerationDescriptors)
        {
            _schemaVersion = schemaVersion;
            _enumerationDescriptors = enumerationDescriptors;
        }

        /// <summary>
        /// Null for an element that is no data type. A malformed one throws XmlException. The
        /// expression scales the elements of an array type.
        /// </summary>
        public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode, ExpressionDescriptor expressionDescriptor)
        {
            // A data item or attribute without children reaches here with null.
            if (dataTypeNode == null)
            {
                return null;
            }
            try
            {
                switch (dataTypeNode.Name)
                {
                    case "Integer":
                    // The Enumeration attribute, not the element name, decides the result: an
                    // Integer that names one becomes enumerated, and an EnumeratedInteger without
                    // one becomes a plain integer.
                    case "EnumeratedInteger": return WithPercentage(ParseInteger(dataTypeNode), dataTypeNode);
                    case "Float":
                        // Only exactly "Single" or a missing attribute gives single precision;
                        // "Double", or even "single", gives double.
                        return WithPercentage(new FloatDescriptor(SidXml.Attribute(dataTypeNode, "Precision", "Single") == "Single"
                            ? FloatDescriptor.PrecisionEnum.Single : FloatDescriptor.PrecisionEnum.Double), dataTypeNode);
                    case "FixedReal":
                        return WithPercentage(new FixedRealDescriptor(SidXml.Number(dataTypeNode, "Whole", 0), SidXml.Number(dataTypeNode, "Fraction", 0)), dataTypeNode);
                    case "Boolean": return new BooleanDescriptor(SidXml.Number(dataTypeNode, "Size", 0));
                    case "String": return new StringDescriptor(dataTypeNode);
                    case "Timer": return new TimerDescriptor(dataTypeNode);
                    case "WGTime":
                        // Enum.Parse throws for text that names no WgTimeType, and the catch below
                        // turns that into an XmlException.
                        return new WgTimeDescriptor((WgTimeDescriptor.WgTimeType)Enum.Parse(typeof(WgTimeDescriptor.WgTimeType), SidXml.Attribute(dataTypeNode, "Type", "DateTime")));
                    case "BitVector": return ParseBits(dataTypeNode, "Bit");
                    case "BitField":
                    case "BitFields": return ParseBits(dataTypeNode, "Field");
                    case "Array":
                        // The element type comes from the first child; the expression scales the
                        // outer array only, and nested types get none.
                        return new ArrayDescriptor(ParseDataType(dataTypeNode.FirstChild, null), SidXml.Number(dataTypeNode, "Size", 0), expressionDescriptor);
                    case "MultiParamArray": return ParseMultiParamArray(dataTypeNode, expressionDescriptor);
                    default: return null;
                }
            }
            catch (Exception e) when (!(e is XmlException))
            {
                // The filter lets XmlExceptions from nested calls pass unchanged, so an inner
                // failure is not wrapped twice. Any other exception, such as an out-of-range bit
                // position, gets the element name, with the original kept as the inner exception.
                throw new XmlException(string.Format("Invalid {0} data type: {1}", dataTypeNode.Name, e.Message), e);
            }
        }

        private IDataTypeDescriptor ParseInteger(XmlNode integerNode)
        {
            int size = SidXml.Number(integerNode, "Size", 0);
            bool isSigned = SidXml.ToBoolean(SidXml.Attribute(integerNode, "IsSigned", "true"));
            string enumerationName = SidXml.Attribute(integerNode, "Enumeration", null);
            if (enumerationName == null)
            {
                return new IntegerDescriptor(size, isSigned);
            }
            // The name is looked up as written, with no prefix added, so the attribute must give
            // the full stored name; a null table gives null through ?. .
            EnumerationDescriptor enumeration = _enumerationDescriptors?[new ParameterName(enumerationName)] as EnumerationDescriptor;
            if (enumeration == null)
            {
                throw new XmlException(string.Format("Cannot find Enumeration ({0}) in SID file.", enumerationName));
            }
            return new EnumeratedIntegerDescriptor(size, enumeration, isSigned);
        }

        /// <summary>
        /// The children named childName give the bits' names by Position.
        /// </summary>
        private IDataTypeDescriptor ParseBits(XmlNode bitsNode, string childName)
        {
            // Example: Size 8 with Field Name="Ready" Position="2" gives eight slots with only
            // slot 2 named; a Position of 8 or more indexes past the array and fails the type.
            int size = SidXml.Number(bitsNode, "Size", 0);
            ParameterName[] bitNames = new ParameterName[size];
            foreach (XmlNode bitNode in bitsNode.ChildNodes)
            {
                string name = SidXml.Attribute(bitNode, "Name", null);
                // Children of the wrong name, such as Bit under BitFields, and those lacking Name
                // or Position are traced and skipped; a repeated Position keeps the last name.
                if (!bitNode.Name.Equals(childName) || name == null || bitNode.Attributes["Position"] == null)
                {
                    Trace.WriteLine(string.Format("Invalid bit ({0}) in {1} definition in SID file.", name, bitsNode.Name), "SID Parser");
                    continue;
                }
                bitNames[SidXml.Number(bitNode, "Position", 0)] = new ParameterName(name);
            }
            return new BitVectorDescriptor(size, SidXml.ToBoolean(SidXml.Attribute(bitsNode, "IsSigned", "true")), bitNames);
        }

        /// <summary>
        /// The builder's array form, one MultiParamArrayElement (communication properties, type,
        /// non-volatile group) per element; all elements have the first one's type.
        /// </summary>
        private IDataTypeDescriptor ParseMultiParamArray(XmlNode arrayNode, ExpressionDescriptor expressionDescriptor)
        {
            // Example: three elements, the first holding CommunicationProperties then Integer.
            // CommunicationProperties gives null, Integer sets the type, and once it is set ??
            // stops further parsing, so the result is an array of 3 integers.
            IDataTypeDescriptor itemType = null;
            int count = 0;
            foreach (XmlNode elementNode in arrayNode.ChildNodes)
            {
                if (!elementNode.Name.Equals("MultiParamArrayElement"))
                {
                    Trace.WriteLine("Unexpected child node in MultiParamArray definition.", "SID Parser");
                    continue;
                }
                foreach (XmlNode childNode in elementNode.ChildNodes)
                {
                    itemType = itemType ?? ParseDataType(childNode, null);
                }
                // Counted whether or not the element held a type.
                count++;
            }
            if (itemType == null)
            {
                throw new XmlException("MultiParamArray without element type.");
            }
            return new ArrayDescriptor(itemType, count, expressionDescriptor);
        }

        /// <summary>
        /// The value is set only when the attribute exists; XmlConvert.ToUInt32 throws on a
        /// negative or non-numeric value, which the catch in ParseDataType wraps.
        /// </summary>
        private static IDataTypeDescriptor WithPercentage(IDataTypeDescriptor descriptor, XmlNode dataTypeNode)
        {
            string percentage = SidXml.Attribute(dataTypeNode, "MaximumPercentageChange", null);
            if (percentage != null)
            {
                ((NumericDescriptor)descriptor).MaximumPercentageChange = XmlConvert.ToUInt32(percentage);
            }
            return descriptor;
        }
    }
}
