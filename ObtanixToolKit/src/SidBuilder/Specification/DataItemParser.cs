/*
 * Reads one Data Item XML node of a SID file and files the resulting descriptor into one of three
 * caller-supplied dictionaries: arrays, plain parameters or computed parameters. ParseDataItem
 * drives Parse. Parse reads the node's attributes, parses the first child as the data type through
 * DataTypeParser, then hands the remaining children to ParseSubElements. Every result lands in
 * instance fields that ParseDataItem reads afterwards, so an instance serves a single node. Most
 * malformed input is traced to the "SID Parser" category and skipped. A missing Name, an
 * XmlException from the data type, or an unsupported data type keeps the item out of every
 * dictionary.
 */
using System;
using System.Collections;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Specification
{
    public class DataItemParser
    {
        public DataItemParser( string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors, IDictionary computedParamDescriptors, IDictionary enumerationDescriptors )
            : this( schemaVersion, dataItemNode, arrayDescriptors, parameterDescriptors, computedParamDescriptors, enumerationDescriptors, String.Empty )
        {
        }

        /// <summary>
        /// namePrefix is put in front of the Name attribute to form the dictionary key; the shorter
        /// constructor passes an empty prefix.
        /// </summary>
        public DataItemParser( string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors, IDictionary computedParamDescriptors, IDictionary enumerationDescriptors, string namePrefix )
        {
            _schemaVersion = schemaVersion;
            _dataItemNode = dataItemNode;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _computedParamDescriptors = computedParamDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _namePrefix = namePrefix;
        }

        public void ParseDataItem()
        {
            if ( Parse() )
            {
                // With prefix "Pump." and Name "Speed" the descriptor is built and stored as
                // "Pump.Speed".
                string name = _namePrefix + _name;
                SpecItemDescriptor descriptor;

                // The type test is exact, so a subclass of MultiParameterArrayDescriptor falls
                // through to the parameter branches.
                if ( _dataTypeDescriptor.GetType() == typeof( MultiParameterArrayDescriptor ) )
                {
                    if ( _expressionDescriptor == null )
                    {
                        _expressionDescriptor = new ExpressionDescriptor();
                    }

                    // Array descriptors always carry an expression descriptor; when the item had
                    // no Expression element, the empty one created above is used.
                    descriptor = new MultiParamArrayParameterDescriptor( name, _access, _dataTypeDescriptor, _readSecurityLevel,
                                                                         _writeSecurityLevel, _initialValue, _minimum, _maximum,
                                                                         _units, _description, _nonVolatileGroupNumber, _expressionDescriptor );
                    _arrayDescriptors.Add( descriptor.Name, descriptor );
                }
                else if ( _dataTypeDescriptor != null )
                {
                    if ( _expressionDescriptor == null )
                    {
                        // No Expression element: a plain parameter that keeps its data type
                        // descriptor.
                        descriptor = new SpecItemDescriptor( name, _access, _dataTypeDescriptor, _readSecurityLevel, _writeSecurityLevel, _initialValue, _minimum, _maximum, _units, _description, _nonVolatileGroupNumber );
                        _parameterDescriptors.Add( descriptor.Name, descriptor );
                    }
                    else
                    {
                        // An Expression element turns the item into a computed parameter, which is
                        // built without the data type descriptor.
                        descriptor = new ComputedParameterDescriptor( name, _access, _readSecurityLevel, _writeSecurityLevel, _initialValue, _minimum,
                                                                      _maximum, _units, _description, _nonVolatileGroupNumber, _expressionDescriptor );
                        _computedParamDescriptors.Add( descriptor.Name, descriptor );
                    }
                }
            }
        }

        private bool Parse()
        {
            bool userVisible = true;

            // Attributes are only collected here and combined after the loop, so their order in
            // the XML does not affect the outcome.
            foreach ( XmlNode attributeNode in _dataItemNode.Attributes )
            {
                if ( attributeNode.Name.Equals( "Name" ) )
                {
                    _name = attributeNode.Value;
                }
                else if ( attributeNode.Name.Equals( "UserName" ) )
                {
                    _userName = attributeNode.Value;
                }
                else if ( attributeNode.Name.Equals( "Access" ) )
                {
                    _access = GetAccess( attributeNode.Value );
                }
                else if ( attributeNode.Name.Equals( "UserVisible" ) )
                {
                    // Lower-casing lets "True" or "FALSE" through XmlConvert.ToBoolean, which
                    // accepts only "true", "false", "1" and "0" and throws on other text.
                    userVisible = XmlConvert.ToBoolean( attributeNode.Value.ToLower() );
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( String.Format( "Unexpected attribute ({0}) in Data Item ({1}) in SID file.", attributeNode.Name, _name ), "SID Parser" );
                }
            }

            if ( _name == null )
            {
                System.Diagnostics.Trace.WriteLine( String.Format( "Missing attribute(s) in Data Item definition for {0} in SID file.", _name ), "SID Parser" );
                return false;
            }

            if ( _userName == null )
            {
                // UserName falls back to Name when the attribute is absent.
                _userName = _name;
            }

            //
            // This is a special case.
            // 
            if ( !userVisible && _access == AccessType.ReadOnly )
            {
                // Only ReadOnly is changed by UserVisible="false"; every other access kind keeps
                // its value. For example, Access="ReadOnly" with UserVisible="False" yields
                // HiddenReadOnly.
                _access = AccessType.HiddenReadOnly;
            }

            try
            {
                // The data type must be the node's first child; ParseSubElements skips index 0 for
                // that reason.
                _dataTypeDescriptor = new DataTypeParser( _schemaVersion, _enumerationDescriptors ).ParseDataType( _dataItemNode.FirstChild );
            }
            catch ( XmlException e )
            {
                System.Diagnostics.Trace.WriteLine( String.Format( "Exception thrown while parsing Data Type in Data Item ({0}) in SID file.  {1}", _name, e.Message ), "SID Parser" );
                return false;
            }
            // A null result means DataTypeParser did not recognise the type, which is treated like
            // a parse failure.
            if ( _dataTypeDescriptor == null )
            {
                System.Diagnostics.Trace.WriteLine( String.Format( "Unsupported Data Type found in Data Item ({0}) in SID file.", _name ), "SID Parser" );
                return false;
            }

            _minimum = null;
            _maximum = null;

            // Sub-elements are read only after the data type is known, because ParseInitialValue
            // needs _dataTypeDescriptor to convert its text.
            ParseSubElements();

            return true;
        }

        private void ParseSubElements()
        {
            string initialValueString = null;

            // Starts at 1 because child 0 is the data type node already handled in Parse.
            for ( int num = 1; num < _dataItemNode.ChildNodes.Count; num++ )
            {
                XmlNode elementNode = _dataItemNode.ChildNodes[ num ];

                if ( elementNode.Name.Equals( "InitialValue" ) )
                {
                    // Only the text is kept here, so when an element repeats the last one wins,
                    // and it is converted once after the loop.
                    initialValueString = elementNode.InnerText;
                }
                else if ( elementNode.Name.Equals( "Minimum" ) )
                {
                    _minimum = ParseRange( elementNode );

                }
                else if ( elementNode.Name.Equals( "Maximum" ) )
                {
                    _maximum = ParseRange( elementNode );
                }
                else if ( elementNode.Name.Equals( "Units" ) )
                {
                    _units = elementNode.InnerText;
                }
                else if ( elementNode.Name.Equals( "Security" ) )
                {
                    ParseSecurity( elementNode );
                }
                else if ( elementNode.Name.Equals( "Description" ) )
                {
                    _description = elementNode.InnerText;
                }
                else if ( elementNode.Name.Equals( "NonVolatileGroupId" ) )
                {
                    // Text that is not a valid unsigned 32-bit number makes UInt32.Parse throw,
                    // and nothing here catches it.
                    _nonVolatileGroupNumber = UInt32.Parse( elementNode.InnerText );
                }
                else if ( elementNode.Name.Equals( "Expression" ) )
                {
                    // The presence of this element alone decides between a plain and a computed
                    // parameter in ParseDataItem.
                    _expressionDescriptor = new ExpressionDescriptor( elementNode );
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( String.Format( "Unsupported Element ({0}) found in Data Item ({1}) in SID file.", elementNode.Name, _name ), "SID Parser" );
                }
            }

            ParseInitialValue( initialValueString );
        }

        private void ParseInitialValue( string initialValueString )
        {
            if ( initialValueString == null )
            {
                return;
            }

            try
            {
                // If CreateValue throws ArgumentException, the failure is traced and _initialValue
                // stays null, and the item is still added.
                _initialValue = _dataTypeDescriptor.CreateValue( initialValueString );
            }
            catch ( ArgumentException )
            {
                System.Diagnostics.Trace.WriteLine( String.Format( "Invalid InitialValue for Data Item ({0}) in SID file.", _name ), "SID Parser" );
            }
        }

        private RangeLimitDescriptor ParseRange( XmlNode rangeLimitNode )
        {
            bool inclusive = true;

            // With no attributes the whole inner text becomes a constant limit, inclusive by
            // default, whatever child elements it has. For example, <Minimum>5</Minimum> gives an
            // inclusive constant "5".
            if ( rangeLimitNode.Attributes.Count < 1 )
            {
                return new RangeLimitDescriptor( inclusive, new TextValue( rangeLimitNode.InnerText ), null );
            }

            if ( !rangeLimitNode.HasChildNodes )
            {
                System.Diagnostics.Trace.WriteLine( String.Format( "Missing range type node in Data Item ({0}) in SID file.", _name ), "SID Parser" );
                // A limit that has attributes but no children is dropped, leaving the field null.
                return null;
            }

            foreach ( XmlNode attributeNode in rangeLimitNode.Attributes )
            {
                if ( attributeNode.Name.Equals( "Inclusive" ) )
                {
                    // Boolean.Parse ignores case ("True", "false") but throws on any other text,
                    // including "1".
                    inclusive = Boolean.Parse( attributeNode.Value );
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( String.Format( "Unexpected range attribute ({0}) in Data Item ({1}) in SID file.", attributeNode, _name ), "SID Parser" );
                }
            }

            // Only the first child decides the kind. For example, <Maximum
            // Inclusive="false"><Constant>10</Constant></Maximum> gives an exclusive constant
            // "10".
            if ( rangeLimitNode.ChildNodes[ 0 ].Name.Equals( "Constant" ) )
            {
                return new RangeLimitDescriptor( inclusive, new TextValue( rangeLimitNode.ChildNodes[ 0 ].InnerText ), null );
            }
            if ( rangeLimitNode.ChildNodes[ 0 ].Name.Equals( "ParameterValue" ) )
            {
                // A ParameterValue limit stores a parameter name instead of a constant, so the
                // limit comes from another parameter.
                return new RangeLimitDescriptor( inclusive, null, new ParameterName( rangeLimitNode.ChildNodes[ 0 ].InnerText ) );
            }

            System.Diagnostics.Trace.WriteLine( String.Format( "Unexpected range type node ({0}) in Data Item ({1}) in SID file.", rangeLimitNode.ChildNodes[ 0 ], _name ), "SID Parser" );
            return null;
        }

        private void ParseSecurity( XmlNode securityNode )
        {
            string operation = String.Empty;
            // A Security element without a Level attribute applies level 0.
            int level = 0;

            foreach ( XmlNode attributeNode in securityNode.Attributes )
            {
                if ( attributeNode.Name.Equals( "Operation" ) )
                {
                    operation = attributeNode.Value;
                }
                else if ( attributeNode.Name.Equals( "Level" ) )
                {
                    level = Int32.Parse( attributeNode.Value );
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( String.Format( "Unexpected security attribute ({0}) in Data Item ({1}) in SID file.", attributeNode, _name ), "SID Parser" );
                }
            }

            // Both branches keep the write level at or above the read level. For example, Read 3
            // and then Write 1 gives write 3, and Write 5 and then Read 2 leaves read 2 and write
            // 5.
            if ( operation.Equals( "Read" ) )
            {
                _readSecurityLevel = level;
                // Raising an earlier, lower write level, as in Write 1 and then Read 4, gives
                // write 4.
                _writeSecurityLevel = Math.Max( _readSecurityLevel, _writeSecurityLevel );
            }
            else if ( operation.Equals( "Write" ) )
            {
                _writeSecurityLevel = Math.Max( _readSecurityLevel, level );
            }
            else
            {
                // An unknown or missing Operation changes neither level.
                System.Diagnostics.Trace.WriteLine( String.Format( "Unsupported Security Operation ({0}) in Data Item ({1}) in SID file.", operation, _dataItemNode.Name ), "SID Parser" );
            }
        }

        private AccessType GetAccess( string access )
        {
            // Matching is case-sensitive against the enum member names. Unknown text is traced and
            // treated as None (ReadOnly).
            if ( access.Equals( AccessType.None.ToString() ) )
            {
                return AccessType.None;
            }
            else if ( access.Equals( AccessType.ReadOnly.ToString() ) )
            {
                return AccessType.ReadOnly;
            }
            else if ( access.Equals( AccessType.WriteOnly.ToString() ) )
            {
                return AccessType.WriteOnly;
            }
            else if ( access.Equals( AccessType.ReadWrite.ToString() ) )
            {
                return AccessType.ReadWrite;
            }
            else if ( access.Equals( AccessType.HiddenReadOnly.ToString() ) )
            {
                return AccessType.HiddenReadOnly;
            }
            else if ( access.Equals( AccessType.DetachedReadWrite.ToString() ) )
            {
                return AccessType.DetachedReadWrite;
            }
            // The other kinds the writer names (DeviceOnlyWrite, HiddenWrite, Invoke, ...) are
            // read back as they were written.
            AccessType written;
            if ( Enum.TryParse( access, out written ) )
            {
                return written;
            }

            System.Diagnostics.Trace.WriteLine( String.Format( "Unsupported Access type ({0}) in Data Item ({1}) in SID file.", access, _name ), "SID Parser" );
            // Unknown text falls back to None.
            return AccessType.None;
        }

        private readonly XmlNode _dataItemNode;
        private string _name;
        private string _userName;
        private AccessType _access;
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private string _units;
        /// <summary>
        /// Both security levels start at 0 and are changed only by ParseSecurity.
        /// </summary>
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        private UInt32 _nonVolatileGroupNumber;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;
        private readonly IDictionary _computedParamDescriptors;
        private readonly IDictionary _enumerationDescriptors;
        private readonly string _namePrefix;
        private ExpressionDescriptor _expressionDescriptor;
        private string _schemaVersion;
    }
}
