/*
 * Describes one field of a structure item in a SID file: its name, data type, units, range limits,
 * description and optional expression. The XML constructor first runs ParseAttributes, which
 * requires Name. It then runs ParseSubElements, which reads the Expression child, builds the data
 * type from the first child with that expression, and only then reads Minimum, Maximum, Units and
 * Description from the later children. The other constructors build a field from given parts or
 * from a bit field and leave range, description and expression unset. Equality compares all seven
 * fields, and the hash uses the name alone.
 */
using System.Xml;
using System.Diagnostics;
using System.Collections;

namespace Obtanix.Sid.Descriptors
{
	[System.Serializable]
    public class StructureFieldDescriptor
	{

        public StructureFieldDescriptor(XmlNode fieldNode, string schemaVersion, IDictionary enumerationDescriptors)
        {
            ParseAttributes(fieldNode);
            ParseSubElements(fieldNode, schemaVersion, enumerationDescriptors);
        }

        /// <summary>
        /// Only name, data type and units are set here. Minimum and Maximum can be filled later
        /// through their setters, while Description and ExpressionDescriptor stay null.
        /// </summary>
        public StructureFieldDescriptor(string name, IDataTypeDescriptor dataTypeDescriptor, string units = null)
        {
            _name = name;
            _dataTypeDescriptor = dataTypeDescriptor;
            _units = units;
        }

        /// <summary>
        /// Copies the bit field's name, data type and units, and nothing else of the bit field.
        /// </summary>
        public StructureFieldDescriptor(BitFieldDescriptor bitFieldDescriptor)
            : this(bitFieldDescriptor.Name, bitFieldDescriptor.DataTypeDescriptor, bitFieldDescriptor.Units)
        {
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
        public IDataTypeDescriptor DataTypeDescriptor
        {
            get
            {
                return _dataTypeDescriptor;
            }
        }
        public string Units
        {
            get
            {
                return _units;
            }
        }
        /// <summary>
        /// Unlike the other properties, the range limits can be assigned after construction.
        /// </summary>
        public RangeLimitDescriptor Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }
        public RangeLimitDescriptor Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
        }
        public ExpressionDescriptor ExpressionDescriptor
        {
            get
            {
                return _expressionDescriptor;
            }
        }

        private void ParseAttributes(XmlNode fieldNode)
        {
            foreach (XmlNode node in fieldNode.Attributes)
            {
                // When Name appears more than once, the last value wins.
                if (node.Name.Equals("Name"))
                {
                    _name = node.Value;
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Structure Field definition.", "SID Parser");
                }
            }
            // Name is checked only after all attributes are read, so its position among them does
            // not matter. A missing name throws FormatException before any child element is read.
            if (_name == null)
            {
                string message = "Missing Name attribute in Field definition in Structure in SID file.";
                Trace.WriteLine(message, "SID Parser");
                throw new System.FormatException(message);
            }
        }
        private void ParseSubElements(XmlNode fieldNode, string schemaVersion, IDictionary enumerationDescriptors)
        {
            // The expression is read before the data type because ParseDataType passes
            // _expressionDescriptor to DataTypeParser.
            ParseExpressionDescriptor(fieldNode);

            // We need to parse the data type first, then min and max values.  This allows us to treat the min and max
            // values correctly with respect to the underlying data type.
            ParseDataType(fieldNode.FirstChild, schemaVersion, enumerationDescriptors);

            // Now parse the rest of the XmlNodes.
            for (int i = 1; i < fieldNode.ChildNodes.Count; ++i)
            {
                // The loop starts at 1 because child 0 is taken as the data type element. Units
                // and Description keep their last occurrence, and Minimum and Maximum are parsed
                // against the data type already set.
                if (fieldNode.ChildNodes[i].Name.Equals("Minimum"))
                {
                    _minimum = RangeLimitDescriptor.Parse(fieldNode.ChildNodes[i], _name, _dataTypeDescriptor);
                }
                else if (fieldNode.ChildNodes[i].Name.Equals("Maximum"))
                {
                    _maximum = RangeLimitDescriptor.Parse(fieldNode.ChildNodes[i], _name, _dataTypeDescriptor);
                }
                else if (fieldNode.ChildNodes[i].Name.Equals("Units"))
                {
                    _units = fieldNode.ChildNodes[i].InnerText;
                }
                else if (fieldNode.ChildNodes[i].Name.Equals("Description"))
                {
                    _description = fieldNode.ChildNodes[i].InnerText;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Structure Field ({1}) in SID file.", fieldNode.ChildNodes[i].Name, Name), "SID Parser");
                }
            }
        }
        private void ParseDataType(XmlNode dataTypeNode, string schemaVersion, IDictionary enumerationDescriptors)
        {
            DataTypeParser parser = new DataTypeParser(schemaVersion, enumerationDescriptors);
            _dataTypeDescriptor = parser.ParseDataType(dataTypeNode, _expressionDescriptor);
            // A field without a data type throws XmlException here, not the FormatException that a
            // missing name gives, so callers that catch only one of these see the other.
            if (_dataTypeDescriptor == null)
            {
                throw new System.Xml.XmlException(string.Format("Missing required data type element in Structure Field ({0}) in SID file.", Name));
            }
        }
        private void ParseExpressionDescriptor(XmlNode fieldNode)
        {
            // Skips child 0, the data type element. With several Expression children the last one
            // is kept, and with none _expressionDescriptor stays null.
            for (int i = 1; i < fieldNode.ChildNodes.Count; ++i)
            {
                if (fieldNode.ChildNodes[i].Name.Equals("Expression"))
                {
                    _expressionDescriptor = new ExpressionDescriptor(fieldNode.ChildNodes[i]);
                }
            }
        }

        public override bool Equals(object other)
        {
            StructureFieldDescriptor otherFieldDescriptor = other as StructureFieldDescriptor;
            if (otherFieldDescriptor == null)
            {
                return false;
            }
            // System.Object.Equals treats two nulls as equal, so two fields that both lack, for
            // example, a description or a range limit still compare equal.
            return (System.Object.Equals(_name, otherFieldDescriptor._name) &&
                    System.Object.Equals(_dataTypeDescriptor, otherFieldDescriptor._dataTypeDescriptor) &&
                    System.Object.Equals(_minimum, otherFieldDescriptor._minimum) &&
                    System.Object.Equals(_maximum, otherFieldDescriptor._maximum) &&
                    System.Object.Equals(_units, otherFieldDescriptor._units) &&
                    System.Object.Equals(_description, otherFieldDescriptor._description) &&
                    System.Object.Equals(_expressionDescriptor, otherFieldDescriptor._expressionDescriptor));
        }
        public override int GetHashCode()
        {
            // Hashes only the name, which agrees with Equals because equal fields have equal
            // names. A field whose name is null throws here, and the XML path rules that out.
            return _name.GetHashCode();
        }

        private string _name;
        private string _description;
        private string _units;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private ExpressionDescriptor _expressionDescriptor;
	}
}
