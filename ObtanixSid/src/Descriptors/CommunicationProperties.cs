/*
 * Holds the optional Servlink handle, XCP address and Modbus address of a device item. Parse reads
 * them from the protocol child elements of a SID node, and Write writes them back in the same
 * form. Absent protocols are null, and Write leaves them out. Equality and hashing use all three
 * values.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Where each protocol finds an item on the device: its Servlink handle, its XCP address and
    /// its Modbus address, any of them missing. In a SID file:
    /// &lt;CommunicationProperties&gt;&lt;Servlink Handle="..."/&gt;&lt;XCP Address="..."/&gt;&lt;Modbus Address="..."/&gt;&lt;/CommunicationProperties&gt;
    /// </summary>
    [Serializable]
    public class CommunicationProperties
    {
        private readonly uint? _servlinkHandle;
        private readonly uint? _xcpAddress;
        private readonly uint? _modbusAddress;

        public CommunicationProperties(uint? servlinkHandle, uint? xcpAddress, uint? modbusAddress)
        {
            _servlinkHandle = servlinkHandle;
            _xcpAddress = xcpAddress;
            _modbusAddress = modbusAddress;
        }

        /// <summary>
        /// Reads the protocol children of any element in the form above.
        /// </summary>
        public static CommunicationProperties Parse(XmlNode communicationPropertiesNode)
        {
            // Each starts as null, so a protocol with no child element stays absent.
            uint? servlinkHandle = null, xcpAddress = null, modbusAddress = null;
            foreach (XmlNode protocolNode in communicationPropertiesNode.ChildNodes)
            {
                switch (protocolNode.Name)
                {
                    // A repeated protocol element overwrites the earlier value, so the last one
                    // wins.
                    case "Servlink": servlinkHandle = ReadNumber(protocolNode, "Handle"); break;
                    case "XCP": xcpAddress = ReadNumber(protocolNode, "Address"); break;
                    case "Modbus": modbusAddress = ReadNumber(protocolNode, "Address"); break;
                    // Any other child throws, including an XML comment node (named "#comment").
                    // Unknown protocols therefore stop the parse.
                    default: throw new FormatException(string.Format("Unsupported protocol ({0}) in {1} in SID file.", protocolNode.Name, communicationPropertiesNode.Name));
                }
            }
            return new CommunicationProperties(servlinkHandle, xcpAddress, modbusAddress);
        }

        private static uint ReadNumber(XmlNode protocolNode, string attributeName)
        {
            XmlAttribute attribute = protocolNode.Attributes[attributeName];
            if (attribute == null)
            {
                // The attribute is required whenever its protocol element is present.
                throw new FormatException(string.Format("Missing {0} in {1} communication properties in SID file.", attributeName, protocolNode.Name));
            }
            // XmlConvert throws FormatException for text that is not a number and
            // OverflowException for negative or too-large values.
            return XmlConvert.ToUInt32(attribute.Value);
        }

        public uint? ServlinkHandle => _servlinkHandle;

        public uint? XcpAddress => _xcpAddress;

        public uint? ModbusAddress => _modbusAddress;

        public void Write(XmlWriter writer) => Write("CommunicationProperties", writer);

        public void Write(string elementName, XmlWriter writer)
        {
            // When all three values are null, only an empty element is written. The protocols are
            // always written in the order Servlink, XCP, Modbus.
            writer.WriteStartElement(elementName);
            WriteProtocol(writer, "Servlink", "Handle", _servlinkHandle);
            WriteProtocol(writer, "XCP", "Address", _xcpAddress);
            WriteProtocol(writer, "Modbus", "Address", _modbusAddress);
            writer.WriteEndElement();
        }

        private static void WriteProtocol(XmlWriter writer, string protocol, string attributeName, uint? number)
        {
            if (number.HasValue)
            {
                writer.WriteStartElement(protocol);
                writer.WriteAttributeString(attributeName, XmlConvert.ToString(number.Value));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// For traces, e.g. "Servlink 0x02031234, XCP 0x00001000".
        /// </summary>
        public override string ToString()
        {
            List<string> parts = new List<string>();
            // Handles and XCP addresses are shown as eight hex digits; for example, 0x1234 gives
            // "Servlink 0x00001234". Modbus addresses are shown in decimal.
            if (_servlinkHandle.HasValue) parts.Add(string.Format("Servlink 0x{0:X8}", _servlinkHandle));
            if (_xcpAddress.HasValue) parts.Add(string.Format("XCP 0x{0:X8}", _xcpAddress));
            if (_modbusAddress.HasValue) parts.Add(string.Format("Modbus {0}", _modbusAddress));
            // Returns an empty string when no protocol is set.
            return string.Join(", ", parts);
        }

        public override bool Equals(object obj)
        {
            CommunicationProperties other = obj as CommunicationProperties;
            return other != null && other._servlinkHandle == _servlinkHandle && other._xcpAddress == _xcpAddress &&
                   other._modbusAddress == _modbusAddress;
        }

        /// <summary>
        /// Each value is cast to int and a null counts as 0. Null and 0 therefore hash alike,
        /// although Equals tells them apart.
        /// </summary>
        public override int GetHashCode() => (int)(_servlinkHandle ?? 0) ^ (int)(_xcpAddress ?? 0) ^ (int)(_modbusAddress ?? 0);
    }
}
