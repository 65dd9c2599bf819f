/*
 * Reads one lookup table element from the SID specification XML and, if it checks out, registers a
 * LookupTableDescriptor in the shared lookup table dictionary. ParseTable runs Parse to collect
 * the output array name and the Index children. ValidateLookupTable then resolves those names
 * against array and parameter dictionaries filled earlier in parsing, and only after that is the
 * descriptor built. Problems found in the XML are written to Trace under the SID Parser category
 * rather than thrown, and they stop the table from being added. The name and descriptor lists are
 * filled by these calls and never cleared.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using LookupTableDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Specification
{
    public class LookupTableParser
    {
        private readonly XmlNode _tableNode;
        /// <summary>
        /// The dictionaries are looked up with ParameterName keys, so the names read from XML are
        /// wrapped in ParameterName before lookup.
        /// </summary>
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _paramDescriptors;
        private readonly IDictionary _computedParamDescriptors;
        private readonly IDictionary _lookupTableDescriptors;
		
    	/// <summary>
    	/// Filled in the same order as _indexArrayNames, so the index arrays and input parameter
    	/// names handed to the descriptor stay paired position by position.
    	/// </summary>
    	private readonly ArrayList _indexArrayDescriptors = new ArrayList( 2 );

		//These are needed because SidInputResolver will check on the namespace to identify which
		//computed parameters are Lookup Table descriptors.
		private readonly ArrayList _inputParameterNames = new ArrayList( 2 );
        private readonly ArrayList _indexArrayNames = new ArrayList( 2 );

		private ParameterName _outputArrayName = null;

        private SpecItemDescriptor _outputArrayDescriptor = null;

        public LookupTableParser(XmlNode tableNode, IDictionary lookupTableDescriptors, IDictionary arrayDescriptors, IDictionary paramDescriptors, IDictionary computedParamDescriptors)
        {
            _tableNode = tableNode;
            _arrayDescriptors = arrayDescriptors;
            _paramDescriptors = paramDescriptors;
            _computedParamDescriptors = computedParamDescriptors;
            _lookupTableDescriptors = lookupTableDescriptors;
        }

        public void ParseTable()
        {
            if (!Parse())
            {
                return;
            }

            if (!ValidateLookupTable())
                return;

            // The first index array goes with the first input name, and so on, since both lists
            // were filled together in ParseIndex.
            LookupTableDescriptor lookupTableDescriptor = new LookupTableDescriptor(_outputArrayDescriptor, (SpecItemDescriptor[])_indexArrayDescriptors.ToArray(typeof(SpecItemDescriptor)), (ParameterName[])_inputParameterNames.ToArray(typeof(ParameterName)));

            _lookupTableDescriptors.Add(lookupTableDescriptor.Name, lookupTableDescriptor);
        }

        /// <summary>
        /// This parses the XML to setup the parser for the specification file parser.
        /// </summary>
        /// <returns>True if successful, else false.</returns>
        private bool Parse()
        {
            // Only the OutputArray attribute is recognised, by exact case-sensitive match; any
            // other attribute is traced and ignored.
            foreach( XmlNode attr in _tableNode.Attributes )
            {
                if( attr.Name.Equals("OutputArray") )
                {
                    _outputArrayName = new ParameterName(attr.Value);
                }
                else
                {
					Trace.WriteLine( string.Format( "Unexpected attribute ({0}) in Lookup Table ({1}) in SID file.", attr.Name, _outputArrayName ), "SID Parser" );
                }
            }

            if( _outputArrayName == null )
            {
				Trace.WriteLine( "Missing output array name attribute in Lookup Table definition in SID file.", "SID Parser" );
				return false;
            }

            // Index children are parsed in document order, and the first invalid one aborts the
            // whole table; other elements are only traced.
            foreach( XmlNode node in _tableNode.ChildNodes )
            {
            	if( node.Name.Equals("Index") )
            	{
            		if( !ParseIndex(node) )
            		{
            			return false;
            		}
            	}
            	else
                {
                    Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Namespace ({1}) in SID file.", node.Name, _outputArrayName), "SID Parser");
                }
            }
			return true;
        }

        private bool ParseIndex( XmlNode indexNode )
        {
        	string indexArrayName = null;
        	string inputParameterName = null;

        	// If an attribute appears twice, the later value wins.
        	foreach( XmlNode attr in indexNode.Attributes )
        	{
        		if( attr.Name.Equals( "Name" ) )
        		{
        			indexArrayName = attr.Value;
        		}
        		else if( attr.Name.Equals("Input") )
        		{
        			inputParameterName = attr.Value;
        		}
        		else
        		{
					Trace.WriteLine( string.Format( "Unexpected Lookup Table Index attribute ({0}) in Lookup Table ({1}) in SID file.", attr, _outputArrayName ), "SID Parser" );
        		}
        	}

			// Both Name and Input are required; a partial Index adds nothing to either list, so
			// the two lists stay the same length.
			if( ( indexArrayName == null ) || ( inputParameterName == null ) )
			{
				Trace.WriteLine( string.Format( "Missing attribute(s) in Lookup Table Index definition in Lookup Table ({0}) in SID file.", _outputArrayName ), "SID Parser" );
				return false;
			}

			_indexArrayNames.Add( new ParameterName( indexArrayName ) );
			_inputParameterNames.Add( new ParameterName( inputParameterName ) );

			return true;
        }

		private bool ValidateLookupTable()
		{
            // The output array must already be in the array dictionary, so arrays have to be
            // defined earlier in the file than the table that uses them.
            if (_arrayDescriptors.Contains(_outputArrayName))
			{
				_outputArrayDescriptor = (SpecItemDescriptor)_arrayDescriptors[_outputArrayName];
			}
			else
			{
				Trace.WriteLine( string.Format( "Cannot find Lookup Table output array ({0}) in SID file.", _outputArrayName ), "SID Parser" );
				return false;
			}

			// Parse accepts a table with no Index children, so such a table is rejected here.
			if( _indexArrayNames.Count < 1 )
			{
				Trace.WriteLine( string.Format( "Incomplete lookup table definition in Lookup Table ({0}) in SID file.", _outputArrayName ), "SID Parser" );
				return false;
			}

			// These steps run in this order because ValidateIndexArrayNames fills
			// _indexArrayDescriptors, which ValidateArraySizes then reads.
			if( !ValidateIndexArrayNames() )
			{
				return false;
			}

            if (!ValidateArraySizes())
                return false;

			if( !ValidateInputNames() )
			{
				return false;
			}

			return true;
		}

		private bool ValidateIndexArrayNames()
        {
            foreach (ParameterName indexArrayName in _indexArrayNames)
            {
                if (_arrayDescriptors.Contains(indexArrayName))
                {
                    _indexArrayDescriptors.Add(_arrayDescriptors[indexArrayName]);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Lookup Table Index ({0}) was not defined prior to defining Lookup Table ({1}) in SID file.",
                            indexArrayName, _outputArrayName), "SID Parser");

                    return false;
                }
            }
		    return true;
        }

		private bool ValidateArraySizes()
		{
			int requiredSize = 1;

			foreach( SpecItemDescriptor descriptor in _indexArrayDescriptors )
			{
				// The explicit cast throws InvalidCastException if a named index item's data type
				// is not an array descriptor.
				requiredSize *= ( (IArrayDescriptor)descriptor.DataTypeDescriptor ).Size;
			}

			// Example: index arrays of sizes 3 and 4 give a required size of 12, so an output
			// array of size 12 or 11 passes and any other size fails.
			int existingSize = ( (IArrayDescriptor)_outputArrayDescriptor.DataTypeDescriptor ).Size;

            //  Array sizes MUST match unless the existing size is one less than the
            //  product of the index array sizes.
            if (existingSize != requiredSize && existingSize != requiredSize - 1)
            {
                Trace.WriteLine(
                    string.Format(
                        "Lookup Table Output ({0}) is not of the proper size for the defined Lookup Table Index(s) in the SID file.",
                        _outputArrayName), "SID Parser");

                return false;
            }

			return true;
		}

		private bool ValidateInputNames()
		{
			foreach( ParameterName parameterName in _inputParameterNames )
            {
                // An input may be either a plain parameter or a computed parameter; null entries
                // are skipped.
                if (parameterName != null && !_paramDescriptors.Contains(parameterName) &&
                    !_computedParamDescriptors.Contains(parameterName))
                {
                    Trace.WriteLine(
                        string.Format(
                            "Lookup Table Input ({0}) was not defined prior to defining Lookup Table ({1}) in SID file.",
                            parameterName, _outputArrayName), "SID Parser");

                    return false;
                }
            }

			return true;
		}
	}
}
