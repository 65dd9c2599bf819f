/*
 * Reads the attributes of the SID header element into properties. Handles start at 32 bits and
 * most-significant-byte-first order, and each known attribute overwrites its default as it is met.
 * After the loop, a missing schema location or identifier rejects the header. A malformed number
 * or boolean throws from XmlConvert while the loop runs. Equality compares every property, while
 * the hash uses only the identifier, which every constructed header has.
 */
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The header attributes of a ServiceInterfaceDefinition element. A header without schema
    /// location or identifier is rejected with XmlException; unknown attributes are ignored.
    /// </summary>
    internal class SidAttributesDescriptor
    {
        public SidAttributesDescriptor(XmlNode sidAttributeNode)
        {
            // Defaults for headers that omit HandleSize or IsMostSignificantByteFirst.
            HandleSize = 32;
            IsMostSignificantByteFirst = true;
            // Kept as text until the loop ends, so a missing identifier is rejected before an
            // ApplicationIdentifier is built from it.
            string identifier = null;
            foreach (XmlAttribute attribute in sidAttributeNode.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Specification": Specification = attribute.Value; break;
                    case "xsi:noNamespaceSchemaLocation": Schema = attribute.Value; break;
                    case "Identifier": identifier = attribute.Value; break;
                    // Stays null when the attribute is absent; text that is not an unsigned 32-bit
                    // number throws from XmlConvert.
                    case "IdentifierAddress": IdentifierAddress = XmlConvert.ToUInt32(attribute.Value); break;
                    case "ApplicationDescription": ApplicationDescription = attribute.Value; break;
                    // Only "32bit" gives 32-bit handles; any other value gives 40.
                    case "HandleSize": HandleSize = attribute.Value == "32bit" ? 32 : 40; break;
                    case "IsMostSignificantByteFirst": IsMostSignificantByteFirst = XmlConvert.ToBoolean(attribute.Value); break;
                    case "StrictSpecificationCompatibility": StrictSpecificationCompatibility = XmlConvert.ToBoolean(attribute.Value); break;
                }
            }
            // Checked only after every attribute has been read, so attribute order in the element
            // does not matter.
            if (string.IsNullOrEmpty(Schema))
            {
                throw new XmlException("Invalid SID file. Unsupported schema version.");
            }
            if (string.IsNullOrEmpty(identifier))
            {
                throw new XmlException("Missing SID Identifier in SID file.");
            }
            // Reached only with a non-empty identifier, so Identifier is set on every descriptor
            // that the constructor returns.
            Identifier = new ApplicationIdentifier(identifier);
        }

        public string Specification { get; private set; }
        public string Schema { get; private set; }
        public ApplicationIdentifier Identifier { get; private set; }
        public uint? IdentifierAddress { get; private set; }
        public string ApplicationDescription { get; private set; }
        public int HandleSize { get; private set; }
        public bool IsMostSignificantByteFirst { get; private set; }
        public bool StrictSpecificationCompatibility { get; private set; }

        /// <summary>
        /// Two headers are equal when every attribute is.
        /// </summary>
        public override bool Equals(object obj)
        {
            SidAttributesDescriptor other = obj as SidAttributesDescriptor;
            return other != null && other.Specification == Specification && other.Schema == Schema && Equals(other.Identifier, Identifier) &&
                   other.IdentifierAddress == IdentifierAddress && other.ApplicationDescription == ApplicationDescription &&
                   other.HandleSize == HandleSize && other.IsMostSignificantByteFirst == IsMostSignificantByteFirst &&
                   other.StrictSpecificationCompatibility == StrictSpecificationCompatibility;
        }

        /// <summary>
        /// Equal headers share an Identifier, so hashing only it keeps equal headers in the same
        /// bucket.
        /// </summary>
        public override int GetHashCode() => Identifier.GetHashCode();
    }
}
