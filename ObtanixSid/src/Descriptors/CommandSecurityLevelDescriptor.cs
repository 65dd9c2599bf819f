/*
 * Holds the security level a named device command needs, and parses the list of these from a SID's
 * CommandSecurityLevels element. The parser keeps the order of the child elements and keeps
 * duplicates as separate entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The security level a device command needs:
    /// &lt;CommandSecurityLevels&gt;&lt;Command Name="SaveValues" Level="2"/&gt;...&lt;/CommandSecurityLevels&gt;.
    /// </summary>
    public class CommandSecurityLevelDescriptor
    {
        public CommandSecurityLevelDescriptor(string name, int level)
        {
            Name = name;
            Level = level;
        }

        public string Name { get; private set; }

        public int Level { get; private set; }

        /// <summary>
        /// Commands without a Name are traced and left out.
        /// </summary>
        public static List<CommandSecurityLevelDescriptor> ParseCommandSecurityLevels(XmlNode commandSecurityLevelsNode)
        {
            List<CommandSecurityLevelDescriptor> descriptors = new List<CommandSecurityLevelDescriptor>();
            // ChildNodes holds every child node, so XML comments and text nodes reach the check
            // below as well.
            foreach (XmlNode node in commandSecurityLevelsNode.ChildNodes)
            {
                string name = SidXml.Attribute(node, "Name", null);
                // Anything that is not a Command element, or that has no Name, is traced under the
                // "SID Parser" category and skipped; it is not thrown.
                if (!node.Name.Equals("Command") || name == null)
                {
                    Trace.WriteLine(string.Format("Invalid element ({0}) in CommandSecurityLevels in SID file.", node.Name), "SID Parser");
                    continue;
                }
                // The Level is read through SidXml.Number, with 0 passed as the default.
                descriptors.Add(new CommandSecurityLevelDescriptor(name, SidXml.Number(node, "Level", 0)));
            }
            return descriptors;
        }
    }
}
