/*
 * Holds a named enumeration for the SID builder, whose elements map names to integer values, a
 * display name and a used flag. An instance is built from a name-to-value list, from a runtime SID
 * enumeration descriptor, or from an Enumeration XML node, which Parse turns into a descriptor and
 * files under its name. Update merges values from a runtime descriptor while keeping each
 * element's display name and used flag. The range properties and the lookups work only from the
 * element dictionary. Write emits either the full specification form or the trimmed SID form of
 * the same XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using RangeLimitDescriptor = Obtanix.Sid.Descriptors.RangeLimitDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
	[Serializable]
	public class EnumerationDescriptor
	{
		private ParameterName _name;

		/// <summary>
		/// Parses with no name prefix, so the enumeration keeps its name from the XML exactly as
		/// written.
		/// </summary>
		public static void Parse(
			XmlNode enumerationNode,
			IDictionary enumerationDescriptors
			)
		{
			Parse(enumerationNode, enumerationDescriptors, String.Empty);
		}

		public static void Parse(
			XmlNode enumerationNode,
			IDictionary enumerationDescriptors,
			string namePrefix
			)
		{
			// A FormatException from a missing attribute or a bad number is traced and the
			// enumeration is skipped. Other exceptions pass out, such as Add hitting a name that
			// is already in the dictionary.
			try
			{
				EnumerationDescriptor enumDescriptor;
				enumDescriptor = new EnumerationDescriptor(enumerationNode, namePrefix);
				enumerationDescriptors.Add(enumDescriptor.Name, enumDescriptor);
			}
			catch (FormatException e)
			{
				Trace.WriteLine("FormatException in EnumerationDescriptor: " + e.Message);
			}
		}

		private string _elseText = string.Empty;
		/// <summary>
		/// Keyed by element Name, and Add throws on a repeated name, so each element name is unique
		/// within one enumeration.
		/// </summary>
		private Dictionary<string, EnumerationElement> _elements = new Dictionary<string, EnumerationElement>();

		public EnumerationDescriptor(string name, ListDictionary elements)
		{
			this._name = new ParameterName(name);

			foreach (DictionaryEntry entry in elements)
			{
				// Each key serves as both name and display name, and every element is marked used.
				// The values must be boxed ints or the cast throws.
				this._elements.Add((string)entry.Key, new EnumerationElement((string)entry.Key, (int)entry.Value, (string)entry.Key, true));
			}
		}

        public EnumerationDescriptor(Obtanix.Sid.Descriptors.EnumerationDescriptor descriptor)
        {
            this._name = descriptor.Name;

            foreach(Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement element in descriptor.Elements)
            {
                // Each display name defaults to the element name and every element starts as used;
                // the else text stays empty.
                this._elements.Add(element.Name, new EnumerationElement(element.Name, element.Value, element.Name, true));
            }
        }

		public EnumerationDescriptor(XmlNode enumerationNode, string namePrefix)
		{
			// create data from node
			foreach(XmlNode nodeAttribute in enumerationNode.Attributes)
			{
				// load name
				if (nodeAttribute.Name.Equals("Name"))
				{
					this._name = new ParameterName(namePrefix + nodeAttribute.Value);
				}
				else if (nodeAttribute.Name.Equals("Else"))
				{
					this._elseText = nodeAttribute.Value;
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected attribute ({0}) in Enumeration ({1}) in SID file.", nodeAttribute.Name, _name), "SID Parser");
				}
			}
			// Name is the only required attribute; without it a FormatException is thrown, which
			// Parse catches.
			if (this._name == null)
			{
				Trace.WriteLine(String.Format("Missing Name attribute in Enumeration definition for {0} in SID file.", _name), "SID Parser");
				throw new FormatException(String.Format("Missing attribute(s) in Enumeration definition for {0} in SID file.", _name));
			}

			foreach (XmlNode node in enumerationNode.ChildNodes)
			{
				// Element children are parsed in document order. Other children, including comment
				// nodes when present, are traced and ignored.
				if (node.Name.Equals("Element"))
				{
					ParseElement(node);
				}
				else
				{
					Trace.WriteLine(String.Format("Unsupported element ({0}) found in Enumeration ({1}) in SID file.", node.Name, _name), "SID Parser");
				}
			}
		}

		/// <summary>
		/// Adds one element from an Element node. Name and Value are required, UserName falls back
		/// to Name, and IsUsed defaults to true.
		/// </summary>
		private void ParseElement(XmlNode elementNode)
		{
			string	elementName = null;
			string  elementUserName = null;
			int		elementValue = 0;
			bool	isUsed = true;
			bool	valueFound = false;

			foreach(XmlNode attribute in elementNode.Attributes)
			{
				if (attribute.Name.Equals("Name"))
				{
					elementName = attribute.Value;
				}
				else if (attribute.Name.Equals("UserName"))
				{
					elementUserName = attribute.Value;
				}
				else if (attribute.Name.Equals("Value"))
				{
					// XmlConvert.ToInt32 throws FormatException on text that is not an integer,
					// which drops the whole enumeration through Parse's catch.
					elementValue = XmlConvert.ToInt32(attribute.Value);
					valueFound = true;
				}
				else if (attribute.Name.Equals("IsUsed"))
				{
					isUsed = XmlConvert.ToBoolean(attribute.Value);
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected Enumeration Element attribute ({0}) in Enumeration ({1}) in SID file.", attribute, _name), "SID Parser");
				}
			}

			if (elementUserName == null)
			{
				elementUserName = elementName;
			}
			if ((elementName == null) || (valueFound == false))
			{
				Trace.WriteLine(String.Format("Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.", _name), "SID Parser");
				throw new FormatException(String.Format("Missing attribute(s) in Enumeration definition for {0} in SID file.", this._name));
			}

			// A second element with the same Name makes Add throw ArgumentException, which Parse
			// does not catch.
			_elements.Add(elementName, new EnumerationElement(elementName, elementValue, elementUserName, isUsed));
		}

		/// <summary>
		/// Rebuilds the element set in the incoming descriptor's order. An element found by Name
		/// keeps its object, display name and used flag but takes the new value; an unknown name
		/// gets defaults; names missing from the incoming descriptor are dropped. Returns true when
		/// at least one name matched. For example, current A=1, B=2 and incoming A=5, C=3 give A=5
		/// and C=3, and the result is true.
		/// </summary>
		public bool Update(Obtanix.Sid.Descriptors.EnumerationDescriptor enumDescriptor)
		{
			bool result = false;
			Dictionary<string, EnumerationElement> elements = new Dictionary<string,EnumerationElement>();
			foreach (Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement element in enumDescriptor.Elements)
			{
				EnumerationElement currentElement = null;
				foreach (EnumerationElement e in Elements.Values)
				{
					if (e.Name.Equals(element.Name))
					{
						currentElement = e;
						// The existing element is changed in place before the new dictionary is
						// assigned, so any other reference to it sees the new value.
						currentElement.Value = element.Value;
						result = true;
						break;
					}
				}
				elements.Add(element.Name, currentElement != null ? currentElement : new EnumerationElement(element.Name, element.Value, element.Name, true));
			}
			Elements = elements;
			return result;
		}

        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

		public Dictionary<string, EnumerationElement> Elements
		{
			get { return _elements; }
			set { _elements = value; }
		}

		public string ElseText
		{
			get { return _elseText; }
			set { _elseText = value; }
		}

		/// <summary>
		/// Returns the key the dictionary enumerates first, or null when there are no elements.
		/// Unused elements are not skipped.
		/// </summary>
		public string DefaultInitialValue
		{
			get 
			{ 
				if (_elements.Count == 0)
				{
					return null;
				}
				Dictionary<string, EnumerationElement>.Enumerator enumerator = _elements.GetEnumerator();
				enumerator.MoveNext();
				return enumerator.Current.Key; 
			}
		}

		/// <summary>
		/// Takes the smallest value among used elements; for example, used 2 and 9 with an unused
		/// -1 give "2". With no used element, the text is int.MaxValue.
		/// </summary>
		public RangeLimitDescriptor MinimumRangeLimit
		{
			get
			{
				int currentMin = int.MaxValue;
				foreach (EnumerationElement element in _elements.Values)
				{
					if (element.IsUsed == true)
					{
						currentMin = Math.Min(currentMin, element.Value);
					}
				}
				return new RangeLimitDescriptor(true, new TextValue(currentMin.ToString()), null);
			}
		}

		/// <summary>
		/// Mirrors MinimumRangeLimit: the largest used value, or int.MinValue when no element is
		/// used.
		/// </summary>
		public RangeLimitDescriptor MaximumRangeLimit
		{
			get
			{
				int currentMax = int.MinValue;
				foreach (EnumerationElement element in _elements.Values)
				{
					if (element.IsUsed == true)
					{
						currentMax = Math.Max(currentMax, element.Value);
					}
				}
				return new RangeLimitDescriptor(true, new TextValue(currentMax.ToString()), null);
			}
		}

		/// <summary>
		/// Equal when the names match and both hold the same element names with equal elements,
		/// comparing value, display name and used flag. The else text is not compared, and a null
		/// argument throws.
		/// </summary>
		public bool Equals(EnumerationDescriptor other)
		{
			if (!this._name.Equals(other._name) ||
				this._elements.Count != other._elements.Count)
			{
				return false;
			}

			foreach(EnumerationElement element in _elements.Values)
			{
				if (!other._elements.ContainsKey(element.Name) ||
					!other._elements[element.Name].Equals(element))
				{
					return false;
				}
			}

			return true;
		}

		public string[] GetNames()
		{
			string[] names = new string[this._elements.Count];
			this._elements.Keys.CopyTo(names, 0);
			return names;
		}

		/// <summary>
		/// Returns the name of the first element with that value, unused ones included, or the
		/// number's decimal text when none matches; for example, 7 gives "7".
		/// </summary>
		public string GetText(int integer)
		{
			foreach(EnumerationElement element in _elements.Values)
			{
				if (integer.Equals(element.Value))
				{
					return element.Name;
				}
			}
			return integer.ToString();
		}

		/// <summary>
		/// Matches on Name, not UserName, and throws ArgumentException when no element has that
		/// name.
		/// </summary>
		public int GetInteger(string text)
		{
			foreach (EnumerationElement element in _elements.Values)
			{
				if (text.Equals(element.Name))
				{
					return element.Value;
				}
			}
			throw new ArgumentException();
		}

		public override string ToString()
		{
			// Uses the escaped form of the name, while Write outputs the display form.
			return Name.EscapedName;
		}

		public void WriteSid(XmlTextWriter fileWriter)
		{
			Write(fileWriter, false);
		}

		public void WriteSidSpec(XmlTextWriter fileWriter)
		{
			Write(fileWriter, true);
		}

		/// <summary>
		/// Specification output writes every element with Name, UserName and IsUsed. SID output
		/// skips unused elements and writes the display name into the Name attribute. Value is
		/// written in both forms.
		/// </summary>
		private void Write(XmlTextWriter fileWriter, bool isSpecification)
		{
			// write out enumeration header
			fileWriter.WriteStartElement("Enumeration");
			fileWriter.WriteAttributeString("Name", Name.DisplayName);
			if (!string.IsNullOrEmpty(_elseText))
			{
				fileWriter.WriteAttributeString("Else", _elseText);
			}

			foreach(EnumerationElement element in _elements.Values)
			{
				if (isSpecification || element.IsUsed)
				{
					fileWriter.WriteStartElement("Element");
					if (isSpecification)
					{
						fileWriter.WriteAttributeString("Name", element.Name);
						fileWriter.WriteAttributeString("UserName", element.UserName);
						fileWriter.WriteAttributeString("IsUsed", XmlConvert.ToString(element.IsUsed));
					}
					else
					{
						fileWriter.WriteAttributeString("Name", element.UserName);
					}
					fileWriter.WriteAttributeString("Value", element.Value.ToString());
					fileWriter.WriteEndElement();
				}
			}
			fileWriter.WriteEndElement();
		}

		[Serializable]
		public class EnumerationElement
		{
			private string _name;
			private string _userName;
			private int _value;
			private bool _isUsed;

			public EnumerationElement(string name, int value, string userName, bool isUsed)
			{
				this._name = name;
				this._value = value;
				this._userName = userName;
				this._isUsed = isUsed;
			}

			[Description("The name of the element.")]
			[ReadOnly(true)]
			public string Name
			{
				get { return this._name; }
				set { this._name = value; }
			}

			[Description("The integer value of the element.")]
			public int Value
			{
				get { return this._value; }
				set { this._value = value; }
			} 

			[Description("The name displayed in the tool for the element.")]
			public string UserName
			{
				get { return this._userName; }
				set { this._userName = value; }
			} 

			[Description("If false, the element will not be included in the sid file.")]
			public bool IsUsed
			{
				get { return this._isUsed; }
				set { this._isUsed = value; }
			} 

			public override string ToString()
			{
				return this._name;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Equality covers all four fields; a null name or display name on this side throws.
			/// </summary>
			public override bool Equals(object obj)
			{
				EnumerationElement objCompare = obj as EnumerationElement;
				if (objCompare == null)
				{
					return false;
				}
                return
                    this._name.Equals(objCompare._name) &&
                    this._value == objCompare._value &&
                    this._userName.Equals(objCompare._userName) &&
                    this._isUsed == objCompare._isUsed;
			}
		}
	}
}
