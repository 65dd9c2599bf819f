/*
 * Walks one Namespace element and, recursively, the Namespace elements inside it, handing every
 * other child to the parser for its element kind along with the shared tables. ParseNamespace
 * pushes its own name onto a shared stack, builds the dotted prefix once from the whole stack,
 * parses the children in document order and pops the name after the last one. Nested parsers
 * therefore see their ancestors below their own entry, and items from every depth land in the same
 * tables under fully qualified names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Parses one Namespace element and, recursively, the namespaces in it. The items inside get
    /// the namespace path as name prefix: an item "Max" in namespace "Speed" in namespace "Engine"
    /// is "Engine.Speed.Max". All parsers share the tables and the path stack.
    /// </summary>
    internal class NamespaceParser
    {
        private readonly string _schemaVersion;
        private readonly XmlNode _namespaceNode;
        /// <summary>
        /// Every table is the caller's instance and is passed unchanged to nested parsers, so all
        /// items of one kind share one table whatever their depth.
        /// </summary>
        private readonly IDictionary _lookupTableDescriptors;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;
        private readonly IDictionary _constantDescriptors;
        private readonly IDictionary _enumerationDescriptors;
        private readonly IDictionary _eventStatusDescriptors;
        private readonly IDictionary _bitVectorEventDescriptors;
        private readonly IDictionary _logicManagerDescriptors;
        private readonly Dictionary<string, StructureDescriptor> _structureDescriptors;
        private readonly Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        /// <summary>
        /// Escaped names of the open namespaces, innermost on top; it has to be balanced on return,
        /// because the enclosing parser keeps using it after a nested one finishes.
        /// </summary>
        private readonly Stack _fullNamePath;

        public NamespaceParser(string schemaVersion, XmlNode namespaceNode, IDictionary lookupTableDescriptors, IDictionary arrayDescriptors,
            IDictionary parameterDescriptors, IDictionary constantDescriptors, IDictionary enumerationDescriptors, IDictionary eventStatusDescriptors,
            IDictionary bitVectorEventDescriptors, IDictionary logicManagerDescriptors, Dictionary<string, StructureDescriptor> structureDescriptors,
            Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, Stack fullNamePath)
        {
            _schemaVersion = schemaVersion;
            _namespaceNode = namespaceNode;
            _lookupTableDescriptors = lookupTableDescriptors;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _constantDescriptors = constantDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _eventStatusDescriptors = eventStatusDescriptors;
            _bitVectorEventDescriptors = bitVectorEventDescriptors;
            _logicManagerDescriptors = logicManagerDescriptors;
            _structureDescriptors = structureDescriptors;
            _structureParameterDescriptors = structureParameterDescriptors;
            _fullNamePath = fullNamePath;
        }

        public void ParseNamespace()
        {
            XmlAttribute nameAttribute = _namespaceNode.Attributes["Name"];
            if (nameAttribute == null)
            {
                Trace.WriteLine("Missing name attribute in Namespace definition in SID file.", "SID Parser");
                // Returning before the push leaves the stack as it was and skips every child of
                // this namespace, nested namespaces included.
                return;
            }
            // A dot inside the namespace's own name is escaped, so it stays part of one level.
            _fullNamePath.Push(nameAttribute.Value.Replace(".", ".."));
            // The prefix is computed once, after the push, so every child gets this namespace as
            // its last level.
            string prefix = GetNamePrefix();
            foreach (XmlNode node in _namespaceNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Namespace":
                        new NamespaceParser(_schemaVersion, node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _constantDescriptors,
                            _enumerationDescriptors, _eventStatusDescriptors, _bitVectorEventDescriptors, _logicManagerDescriptors, _structureDescriptors,
                            _structureParameterDescriptors, _fullNamePath).ParseNamespace();
                        break;
                    case "DataItem":
                        new DataItemParser(_schemaVersion, node, _arrayDescriptors, _parameterDescriptors, _enumerationDescriptors, prefix).ParseDataItem();
                        break;
                    case "Constant":
                        ConstantDescriptor.Parse(_schemaVersion, node, _constantDescriptors, prefix);
                        break;
                    case "LookupTable":
                        // Lookup tables name their arrays in full, so they get no prefix.
                        new LookupTableParser(node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors).ParseTable();
                        break;
                    case "Enumeration":
                        EnumerationDescriptor.Parse(node, _enumerationDescriptors, prefix);
                        break;
                    case "EventStatus":
                        EventStatusDescriptor.Parse(_schemaVersion, node, _eventStatusDescriptors, _enumerationDescriptors, prefix);
                        break;
                    case "LogicManager":
                        LogicManagerDescriptor.Parse(node, _logicManagerDescriptors, _enumerationDescriptors, prefix);
                        break;
                    case "Structure":
                        StructureDescriptor.Parse(node, _schemaVersion, _structureDescriptors, _enumerationDescriptors, prefix);
                        break;
                    case "StructureItem":
                        // Structure items get the structure table with whatever earlier elements
                        // have added to it, together with the parameter table.
                        StructureParameterDescriptor.Parse(node, _structureParameterDescriptors, _structureDescriptors, _parameterDescriptors, prefix);
                        break;
                    default:
                        // Unknown elements are only traced, and parsing goes on with the next
                        // sibling.
                        Trace.WriteLine(string.Format("Unsupported element ({0}) found in Namespace ({1}) in SID file.", node.Name, prefix), "SID Parser");
                        break;
                }
            }
            // Popping restores the stack for the enclosing parser, whose prefix was built earlier
            // and does not change.
            _fullNamePath.Pop();
        }

        /// <summary>
        /// The path from the outermost namespace, each level followed by a dot: "Engine.Speed.".
        /// </summary>
        private string GetNamePrefix()
        {
            // Stack.ToArray lists items from the top, innermost first, so the array is reversed:
            // pushing "Engine" then "Speed" gives ["Speed","Engine"], then ["Engine","Speed"],
            // then "Engine.Speed.". A namespace "A.B" inside "Engine" yields "Engine.A..B.".
            object[] levels = _fullNamePath.ToArray();
            System.Array.Reverse(levels);
            return string.Join(".", levels) + ".";
        }
    }
}
