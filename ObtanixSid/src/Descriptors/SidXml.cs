using System;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Readers for the attribute forms that many SID elements share.
    /// </summary>
    internal static class SidXml
    {
        /// <summary>
        /// Runs the parse of one SID element; an element the parse rejects (malformed, or named
        /// like one already parsed) is traced and left out.
        /// </summary>
        public static void Parse(string elementName, Action parse)
        {
            try
            {
                parse();
            }
            catch (Exception e) when (e is FormatException || e is XmlException || e is ArgumentException || e is OverflowException)
            {
                Trace.WriteLine(string.Format("Invalid {0} in SID file: {1}", elementName, e.Message), "SID Parser");
            }
        }

        public static string Attribute(XmlNode node, string name, string defaultValue)
        {
            return node.Attributes?[name]?.Value ?? defaultValue;
        }

        public static int Number(XmlNode node, string name, int defaultValue)
        {
            string value = Attribute(node, name, null);
            return value == null ? defaultValue : XmlConvert.ToInt32(value);
        }

        /// <summary>
        /// XML's "true"/"1"/"false"/"0" and .NET's "True"/"False".
        /// </summary>
        public static bool ToBoolean(string value)
        {
            bool result;
            return bool.TryParse(value, out result) ? result : XmlConvert.ToBoolean(value);
        }

        /// <summary>
        /// A Security element, Operation="Read" or "Write" and a Level. The write level is kept at
        /// least as high as the read level, whatever the order of the elements.
        /// </summary>
        public static void ParseSecurity(XmlNode securityNode, ref int readSecurityLevel, ref int writeSecurityLevel, string context)
        {
            string operation = Attribute(securityNode, "Operation", null);
            int level = Number(securityNode, "Level", 0);
            if (operation == "Read")
            {
                readSecurityLevel = level;
                writeSecurityLevel = Math.Max(readSecurityLevel, writeSecurityLevel);
            }
            else if (operation == "Write")
            {
                writeSecurityLevel = Math.Max(readSecurityLevel, level);
            }
            else
            {
                Trace.WriteLine(string.Format("Unsupported Security Operation ({0}) in {1} in SID file.", operation, context), "SID Parser");
            }
        }
    }
}
