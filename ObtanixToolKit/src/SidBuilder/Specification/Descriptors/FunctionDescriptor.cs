/*
 * Reads one function definition from a SID XML element, holds it for editing in a property grid,
 * validates it, and writes it back as XML. Parse builds a FunctionDescriptor through the XML
 * constructor and registers it in the caller's dictionary under its name. A FormatException there
 * drops only that function. Parameter descriptors are shared across functions through the
 * functionParameterDescriptors dictionary, keyed by parameter name, so functions that name the
 * same parameter point at one descriptor object. Write emits the attribute and child element names
 * that the XML constructor reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.SidWriter;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors {
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    internal class FunctionDescriptor : IFunctionDescriptor {
        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;
        /// <summary>
        /// Zero means unset. Both the XML constructor and the InvokeValue setter reject it.
        /// </summary>
        private uint _invokeValue;
        /// <summary>
        /// Starts empty so Validate and Write can iterate it when there are no ParameterDataItem
        /// children. The second constructor keeps this list when it is passed null.
        /// </summary>
        private ICollection<SpecItemDescriptor> _parameterDescriptors = new List<SpecItemDescriptor>();
        /// <summary>
        /// Keyed by the error code from each ErrorMessage child. ParseErrorMessage never adds code
        /// 0.
        /// </summary>
        private Dictionary<int, string> _errorMessages = new Dictionary<int, string>();
        /// <summary>
        /// Null rather than blank when unset: the ConfirmationMessage setter maps whitespace to
        /// null, and Write then omits the attribute.
        /// </summary>
        private string _confirmationMessage;

        public static void Parse(
            string schemaVersion,
            XmlNode functionNode,
            IDictionary functionDescriptors,
            Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors) {
            try {
                FunctionDescriptor function =
                    new FunctionDescriptor(schemaVersion, functionNode, functionParameterDescriptors);
                functionDescriptors.Add(function.Name, function);
            } catch (FormatException fe) {
                Trace.WriteLine("FormatException in FunctionDescriptor: "
                    + fe.Message);
            }
        }

        public FunctionDescriptor(
            string schemaVersion,
            XmlNode functionNode,
            Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors) {
            // Each table collects what DataItemParser adds for one child kind, and the code below
            // reads the values as SpecItemDescriptor.
            Hashtable invokeDataItems = new Hashtable();
            Hashtable parameterDataItems = new Hashtable();
            foreach (XmlNode node in functionNode.Attributes) {
                if (node.Name.Equals("Name")) {
                    _name = new ParameterName(node.Value);
                } else if (node.Name.Equals("InvokeValue")) {
                    // XmlConvert.ToUInt32 throws FormatException on text that is not an unsigned
                    // integer, which Parse catches.
                    _invokeValue = XmlConvert.ToUInt32(node.Value);
                } else if (node.Name.Equals("ConfirmationMessage")) {
                    _confirmationMessage = node.Value;
                } else {
                    // Unknown attributes are only traced, not rejected. _name may still be null in
                    // this message if Name comes later in the attribute list.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.",
                        node.Name, _name), "SID Parser");
                }
            }
            foreach (XmlNode childNode in functionNode.ChildNodes) {
                if (childNode.Name.Equals("InvokeDataItem")) {
                    new DataItemParser(schemaVersion,
                        childNode, null, invokeDataItems, null, null).ParseDataItem();
                } else if (childNode.Name.Equals("ParameterDataItem")) {
                    new DataItemParser(schemaVersion,
                        childNode, null, parameterDataItems, null, null).ParseDataItem();
                } else if (childNode.Name.Equals("ErrorMessage")) {
                    ParseErrorMessage(childNode);
                } else {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID file.",
                        childNode.Name, _name), "SID Parser");
                }
            }
            // The field is set directly above, bypassing the InvokeValue setter, so a missing or
            // "0" InvokeValue is caught here as 0.
            if (_name == null || invokeDataItems.Count < 1 || _invokeValue == 0) {
                Trace.WriteLine(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name),
                    "SID Parser");
                throw new FormatException(
                    string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name));
            }
            // Only the first value of invokeDataItems becomes the invoke parameter. Any further
            // InvokeDataItem children are parsed but not assigned.
            IEnumerator e = invokeDataItems.Values.GetEnumerator();
            e.MoveNext();
            SpecItemDescriptor item = e.Current as SpecItemDescriptor;
            // The first function to declare a parameter name registers its descriptor. A later
            // function declaring the same name gets the registered object, and its own parsed item
            // is dropped. For example, if functions A and B both use invoke item Reset, both
            // InvokeParameterDescriptor properties refer to A's descriptor.
            if (!functionParameterDescriptors.ContainsKey(item.Name)) {
                functionParameterDescriptors.Add(item.Name, item);
            }
            // Assigned through the property so the integer check runs and the shared descriptor's
            // Access becomes DeviceOnlyWrite.
            InvokeParameterDescriptor =
                functionParameterDescriptors[item.Name];

            e = parameterDataItems.Values.GetEnumerator();
            while (e.MoveNext()) {
                item = e.Current as SpecItemDescriptor;
                if (!functionParameterDescriptors.ContainsKey(item.Name)) {
                    functionParameterDescriptors.Add(item.Name, item);
                }
                // Stores the shared instance from the dictionary, which may not be the item just
                // parsed.
                _parameterDescriptors.Add(functionParameterDescriptors[item.Name]);
            }
        }

        public FunctionDescriptor(
            string name,
            SpecItemDescriptor invokeParameterDescriptor,
            uint invokeValue,
            ICollection<SpecItemDescriptor> parameterDescriptors) {
            _name = new ParameterName(name);
            // Goes through the property setter, so the integer check and the Access change apply
            // here too. Null is accepted.
            this.InvokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;
            // A null collection keeps the empty list from the field initializer. A non-null one is
            // stored as given, so later changes the caller makes to it show up here.
            if (parameterDescriptors != null) {
                _parameterDescriptors = parameterDescriptors;
            }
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
                // Null clears the invoke parameter, and Validate then reports it as missing.
                if (value != null) {
                    if (!(value.DataTypeDescriptor is IntegerDescriptor)) {
                        throw new ArgumentException("Value must be an integer type.", "InvokeParameterDescriptor");
                    }
                    // Changes the descriptor itself, which may be shared with other functions.
                    // SpecItemDescriptor.Access throws ArgumentException if the descriptor's
                    // InitialAccess is ReadOnly.
                    value.Access = AccessType.DeviceOnlyWrite;
                }
                _invokeParameterDescriptor = value;
            }
        }

        [Description("The value the service tool writes to the device to invoke the function.")]
        public uint InvokeValue {
            get { return _invokeValue; }
            set {
                // Zero is kept as the unset value that the XML constructor checks for.
                if (value == 0) {
                    throw new ArgumentException("Value must be an unsigned integer type and greater than 0.", "InvokeValue");
                }
                _invokeValue = value;
            }
        }

        [Browsable(false)]
        [Description("The parameters used as arguments for the function.")]
        [Editor(typeof(FunctionParametersEditor), typeof(UITypeEditor))]
        public ICollection<SpecItemDescriptor> ParameterDescriptors {
            get { return _parameterDescriptors; }
        }


        [Description("The error messages to be displayed to the user.")]
        [Editor(typeof(FunctionErrorMessagesEditor), typeof(UITypeEditor))]
        public Dictionary<int, string> ErrorMessages {
            get { return _errorMessages; }
            set { _errorMessages = value; }
        }

        [Description("A conformation message to be displayed to the user when the function is executed.  " +
            "The message is displayed with Yes and No as the choices for the user.  If this value is empty, " +
            "no conformation will be displayed to the user.")]
        public string ConfirmationMessage {
            get { return _confirmationMessage; }
            // Blank or whitespace text is stored as null, meaning no confirmation is shown.
            set { _confirmationMessage = string.IsNullOrWhiteSpace(value) ? null : value; }
        }

        #region IFunctionDescriptor Members
        public void Validate(IUserMessages messages) {
            if (_invokeParameterDescriptor == null) {
                messages.AddError("Function: " + this._name + " does not have an invoke parameter assigned.");
            } else {
                _invokeParameterDescriptor.Validate(messages);
            }
            // Each argument parameter is forced to DeviceOnlyWrite before it is validated. For
            // SpecItemDescriptor.Validate that access level returns without range or initial-value
            // checks. The Access setter throws for a parameter whose InitialAccess is ReadOnly.
            foreach (SpecItemDescriptor descriptor in _parameterDescriptors) {
                descriptor.Access = AccessType.DeviceOnlyWrite;
                descriptor.Validate(messages);
            }
        }

        public bool UsingInvokeParameter(string parameterName) {
            if (_invokeParameterDescriptor == null) return false;
            // Compares DisplayName with ordinal, case-sensitive string equality.
            return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
        }

        public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter, string elementName) {
            fileWriter.WriteStartElement(elementName);
            fileWriter.WriteAttributeString("Name", this.Name.EscapedName);
            // XmlConvert produces culture-independent text that XmlConvert.ToUInt32 in the
            // constructor reads back.
            fileWriter.WriteAttributeString("InvokeValue", XmlConvert.ToString(this.InvokeValue));
            if (!string.IsNullOrWhiteSpace(_confirmationMessage)) {
                fileWriter.WriteAttributeString("ConfirmationMessage", _confirmationMessage);
            }
            // Children are written as the invoke item, then the argument items, then the error
            // messages. The constructor's loop accepts them in any order.
            sidFileWriter.WriteDataItem("InvokeDataItem", this.InvokeParameterDescriptor, true);
            if (ParameterDescriptors != null && ParameterDescriptors.Count > 0) {
                foreach (SpecItemDescriptor descriptor in ParameterDescriptors) {
                    sidFileWriter.WriteDataItem("ParameterDataItem", descriptor, true);
                }
            }
            foreach (KeyValuePair<int, string> pair in ErrorMessages) {
                fileWriter.WriteStartElement("ErrorMessage");
                fileWriter.WriteAttributeString("Value", XmlConvert.ToString(pair.Key));
                fileWriter.WriteAttributeString("Message", pair.Value);
                fileWriter.WriteEndElement();
            }
            fileWriter.WriteEndElement();
        }

        public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter) {
            // Uses the default element name; the three-argument overload lets a caller choose
            // another.
            Write(fileWriter, sidFileWriter, "Function");
        }

        private void ParseErrorMessage(XmlNode errorMessageNode) {
            // Zero doubles as the missing marker, so an ErrorMessage with Value 0 is skipped just
            // like one with no Value.
            int value = 0;
            string message = null;
            foreach (XmlNode node in errorMessageNode.Attributes) {
                if (node.Name.Equals("Value")) {
                    // Text that is not an integer throws FormatException, which leaves the
                    // constructor and is caught by Parse, dropping the whole function.
                    value = XmlConvert.ToInt32(node.Value);
                } else if (node.Name.Equals("Message")) {
                    message = node.Value;
                } else {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.",
                        node.Name, _name), "SID Parser");
                }
            }
            if (message == null || value == 0) {
                Trace.WriteLine(string.Format("Invalid error message in Function ({0}) in SID file.",
                    _name), "SID Parser");
                return;
            }
            if (_errorMessages == null) {
                _errorMessages = new Dictionary<int, string>();
            }
            // Dictionary.Add throws ArgumentException for a repeated Value, and Parse does not
            // catch it.
            _errorMessages.Add(value, message);
        }
        #endregion
    }
}
