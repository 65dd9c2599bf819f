using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A function run by writing InvokeValue to the invoke parameter:
    /// &lt;Function Name="SaveValues" InvokeValue="1" ConfirmationMessage="..."&gt; with an
    /// InvokeDataItem, ParameterDataItems (its arguments) and ErrorMessage Value="n" Message="..."
    /// elements for the results the device can report.
    /// </summary>
    [Serializable]
    public class FunctionDescriptor : FunctionDescriptorBase
    {
        private uint _invokeValue;
        private string _confirmationMessage;
        private Hashtable _parameterDescriptors = new Hashtable();
        private Dictionary<int, string> _errorMessages = new Dictionary<int, string>();

        public FunctionDescriptor(string schemaVersion, XmlNode functionNode)
            : base(schemaVersion, functionNode, null)
        {
            if (_invokeValue == 0)
            {
                throw new FormatException(string.Format("Missing InvokeValue in function ({0}) in SID file.", Name));
            }
        }

        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            Add(functionDescriptors, () => new FunctionDescriptor(schemaVersion, functionNode));
        }

        protected override bool ParseAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "InvokeValue": _invokeValue = XmlConvert.ToUInt32(attribute.Value); return true;
                case "ConfirmationMessage": _confirmationMessage = attribute.Value; return true;
                default: return false;
            }
        }

        protected override bool ParseChild(string schemaVersion, XmlNode node)
        {
            if (node.Name.Equals("ParameterDataItem"))
            {
                new DataItemParser(schemaVersion, node, null, _parameterDescriptors, null).ParseDataItem();
                return true;
            }
            if (node.Name.Equals("ErrorMessage"))
            {
                _errorMessages[SidXml.Number(node, "Value", 0)] = SidXml.Attribute(node, "Message", string.Empty);
                return true;
            }
            return false;
        }

        public uint InvokeValue => _invokeValue;

        /// <summary>
        /// The argument parameters, by name.
        /// </summary>
        public IDictionary ParameterDescriptors => _parameterDescriptors;

        public Dictionary<int, string> ErrorMessages => _errorMessages;

        public string ConfirmationMessage => _confirmationMessage;

        /// <summary>
        /// True when the user must confirm before the function runs.
        /// </summary>
        public bool RequiresConformation => !string.IsNullOrWhiteSpace(_confirmationMessage);
    }
}
