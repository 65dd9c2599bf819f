/*
 * Describes one field of a structure: its name, data type, optional range limits, units,
 * description and expression, built from an XML field element, from a name and data type, or from
 * a bit field. XML parsing reads the Name attribute first, then looks for an Expression child,
 * parses the data type from the first child with that expression, and finally reads Minimum,
 * Maximum, Units and Description from the remaining children. Equality compares all fields, while
 * the hash uses only the name.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

namespace Obtanix.Sid.Descriptors
{
	[Serializable]
	public class StructureFieldDescriptor
	{
		private string _name;

		private string _description;

		private string _units;
		private RangeLimitDescriptor _minimum;
		private RangeLimitDescriptor _maximum;

		private IDataTypeDescriptor _dataTypeDescriptor;

		private ExpressionDescriptor _expressionDescriptor;

		/// <summary>
		/// Attributes are parsed first because the sub-element parsing uses _name in messages and
		/// in RangeLimitDescriptor.Parse.
		/// </summary>
		public StructureFieldDescriptor(XmlNode fieldNode, string schemaVersion, IDictionary enumerationDescriptors)
		{
			ParseAttributes(fieldNode);
			ParseSubElements(fieldNode, schemaVersion, enumerationDescriptors);
		}

		/// <summary>
		/// Range limits, description and expression stay null for fields built this way.
		/// </summary>
		public StructureFieldDescriptor(string name, IDataTypeDescriptor dataTypeDescriptor, string units = null)
		{
			_name = name;
			_dataTypeDescriptor = dataTypeDescriptor;
			_units = units;
		}

		public StructureFieldDescriptor(BitFieldDescriptor bitFieldDescriptor)
            : this(bitFieldDescriptor.Name, bitFieldDescriptor.DataTypeDescriptor, bitFieldDescriptor.Units)
		{
		}

		public string Name
		{
			get { return _name; }
		}

		public IDataTypeDescriptor DataTypeDescriptor
		{
			get { return _dataTypeDescriptor; }
		}

		public string Units
		{
			get { return _units; }
		}

		public RangeLimitDescriptor Maximum
		{
			get { return _maximum; }
			set { _maximum = value; }
		}

		public RangeLimitDescriptor Minimum
		{
			get { return _minimum; }
			set { _minimum = value; }
		}

		public string Description
		{
			get { return _description; }
		}

		public ExpressionDescriptor ExpressionDescriptor
		{
			get { return _expressionDescriptor; }
		}

		/// <summary>
		/// Only Name is accepted; any other attribute is traced and ignored, and a missing Name
		/// throws FormatException after the trace.
		/// </summary>
		private void ParseAttributes(XmlNode fieldNode)
		{
			foreach (XmlNode attrNode in fieldNode.Attributes)
			{
				if (attrNode.Name.Equals("Name"))
				{
					_name = attrNode.Value;
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in Structure Field definition.", "SID Parser");
				}
			}

			if (_name == null)
			{
				const string message = "Missing Name attribute in Field definition in Structure in SID file.";
				Trace.WriteLine(message, "SID Parser");
				throw new FormatException(message);
			}
		}

		private void ParseSubElements(XmlNode fieldNode, string schemaVersion, IDictionary enumerationDescriptors)
		{
			ParseExpressionDescriptor(fieldNode);
			// The first child must be the data type; the loop below starts at index 1, and Minimum
			// and Maximum are parsed against the data type just set. A repeated element overwrites
			// the earlier one.
			ParseDataType(fieldNode.FirstChild, schemaVersion, enumerationDescriptors);
			for (var n = 1; n < fieldNode.ChildNodes.Count; n++)
			{
				if (fieldNode.ChildNodes[n].Name.Equals("Minimum"))
				{
					_minimum = RangeLimitDescriptor.Parse(fieldNode.ChildNodes[n], _name, _dataTypeDescriptor);
				}
				else if (fieldNode.ChildNodes[n].Name.Equals("Maximum"))
				{
					_maximum = RangeLimitDescriptor.Parse(fieldNode.ChildNodes[n], _name, _dataTypeDescriptor);
				}
				else if (fieldNode.ChildNodes[n].Name.Equals("Units"))
				{
					_units = fieldNode.ChildNodes[n].InnerText;
				}
				else if (fieldNode.ChildNodes[n].Name.Equals("Description"))
				{
					_description = fieldNode.ChildNodes[n].InnerText;
				}
				else
				{
					Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Structure Field ({1}) in SID file.", fieldNode.ChildNodes[n].Name, Name), "SID Parser");
				}
			}
		}

		private void ParseDataType(XmlNode dataTypeNode, string schemaVersion, IDictionary enumerationDescriptors)
		{
			var typeParser = new DataTypeParser(schemaVersion, enumerationDescriptors);
			// The expression is already parsed at this point and is handed to the type parser.
			_dataTypeDescriptor = typeParser.ParseDataType(dataTypeNode, _expressionDescriptor);

			if (_dataTypeDescriptor == null)
			{
				throw new XmlException(string.Format("Missing required data type element in Structure Field ({0}) in SID file.", Name));
			}
		}

		/// <summary>
		/// Runs before ParseDataType so the expression is known when the data type is parsed; the
		/// first child is skipped, and when several Expression elements exist the last one is kept.
		/// </summary>
		private void ParseExpressionDescriptor(XmlNode fieldNode)
		{
			for (var n = 1; n < fieldNode.ChildNodes.Count; n++)
			{
				if (fieldNode.ChildNodes[n].Name.Equals("Expression"))
				{
					_expressionDescriptor = new ExpressionDescriptor(fieldNode.ChildNodes[n]);
				}
			}
		}
        
		[SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals", Justification = "The compiler generated the warning")]
		public override bool Equals(object other)
		{
			var otherFieldDescriptor = other as StructureFieldDescriptor;
			if (otherFieldDescriptor == null) return false;
			return Equals(_name, otherFieldDescriptor._name) &&
				   Equals(_dataTypeDescriptor, otherFieldDescriptor._dataTypeDescriptor) &&
				   Equals(_minimum, otherFieldDescriptor._minimum) &&
				   Equals(_maximum, otherFieldDescriptor._maximum) &&
				   Equals(_units, otherFieldDescriptor._units) &&
				   Equals(_description, otherFieldDescriptor._description) &&
				   Equals(_expressionDescriptor, otherFieldDescriptor._expressionDescriptor);
		}

		/// <summary>
		/// Name is compared by Equals, so equal fields share a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// The equals operator is not overloaded, just the equals method.
			return _name.GetHashCode();
		}
	}
}
