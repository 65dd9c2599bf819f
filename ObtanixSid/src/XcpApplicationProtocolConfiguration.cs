using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Obtanix.Sid
{
    /// <summary>
    /// How long an XCP device may take to answer, and the seed-key library that unlocks it. The
    /// SID's top-level CommunicationProperties may hold
    /// &lt;XCP MaxResponseTime="1000" MaxProgramTime="1000" MaxProgramStartTime="5000"
    /// MaxProgramClearTime="30000" MinBusyDelay="100"/&gt; (milliseconds); a security element's
    /// &lt;XCP Library="seedkey.dll"/&gt; names the library, relative to the SID's folder.
    /// </summary>
    public class XcpApplicationProtocolConfiguration
    {
        public XcpApplicationProtocolConfiguration()
        {
            MaxResponseTime = TimeSpan.FromMilliseconds(1000);
            MaxProgramTime = TimeSpan.FromMilliseconds(1000);
            MaxProgramStartTime = TimeSpan.FromMilliseconds(5000);
            MaxProgramClearTime = TimeSpan.FromMilliseconds(30000);
            MinBusyDelay = TimeSpan.FromMilliseconds(100);
        }

        public TimeSpan MaxResponseTime { get; private set; }
        public TimeSpan MaxProgramTime { get; private set; }
        public TimeSpan MaxProgramStartTime { get; private set; }
        public TimeSpan MaxProgramClearTime { get; private set; }
        public TimeSpan MinBusyDelay { get; private set; }

        /// <summary>
        /// Null when the SID names no library.
        /// </summary>
        public string SeedAndKeyFunctionDllPath { get; private set; }

        /// <summary>
        /// Reads the XCP element; others are traced, and null (no protocol element) is ignored.
        /// </summary>
        public void ParseCommunicationProperties(XmlNode protocolNode)
        {
            if (protocolNode == null)
            {
                return;
            }
            if (!protocolNode.Name.Equals("XCP"))
            {
                Trace.WriteLine(string.Format("Unsupported protocol ({0}) in CommunicationProperties in SID file.", protocolNode.Name), "SID Parser");
                return;
            }
            MaxResponseTime = Milliseconds(protocolNode, "MaxResponseTime", MaxResponseTime);
            MaxProgramTime = Milliseconds(protocolNode, "MaxProgramTime", MaxProgramTime);
            MaxProgramStartTime = Milliseconds(protocolNode, "MaxProgramStartTime", MaxProgramStartTime);
            MaxProgramClearTime = Milliseconds(protocolNode, "MaxProgramClearTime", MaxProgramClearTime);
            MinBusyDelay = Milliseconds(protocolNode, "MinBusyDelay", MinBusyDelay);
        }

        private static TimeSpan Milliseconds(XmlNode node, string name, TimeSpan defaultValue)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? defaultValue : TimeSpan.FromMilliseconds(XmlConvert.ToDouble(attribute.Value));
        }

        /// <summary>
        /// Throws FormatException when the element names no Library.
        /// </summary>
        public void ParseSeedKeyDll(XmlNode seedKeyNode, string sidDirectory)
        {
            XmlAttribute library = seedKeyNode.Attributes["Library"];
            if (library == null || library.Value.Length == 0)
            {
                throw new FormatException("Missing seed-key Library in SID file.");
            }
            SeedAndKeyFunctionDllPath = Path.Combine(sidDirectory ?? string.Empty, library.Value);
        }
    }
}
