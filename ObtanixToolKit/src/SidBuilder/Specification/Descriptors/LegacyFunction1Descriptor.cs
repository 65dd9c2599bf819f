/*
 * Builds the description of a legacy function from a SID specification, in which one integer data
 * item triggers the function, one receives its result and further data items serve as arguments,
 * and writes that description back as XML. Static Parse wraps the XML constructor and registers
 * the result in a dictionary keyed by name, while a second constructor builds the same object
 * directly for the editor. The property setters, Validate and Write all work on the three
 * descriptor fields that the constructors fill. Write emits the same element names that the XML
 * constructor reads, so a written function can be parsed again.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Design;
using System.Xml;

using Obtanix.ToolKit.SidBuilder.SidWriter;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// Represents a LegacyFunction in a sid file.
    /// </summary>
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    internal class LegacyFunction1Descriptor : IFunctionDescriptor
    {
        #region Attributes

        /// <summary>
        /// Set by the Name attribute while parsing; it stays null if the node has none, which makes
        /// the XML constructor throw.
        /// </summary>
        private ParameterName _name = null;
        private SpecItemDescriptor _invokeParameterDescriptor = null;
        private SpecItemDescriptor _resultParameterDescriptor = null;

        /// <summary>
        /// Parse the specified function node, adding it to the
        /// specified hashtable of function descriptors.
        /// </summary>
        /// <param name="functionNode">The XmlNode for the function
        /// being parsed</param>
        /// <param name="functionDescriptors">A hashtable containing all of
        /// the function descriptors currently parsed (for this
        /// device) keyed on the function name.</param>
        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            // A malformed function is logged and skipped, so one bad node does not stop the
            // device's other functions from being parsed. Exceptions other than FormatException,
            // including any raised by Add for a name already present, still propagate to the
            // caller.
            try
            {
                LegacyFunction1Descriptor fd = new LegacyFunction1Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(fd.Name, fd);
            }
            catch (FormatException fe)
            {
                Trace.WriteLine("FormatException in LegacyFunction1Descriptor: " + fe.Message);
                return;
            }
        }

        /// <summary>
        /// Argument data items for the function; never null, because both constructors leave a
        /// dictionary here.
        /// </summary>
        private IDictionary _parameterDescriptors = new Hashtable();

        #endregion


        /// <summary>
        /// Constructor from a specification Xml Node
        /// </summary>
        /// <param name="functionNode">The xml node describing the function</param>
        public LegacyFunction1Descriptor(string schemaVersion, XmlNode functionNode)
        {
            // Temporary tables for the invoke and result items; only one entry of each is kept
            // once parsing is done.
            Hashtable invokedescriptors = new Hashtable();
            Hashtable resultdescriptors = new Hashtable();

            // Parse the attributes.
            foreach (XmlNode attribute in functionNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    // Attributes are read in document order, so an unexpected attribute that comes
                    // before Name is logged with an empty name.
                    _name = new ParameterName(attribute.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format("Unexpected attribute ({0}) in LegacyFunction1 ({1}) in SID file.", attribute.Name, _name),
                        "SID Parser");
                }
            }

            // Parse child nodes
            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    // Each kind of data item goes to its own target dictionary: invoke and result
                    // items go into the local tables whose counts are checked below, and argument
                    // items go straight into _parameterDescriptors.
                    DataItemParser dip = new DataItemParser(schemaVersion, node, null, invokedescriptors, null, null);
                    dip.ParseDataItem();
                }
                else if (node.Name.Equals("ResultDataItem"))
                {
                    DataItemParser dip = new DataItemParser(schemaVersion, node, null, resultdescriptors, null, null);
                    dip.ParseDataItem();
                }
                else if (node.Name.Equals("ParameterDataItem"))
                {
                    DataItemParser dip = new DataItemParser(schemaVersion, node, null, _parameterDescriptors, null, null);
                    dip.ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(
                        string.Format("Unexpected child node ({0}) in LegacyFunction1 ({1}) in SID file.", node.Name, _name),
                        "SID Parser");
                }
            }

            // Validate that we have all the information we need
            if (_name == null || invokedescriptors.Count < 1 || resultdescriptors.Count < 1)
            {
                // A function needs a name and at least one invoke and one result data item; if any
                // of them is missing, a FormatException is thrown, which Parse turns into a logged
                // skip.
                Trace.WriteLine(
                    string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name),
                    "SID Parser");
                throw new FormatException(
                    string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name));
            }

            // Make sure we got something useful...
            {
                // Both counts were checked to be at least one, so MoveNext succeeds here. When a
                // node holds several invoke or result items, the one kept is whichever the
                // Hashtable enumerates first, which need not be the first in the document.
                IEnumerator enumerator = invokedescriptors.Values.GetEnumerator();
                enumerator.MoveNext();
                _invokeParameterDescriptor = (SpecItemDescriptor) enumerator.Current;

                enumerator = resultdescriptors.Values.GetEnumerator();
                enumerator.MoveNext();
                _resultParameterDescriptor = (SpecItemDescriptor)enumerator.Current;
            }
        }

        /// <summary>
        /// To create functions programmatically during spec editor initialization
        /// </summary>
        public LegacyFunction1Descriptor(string name, SpecItemDescriptor invokeParameterDescriptor,
            SpecItemDescriptor resultParameterDescriptor, IDictionary parameterDescriptors)
        {
            // The argument dictionary is stored by reference, not copied, so later changes the
            // caller makes to it show up here; null is replaced by an empty Hashtable.
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
            _resultParameterDescriptor = resultParameterDescriptor;
            _parameterDescriptors = parameterDescriptors;
            if (_parameterDescriptors == null)
            {
                _parameterDescriptors = new Hashtable();
            }
        }
        #region Properties
        /// <summary>
        /// The name of the function.
        /// </summary>
        [Description("The name of the function")]
        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The name of the parameter used to invoke the function.
        /// </summary>
        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter used to invoke the function.")]
        public SpecItemDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
            set
            {
                // Only integer-typed items whose access is not None may invoke the function; a
                // rejected value throws and leaves the current descriptor unchanged.
                if (( value.DataTypeDescriptor is Obtanix.Sid.Descriptors.IntegerDescriptor) == false )
                    throw new ArgumentException( "Value must be an integer type.", "InvokeParameterDescriptor" );
                if (value.Access == AccessType.None)
                    throw new ArgumentException( "Value must be Read/Write.", "InvokeParameterDescriptor" );
                _invokeParameterDescriptor = value;
            }
        }

        /// <summary>
        /// The parameter holding the result of the function.
        /// </summary>
        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter used to invoke the function.")]
        public SpecItemDescriptor ResultParameterDescriptor
        {
            get { return _resultParameterDescriptor; }
            set 
            {
                // Same rule as for the invoke parameter: integer data type and access other than
                // None.
                if ((value.DataTypeDescriptor is Obtanix.Sid.Descriptors.IntegerDescriptor) == false)
                    throw new ArgumentException("Value must be an integer type.", "ResultParameterDescriptor");
                if (value.Access == AccessType.None)
                    throw new ArgumentException("Value must be Read/Write.", "ResultParameterDescriptor");

                _resultParameterDescriptor = value;
            }
        }
        /// <summary>
        /// Collection containing all the parameter name entries defined for the function.
        /// </summary>
        [Editor(typeof(FunctionParametersEditor), typeof(UITypeEditor))]
        [Description("The parameters used as arguments for the function.")]
        public IDictionary ParameterDescriptors
        {
            get { return _parameterDescriptors; }
        }
        #endregion

        /// <summary>
        /// Checks the current data item descriptor for validity.
        /// </summary>
        public void Validate(IUserMessages messages)
        {
            // Problems are reported through messages instead of being thrown, so every missing
            // descriptor is listed in one pass; descriptors that are present, including every
            // argument, validate themselves into the same collection.
            if (_invokeParameterDescriptor == null)
            {
                messages.AddError("LegacyFunction: " + _name + " does not have an invoke parameter assigned.");
            }
            else
            {
                _invokeParameterDescriptor.Validate(messages);
            }
            if (_resultParameterDescriptor == null)
            {
                messages.AddError("LegacyFunction: " + _name + " does not have a result parameter assigned.");
            }
            else
            {
                _resultParameterDescriptor.Validate(messages);
            }

            foreach (SpecItemDescriptor descriptor in _parameterDescriptors.Values)
            {
                descriptor.Validate(messages);
            }
        }

        public bool UsingInvokeParameter( string parameterName )
        {
            // Tells whether parameterName is the display name of the invoke parameter, compared
            // exactly and case-sensitively; returns false when no invoke parameter is assigned.
            if ( _invokeParameterDescriptor == null )
            {
                return false;
            }

            return _invokeParameterDescriptor.Name.DisplayName.Equals( parameterName );
        }

        /// <summary>
        /// Write the Xml
        /// </summary>
        /// <param name="fileWriter">The XmlTextWriter to use to write out the function</param>
        public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            // Child elements are written between this start element and the WriteEndElement below:
            // the invoke item first, then the result item, then the arguments in dictionary
            // enumeration order. These are the element names the XML constructor recognises.
            fileWriter.WriteStartElement("LegacyFunction1");
            fileWriter.WriteAttributeString("Name", Name.EscapedName);
            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);
            sidFileWriter.WriteDataItem("ResultDataItem", ResultParameterDescriptor, true);

            if (ParameterDescriptors != null && ParameterDescriptors.Count > 0)
            {
                foreach (SpecItemDescriptor descriptor in ParameterDescriptors.Values)
                {
                    sidFileWriter.WriteDataItem("ParameterDataItem", descriptor, true);
                }
            }

            fileWriter.WriteEndElement();
        }

    }
}
