/*
 * Writes a gzip-compressed XML service interface definition from two inputs: a specification
 * document that supplies names, types, ranges, groups and policies, and a SID document that
 * supplies addresses, access and existing communication properties. Write opens the root element
 * and then emits fixed sections in order: header, protocols, settings policies, enumerations,
 * namespaced data items, arrays and lookup tables, groups, functions and event statuses. The
 * trie-driven sections turn each item's name parts into nested Namespace elements, and items that
 * carry a device address get communication properties whose handle is built from type, address and
 * access. All sections share one XmlTextWriter, and each helper must leave the element nesting
 * balanced for the next. Write must run before any helper that reads the SID document, since it is
 * the only place that document is stored. If any section throws, the partly written file is
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using EventStatusDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using LookupTableDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LookupTableDescriptor;
using IFunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.IFunctionDescriptor;

namespace Obtanix.ToolKit.SidBuilder.SidWriter
{
    /// <summary>
    /// Virtual and protected members are hooks that subclasses override to add or replace parts of
    /// the output, such as Servlink properties or array element names.
    /// </summary>
    class SidFileWriter : IDisposable
    {
        #region Construction

        /// <summary>
        /// The output file is created and its writer opened here, so a file exists on disk as soon
        /// as the object is built, even if Write is never called.
        /// </summary>
        public SidFileWriter( string sidFileName, SidSpecDocument sidSpecDocument, ServlinkHandleBuilder handleBuilder )
        {
            _sidSpecDocument = sidSpecDocument;
            _sidFileName = sidFileName;
            _handleBuilder = handleBuilder;

            // FileMode.Create replaces any existing file with this name.
            var baseStream = new FileStream( sidFileName, FileMode.Create, FileAccess.Write );
            var gzipStream = new System.IO.Compression.GZipStream( baseStream, System.IO.Compression.CompressionMode.Compress );
            var formattedStream = new Obtanix.Utility.FormattedStream( baseStream, gzipStream, Obtanix.Utility.FormattedStream.FormatTypes.GZip_Zip, 1 );
            // A null encoding makes XmlTextWriter write UTF-8 and leave the encoding attribute out
            // of the XML declaration.
            _fileWriter = new XmlTextWriter( formattedStream, null );
            _fileWriter.Formatting = Formatting.Indented;
        }
        #endregion

        /// <summary>
        /// Closes the XML writer, which also closes the streams beneath it; Write closes the same
        /// writer when it ends.
        /// </summary>
        public void Dispose()
        {
            _fileWriter.Close();
        }

        #region Methods

        /// <summary>
        /// Stores the SID document for the helpers, then writes every section. The section order
        /// fixes the element order in the file.
        /// </summary>
        public virtual void Write(ISidDocument sidDocument)
        {
            // Every helper that looks up addresses, access or event status entries reads this
            // field, so it must be set before any section is written.
            _sidDocument = sidDocument;

            // The order matters: enumerations come before the data items that name them, and the
            // security protocol section appears only when security is enabled for the
            // specification.
            try
            {
                WriteDocumentTypeDeclaration();

                WriteServlinkProperties();

                WriteNonVolatileProtocol();
                if( _sidSpecDocument.IsSecurityEnabled )
                    WriteSecurityProtocol();

                WriteSettingsPolicies();
                WriteEnumerationDescriptors();
                WriteDataItems();
                WriteLookupTables();
                WriteGroups();
                WriteFunctions();

                WriteEventStatusDescriptors();

                // Closes the root ServiceInterfaceDefinition element opened in
                // WriteDocumentTypeDeclaration.
                _fileWriter.WriteEndElement();
                _fileWriter.WriteEndDocument();
                _fileWriter.Close();
            }
            catch( Exception ex )
            {
                // On any failure the writer is closed first so the file handle is released, then
                // the incomplete file is deleted, and the same exception object is thrown again to
                // the caller.
                _fileWriter.Close();
                File.Delete( _sidFileName );

                throw ex;
            }
        }

        /// <summary>
        /// Writes the XML declaration and opens the root element without closing it; Write closes
        /// it after all other sections have been written.
        /// </summary>
        protected virtual void WriteDocumentTypeDeclaration()
        {
            _fileWriter.WriteStartDocument();
            _fileWriter.WriteStartElement( "ServiceInterfaceDefinition" );
            // The spec name and version are joined, for example Specification "SID" with version
            // "1.7" gives the attribute value "SID Version-1.7".
            String specString = _sidSpecDocument.Specification + " Version-" + _sidSpecDocument.SidSpecVersion;
            _fileWriter.WriteAttributeString( "Specification", specString );
            _fileWriter.WriteAttributeString( "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance" );
            _fileWriter.WriteAttributeString("Identifier", _sidDocument.Identifier.ToString());
            _fileWriter.WriteAttributeString( "ApplicationDescription", _sidSpecDocument.ApplicationDescription );
            _fileWriter.WriteAttributeString( "xsi:noNamespaceSchemaLocation", "Sid17.xsd" );
            // The attribute is written only when the flag is true, so when present its value is
            // always "true"; when false it is omitted.
            if (_sidSpecDocument.StrictSpecificationCompatibility)
            {
                _fileWriter.WriteAttributeString("StrictSpecificationCompatibility", XmlConvert.ToString(_sidSpecDocument.StrictSpecificationCompatibility));
            }
        }

        /// <summary>
        /// Empty in this class; subclasses override it to add Servlink properties directly after
        /// the root element's attributes.
        /// </summary>
        protected virtual void WriteServlinkProperties()
        {
        }

        void WriteNonVolatileProtocol()
        {
            _fileWriter.WriteStartElement( "NonVolatileProtocol" );
            _fileWriter.WriteAttributeString( "Type", _sidSpecDocument.NonVolatileProtocol.ToString() );
            _fileWriter.WriteEndElement();
        }

        void WriteSecurityProtocol()
        {
            _fileWriter.WriteStartElement( "SecurityProtocol" );
            _fileWriter.WriteAttributeString( "Type", "Servlink" );
            _sidSpecDocument.SecurityDescriptors.Write( _fileWriter );
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the three settings flags as XML booleans and, optionally, the load functions, all
        /// inside one SettingsPolicies element.
        /// </summary>
        void WriteSettingsPolicies()
        {
            _fileWriter.WriteStartElement( "SettingsPolicies" );
            _fileWriter.WriteAttributeString( "AllowGroupCombinations",
                                              XmlConvert.ToString( _sidSpecDocument.AllowSettingsGroupCombinations ) );
            _fileWriter.WriteAttributeString( "StrictConversion",
                                              XmlConvert.ToString( _sidSpecDocument.EnforceStrictSettingsConversion ) );
            _fileWriter.WriteAttributeString( "AllowPartial",
                                              XmlConvert.ToString( _sidSpecDocument.PartialSettingsCreationAllowed ) );

            // Both functions must be set for either to be written; if only one of them is set,
            // neither appears in the output.
            if( _sidSpecDocument.PreSettingsLoadFunction != null && _sidSpecDocument.PostSettingsLoadFunction != null )
            {
                _sidSpecDocument.PreSettingsLoadFunction.Write( _fileWriter, this, "PreLoadFunction" );
                _sidSpecDocument.PostSettingsLoadFunction.Write( _fileWriter, this, "PostLoadFunction" );
            }
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Collects the distinct enumerations used by the parameters and writes each one once.
        /// </summary>
        void WriteEnumerationDescriptors()
        {
            var enumDict = new HybridDictionary();

            foreach( SpecItemDescriptor descr in _sidSpecDocument.ParameterDescriptors.Values )
            {
                // The exact type is compared, so only descriptors whose type is exactly
                // EnumeratedIntegerDescriptor are picked up, not types derived from it.
                if( descr.DataTypeDescriptor.GetType() == typeof( EnumeratedIntegerDescriptor ) )
                {
                    var enumerationDescriptor = ( ( EnumeratedIntegerDescriptor ) descr.DataTypeDescriptor ).Enumeration;
                    // The HybridDictionary indexer returns null for a missing key, so the first
                    // enumeration seen with a given name wins and later ones with the same name
                    // are skipped.
                    if( enumDict[ enumerationDescriptor.Name ] == null )
                        enumDict.Add( enumerationDescriptor.Name, enumerationDescriptor );
                }
            }

            if( enumDict.Count == 0 )
                return;

            // HybridDictionary switches to a hashtable as it grows, so the written order of
            // enumerations need not match the order in which they were found.
            foreach( EnumerationDescriptor enumDescriptor in enumDict.Values )
            {
                WriteEnumerationDescriptor( enumDescriptor );
            }
        }

        protected virtual void WriteEnumerationDescriptor( EnumerationDescriptor enumerationDescriptor )
        {
            enumerationDescriptor.WriteSid( _fileWriter );
        }

        /// <summary>
        /// Writes every parameter, placing each DataItem inside Namespace elements that follow the
        /// parts of its name.
        /// </summary>
        void WriteDataItems()
        {
            // The trie is keyed on the name's parts, so items sharing leading parts share the same
            // Namespace elements.
            Trie<SpecItemDescriptor> trie = new Trie<SpecItemDescriptor>();
            foreach( SpecItemDescriptor descriptor in _sidSpecDocument.AllParameterDescriptors.Values )
            {
                // Passing expanded name as key prevents unnoticed name clashes
                trie.Add( descriptor.Name.AsArray, descriptor );
            }

            // The three callbacks run on entering a trie level, on reaching an item and on leaving
            // a level. Each opened Namespace is closed when its level is left, so the nesting
            // stays balanced. For example, name parts Motor and Speed produce a Namespace named
            // Motor that holds a DataItem named Speed. Items are written with their last sub-name
            // only, since the enclosing namespaces already give the rest of the path.
            trie.TraversePreOrder(
                delegate( string subKey )
                    {
                        _fileWriter.WriteStartElement( "Namespace" );
                        _fileWriter.WriteAttributeString( "Name", subKey );
                    },
                delegate( string subKey, SpecItemDescriptor descr )
                    {
                        WriteDataItem( "DataItem", descr, false );
                    },
                delegate( string subKey )
                    {
                        _fileWriter.WriteEndElement();
                    } );
        }

        /// <summary>
        /// Writes one complete data item element, child elements in a fixed order: type,
        /// communication properties, units, initial value and range, security, description,
        /// non-volatile group and expression. The element opened by WriteStartOfDataItem is closed
        /// at the end. It is public, so code outside this class can write items through it, with
        /// writeFullName choosing the escaped full name over the last sub-name.
        /// </summary>
        public void WriteDataItem( string nodeName, SpecItemDescriptor descriptor, bool writeFullName )
        {
            WriteStartOfDataItem( nodeName, descriptor, writeFullName );

            WriteType( descriptor.DataTypeDescriptor );
            WriteCommunicationProperties(descriptor, descriptor.Access);

            if( !string.IsNullOrEmpty( descriptor.Units ) )
                _fileWriter.WriteElementString( "Units", descriptor.Units );

            // Items with no access and computed parameters get no initial value or range.
            if (descriptor.Access != AccessType.None && !(descriptor is ComputedParameterDescriptor))
            {
                if (descriptor.InitialValue != null)
                    _fileWriter.WriteElementString("InitialValue", descriptor.InitialValue.AsString());

                // The data type decides whether the given limits actually constrain the value;
                // when they do, both limits are passed on, and WriteRange skips any limit that is
                // empty.
                if( descriptor.DataTypeDescriptor.IsRangeConstrained( descriptor.Minimum, descriptor.Maximum ) )
                {
                    WriteRange( descriptor.Minimum, "Minimum" );
                    WriteRange( descriptor.Maximum, "Maximum" );
                }
            }

            // A security level of 0 writes no Security element, so only nonzero read and write
            // levels appear.
            if( _sidSpecDocument.IsSecurityEnabled )
            {
                if( descriptor.ReadSecurityLevel != 0 )
                {
                    _fileWriter.WriteStartElement( "Security" );
                    _fileWriter.WriteAttributeString( "Operation", "Read" );
                    _fileWriter.WriteAttributeString( "Level", XmlConvert.ToString( descriptor.ReadSecurityLevel ) );
                    _fileWriter.WriteEndElement();
                }

                if( descriptor.WriteSecurityLevel != 0 )
                {
                    _fileWriter.WriteStartElement( "Security" );
                    _fileWriter.WriteAttributeString( "Operation", "Write" );
                    _fileWriter.WriteAttributeString( "Level", XmlConvert.ToString( descriptor.WriteSecurityLevel ) );
                    _fileWriter.WriteEndElement();
                }
            }

            if ( !string.IsNullOrEmpty( descriptor.Description ) )
                _fileWriter.WriteElementString( "Description", descriptor.Description );

            // Only settings get a non-volatile group, and computed parameters are excluded even
            // when marked as settings.
            if( descriptor.IsSetting && !( descriptor is ComputedParameterDescriptor ) )
                _fileWriter.WriteElementString( "NonVolatileGroupId", XmlConvert.ToString( descriptor.NonVolatileGroupId ) );

            if( descriptor is ComputedParameterDescriptor )
            {
                ExpressionDescriptor exprDescriptor = ( ( ComputedParameterDescriptor ) descriptor ).ExpressionDescriptor;

                // The expression is the source parameter's escaped name, the multiplier and the
                // offset, separated by spaces. For example, source "A.B", multiplier 2 and offset
                // 0.5 give "A.B 2 0.5". Trim removes the leading space when the name is empty.
                string expr = exprDescriptor.ParameterName.EscapedName + " " +
                              XmlConvert.ToString( exprDescriptor.Multiplier ) + " " +
                              XmlConvert.ToString( exprDescriptor.Offset );
                _fileWriter.WriteElementString( "Expression", expr.Trim() );
            }

            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one range limit element. A limit with a constant writes that constant; otherwise
        /// it writes the name of the parameter that supplies the limit.
        /// </summary>
        private void WriteRange( Obtanix.Sid.Descriptors.RangeLimitDescriptor range, string rangeName )
        {
            // Nothing is written for a missing limit, or for one with neither a constant nor a
            // usable parameter name, so callers may pass either limit without checking.
            if( range == null ||
                ( range.ConstantValue == null &&
                  ( range.ParameterName == null || String.IsNullOrEmpty( range.ParameterName.EscapedName ) ) ) )
                return;

            _fileWriter.WriteStartElement( rangeName );
            _fileWriter.WriteAttributeString( "Inclusive", XmlConvert.ToString( range.Inclusive ) );
            // When both a constant and a parameter name are set, the constant takes precedence.
            if( range.ConstantValue != null )
                _fileWriter.WriteElementString( "Constant", range.ConstantValue.AsString() );
            else
                _fileWriter.WriteElementString( "ParameterValue", range.ParameterName.EscapedName );
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes each multi-parameter array as a DataItem whose MultiParamArray element lists its
        /// elements. It is only called from WriteLookupTables, so arrays are written just before
        /// the lookup tables.
        /// </summary>
        private void WriteArrays()
        {
            foreach( MultiParamArrayParameterDescriptor descriptor in _sidSpecDocument.ArrayDescriptors.Values )
            {
                WriteStartOfDataItem( "DataItem", descriptor, false );

                _fileWriter.WriteStartElement( "MultiParamArray" );
                WriteMultiParamElements( descriptor );
                _fileWriter.WriteEndElement();

                WriteCommunicationProperties( descriptor, descriptor.Access );

                if( !string.IsNullOrEmpty( descriptor.Units ) )
                    _fileWriter.WriteElementString( "Units", descriptor.Units );

                if (descriptor.InitialValue != null)
                    _fileWriter.WriteElementString("InitialValue", descriptor.InitialValue.AsString());

                // Don't bother writing Min & Max values if they are same as the defaults for the type
                if (descriptor.Access != AccessType.None)
                {
                    // Both limits are written when either one differs from its type default, or
                    // when either refers to a parameter instead of holding a constant. WriteRange
                    // still skips a null limit. For example, a minimum equal to the default
                    // together with a maximum of 50 writes both limits.
                    if( ( descriptor.Minimum != null && ( descriptor.Minimum.ConstantValue == null || descriptor.Minimum.ConstantValue.AsDouble() != descriptor.DataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble() ) ) ||
                        ( descriptor.Maximum != null && ( descriptor.Maximum.ConstantValue == null || descriptor.Maximum.ConstantValue.AsDouble() != descriptor.DataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble() ) ) )
                    {
                        WriteRange( descriptor.Minimum, "Minimum" );
                        WriteRange( descriptor.Maximum, "Maximum" );
                    }
                }

                if( _sidSpecDocument.IsSecurityEnabled )
                {
                    if( descriptor.ReadSecurityLevel != 0 )
                    {
                        _fileWriter.WriteStartElement( "Security" );
                        _fileWriter.WriteAttributeString( "Operation", "Read" );
                        _fileWriter.WriteAttributeString( "Level", XmlConvert.ToString( descriptor.ReadSecurityLevel ) );
                        _fileWriter.WriteEndElement();
                    }

                    if( descriptor.WriteSecurityLevel != 0 )
                    {
                        _fileWriter.WriteStartElement( "Security" );
                        _fileWriter.WriteAttributeString( "Operation", "Write" );
                        _fileWriter.WriteAttributeString( "Level", XmlConvert.ToString( descriptor.WriteSecurityLevel ) );
                        _fileWriter.WriteEndElement();
                    }
                }

                // Unlike computed parameters, the array expression holds only the multiplier and
                // offset, and it is written only when HasAnEffect reports that it changes the
                // value.
                if( descriptor.ExpressionDescriptor.HasAnEffect )
                    _fileWriter.WriteElementString( "Expression", XmlConvert.ToString( descriptor.ExpressionDescriptor.Multiplier ) + " " + XmlConvert.ToString( descriptor.ExpressionDescriptor.Offset ) );

                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one MultiParamArrayElement per element descriptor, in the order the array type
        /// lists them.
        /// </summary>
        private void WriteMultiParamElements( MultiParamArrayParameterDescriptor descriptor )
        {
            // The array's data type must be a MultiParameterArrayDescriptor, or this cast throws.
            foreach( MultiParamArrayElementDescriptor element in ( ( MultiParameterArrayDescriptor ) descriptor.DataTypeDescriptor ).ElementDescriptors )
            {
                _fileWriter.WriteStartElement( "MultiParamArrayElement" );
                WriteMultiParamElementName( element );
                WriteCommunicationProperties( element, descriptor.Access );
                WriteType( element.DataType );

                // Element group ids follow the array's access, not a settings flag: they are
                // written only when the array has some access.
                if( descriptor.Access != AccessType.None )
                    _fileWriter.WriteElementString( "NonVolatileGroupId", XmlConvert.ToString( element.NonVolatileGroupId ) );
                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Empty in this class, so elements carry no name unless a subclass writes one here.
        /// </summary>
        protected virtual void WriteMultiParamElementName( MultiParamArrayElementDescriptor elementDesc )
        {
        }

        /// <summary>
        /// Writes the arrays first and then one LookupTable element per lookup table descriptor.
        /// </summary>
        void WriteLookupTables()
        {
            // needed for arrays which are input
            WriteArrays();

            foreach( LookupTableDescriptor descr in _sidSpecDocument.LookupTableDescriptors.Values )
            {
                _fileWriter.WriteStartElement( "LookupTable" );
                _fileWriter.WriteAttributeString( "OutputArray", descr.OutputArrayDescriptor.Name.EscapedName );
                // Index arrays and input parameter names are paired by position, so both lists
                // need at least IndexCount entries.
                for( int i = 0; i < descr.IndexCount; ++i )
                {
                    _fileWriter.WriteStartElement( "Index" );
                    _fileWriter.WriteAttributeString( "Name", descr.IndexArrayDescriptors[ i ].Name.EscapedName );
                    _fileWriter.WriteAttributeString( "Input", descr.InputParameterNames[ i ].EscapedName );
                    _fileWriter.WriteEndElement();
                }
                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes each group with its member parameters, looking every member up by name in the
        /// full parameter set.
        /// </summary>
        protected virtual void WriteGroups()
        {
            foreach( GroupDescriptor group in _sidSpecDocument.GroupDescriptors.Values )
            {
                _fileWriter.WriteStartElement( "Group" );
                _fileWriter.WriteAttributeString( "Name", group.Name );
                _fileWriter.WriteAttributeString( "Type", group.Type.ToString() );

                foreach( ParameterName name in group.ParameterNames )
                {
                    SpecItemDescriptor parameter = (SpecItemDescriptor) _sidSpecDocument.AllParameterDescriptors[name];

                    // A computed member is listed through its source parameter and then, at the
                    // end of this loop body, under its own name as well.
                    if( parameter is ComputedParameterDescriptor )
                    {
                        _fileWriter.WriteElementString( "Parameter", ( ( ComputedParameterDescriptor ) parameter ).ExpressionDescriptor.ParameterName.EscapedName );
                    }
                    else if( parameter.DataTypeDescriptor is BitFieldsDescriptor )
                    {
                        // A bit-field member is listed once per field, as the parameter name, a
                        // hyphen and the field name, ahead of its own entry. For example, "Status"
                        // with fields Run and Fault gives "Status-Run", "Status-Fault" and
                        // "Status".
                        foreach( var bitName in ( (BitFieldsDescriptor) parameter.DataTypeDescriptor ).BitFieldNames )
                            _fileWriter.WriteElementString( "Parameter", parameter.Name.EscapedName + "-" + bitName );
                    }

                    // Every member's own escaped name is written, whatever its kind.
                    _fileWriter.WriteElementString( "Parameter", parameter.Name.EscapedName );
                }

                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Each function descriptor writes its own element and is given both the XML writer and
        /// this object.
        /// </summary>
        private void WriteFunctions()
        {
            foreach( IFunctionDescriptor descriptor in _sidSpecDocument.FunctionDescriptors.Values )
            {
                descriptor.Write( _fileWriter, this );
            }
        }

        /// <summary>
        /// Opens the item element and writes its Name and Access attributes, leaving the element
        /// open for the caller to add children and close.
        /// </summary>
        private void WriteStartOfDataItem( string nodeName, SpecItemDescriptor descriptor, bool writeFullName )
        {
            _fileWriter.WriteStartElement( nodeName );

            string name = null;
            // The full escaped name is used when the item is written outside any Namespace
            // element; inside namespaces only the last sub-name is needed.
            if( writeFullName )
                name = descriptor.Name.EscapedName;
            else
                name = descriptor.Name.LastSubName;

            _fileWriter.WriteAttributeString( "Name", name );

            // Access is omitted when it is None, so readers must treat a missing Access attribute
            // as no access.
            if ( descriptor.Access != AccessType.None )
                _fileWriter.WriteAttributeString( "Access", descriptor.Access.ToString() );
        }

        /// <summary>
        /// Write the communication params for the given descriptor and key addresses into memory map.
        /// </summary>
        /// <param name="descriptor">The SID parameter descriptor</param>
        /// <param name="access">Access type e.g. read only, write only ( whiach affects the sevlink handle ).</param>
        protected virtual void WriteCommunicationProperties(IParameterDescriptor descriptor, AccessType access)
        {
            CommunicationProperties properties;

            // This check must stay before the SpecItemDescriptor branch, because array descriptors
            // are also passed where a SpecItemDescriptor is expected and would otherwise fall into
            // the address lookup.
            if (descriptor is ComputedParameterDescriptor || descriptor is MultiParamArrayParameterDescriptor)
            {
                properties = new CommunicationProperties( 0, null, null );  // No Servlink handle or anything for computed parameters
            }
            else if (descriptor is SpecItemDescriptor || descriptor is MultiParamArrayElementDescriptor)
            {
                // The SID document is looked up by the same name as the specification item; a
                // missing entry is reported as an exception, which makes Write delete the file.
                ParameterDescriptor sidDesc = (ParameterDescriptor) _sidDocument.ParameterDescriptors[descriptor.Name];
                if (sidDesc == null)
                {
                    throw new ArgumentException( string.Format( "Descriptor {0} not found while writing communication properties", descriptor.Name.DisplayName ) );
                }

                // Plain items take their type from DataTypeDescriptor and array elements from
                // DataType; this type is used only if a new handle has to be built.
                IDataTypeDescriptor descType = descriptor is SpecItemDescriptor ? ( ( SpecItemDescriptor ) descriptor ).DataTypeDescriptor :
                                                                                 ( ( MultiParamArrayElementDescriptor ) descriptor ).DataType;
                // Communication properties already set on the SID descriptor take precedence. A
                // handle is built from type, address and access only when none were set: the
                // device's access (the SID descriptor's, e.g. VariableReadWrite, which gives the
                // write bit) unless the item is read only.
                properties = sidDesc.CommunicationProperties ??
                             new CommunicationProperties(_handleBuilder.CreateHandle( descType,
                                                                                      sidDesc.Address,
                                                                                      AccessTypeFunctions.IsReadOnly( access ) ? access : sidDesc.Access ),
                                                         null, null);
            }
            else
            {
                // Any other descriptor type is rejected here instead of being written without
                // communication properties.
                throw new ArgumentException( string.Format( "Descriptor of type {0} is not supported.", descriptor.GetType() ) );
            }

            // All three branches end here, so every item this method handles gets a communication
            // properties element.
            properties.Write( _fileWriter );
        }

        /// <summary>
        /// Writes one type element named after the data type's kind, with its size and sign
        /// attributes. Each branch opens its own element and the shared WriteEndElement at the end
        /// closes it.
        /// </summary>
        private void WriteType( object dataTypeDescriptor )
        {
            if( dataTypeDescriptor is BooleanDescriptor )
            {
                _fileWriter.WriteStartElement( "Boolean" );
                BooleanDescriptor descriptor = ( BooleanDescriptor ) dataTypeDescriptor;
                _fileWriter.WriteAttributeString( "Size", XmlConvert.ToString( descriptor.Size ) );
            }
            else if( dataTypeDescriptor is BitFieldsDescriptor )
            {
                _fileWriter.WriteStartElement( "BitFields" );
                BitFieldsDescriptor descriptor = ( BitFieldsDescriptor ) dataTypeDescriptor;
                _fileWriter.WriteAttributeString( "Size", XmlConvert.ToString( descriptor.Size ) );
                _fileWriter.WriteAttributeString( "IsSigned", XmlConvert.ToString( descriptor.IsSigned ) );
                WriteFields( descriptor.BitFieldNames );
            }
            else if( dataTypeDescriptor is EnumeratedIntegerDescriptor )
            {
                // Kept ahead of the plain Integer branch. Both write an Integer element, but this
                // one adds an Enumeration attribute naming the enumeration written earlier.
                _fileWriter.WriteStartElement( "Integer" );
                EnumeratedIntegerDescriptor descriptor = ( EnumeratedIntegerDescriptor ) dataTypeDescriptor;
                _fileWriter.WriteAttributeString( "Enumeration", descriptor.Enumeration.Name.EscapedName );
                _fileWriter.WriteAttributeString( "Size", XmlConvert.ToString( descriptor.Size ) );
                _fileWriter.WriteAttributeString( "IsSigned", XmlConvert.ToString( descriptor.IsSigned ) );
            }
            else if( dataTypeDescriptor is BitVectorDescriptor )
            {
                BitVectorDescriptor descriptor = ( BitVectorDescriptor ) dataTypeDescriptor;

                _fileWriter.WriteStartElement( "BitVector" );
                _fileWriter.WriteAttributeString( "Size", descriptor.Size.ToString() );
                // The position is the index in BitNames, counting null slots, so gaps keep their
                // numbering. For example, names A, null and C give A at position 0 and C at
                // position 2.
                int index = 0;
                foreach( ParameterName bitName in descriptor.BitNames )
                {
                    if( bitName != null )
                    {
                        _fileWriter.WriteStartElement( "Bit" );
                        _fileWriter.WriteAttributeString( "Name", bitName.DisplayName );
                        _fileWriter.WriteAttributeString( "Position", index.ToString() );
                        _fileWriter.WriteEndElement();
                    }
                    ++index;
                }
            }
            else if( dataTypeDescriptor is IntegerDescriptor )
            {
                _fileWriter.WriteStartElement( "Integer" );
                _fileWriter.WriteAttributeString( "Size", XmlConvert.ToString( ( ( IntegerDescriptor ) dataTypeDescriptor ).Size ) );
                _fileWriter.WriteAttributeString( "IsSigned", XmlConvert.ToString( ( ( IntegerDescriptor ) dataTypeDescriptor ).IsSigned ) );
                // The MaximumPercentageChange attribute is written only when the value differs
                // from 10, so a value of 10 leaves it out; the FixedReal and Float branches follow
                // the same rule.
                if (((IntegerDescriptor)dataTypeDescriptor).MaximumPercentageChange != 10)
                    _fileWriter.WriteAttributeString("MaximumPercentageChange", XmlConvert.ToString(((IntegerDescriptor)dataTypeDescriptor).MaximumPercentageChange));
            }
            else if( dataTypeDescriptor is FixedRealDescriptor )
            {
                _fileWriter.WriteStartElement( "FixedReal" );
                _fileWriter.WriteAttributeString( "Whole", XmlConvert.ToString( ( ( FixedRealDescriptor ) dataTypeDescriptor ).WholeSize ) );
                _fileWriter.WriteAttributeString( "Fraction", XmlConvert.ToString( ( ( FixedRealDescriptor ) dataTypeDescriptor ).FractionSize ) );
                if (((FixedRealDescriptor)dataTypeDescriptor).MaximumPercentageChange != 10)
                    _fileWriter.WriteAttributeString("MaximumPercentageChange", XmlConvert.ToString(((FixedRealDescriptor)dataTypeDescriptor).MaximumPercentageChange));
            }
            else if( dataTypeDescriptor is FloatDescriptor )
            {
                _fileWriter.WriteStartElement( "Float" );
                _fileWriter.WriteAttributeString( "Precision", ( ( FloatDescriptor ) dataTypeDescriptor ).Precision.ToString() );
                if (((FloatDescriptor)dataTypeDescriptor).MaximumPercentageChange != 10)
                    _fileWriter.WriteAttributeString("MaximumPercentageChange", XmlConvert.ToString(((FloatDescriptor)dataTypeDescriptor).MaximumPercentageChange));
            }
            else if( dataTypeDescriptor is StringDescriptor )
            {
                _fileWriter.WriteStartElement( "String" );
                _fileWriter.WriteAttributeString( "MaximumSize", XmlConvert.ToString( ( ( StringDescriptor ) dataTypeDescriptor ).MaxSize ) );
                _fileWriter.WriteAttributeString( "Encoding", ( ( StringDescriptor ) dataTypeDescriptor ).EncodingAsSidString() );
            }
            else
                Trace.WriteLine( "The dataType: " + dataTypeDescriptor.ToString() + " is not supported.", "SidFileWriter" );

            // For an unsupported type only a trace line is written and no type element is opened
            // before this call.
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one Field element per named bit field, positioned by its index in the array.
        /// </summary>
        private void WriteFields( string[] fields )
        {
            for( int i = 0; i < fields.Length; i++ )
            {
                // Null or empty entries are skipped but still use up their index, so the positions
                // of later fields do not shift.
                if( !string.IsNullOrEmpty( fields[ i ] ) )
                {
                    _fileWriter.WriteStartElement( "Field" );
                    _fileWriter.WriteAttributeString( "Name", fields[ i ] );
                    _fileWriter.WriteAttributeString( "Position", XmlConvert.ToString( i ) );
                    _fileWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes the event status descriptors in the same trie pattern as data items, nesting each
        /// EventStatus inside Namespace elements that follow its name parts.
        /// </summary>
        void WriteEventStatusDescriptors()
        {
            Trie<EventStatusDescriptor> trie = new Trie<EventStatusDescriptor>();
            foreach( EventStatusDescriptor descriptor in _sidSpecDocument.EventStatusDescriptors.Values )
            {
                // Passing expanded as array as key prevents unnoticed name clashes
                trie.Add( descriptor.Name.AsArray, descriptor );
            }

            // The enter and leave callbacks open and close a Namespace for each level, which keeps
            // the XML balanced; each entry is written with its last sub-name.
            trie.TraversePreOrder(
                delegate( string subKey )
                {
                    _fileWriter.WriteStartElement( "Namespace" );
                    _fileWriter.WriteAttributeString( "Name", subKey );
                },
                delegate( string subKey, EventStatusDescriptor descr )
                {
                    WriteEventStatus( descr );
                },
                delegate( string subKey )
                {
                    _fileWriter.WriteEndElement();
                } );
        }

        /// <summary>
        /// Writes one EventStatus with its command names, up to four communication property
        /// references, security levels, attributes and events, in that order.
        /// </summary>
        private void WriteEventStatus( EventStatusDescriptor eventStatusDescriptor )
        {
            _fileWriter.WriteStartElement( "EventStatus" );
            _fileWriter.WriteAttributeString( "Name", eventStatusDescriptor.Name.LastSubName );

            if( !String.IsNullOrEmpty( eventStatusDescriptor.CommandName ) )
                _fileWriter.WriteAttributeString( "CommandName", eventStatusDescriptor.CommandName );

            if( !String.IsNullOrEmpty( eventStatusDescriptor.CommandAllName ) )
                _fileWriter.WriteAttributeString( "CommandAllName", eventStatusDescriptor.CommandAllName );

            // The events array reference is always written. The command, state and selector
            // references are skipped when their parameter name is missing or empty.
            WriteEventStatusEventsArrayReference( eventStatusDescriptor );
            WriteEventStatusCommandParameterReference( eventStatusDescriptor.InvokeCommuncationParameterName );
            WriteEventStatusParameterReference( "StateCommunicationProperties", eventStatusDescriptor.StateCommunicationParameterName );
            WriteEventStatusParameterReference( "SelectorCommunicationProperties", eventStatusDescriptor.SelectorCommuncationParameterName );
            
            // Write Security level for reading the Event Status
            if (eventStatusDescriptor.ReadSecurityLevel > 0)
            {
                // Unlike data items, event status security is written only when security is
                // enabled for the specification in so far as these levels are positive; no check
                // of IsSecurityEnabled is made here.
                _fileWriter.WriteStartElement( "Security" );
                _fileWriter.WriteAttributeString( "Operation", "Read");
                _fileWriter.WriteAttributeString( "Level", eventStatusDescriptor.ReadSecurityLevel.ToString());
                _fileWriter.WriteEndElement();
            }

            // Write Security level for writing the Event Status Command
            if (eventStatusDescriptor.WriteSecurityLevel > 0)
            {
                _fileWriter.WriteStartElement( "Security" );
                _fileWriter.WriteAttributeString( "Operation", "Write");
                _fileWriter.WriteAttributeString( "Level", eventStatusDescriptor.WriteSecurityLevel.ToString());
                _fileWriter.WriteEndElement();
            }

            // The attribute definitions are written before the events, and each event's Constant
            // values follow the order of the constant attributes.
            WriteAttributes( eventStatusDescriptor.Attributes );
            WriteEvents( eventStatusDescriptor.Events, eventStatusDescriptor.GetConstantAttributes );

            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Builds the events array handle from the address that the SID document gives for this
        /// event status, with no data type and no access.
        /// </summary>
        protected virtual void WriteEventStatusEventsArrayReference( EventStatusDescriptor eventStatusDescriptor )
        {
            Obtanix.Sid.Descriptors.EventStatusDescriptor sidDescriptor =
                (Obtanix.Sid.Descriptors.EventStatusDescriptor)_sidDocument.EventStatusDescriptors[eventStatusDescriptor.Name];
            // The SID document must be an ObjectSidDocument here, or this cast throws.
            uint eventStatusEventAddr = ((ObjectSidDocument)_sidDocument).EventStatusAddress( sidDescriptor );
            CommunicationProperties commProps = new CommunicationProperties( _handleBuilder.CreateHandle( null, eventStatusEventAddr, AccessType.None ), null, null );
            commProps.Write( "CommunicationProperties", _fileWriter );
        }

        /// <summary>
        /// Writes a read-only handle for the named parameter under the given element name, using
        /// that parameter's own type and address from the SID document.
        /// </summary>
        protected virtual void WriteEventStatusParameterReference( string parameterRole, ParameterName parametername )
        {
            if( parametername == null || String.IsNullOrEmpty( parametername.EscapedName ) )
                return;

            ParameterDescriptor sidDescriptor = (ParameterDescriptor) _sidDocument.ParameterDescriptors[ parametername ];
            // The handle is always built as read-only here, whatever access the parameter has
            // elsewhere.
            CommunicationProperties commProps = new CommunicationProperties(_handleBuilder.CreateHandle(sidDescriptor.DataTypeDescriptor, sidDescriptor.Address, AccessType.ReadOnly), null, null);
            commProps.Write( parameterRole, _fileWriter );
        }

        /// <summary>
        /// Writes the command reference at the command parameter's address, built as a read-only
        /// handle.
        /// </summary>
        protected virtual void WriteEventStatusCommandParameterReference( ParameterName parametername )
        {
            if( parametername == null || String.IsNullOrEmpty( parametername.EscapedName ) )
                return;

            ParameterDescriptor sidDescriptor = (ParameterDescriptor) _sidDocument.ParameterDescriptors[ parametername ];
            // A BooleanDescriptor of size 8 is used in place of the parameter's own data type when
            // building the handle.
            IDataTypeDescriptor dataType = new BooleanDescriptor( 8 );
            CommunicationProperties commProps = new CommunicationProperties( _handleBuilder.CreateHandle( dataType, sidDescriptor.Address, AccessType.ReadOnly ), null, null );
            commProps.Write( "CommandCommunicationProperties", _fileWriter );
        }

        /// <summary>
        /// Writes each attribute's name, constant flag, type and optional description; the type is
        /// written through the same WriteType used for data items.
        /// </summary>
        private void WriteAttributes( IList<EventAttributeDescriptor> attributes )
        {
            foreach( var eventAttribute in attributes )
            {
                _fileWriter.WriteStartElement( "Attribute" );
                _fileWriter.WriteAttributeString( "Name", eventAttribute.Name );
                _fileWriter.WriteAttributeString( "IsConst", XmlConvert.ToString( eventAttribute.IsConstant ) );
                WriteType( eventAttribute.DataTypeDescriptor );
                if( !string.IsNullOrEmpty( eventAttribute.Description ) )
                    _fileWriter.WriteElementString( "Description", eventAttribute.Description );
                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes each event with its identifier, one Constant per constant attribute and an
        /// optional description.
        /// </summary>
        private void WriteEvents( IList<EventDescriptor> events, IList<EventConstantAttributeDescriptor> constDescriptorList )
        {
            foreach( EventDescriptor evtDesctiptor in events )
            {
                _fileWriter.WriteStartElement( "Event" );
                _fileWriter.WriteAttributeString( "Identifier", evtDesctiptor.Identifier.ToString() );

                // Each event's Constants must hold an entry for every constant attribute
                // descriptor, because it is indexed by each one; the values are trimmed before
                // writing.
                foreach( EventConstantAttributeDescriptor constDescriptor in constDescriptorList )
                    _fileWriter.WriteElementString( "Constant", evtDesctiptor.Constants[constDescriptor].Trim() );

                if( !String.IsNullOrEmpty( evtDesctiptor.Description ) )
                    _fileWriter.WriteElementString( "Description", evtDesctiptor.Description );

                _fileWriter.WriteEndElement();
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// Protected so subclasses can write their own elements into the same output in the hook
        /// methods.
        /// </summary>
        protected readonly XmlTextWriter _fileWriter;
        /// <summary>
        /// The specification being written; set once in the constructor.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Set only by Write; helpers that look up addresses, access or event statuses depend on it
        /// being set.
        /// </summary>
        private ISidDocument _sidDocument;
        private string _sidFileName;
        /// <summary>
        /// Builds the Servlink handles from a data type, an address and an access type for every
        /// communication properties element.
        /// </summary>
        private ServlinkHandleBuilder _handleBuilder;
        #endregion
    }
}
