/*
 * Describes one element of a multi-parameter array in a SID specification: its name, communication
 * properties, non-volatile group id and data type. It is built either from an XML element or
 * directly from values. The XML path reads the Name and Handle attributes, requires a name, then
 * reads child elements; unknown attributes and children are traced and skipped. The static Parse
 * adds the parsed element to the caller's list and skips an element that fails with a
 * FormatException, tracing its message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    public class MultiParamArrayElementDescriptor:IParameterDescriptor
    {
        CommunicationProperties _communicationProperties;
        ParameterName _elementName;
        uint _nonVolatileGroupId;
        IDataTypeDescriptor _dataTypeDescriptor;

        /// <summary>
        /// Static method used to parse the Array Element Sid Descriptor
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode arrayElementNode, List<MultiParamArrayElementDescriptor> arrayElements)
        {
            // Only FormatException is caught: a missing name, or non-numeric text given to
            // XmlConvert.ToUInt32. An out-of-range number makes XmlConvert throw
            // OverflowException, which is not caught and reaches the caller.
            try
            {
                arrayElements.Add(new MultiParamArrayElementDescriptor(schemaVersion, arrayElementNode));
            }
            catch (FormatException formatException)
            {
                Trace.WriteLine("FormatException in MultiParamArrayElementDescriptor: " + formatException.Message);
            }
        }



        /// <summary>
        /// Constructor that parses the node passed in.
        /// </summary>
        public MultiParamArrayElementDescriptor(string schemaVersion, XmlNode arrayElementNode)
        {
            // parse the top attributes
            foreach (XmlNode node in arrayElementNode.Attributes)
            {
                if (node.Name.Equals("Name"))
                {
                    _elementName = new ParameterName(node.Value);
                }
                else if (node.Name.Equals("Handle"))
                {
                    // The Handle attribute alone gives communication properties that carry only
                    // the handle, with the other two values null.
                    _communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(node.Value), null, null);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in MultiParamArrayElement in SID file.", node.Name), "SID Parser");
                }
            }
            // check to make sure the name is present
            if (_elementName == null)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in MultiParamArrayElement definition in SID file."), "SID Parser");
                // Name is the only required attribute; an element without Handle is accepted.
                throw new FormatException(string.Format("Missing attribute(s) in MultiParamArrayElement definition in SID file."));
            }

            // parse the children node
            foreach (XmlNode arrayElementChildNode in arrayElementNode.ChildNodes)
            {
                if (arrayElementChildNode.Name.Equals("NonVolatileGroupId"))
                {
                    _nonVolatileGroupId = XmlConvert.ToUInt32(arrayElementChildNode.InnerText);
                }
                else if (arrayElementChildNode.Name.Equals("CommunicationProperties"))
                {
                    // Children are read after attributes, so a CommunicationProperties child
                    // replaces any properties built from the Handle attribute.
                    _communicationProperties = CommunicationProperties.Parse(arrayElementChildNode);
                }
                else if (arrayElementChildNode.Name.Equals("Float") || arrayElementChildNode.Name.Equals("Integer"))
                {
                    // Only Float and Integer children are parsed as data types, each with a fresh
                    // parser for this schema version; if several appear, the last one wins.
                    DataTypeParser typeParser = new DataTypeParser(schemaVersion, null);
                    _dataTypeDescriptor = typeParser.ParseDataType(arrayElementChildNode);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in MultiParamArrayElement in SID file.", arrayElementChildNode.Name), "SID Parser");
                }
            }
        }

        /// <summary>
        /// Stores the values as given, without the name check that the XML constructor applies.
        /// </summary>
        public MultiParamArrayElementDescriptor(ParameterName name, CommunicationProperties communicationProperties, uint nonVolatileGroupId, IDataTypeDescriptor dataTypeDescriptor)
        {
            _elementName = name;
            _communicationProperties = communicationProperties;
            _nonVolatileGroupId = nonVolatileGroupId;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        /// <summary>
        /// The full name represented as &lt;Block&gt;.&lt;ParameterName&gt;
        /// </summary>
        public ParameterName Name { get { return _elementName; } }

        public CommunicationProperties CommunicationProperties { get { return _communicationProperties; } }
    
        public IDataTypeDescriptor DataType { get { return _dataTypeDescriptor; } }
    
        /// <summary>
        /// The group id is the only value that can be changed after construction.
        /// </summary>
        public uint NonVolatileGroupId 
        { 
            get { return _nonVolatileGroupId; } 
            set { _nonVolatileGroupId = value; } 
        }

        /// <summary>
        /// Returns the name of the ParameterDescriptor,
        /// </summary>
        public override string ToString()
        {
            return _elementName.DisplayName;
        }
        #region IParameterDescriptor Members

        /// <summary>
        /// Both interface members are constant false for array elements.
        /// </summary>
        public bool SupportsTextSearch { get { return false; } }

        public bool IsHidden { get { return false; } }

        #endregion
    }
}
