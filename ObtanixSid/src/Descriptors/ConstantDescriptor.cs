using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A named constant of the SID: &lt;Constant Name="..."&gt; with its data type as first child
    /// and a Value element.
    /// </summary>
    [Serializable]
    public class ConstantDescriptor
    {
        private ConstantDescriptor(string schemaVersion, XmlNode constantNode, string namePrefix)
        {
            XmlAttribute name = constantNode.Attributes["Name"];
            XmlNode valueNode = constantNode.SelectSingleNode("Value");
            if (name == null || valueNode == null || constantNode.FirstChild == valueNode)
            {
                throw new FormatException("Missing Name, data type or Value in Constant definition in SID file.");
            }
            Name = new ParameterName(namePrefix + name.Value);
            DataTypeDescriptor = new DataTypeParser(schemaVersion, null).ParseDataType(constantNode.FirstChild, null);
            if (DataTypeDescriptor == null)
            {
                throw new FormatException(string.Format("Unsupported data type in Constant ({0}) in SID file.", Name));
            }
            Value = DataTypeDescriptor.CreateValue(valueNode.InnerText);
        }

        /// <summary>
        /// Adds the constant under its name; a malformed one is traced and left out.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode constantNode, IDictionary constantDescriptors, string namePrefix)
        {
            SidXml.Parse("Constant", () =>
            {
                ConstantDescriptor descriptor = new ConstantDescriptor(schemaVersion, constantNode, namePrefix);
                constantDescriptors.Add(descriptor.Name, descriptor);
            });
        }

        public ParameterName Name { get; private set; }

        public IDataTypeDescriptor DataTypeDescriptor { get; private set; }

        public TextValue Value { get; private set; }
    }
}
