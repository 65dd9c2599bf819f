/*
 * Holds the attributes of a SID file's root element: specification, schema location, identifier
 * and its address, description, version, handle size, byte order and strict-compatibility flag.
 * The XML constructor reads each attribute by exact name and ignores unknown ones. It then checks
 * that the schema location and identifier are present and fills in a missing description from the
 * identifier. The parameterless constructor keeps the field defaults, and callers can read and
 * change every value afterward through the properties.
 */
using System;
using System.Xml;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    internal class SidAttributesDescriptor
    {
        #region Fields (9) 

        private string _appDescription;
        private string _schema;
        /// <summary>
        /// Defaults apply when the attribute is absent: 32-bit handles and most significant byte
        /// first.
        /// </summary>
        private int _handleSize = 32;
        private uint _identifierAddress;
        private string _identifier;
        private bool _isMostSignificantByteFirst = true;
        private string _specification;
        private int _sidSpecVersion;
        private bool _strictSpecificationCompatibility;

        #endregion Fields 

        #region Constructors (2) 

        public SidAttributesDescriptor()
        {
        }

        public SidAttributesDescriptor(XmlNode sidAttributeNode)
        {
            // Names are matched case-sensitively, and an unrecognized attribute falls through
            // every branch and is ignored.
            foreach (XmlNode n in sidAttributeNode.Attributes)
            {
                if (n.Name.Equals("Specification"))
                {
                    _specification = n.Value;
                }
                else if (n.Name.Equals("xsi:noNamespaceSchemaLocation"))
                {
                    _schema = n.Value;
                }
                else if (n.Name.Equals("Identifier"))
                {
                    _identifier = n.Value;
                    // An Identifier attribute with an empty value is replaced by the literal text
                    // "Identifier", so only a missing attribute leaves the field null.
                    if (string.IsNullOrEmpty(_identifier))
                    {
                        _identifier = "Identifier";
                    }
                }
                else if (n.Name.Equals("IdentifierAddress"))
                {
                    // XmlConvert throws FormatException or OverflowException when the text is not
                    // a valid value of the target type.
                    _identifierAddress = XmlConvert.ToUInt32(n.Value);
                }
                else if (n.Name.Equals("ApplicationDescription"))
                {
                    _appDescription = n.Value;
                }
                else if (n.Name.Equals("Version"))
                {
                    _sidSpecVersion = XmlConvert.ToInt32(n.Value);
                }
                else if (n.Name.Equals("HandleSize"))
                {
                    // Only the exact text "32bit" gives 32; any other value, including an empty
                    // one, gives 40.
                    if (n.Value.Equals("32bit"))
                    {
                        _handleSize = 32;
                    }
                    else
                    {
                        _handleSize = 40;
                    }
                }
                else if (n.Name.Equals("IsMostSignificantByteFirst"))
                {
                    _isMostSignificantByteFirst = XmlConvert.ToBoolean(n.Value);
                }
                else if (n.Name.Equals("StrictSpecificationCompatibility"))
                {
                    _strictSpecificationCompatibility = XmlConvert.ToBoolean(n.Value);
                }
            }
            // The schema location is mandatory: a missing or empty xsi:noNamespaceSchemaLocation
            // rejects the file.
            if (string.IsNullOrEmpty(_schema))
            {
                throw new XmlException("Invalid SID file. Unsupported schema version.");
            }
            // An empty Identifier value was already replaced above, so the empty check here
            // catches only a file with no Identifier attribute.
            if (string.IsNullOrEmpty(_identifier) || _identifier.Equals(new ApplicationIdentifier()))
            {
                throw new XmlException("Missing SID Identifier in SID file.");
            }
            // Example: with Identifier="ABC" and no ApplicationDescription, the description
            // becomes "ABC".
            if (string.IsNullOrEmpty(_appDescription))
            {
                _appDescription = _identifier.ToString();
            }
        }

        #endregion Constructors 

        #region Properties (9) 

        public string Specification
        {
            get { return _specification; }
            set { _specification = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public string ApplicationDescription
        {
            get { return _appDescription; }
            set { _appDescription = value; }
        }

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public uint IdentifierAddress
        {
            get { return _identifierAddress; }
            set { _identifierAddress = value; }
        }

        public int HandleSize
        {
            get { return _handleSize; }
            set { _handleSize = value; }
        }

        public int SidSpecVersion
        {
            get { return _sidSpecVersion; }
            set { _sidSpecVersion = value; }
        }

        public bool IsMostSignificantByteFirst
        {
            get { return _isMostSignificantByteFirst; }
            set { _isMostSignificantByteFirst = value; }
        }
        public bool StrictSpecificationCompatibility
        {
            get { return _strictSpecificationCompatibility; }
            set { _strictSpecificationCompatibility = value; }
        }
        #endregion Properties 
        #region Methods (1) 

        // Public Methods (1) 

        public void IncrementSidSpecVersion()
        {
            // Raises the in-memory version by one, starting from the Version attribute's value
            // when the XML constructor was used.
            _sidSpecVersion++;
        }

        #endregion Methods 
    }
}
