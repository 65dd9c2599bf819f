using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.SidWriter;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    #region Public Classes
    /// <summary>
    /// Class containing table definition for Legacy Function in SID file.
    /// </summary>
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    internal class LegacyFunction2Descriptor : IFunctionDescriptor
    {
        #region Fields
        /// <summary>
        /// The name of the function.
        /// </summary>
        private ParameterName _name = null;

        /// <summary>
        /// The invoke parameter descriptor.
        /// </summary>
        private SpecItemDescriptor _invokeParameterDescriptor = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Parses the LegacyFunction2 node and adds a descriptor to the collection.
        /// </summary>
        /// <param name="schemaVersion">The schema version.</param>
        /// <param name="functionNode">The element table node list.</param>
        /// <param name="functionDescriptors">The function descriptors that have already been created.</param>
        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            try
            {
                // Create the legacy function descriptor.
                LegacyFunction2Descriptor legacyFunctionDescriptor = new LegacyFunction2Descriptor(schemaVersion, functionNode);

                // Add the legacy function to the function descriptors.
                functionDescriptors.Add(legacyFunctionDescriptor.Name, legacyFunctionDescriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in LegacyFunction2Descriptor: " + e.Message);
            }
        }

        /// <summary>
        /// Parses the LegacyFunction2 node.
        /// </summary>
        /// <param name="schemaVersion">The Schema Version.</param>
        /// <param name="functionNode">The XmlNode representing a legacy function in the SID file.</param>
        public LegacyFunction2Descriptor(string schemaVersion, XmlNode functionNode)
        {
            Hashtable invokeParameterDescriptors = new Hashtable();
            DataItemParser dataItemParser;

            //
            // Look for the name attributes.
            //
            foreach (XmlNode node in functionNode.Attributes)
            {
                if (node.Name.Equals("Name"))
                {
                    _name = new ParameterName(node.Value);
                }
                else
                {
                    Trace.WriteLine(String.Format("Unexpected attribute ({0}) in LegacyFunction2 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    // Every InvokeDataItem child is parsed into the same table.
                    dataItemParser = new DataItemParser(schemaVersion, node, null, invokeParameterDescriptors, null, null);

                    dataItemParser.ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(String.Format("Unexpected child node ({0}) in LegacyFunction2 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            // A name and at least one invoke data item are required. Parse catches the
            // FormatException, so the function is simply left out.
            if (null == _name || invokeParameterDescriptors.Count < 1)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name),
                                "SID Parser");

                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name));
            }
            else
            {
                // Only the first value is kept. With several InvokeDataItem children, Hashtable
                // enumeration order decides which one is used, not document order.
                IEnumerator dictionaryEnumerator = invokeParameterDescriptors.Values.GetEnumerator();
                dictionaryEnumerator.MoveNext();
                _invokeParameterDescriptor = (SpecItemDescriptor)dictionaryEnumerator.Current;
            }
        }

        /// <summary>
        /// Constructor that creates the legacy function 2 descriptor.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="invokeParameterDescriptor">The invoke parameter descriptor.</param>
        public LegacyFunction2Descriptor(string name, SpecItemDescriptor invokeParameterDescriptor)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
        }
        #endregion

        #region Interface Functions
        /// <summary>
        /// Name of function.
        /// </summary>
        [Description("The name of the function")]
        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Function Invoke Parameter property.
        /// </summary>
        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter used to invoke the function.")]
        public SpecItemDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
            set
            {
                // Validate descriptor.
                if (!(value.DataTypeDescriptor is IntegerDescriptor))
                {
                    throw new ArgumentException("Value must be an integer type.", "InvokeParameterDescriptor");
                }
                else if (AccessType.NotSpecified == value.Access)
                {
                    throw new ArgumentException("Value must be Read/Write.", "InvokeParameterDescriptor");
                }
                else
                {
                    _invokeParameterDescriptor = value;
                }
            }
        }

        /// <summary>
        /// Validates the specification when the SID file is written.
        /// </summary>
        /// <param name="messages">The interface used to post info/error/warning messages during the write process.</param>
        public void Validate(IUserMessages messages)
        {
            // A missing invoke parameter becomes a write error, not an exception.
            if (null == _invokeParameterDescriptor)
            {
                messages.AddError("LegacyFunction: " + _name + " does not have an invoke parameter assigned.");
            }
            else
            {
                _invokeParameterDescriptor.Validate(messages);
            }
        }

        /// <summary>
        /// Validates that if this function uses the given parameter as its invoke parameter.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>True if it is the invoke parameter.</returns>
        public bool UsingInvokeParameter(string parameterName)
        {
            if (null == _invokeParameterDescriptor)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive.
            return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
        }

        /// <summary>
        /// Writes the LegacyFunction2 definition to the sid file.
        /// </summary>
        /// <param name="fileWriter">File object containing the SID file buffer.</param>
        /// <param name="sidFileWriter">File object containing the SID file buffer.</param>
        public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            fileWriter.WriteStartElement("LegacyFunction2");
            fileWriter.WriteAttributeString("Name", this.Name.EscapedName);

            // Parse reads InvokeDataItem only as a child of LegacyFunction2, so this has to come
            // before WriteEndElement.
            sidFileWriter.WriteDataItem("InvokeDataItem", this.InvokeParameterDescriptor, true);

            fileWriter.WriteEndElement();
        }
        #endregion
    }
    #endregion
}
