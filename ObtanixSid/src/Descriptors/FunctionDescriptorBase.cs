using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// What the function elements share: a Name attribute and an InvokeDataItem child, the
    /// parameter written to run the function. A function that lacks either is not added.
    /// </summary>
    [Serializable]
    public abstract class FunctionDescriptorBase : IFunctionDescriptor, IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _invokeParameterDescriptor;

        protected FunctionDescriptorBase(string schemaVersion, XmlNode functionNode, IDictionary enumerationDescriptors)
        {
            foreach (XmlAttribute attribute in functionNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(attribute.Value);
                }
                else if (!ParseAttribute(attribute))
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in {1} in SID file.", attribute.Name, functionNode.Name), "SID Parser");
                }
            }
            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    _invokeParameterDescriptor = _invokeParameterDescriptor ?? DataItemParser.ParseSingle(schemaVersion, node, enumerationDescriptors);
                }
                else if (!ParseChild(schemaVersion, node))
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in {1} ({2}) in SID file.", node.Name, functionNode.Name, _name), "SID Parser");
                }
            }
            if (_name == null || _invokeParameterDescriptor == null)
            {
                throw new FormatException(string.Format("Missing Name or InvokeDataItem in {0} ({1}) in SID file.", functionNode.Name, _name));
            }
        }

        /// <summary>
        /// Reads an attribute of the derived kind; false when it is not one.
        /// </summary>
        protected virtual bool ParseAttribute(XmlAttribute attribute) => false;

        /// <summary>
        /// Reads a child element of the derived kind; false when it is not one.
        /// </summary>
        protected virtual bool ParseChild(string schemaVersion, XmlNode node) => false;

        /// <summary>
        /// Adds the function the factory parses under its name; a malformed one is traced and
        /// left out.
        /// </summary>
        protected static void Add(IDictionary functionDescriptors, Func<FunctionDescriptorBase> parse)
        {
            SidXml.Parse("function", () =>
            {
                FunctionDescriptorBase descriptor = parse();
                functionDescriptors.Add(descriptor.Name, descriptor);
            });
        }

        public ParameterName Name => _name;

        public ParameterDescriptor InvokeParameterDescriptor => _invokeParameterDescriptor;

        public bool SupportsTextSearch => false;

        public bool IsHidden => false;

        public override string ToString() => _name.DisplayName;
    }
}
