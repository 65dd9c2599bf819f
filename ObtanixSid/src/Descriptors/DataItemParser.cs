/*
 * Reads one DataItem element in a fixed order: its attributes, then any Expression child, then the
 * data type from the first child through DataTypeParser, then every later sibling, which fills the
 * instance fields. Create combines those fields into a ParameterDescriptor. That descriptor goes
 * to the array table after ValidateDependencies, or else to the parameter table, followed by one
 * boolean parameter per named bit for BitField types. The fields hold the state of the item being
 * read, so one instance serves one item.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Parses one DataItem element into a parameter descriptor and adds it, under the name prefix
    /// plus its Name, to the array table (array types) or the parameter table (all others,
    /// computed parameters included). The data type must be the first child; the others are
    /// CommunicationProperties, Units, InitialValue, Minimum, Maximum, Security, Description,
    /// NonVolatileGroupId and Expression. A BitFields parameter also adds one parameter per named
    /// field, "Base-Field". A malformed item is traced and left out.
    /// </summary>
    internal class DataItemParser
    {
        private readonly string _schemaVersion;
        private readonly XmlNode _dataItemNode;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;
        private readonly IDictionary _enumerationDescriptors;
        private readonly string _namePrefix;

        /// <summary>
        /// Per-item state that Parse and ParseSubElement fill in. An element the item lacks leaves
        /// its default, so access stays None, both security levels stay 0 and the non-volatile
        /// group stays 0.
        /// </summary>
        private string _name;
        private AccessType _access = AccessType.None;
        private CommunicationProperties _communicationProperties;
        private string _units;
        private string _description;
        private string _initialValueText;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private uint _nonVolatileGroupId;
        private ExpressionDescriptor _expressionDescriptor;

        public DataItemParser(string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors,
            IDictionary enumerationDescriptors)
            : this(schemaVersion, dataItemNode, arrayDescriptors, parameterDescriptors, enumerationDescriptors, string.Empty)
        {
        }

        public DataItemParser(string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors,
            IDictionary enumerationDescriptors, string namePrefix)
        {
            _schemaVersion = schemaVersion;
            _dataItemNode = dataItemNode;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _namePrefix = namePrefix;
        }

        /// <summary>
        /// The parameter of a single data item, such as a function's invoke item; null when the
        /// item is malformed (which is traced).
        /// </summary>
        public static ParameterDescriptor ParseSingle(string schemaVersion, XmlNode dataItemNode, IDictionary enumerationDescriptors)
        {
            Hashtable descriptors = new Hashtable();
            new DataItemParser(schemaVersion, dataItemNode, null, descriptors, enumerationDescriptors).ParseDataItem();
            // The empty prefix makes the key the Name attribute itself. When parsing failed,
            // nothing was added and the Hashtable gives null. With no array table, an array item
            // lands in this table too.
            return (ParameterDescriptor)descriptors[new ParameterName(SidXml.Attribute(dataItemNode, "Name", string.Empty))];
        }

        public void ParseDataItem()
        {
            SidXml.Parse("Data Item", Parse);
        }

        private void Parse()
        {
            bool userVisible = true;
            foreach (XmlNode attribute in _dataItemNode.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name": _name = _namePrefix + attribute.Value; break;
                    case "Access": _access = AccessTypeFunctions.Parse(attribute, "Data Item " + _name); break;
                    case "UserVisible": userVisible = SidXml.ToBoolean(attribute.Value); break;
                    // UserName is accepted and not kept.
                    case "UserName": break;
                    default: Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Data Item ({1}) in SID file.", attribute.Name, _name), "SID Parser"); break;
                }
            }
            if (_name == null)
            {
                throw new FormatException("Missing Name attribute in Data Item definition.");
            }
            // Applied after the loop, so the result does not depend on whether UserVisible comes
            // before or after Access.
            if (!userVisible)
            {
                _access = AccessTypeFunctions.Hidden(_access);
            }

            // The Expression is found before the data type because array types take it for scaling
            // their elements; the sub-element loop skips it for that reason.
            XmlNode expressionNode = _dataItemNode.SelectSingleNode("Expression");
            _expressionDescriptor = expressionNode == null ? null : new ExpressionDescriptor(expressionNode);
            // The first child must be the data type: an empty item or an unknown first element
            // yields null and the item fails.
            IDataTypeDescriptor dataType = new DataTypeParser(_schemaVersion, _enumerationDescriptors).ParseDataType(_dataItemNode.FirstChild, _expressionDescriptor);
            if (dataType == null)
            {
                throw new FormatException("Missing or unsupported data type.");
            }
            // Every later sibling is read with the type at hand, which Minimum and Maximum need; a
            // repeated element overwrites the earlier value.
            for (XmlNode node = _dataItemNode.FirstChild.NextSibling; node != null; node = node.NextSibling)
            {
                ParseSubElement(node, dataType);
            }

            // Built after the loop, so InitialValue may appear anywhere among the siblings; with
            // none, the parameter has no initial value.
            TextValue initialValue = _initialValueText == null ? null : dataType.CreateValue(_initialValueText);
            ParameterDescriptor descriptor = Create(_name, dataType, initialValue, _minimum, _maximum, _expressionDescriptor, _units);
            if (dataType is IArrayDescriptor && _arrayDescriptors != null)
            {
                // The scaling of an array needs no other parameter, so its limits are derived here.
                descriptor.ValidateDependencies(_parameterDescriptors);
                _arrayDescriptors.Add(descriptor.Name, descriptor);
                return;
            }
            // Add throws on a name already in the table, so a duplicate makes the whole item fail.
            _parameterDescriptors.Add(descriptor.Name, descriptor);
            // Matches BitField and BitFields, both of which DataTypeParser builds as a
            // BitVectorDescriptor, so the cast holds; a BitVector item gets no per-bit parameters.
            if (_dataItemNode.FirstChild.Name.StartsWith("BitField"))
            {
                AddBitFields((BitVectorDescriptor)dataType, descriptor);
            }
        }

        /// <summary>
        /// Everything except the arguments comes from the item's fields, so bit-field parameters
        /// share the base's communication properties, access, security levels, description and
        /// non-volatile group. The XCP address is null without CommunicationProperties.
        /// </summary>
        private ParameterDescriptor Create(string name, IDataTypeDescriptor dataType, TextValue initialValue, RangeLimitDescriptor minimum,
            RangeLimitDescriptor maximum, ExpressionDescriptor expression, string units)
        {
            return new ParameterDescriptor(name, _communicationProperties, _communicationProperties?.XcpAddress, _access, dataType,
                _readSecurityLevel, _writeSecurityLevel, initialValue, minimum, maximum, expression, units, _description, _nonVolatileGroupId);
        }

        private void ParseSubElement(XmlNode node, IDataTypeDescriptor dataType)
        {
            switch (node.Name)
            {
                case "CommunicationProperties": _communicationProperties = CommunicationProperties.Parse(node); break;
                case "Units": _units = node.InnerText; break;
                case "InitialValue": _initialValueText = node.InnerText; break;
                case "Minimum": _minimum = RangeLimitDescriptor.Parse(node, _name, dataType); break;
                case "Maximum": _maximum = RangeLimitDescriptor.Parse(node, _name, dataType); break;
                case "Description": _description = node.InnerText; break;
                // XmlConvert.ToUInt32 throws on text that is not an unsigned number, which fails
                // the item.
                case "NonVolatileGroupId": _nonVolatileGroupId = XmlConvert.ToUInt32(node.InnerText); break;
                // ref lets the levels be set in place; without a Security element both stay 0.
                case "Security": SidXml.ParseSecurity(node, ref _readSecurityLevel, ref _writeSecurityLevel, "Data Item " + _name); break;
                case "Expression": break;
                default: Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Data Item ({1}) in SID file.", node.Name, _name), "SID Parser"); break;
            }
        }

        /// <summary>
        /// One boolean parameter per named bit, reached through the base parameter; its initial
        /// value is the bit of the base's.
        /// </summary>
        private void AddBitFields(BitVectorDescriptor bitsType, ParameterDescriptor baseDescriptor)
        {
            // BitNames has one slot per bit of Size and null for unnamed bits, which are skipped.
            for (int position = 0; position < bitsType.BitNames.Length; position++)
            {
                if (bitsType.BitNames[position] == null)
                {
                    continue;
                }
                BitFieldDescriptor field = new BitFieldDescriptor(bitsType.BitNames[position].DisplayName,
                    new BitFieldBooleanDescriptor(baseDescriptor.Name, position, bitsType.Size), _units);
                // Example: a base initial value of 5 (binary 101) gives True at position 0, False
                // at 1 and True at 2.
                TextValue initialValue = baseDescriptor.InitialValue == null ? null
                    : new TextValue(((baseDescriptor.InitialValue.AsLong() >> position) & 1) != 0 ? bool.TrueString : bool.FalseString);
                // The name is the base's escaped name, a dash and the field's name; the field has
                // no limits and no expression.
                ParameterDescriptor descriptor = Create(baseDescriptor.Name.EscapedName + "-" + field.Name, field.DataTypeDescriptor,
                    initialValue, null, null, null, field.Units);
                // A clashing name throws here, after the base and any earlier fields are already
                // in the table.
                _parameterDescriptors.Add(descriptor.Name, descriptor);
            }
        }
    }
}
