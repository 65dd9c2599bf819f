using System;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Servlink data-access security: the device checks a password written to one parameter and
    /// shows the granted level in another. &lt;DataAccess&gt; holds a PasswordDataItem, a
    /// LevelDataItem and, where the device has one, a RandomNumberDataItem.
    /// </summary>
    [Serializable]
    public class ServlinkDASecurityDescriptor
    {
        public ServlinkDASecurityDescriptor(string schemaVersion, XmlNode dataAccessNode)
        {
            foreach (XmlNode node in dataAccessNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "PasswordDataItem": PasswordDescriptor = DataItemParser.ParseSingle(schemaVersion, node, null); break;
                    case "LevelDataItem": LevelDescriptor = DataItemParser.ParseSingle(schemaVersion, node, null); break;
                    case "RandomNumberDataItem": RandomNumberDescriptor = DataItemParser.ParseSingle(schemaVersion, node, null); break;
                }
            }
            if (PasswordDescriptor == null || LevelDescriptor == null)
            {
                throw new FormatException("Missing password or level data item in Servlink DataAccess security definition.");
            }
        }

        public ParameterDescriptor PasswordDescriptor { get; private set; }

        public ParameterDescriptor LevelDescriptor { get; private set; }

        /// <summary>
        /// Null for a device that has none.
        /// </summary>
        public ParameterDescriptor RandomNumberDescriptor { get; private set; }
    }
}
