/*
 * Describes a function that is invoked through one read/write 8-bit integer parameter, and is read
 * from and written to a LegacyFunction3 element in a SID XML file. Parse builds one from an XML
 * node and adds it to a dictionary keyed by its name. If the node is malformed, Parse logs the
 * FormatException and skips the node. Each constructor assigns the invoke parameter through the
 * property setter. The setter checks the parameter's type and access, then rewrites it as an
 * unsigned integer limited to 0 to 255. Validate, UsingInvokeParameter and Write then read that
 * parameter back.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.ToolKit.SidBuilder.Editors;
using System.Xml;
using System.Diagnostics;
using System.Xml.Serialization;
using Obtanix.ToolKit.SidBuilder.SidWriter;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// This descriptor defines a legacy ".3"-suffixed function.
    /// </summary>
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    internal class LegacyFunction3Descriptor : IFunctionDescriptor
    {
        /// <summary>
        /// Stays null until a Name attribute is read, and the XML constructor throws if it is still
        /// null after parsing.
        /// </summary>
        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;

        /// <summary>
        /// Only FormatException is caught. An ArgumentException from the invoke parameter setter,
        /// or any exception from Add, reaches the caller.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            try
            {
                LegacyFunction3Descriptor functionDescriptor = new LegacyFunction3Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(functionDescriptor.Name, functionDescriptor);
            }
            catch (FormatException formatException)
            {
                Trace.WriteLine("FormatException in LegacyFunction3Descriptor: " + formatException.Message);
            }
        }

        public LegacyFunction3Descriptor(string schemaVersion, XmlNode functionNode)
        {
            // DataItemParser fills this table through its parameter-table argument. Only its count
            // and its first enumerated value are used below.
            Hashtable invokeParameters = new Hashtable();

            foreach (XmlNode attributeNode in functionNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    _name = new ParameterName(attributeNode.Value);
                }
                else
                {
                    // When an unexpected attribute comes before Name, _name is still null here, so
                    // the message shows an empty name.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction3 ({1}) in SID file.", attributeNode.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode childNode in functionNode.ChildNodes)
            {
                if (childNode.Name.Equals("InvokeDataItem"))
                {
                    // the parameter needs to be created in hashtables so we can get it back from a specific name.
                    DataItemParser dataItemParser = new DataItemParser(schemaVersion, childNode, null, invokeParameters, null, null);   // we want it in the parameter hashtable
                    dataItemParser.ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction3 ({1}) in SID file.", childNode.Name, _name), "SID Parser");
                }
            }

            // Requires a Name attribute and at least one InvokeDataItem. Any further
            // InvokeDataItems are parsed but never used.
            if (_name == null || invokeParameters.Count < 1)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name));
            }
            else
            {
                // take the first one assigned to Invoke
                foreach (var invokeParameterName in invokeParameters.Values)
                {
                    // Hashtable enumeration order does not follow insertion order, so with several
                    // items the document order does not decide which one is taken. Because this
                    // assignment goes through the setter, an item that is not a read/write 8-bit
                    // integer throws ArgumentException here.
                    InvokeParameterDescriptor = (SpecItemDescriptor)invokeParameterName;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the descriptor in code. The setter applies the same checks and range rewrite as
        /// it does for parsed XML.
        /// </summary>
        public LegacyFunction3Descriptor(string name, SpecItemDescriptor invokeParameterDescriptor)
        {
            _name = new ParameterName(name);
            InvokeParameterDescriptor = invokeParameterDescriptor;
        }
        [Description("The name of the function")]
        public ParameterName Name {
          get { return _name; }
          set { _name = value; }
        }

        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter used to invoke the function.")]
        public SpecItemDescriptor InvokeParameterDescriptor {
          get { return _invokeParameterDescriptor; }
          set {
            // Accepts only an IntegerDescriptor of size 8. For example, a 16-bit integer is
            // rejected here.
            if (!(value.DataTypeDescriptor is IntegerDescriptor) || (value.DataTypeDescriptor as IntegerDescriptor).Size != 8) {
              throw new ArgumentException("Value must be an integer type of size 8.", "InvokeParameterDescriptor");
            }

            // AccessType.None is the only access value rejected, so every other access passes.
            if (value.Access == AccessType.None) {
              throw new ArgumentException("Value must be Read/Write.", "InvokeParameterDescriptor");
            }

            _invokeParameterDescriptor = value;

            // After the checks pass, the type becomes an unsigned integer of the same size, which
            // is 8. The limits are then set to 0 and 255, the full byte range, as inclusive
            // bounds.
            _invokeParameterDescriptor.SetDataTypeDescriptor(new IntegerDescriptor((_invokeParameterDescriptor.DataTypeDescriptor as IntegerDescriptor).Size, false), null);
            _invokeParameterDescriptor.Minimum = new RangeLimitDescriptor(true, new TextValue(((byte)0).ToString()));
            _invokeParameterDescriptor.Maximum = new RangeLimitDescriptor(true, new TextValue(((byte)255).ToString()));
          }
        }

        public void Validate(IUserMessages messages) {
            // A missing invoke parameter is reported as an error rather than thrown. Otherwise
            // validation is left to the parameter itself.
            if (_invokeParameterDescriptor == null) {
                messages.AddError("LegacyFunction: " + _name + " does not have an invoke parameter assigned.");
            } else {
                _invokeParameterDescriptor.Validate(messages);
            }
        }

        /// <summary>
        /// Returns true only on an exact, case-sensitive match with the invoke parameter's display
        /// name. Returns false when no parameter is set.
        /// </summary>
        public bool UsingInvokeParameter(string parameterName)
        {
            bool found = false;

            if (_invokeParameterDescriptor != null)
            {
                found = _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
            }

            return found;
        }

        /// <summary>
        /// Writes the element shape the XML constructor reads: the escaped name as an attribute and
        /// one InvokeDataItem child. The child is written through sidFileWriter between the start
        /// and end calls, so it nests inside the element only if that writer targets the same
        /// fileWriter.
        /// </summary>
        public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            fileWriter.WriteStartElement("LegacyFunction3");
            fileWriter.WriteAttributeString("Name", Name.EscapedName);

            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);

            fileWriter.WriteEndElement();
        }
    }
}
