using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A named list of values with names, from an Enumeration element:
    /// &lt;Enumeration Name="Mode" Else="Unknown"&gt;&lt;Element Name="Off" Value="0"/&gt;...
    /// A value that no element names shows as the Else text, or as its number when there is none.
    /// </summary>
    [Serializable]
    public class EnumerationDescriptor
    {
        private readonly ParameterName _name;
        private readonly string _elseText;
        private readonly List<EnumerationElement> _elements = new List<EnumerationElement>();

        /// <summary>
        /// Adds the parsed enumeration to the table under its name; a malformed one is traced and
        /// left out.
        /// </summary>
        public static void Parse(XmlNode enumerationNode, IDictionary enumerationDescriptors, string namePrefix)
        {
            SidXml.Parse("Enumeration", () =>
            {
                EnumerationDescriptor descriptor = new EnumerationDescriptor(enumerationNode, namePrefix);
                enumerationDescriptors.Add(descriptor.Name, descriptor);
            });
        }

        public EnumerationDescriptor(XmlNode enumerationNode, string namePrefix)
        {
            foreach (XmlNode attribute in enumerationNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(namePrefix + attribute.Value);
                }
                else if (attribute.Name.Equals("Else"))
                {
                    _elseText = attribute.Value;
                }
            }
            if (_name == null)
            {
                throw new FormatException("Missing Name attribute in Enumeration definition in SID file.");
            }
            foreach (XmlNode elementNode in enumerationNode.ChildNodes)
            {
                if (!elementNode.Name.Equals("Element"))
                {
                    Trace.WriteLine(string.Format("Unsupported element ({0}) found in Enumeration ({1}) in SID file.", elementNode.Name, _name), "SID Parser");
                    continue;
                }
                XmlAttribute name = elementNode.Attributes["Name"];
                XmlAttribute value = elementNode.Attributes["Value"];
                if (name == null || value == null)
                {
                    throw new FormatException(string.Format("Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.", _name));
                }
                _elements.Add(new EnumerationElement(name.Value, XmlConvert.ToInt32(value.Value)));
            }
        }

        /// <summary>
        /// An enumeration read from elsewhere than a SID, such as an object file.
        /// </summary>
        internal EnumerationDescriptor(ParameterName name, IEnumerable<EnumerationElement> elements)
        {
            _name = name;
            _elements.AddRange(elements);
        }

        public ParameterName Name => _name;

        public IList<EnumerationElement> Elements => _elements.AsReadOnly();

        /// <summary>
        /// Shown for values that no element names; null when the SID gives none.
        /// </summary>
        public string ElseText => _elseText;

        /// <summary>
        /// An enumeration with an Else text only names some values of a wider numeric range, so its
        /// parameter is shown and trended as a number.
        /// </summary>
        public bool IsAnalog => !string.IsNullOrEmpty(_elseText);

        public EnumerationElement DefaultInitialValue => _elements.Count > 0 ? _elements[0] : null;

        /// <summary>
        /// The name of the value's element; for another value the Else text, else unknownText,
        /// else the number.
        /// </summary>
        public string GetName(int value, string unknownText)
        {
            EnumerationElement element = _elements.Find(e => e.Value == value);
            return element?.Name ?? _elseText ?? unknownText ?? value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of an element name, or the number the text gives; FormatException otherwise.
        /// </summary>
        public int GetValue(TextValue value)
        {
            EnumerationElement element = _elements.Find(e => e.Name == value.AsString());
            return element != null ? element.Value : value.AsInt();
        }

        /// <summary>
        /// The element of the value; for a value no element has, an element named as GetName
        /// names it, which IsDefined does not accept.
        /// </summary>
        public EnumerationElement GetEnumElement(int value)
        {
            return _elements.Find(e => e.Value == value) ?? new EnumerationElement(GetName(value, null), value);
        }

        /// <summary>
        /// The element of an element name, or of the number the text gives.
        /// </summary>
        public EnumerationElement GetEnumElement(string name) => GetEnumElement(GetValue(new TextValue(name)));

        public bool IsDefined(EnumerationElement element) => _elements.Contains(element);

        public override bool Equals(object obj)
        {
            EnumerationDescriptor other = obj as EnumerationDescriptor;
            return other != null && Equals(_name, other._name) && _elseText == other._elseText &&
                   _elements.Count == other._elements.Count && !_elements.Exists(e => !other._elements.Contains(e));
        }

        public override int GetHashCode() => _name.GetHashCode();

        public override string ToString() => _name.DisplayName;

        [Serializable]
        public class EnumerationElement
        {
            public EnumerationElement(string name, int value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }

            public int Value { get; private set; }

            public override bool Equals(object obj)
            {
                EnumerationElement other = obj as EnumerationElement;
                return other != null && other.Name == Name && other.Value == Value;
            }

            public override int GetHashCode() => Value;

            public override string ToString() => Name;
        }
    }
}
