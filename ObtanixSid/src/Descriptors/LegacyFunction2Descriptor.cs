using System;
using System.Collections;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A legacy function of the second kind: &lt;LegacyFunction2 Name="..."&gt; with one InvokeDataItem.
    /// </summary>
    [Serializable]
    public class LegacyFunction2Descriptor : FunctionDescriptorBase
    {
        public LegacyFunction2Descriptor(string schemaVersion, XmlNode functionNode)
            : base(schemaVersion, functionNode, null)
        {
        }

        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            Add(functionDescriptors, () => new LegacyFunction2Descriptor(schemaVersion, functionNode));
        }
    }
}
