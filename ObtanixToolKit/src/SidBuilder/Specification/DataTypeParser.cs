/*
 * Builds a descriptor object for one data-type XML element, choosing the sub-parser by the
 * element's name. Scalar types are read from attributes that fall back to defaults when missing,
 * and unknown attributes are only traced. Bit vectors and bit fields also read child bit elements
 * into a name array indexed by bit position. Arrays and multi-parameter arrays recurse into their
 * children with the same schema version and enumeration dictionary, so enumerated integers nested
 * at any depth resolve against one shared set.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Xml;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.Sid.Descriptors;
using EnumeratedIntegerDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Specification
{
	/// <summary>
	/// Turns one data-type XML element from the SID description into its descriptor. Enumerations
	/// must already be in the dictionary passed in.
	/// </summary>
	public class DataTypeParser
	{
		/// <summary>
		/// Not read here directly; it is only passed on to the nested parser in ParseArray and to
		/// MultiParamArrayElementDescriptor.Parse.
		/// </summary>
		private string _schemaVersion;

		//an enumeration needs a descriptor and the dataTypeDescriptors are contained in the parameters
		//which are read after the enumeration descriptors
		private readonly IDictionary _enumerationDescriptors;

        /// <summary>
        /// The dictionary reference is stored as is, so entries added to it after construction are
        /// still found by later ParseInteger calls.
        /// </summary>
        public DataTypeParser( string schemaVersion, IDictionary enumerationDescriptors )
		{
			_enumerationDescriptors = enumerationDescriptors;
			_schemaVersion = schemaVersion;
		}

		/// <summary>
		/// Names are matched by exact, case-sensitive string comparison, so "integer" does not
		/// match "Integer".
		/// </summary>
		public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode)
		{
		    // Any failure inside a sub-parser, whether bad number text or an index error, is
		    // rethrown as XmlException with only the message kept.
		    try 
		    {
		        // Both names go to one parser; what actually makes an integer enumerated is the
		        // Enumeration attribute, not the element name.
		        if (dataTypeNode.Name.Equals( "Integer" ) || dataTypeNode.Name.Equals( "EnumeratedInteger" ))
		            return ParseInteger( dataTypeNode );

		        if (dataTypeNode.Name.Equals( "Float" ))
		            return ParseFloat( dataTypeNode );
           
		        if (dataTypeNode.Name.Equals( "FixedReal" ))
		            return ParseFixedReal( dataTypeNode );

		        if (dataTypeNode.Name.Equals( "Boolean" ))
		            return ParseBoolean( dataTypeNode );
          
		        if (dataTypeNode.Name.Equals( "String" ))
		            return new StringDescriptor( dataTypeNode ); // Raw string parsing is performed in StringDescriptor
           
		        // Unlike the types parsed here, Timer and String hand the whole node to their
		        // descriptor's constructor to read.
		        if (dataTypeNode.Name.Equals( "Timer" ))
		            return new TimerDescriptor( dataTypeNode );
           
		        // Attributes and children of a WGTime element are not examined.
		        if (dataTypeNode.Name.Equals( "WGTime" ))
		            return new WgTimeDescriptor();

		        if (dataTypeNode.Name.Equals( "BitVector" ))
		            return ParseBitVector( dataTypeNode );

		        // The singular and plural element names are treated the same.
		        if (dataTypeNode.Name.Equals( "BitField" ) || dataTypeNode.Name.Equals( "BitFields" ))
		            return ParseBitField( dataTypeNode );

		        if (dataTypeNode.Name.Equals( "Array" ))
		            return ParseArray( dataTypeNode );

		        if (dataTypeNode.Name.Equals( "MultiParamArray" ))
		            return ParseMultiParamArray( dataTypeNode );
		    }
		    catch (Exception ex)
		    {
		        // A nested parse (see ParseArray) is wrapped again here, so the message passes up
		        // unchanged through each level.
		        throw new XmlException( ex.Message );
		    }
		    // An element name not listed above yields null rather than an error.
		    return null;
		}

		private IDataTypeDescriptor ParseInteger( XmlNode dataTypeNode )
		{
			// A missing Size attribute leaves the size at 0.
			int size = 0;
			// Integers are signed unless IsSigned says otherwise; bool.Parse accepts "true" or
			// "false" in any letter case but not "1" or "0".
			bool isSigned = true;
			ParameterName enumerationName = null;
			bool isEnumerated = false;

			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Size" ))
					size = XmlConvert.ToInt32( attributeNode.Value );
				else if (attributeNode.Name.Equals( "IsSigned" ))
					isSigned = bool.Parse( attributeNode.Value );
				else if (attributeNode.Name.Equals( "Enumeration" ))
				{
					// The lookup key is built from the raw attribute text, so the name must match
					// how the enumeration was stored, prefix included.
					enumerationName = new ParameterName( attributeNode.Value );
					isEnumerated = true;
				}
				else Trace.WriteLine( "Unexpected attribute in Integer definition.", "SID Parser" );
			}

			// An Enumeration attribute whose name is not in the dictionary gives null and a trace
			// line, not an exception.
			if (isEnumerated)
				if (enumerationName != null && _enumerationDescriptors.Contains( enumerationName ))
					return new EnumeratedIntegerDescriptor( size, (EnumerationDescriptor)_enumerationDescriptors[enumerationName], isSigned );
				else
				{
                    Trace.WriteLine( string.Format( "Cannot find Enumeration ({0}) in SID file.", (enumerationName == null ? string.Empty : enumerationName.DisplayName) ), "SID Parser" );
					return null;
				}
			else
				return new IntegerDescriptor( size, isSigned );
		}

		private IDataTypeDescriptor ParseFloat( XmlNode dataTypeNode )
		{
			// With no Precision attribute the float is single precision.
			string precision = "Single";

			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Precision" ))
					precision = attributeNode.Value;
				else
                    Trace.WriteLine( "Unexpected attribute in Float definition.", "SID Parser" );
			}

			// Any Precision value other than exactly "Single", including a misspelling, selects
			// Double.
			return new FloatDescriptor( precision == "Single" ? FloatDescriptor.PrecisionEnum.Single : FloatDescriptor.PrecisionEnum.Double );
		}

		private IDataTypeDescriptor ParseFixedReal( XmlNode dataTypeNode )
		{
			// A missing Whole or Fraction attribute is passed on as 0.
			int whole = 0;
			int fraction = 0;

			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Whole" ))
					whole = XmlConvert.ToInt32( attributeNode.Value );
                else if (attributeNode.Name.Equals( "Fraction" ))
					fraction = XmlConvert.ToInt32( attributeNode.Value );
				else
                    Trace.WriteLine( "Unexpected attribute in Fixed Real definition.", "SID Parser" );
			}

			return new FixedRealDescriptor( whole, fraction );
		}

		private IDataTypeDescriptor ParseBoolean( XmlNode dataTypeNode )
		{
			// A missing Size attribute gives a size of 0.
			int size=0;

			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Size" ))
					size = XmlConvert.ToInt32( attributeNode.Value );
				else
					Trace.WriteLine( "Unexpected attribute in Boolean definition.", "SID Parser" );
			}
		
			return new BooleanDescriptor( size );
		}	

		private IDataTypeDescriptor ParseBitField( XmlNode dataTypeNode )
		{
			int size=0;
			bool isSigned=true;

			// IsSigned here goes through XmlConvert.ToBoolean, which accepts "1" and "0" as well
			// as lowercase "true" and "false".
			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Size" ))
					size = XmlConvert.ToInt32( attributeNode.Value );
				else if (attributeNode.Name.Equals( "IsSigned" ))
					isSigned = XmlConvert.ToBoolean( attributeNode.Value );
                else
                    Trace.WriteLine( "Unexpected attribute in Bit Vector definition.", "SID Parser" );
			}

		    // Bit names are indexed by Position. A Position at or above Size, or below zero other
		    // than -1, throws and surfaces as XmlException. Unnamed bits stay null.
		    string[] bitNames = new string[size];
            // Child nodes are not filtered by name; each one is read only for its Name and
            // Position attributes.
            foreach ( XmlNode bitNode in dataTypeNode.ChildNodes )
            {
                string nameStr = null;
                // -1 marks a Position that was never read, e.g. Size="8" with a bit at
                // Position="3" stores its name at index 3 and leaves indexes 0 to 2 and 4 to 7
                // null.
                int position = -1;
                foreach ( XmlNode attributeNode in bitNode.Attributes )
                {
                    switch ( attributeNode.Name )
                    {
                        case "Name":
                            nameStr = attributeNode.Value;
                            break;

                        case "Position":
                        {
                            position = XmlConvert.ToInt32( attributeNode.Value );
                            break;
                        }

                        // Unknown bit attributes are traced but do not stop the bit from being
                        // stored.
                        default:
                            Trace.WriteLine( "Unexpected attribute in Bit Vector Bits definition.", "SID Parser" );
                            break;
                    }
                }
                // A bit lacking Name or Position is traced and skipped. An explicit Position of -1
                // is treated as missing.
                if (nameStr == null || position == -1)
                    Trace.WriteLine( string.Format( "Missing attribute(s) in Bit Vector Bit definition for {0} in SID file.", nameStr ), "SID Parser" );
                else
                    bitNames[position] = nameStr;
            }

		    // The names array always has exactly Size entries, matching the size passed alongside
		    // it.
		    return new BitFieldsDescriptor( size, isSigned, bitNames );
		}
        
		private IDataTypeDescriptor ParseBitVector( XmlNode dataTypeNode )
		{
			// Same defaults as ParseBitField: size 0 and signed when the attributes are absent.
			int size=0;
			bool isSigned=true;

			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Size" ))
					size = XmlConvert.ToInt32( attributeNode.Value );
				else if (attributeNode.Name.Equals( "IsSigned" ))
					isSigned = XmlConvert.ToBoolean( attributeNode.Value );
                else
                    Trace.WriteLine( "Unexpected attribute in Bit Vector definition.", "SID Parser" );
			}

		    // Unlike ParseBitField, the bit names are wrapped as ParameterName objects rather than
		    // kept as plain strings.
		    ParameterName[] bitNames = new ParameterName[size];
            foreach ( XmlNode bitNode in dataTypeNode.ChildNodes )
            {
                string nameStr = null;
                int position = -1;
                foreach ( XmlNode attributeNode in bitNode.Attributes )
                {
                    if ( attributeNode.Name == "Name" )
                        nameStr = attributeNode.Value;
                    else if ( attributeNode.Name == "Position" )
                        position = XmlConvert.ToInt32( attributeNode.Value );
                    else
                        Trace.WriteLine( "Unexpected attribute in Bit Vector Bits definition.", "SID Parser" );
                }
                // The same skip rule as in ParseBitField applies: a bit lacking Name or Position
                // (or with Position -1) is traced and left null.
                if ( nameStr == null || position == -1 )
                    Trace.WriteLine( string.Format( "Missing attribute(s) in Bit Vector Bit definition for {0} in SID file.", nameStr ), "SID Parser" );
                else
                    bitNames[position] = new ParameterName( nameStr );
            }

			return new BitVectorDescriptor( size, isSigned, bitNames );
		}

		private IDataTypeDescriptor ParseArray(XmlNode dataTypeNode)
		{
			// Size defaults to 0 when the attribute is absent.
			int size = 0;

			foreach (XmlNode attributeNode in dataTypeNode.Attributes)
			{
				if (attributeNode.Name.Equals( "Size" ))
					size = XmlConvert.ToInt32( attributeNode.Value );
				else Trace.WriteLine( "Unexpected attribute in Array definition.", "SID Parser" );
			}


            // The element type is the first child node, parsed recursively with the same
            // enumerations. An unknown child gives a null item type.
            IDataTypeDescriptor itemType = new DataTypeParser(_schemaVersion, _enumerationDescriptors ).ParseDataType(dataTypeNode.FirstChild);
			// An Array with no child passes null to the nested ParseDataType, whose own catch
			// turns the resulting exception into an XmlException.
			return new ArrayDescriptor( itemType, size );
		}

		private IDataTypeDescriptor ParseMultiParamArray( XmlNode dataTypeNode )
		{
			// The list starts empty, so a MultiParamArray with no MultiParamArrayElement children
			// yields a descriptor with no elements.
			System.Collections.Generic.List<MultiParamArrayElementDescriptor> descriptors = new System.Collections.Generic.List<MultiParamArrayElementDescriptor>();
			
			// Only MultiParamArrayElement children are used. Parse adds each element to the shared
			// list, so document order is kept.
			for (int i=0; i<dataTypeNode.ChildNodes.Count; ++i)
			{
				// Other child nodes, including XML comments, fall to the trace branch and are
				// otherwise ignored.
				if (dataTypeNode.ChildNodes[i].Name.Equals( "MultiParamArrayElement" ))
                    MultiParamArrayElementDescriptor.Parse(_schemaVersion, dataTypeNode.ChildNodes[i], descriptors );
				else  Trace.WriteLine( "Unexpected child node in MultiParamArray definition.", "SID Parser" );
			}

			return new MultiParameterArrayDescriptor( descriptors );
		}
	}
}
