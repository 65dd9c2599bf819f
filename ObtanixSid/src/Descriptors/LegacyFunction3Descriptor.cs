using System;
using System.Collections;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A legacy function of the third kind: &lt;LegacyFunction3 Name="..."&gt; with one InvokeDataItem.
    /// </summary>
    [Serializable]
    public class LegacyFunction3Descriptor : FunctionDescriptorBase
    {
        public LegacyFunction3Descriptor(string schemaVersion, XmlNode functionNode)
            : base(schemaVersion, functionNode, null)
        {
        }

        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            Add(functionDescriptors, () => new LegacyFunction3Descriptor(schemaVersion, functionNode));
        }
    }
}
