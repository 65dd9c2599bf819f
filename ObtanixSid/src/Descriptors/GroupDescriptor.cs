/*
 * Builds a named group from a Group element and adds it to the caller's table under its Name. The
 * text of each Parameter child becomes a ParameterName, and the Type attribute picks the kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A named group of settings that can be saved or loaded on their own:
    /// &lt;Group Name="..." Type="Normal"&gt;&lt;Parameter&gt;name&lt;/Parameter&gt;...&lt;/Group&gt;.
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        public enum GroupType
        {
            Normal,
            Regular,
        }

        private readonly GroupType _type;
        /// <summary>
        /// Holds the caller's list itself, so ParameterNames hands out that same list and any
        /// change to it shows in the group.
        /// </summary>
        private readonly List<ParameterName> _parameterNames;

        public GroupDescriptor(string name, GroupType type, List<ParameterName> parameterNames)
        {
            Name = name;
            _type = type;
            _parameterNames = parameterNames;
        }

        /// <summary>
        /// Adds the group under its name; a malformed one is traced and left out.
        /// </summary>
        public static void Parse(XmlNode groupNode, IDictionary groupDescriptors)
        {
            SidXml.Parse("Group", () =>
            {
                string name = SidXml.Attribute(groupNode, "Name", null);
                // Without a name the group has no key, so parsing stops before any child is read.
                if (name == null)
                {
                    throw new FormatException("Missing Name attribute in Group definition in SID file.");
                }
                List<ParameterName> parameterNames = new List<ParameterName>();
                foreach (XmlNode node in groupNode.ChildNodes)
                {
                    // Children with any other element name are skipped without a trace.
                    if (node.Name.Equals("Parameter"))
                    {
                        parameterNames.Add(new ParameterName(node.InnerText));
                    }
                }
                // Enum.Parse here is case-sensitive; a missing Type reads as "Normal", while text
                // naming no GroupType member makes it throw.
                GroupType type = (GroupType)Enum.Parse(typeof(GroupType), SidXml.Attribute(groupNode, "Type", GroupType.Normal.ToString()));
                groupDescriptors.Add(name, new GroupDescriptor(name, type, parameterNames));
            });
        }

        public string Name { get; set; }

        public GroupType Type => _type;

        public List<ParameterName> ParameterNames => _parameterNames;

        public override string ToString() => Name;
    }
}
