/*
 * Walks one Namespace element of a SID XML file and hands each child element to the parser for its
 * kind. Results land in dictionaries that the caller supplies and that every nested parser shares.
 * A nested Namespace gets a new NamespaceParser with the same dictionaries and the same name
 * stack. Each parser pushes its name when it reads it and pops it after its children, so during
 * descent the stack holds the enclosing namespace names. GetNamePrefix turns that stack into a
 * dotted prefix for data items, enumerations and event statuses. Unknown attributes and elements
 * only produce trace messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Specification
{
    class NamespaceParser
    {
        readonly XmlNode                                            _namespaceNode;
        string                                                      _name;
        readonly IDictionary                                        _lookupTableDescriptors;
        readonly IDictionary                                        _arrayDescriptors;
        readonly IDictionary                                        _parameterDescriptors;
        readonly Dictionary<Sid.Descriptors.ParameterName, SpecItemDescriptor> _functionParameterDescriptors;
        readonly IDictionary	                                    _computedParamDescriptors;
        readonly IDictionary	                                    _enumerationDescriptors;
        readonly IDictionary	                                    _eventStatusDescriptors;
        readonly IDictionary 	                                    _bitVectorEventDescriptors;
        /// <summary>
        /// Shared by every parser in the recursion. It holds the enclosing namespace names, with
        /// the innermost on top.
        /// </summary>
        readonly Stack 	                                            _fullNamePath;
        readonly string		                                        _schemaVersion;


        /// <summary>
        /// Stores references only, so nested parsers and the caller all fill the same dictionaries
        /// and the same stack.
        /// </summary>
        public NamespaceParser( string schemaVersion, XmlNode namespaceNode, IDictionary lookupTableDescriptors, IDictionary arrayDescriptors,
            IDictionary parameterDescriptors, Dictionary<Sid.Descriptors.ParameterName, SpecItemDescriptor> functionParameterDescriptors,
            IDictionary computedParamDescriptors, IDictionary enumerationDescriptors, IDictionary eventStatusDescriptors, IDictionary bitVectorEventDescriptors, Stack fullNamePath )
        {
            _schemaVersion = schemaVersion;
            _namespaceNode                  = namespaceNode;
            _lookupTableDescriptors         = lookupTableDescriptors;
            _arrayDescriptors               = arrayDescriptors;
            _parameterDescriptors           = parameterDescriptors;
            _functionParameterDescriptors   = functionParameterDescriptors;
            _computedParamDescriptors       = computedParamDescriptors;
            _enumerationDescriptors         = enumerationDescriptors;
            _eventStatusDescriptors         = eventStatusDescriptors;
            _bitVectorEventDescriptors      = bitVectorEventDescriptors;
            _fullNamePath                   = fullNamePath;
        }

        /// <summary>
        /// The name must be pushed before the children are parsed, because the child parsers and
        /// GetNamePrefix read it from the stack.
        /// </summary>
        public void ParseNamespace()
        {
            foreach(XmlNode attribute in _namespaceNode.Attributes)
            {
                if(attribute.Name.Equals("Name"))
                {
                    _name = attribute.Value;
                    // Doubles each dot, so "A.B" is pushed as "A..B". In a prefix, a single dot
                    // then appears only between levels.
                    _name = _name.Replace(".", "..");
                    _fullNamePath.Push( _name );
                }
                else
                {
                    Trace.WriteLine( String.Format( "Unexpected attribute ({0}) in Data Item ({1}) in SID file.", attribute.Name, _name ), "SID Parser" );
                }
            }
            // Nothing was pushed, so returning without a pop keeps the shared stack balanced. The
            // element's children are skipped.
            if(_name == null)
            {
                Trace.WriteLine("Missing name attribute in Namespace definition in SID file.", "SID Parser" );
                return;
            }
            foreach(XmlNode node in _namespaceNode.ChildNodes)
            {
                if(node.Name.Equals("Namespace"))
                {
                    new NamespaceParser( _schemaVersion, node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _functionParameterDescriptors, _computedParamDescriptors,_enumerationDescriptors, _eventStatusDescriptors, _bitVectorEventDescriptors, _fullNamePath ).ParseNamespace();
                }
                else if(node.Name.Equals("DataItem"))
                {
                    // Data items, enumerations and event statuses receive the current prefix.
                    // Lookup tables are parsed without one.
                    new DataItemParser( _schemaVersion, node, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors, _enumerationDescriptors, GetNamePrefix() ).ParseDataItem();
                }
                else if(node.Name.Equals("LookupTable"))
                {
                    new LookupTableParser( node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors ).ParseTable();
                }
                else if(node.Name.Equals("Enumeration"))
                {
                    EnumerationDescriptor.Parse( node, _enumerationDescriptors, GetNamePrefix() );
                }
                else if(node.Name.Equals("EventStatus"))
                {
                    EventStatusDescriptor.Parse( _schemaVersion, node, _eventStatusDescriptors, GetNamePrefix() );
                }
                else
                {
                    Trace.WriteLine( String.Format( "Unsupported element ({0}) found in Namespace ({1}) in SID file.", node.Name, _name ), "SID Parser" );
                }
            }
            // Removes this namespace's name so the parent's later siblings see the parent's own
            // path again.
            _fullNamePath.Pop();
        }

        /// <summary>
        /// Stack enumerates from top to bottom, and each name is put in front of what has been
        /// built so far. The outermost name therefore comes first. For pushes "Root" then "Sub":
        /// "Sub" + "." + null gives "Sub.", then "Root." + "Sub." gives "Root.Sub.". An empty stack
        /// returns null.
        /// </summary>
        string GetNamePrefix()
        {
            string prefix = null;

            IEnumerator enumerator = _fullNamePath.GetEnumerator();
            while( enumerator.MoveNext() )
                prefix = enumerator.Current + "." + prefix;
            return prefix;
        }
    }
}
