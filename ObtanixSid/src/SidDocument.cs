/*
 * Loads a SID file, a plain or gzip-compressed XML service interface definition, and exposes its
 * header attributes and descriptor tables. Each constructor only opens an XML reader on the
 * content. The header is read on first access to an attribute property; the first descriptor
 * property then walks the root element's children once, filling shared tables. Parse failures are
 * rethrown as FormatException. After the header is read the reader is closed, and all later
 * parsing works on the root node already held in memory.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Text.RegularExpressions;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using System.IO.Compression;
using System.Diagnostics;

namespace Obtanix.Sid
{
    public class SidDocument : ISidDocument, IDisposable
    {
        /// <summary>
        /// Header schema numbers that are accepted, 2 through 21. IsSupportedSchema rejects any
        /// schema file name whose number is not in this array.
        /// </summary>
        public static readonly int[] SupportedSidVersions = { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 };

        /// <summary>
        /// Key used to find the save function in the function table. The non-volatile group
        /// protocols require a function with this name.
        /// </summary>
        public const string NonVolatileSaveProtocolFunctionName = "SaveValues";
        /// <summary>
        /// Key used to find the prepare function. Only the NonVolatileGroup protocol requires it.
        /// </summary>
        public const string NonVolatilePrepareProtocolFunctionName = "PrepareValues";
        /// <summary>
        /// Folder of the file given to the path constructor; it stays empty when the document is
        /// built from a stream. SecurityDescriptor receives it.
        /// </summary>
        string _sidDirectory = String.Empty;
        /// <summary>
        /// Matches names such as "Sid12.xsd" exactly and in the same letter case, capturing the
        /// digits as "ver".
        /// </summary>
        private const string SidSchemaPattern = @"^Sid(?<ver>\d+)\.xsd$";
        /// <summary>
        /// Starts true and changes only when a SettingsPolicies element sets
        /// AllowGroupCombinations.
        /// </summary>
        private bool _allowSettingsGroupCombinations = true;

        /// <summary>
        /// Descriptor tables are keyed by descriptor name. ParseContent creates them and hands them
        /// to the element parsers, which fill them. They stay null until ParseDescriptors has run.
        /// </summary>
        private Hashtable _lookupTableDescriptors;
        private Hashtable _arrayDescriptors;
        private Hashtable _parameterDescriptors;
        private Hashtable _constantDescriptors;
        private Hashtable _enumerationDescriptors;
        private Dictionary<string, StructureDescriptor> _structureDescriptors;
        private Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        private Hashtable _groupDescriptors;
        private Hashtable _functionDescriptors;
        /// <summary>
        /// The event, bit vector and logic manager tables are HybridDictionary instances, not
        /// Hashtables.
        /// </summary>
        private IDictionary _eventStatusDescriptors;
        private IDictionary _bitVectorEventDescriptors;
        private IDictionary _logicMgrDescriptors;
        private SidAttributesDescriptor _sidAttributes;
        XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration = new XcpApplicationProtocolConfiguration();
        private NonVolatileProtocolType _nonVolatileProtocol;
        private SecurityDescriptor _securityDescriptor;
        private List<CommandSecurityLevelDescriptor> _commandSecurityLevelDescriptors;
        private bool _enforceStrictSettingsConversion;
        private bool _allowPartialSettingsCreation = false;
        private FunctionDescriptor _preSettingsLoadFunction;
        private FunctionDescriptor _postSettingsLoadFunction;
        /// <summary>
        /// Root element of the file, read whole into memory by ParseSidAttributes. ParseContent
        /// walks its children after the reader has been closed.
        /// </summary>
        private XmlNode _serviceIntDefNode;
        private XmlTextReader _xmlReader;
        /// <summary>
        /// Set at the start of ParseDescriptors, so the content is parsed at most once, even if
        /// that parse throws.
        /// </summary>
        private bool _contentHasBeenParsed;


        /// <summary>
        /// The stream must be seekable when it is not gzip data, because GetSidStream rewinds it.
        /// Directory-relative data for security parsing is not available from this constructor.
        /// </summary>
        public SidDocument(Stream inStream)
        {
            InitializeXMLReader(inStream);
        }

        /// <summary>
        /// Opens the file read-only. If anything in the try block throws, the file stream is closed
        /// before the exception is passed on.
        /// </summary>
        public SidDocument(string sidFilePath)
        {
            _sidDirectory = Path.GetDirectoryName(sidFilePath);
            Stream fileStream = null;
            try
            {
                fileStream = new FileStream(sidFilePath, FileMode.Open, FileAccess.Read);
                InitializeXMLReader(fileStream);
            }
            catch (Exception e)
            {
                if (fileStream != null) fileStream.Close();
                throw e;
            }
        }

        /// <summary>
        /// Closes the reader, which also closes the stream it reads from.
        /// </summary>
        public void Dispose()
        {
            _xmlReader.Close();
        }

        /// <summary>
        /// Builds the XML reader over the possibly decompressed stream. Whitespace nodes are
        /// dropped, so ReadNode in ParseSidAttributes sees the declaration and root as consecutive
        /// nodes. With the resolver set to null, no external resources are fetched. An exception
        /// here is traced and not rethrown, leaving the reader unset.
        /// </summary>
        private void InitializeXMLReader(Stream inStream)
        {
            try
            {
                Stream stream = GetSidStream(inStream);
                _xmlReader = new XmlTextReader(stream);
                _xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                _xmlReader.XmlResolver = null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error initializing SID document. " + e.Message);
            }
        }

        /// <summary>
        /// Returns a stream that yields the XML text. It wraps the input in FormattedStream to
        /// learn its format. If the input is gzip-compressed, it returns a decompressing GZipStream
        /// over that wrapper. Otherwise it rewinds the raw input to position 0 and returns it, so
        /// bytes consumed while checking the format are read again. On an exception, any wrappers
        /// already built are closed before it is rethrown.
        /// </summary>
        private Stream GetSidStream(Stream inStream)
        {
            GZipStream gzipStream = null;
            FormattedStream fStream = null;
            try
            {
                fStream = new FormattedStream(inStream);
                gzipStream = new GZipStream(fStream, CompressionMode.Decompress);

                if (fStream.FormatType == FormattedStream.FormatTypes.GZipCompression)
                {
                    return gzipStream;
                }
                inStream.Position = 0;
                return inStream;
            }
            catch (Exception e)
            {
                if (gzipStream != null) gzipStream.Close();
                if (fStream != null) fStream.Close();
                throw e;
            }

        }

        /// <summary>
        /// Lazy access to the header descriptor. Reading any header property parses only the
        /// declaration and root element, not the descriptors.
        /// </summary>
        private SidAttributesDescriptor SidAttributes
        {
            get
            {
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }
                return _sidAttributes;
            }
        }

        public string Specification
        {
            get { return SidAttributes.Specification; }
        }

        public ApplicationIdentifier Identifier
        {
            get { return SidAttributes.Identifier; }
        }

        public uint? IdentifierAddress
        {
            get { return SidAttributes.IdentifierAddress; }
        }

        public string SidSchema
        {
            get { return SidAttributes.Schema; }
        }

        /// <summary>
        /// Falls back to the identifier's text when the header has no description.
        /// </summary>
        public string ApplicationDescription
        {
            get
            {
                if (SidAttributes.ApplicationDescription != null)
                {
                    return SidAttributes.ApplicationDescription;
                }

                return SidAttributes.Identifier.ToString();
            }
        }

        public int HandleSize
        {
            get { return SidAttributes.HandleSize; }
        }

        public bool IsMostSignificantByteFirst
        {
            get { return SidAttributes.IsMostSignificantByteFirst; }
        }

        public bool StrictSpecificationCompatibility
        {
            get { return SidAttributes.StrictSpecificationCompatibility; }
        }

        /// <summary>
        /// The getter parses descriptors first. A value set before the first read is overwritten
        /// only if the file has a NonVolatileProtocol element with a Type attribute.
        /// </summary>
        public NonVolatileProtocolType NonVolatileProtocol
        {
            get
            {
                ParseDescriptors();
                return _nonVolatileProtocol;
            }
            set
            {
                _nonVolatileProtocol = value;
            }
        }

        /// <summary>
        /// The same configuration object is filled by CommunicationProperties and passed to
        /// SecurityDescriptor during parsing.
        /// </summary>
        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get
            {
                ParseDescriptors();
                return _xcpApplicationProtocolConfiguration;
            }
        }

        public bool AllowSettingsGroupCombinations
        {
            get
            {
                ParseDescriptors();
                return _allowSettingsGroupCombinations;
            }
        }

        public bool AllowPartialSettingsCreation
        {
            get
            {
                ParseDescriptors();
                return _allowPartialSettingsCreation;
            }
        }

        public bool EnforceStrictSettingsConversion
        {
            get
            {
                ParseDescriptors();
                return _enforceStrictSettingsConversion;
            }
        }

        public FunctionDescriptor PreSettingsLoadFunction { get { ParseDescriptors(); return _preSettingsLoadFunction; } }
        public FunctionDescriptor PostSettingsLoadFunction { get { ParseDescriptors(); return _postSettingsLoadFunction; } }

        /// <summary>
        /// True only if every parameter, array, lookup table, logic manager and structure parameter
        /// descriptor allows creation from defaults. It stops at the first one that does not, and
        /// it is true when all these tables are empty. Array descriptors are read as
        /// ParameterDescriptor, so each entry in that table must be one.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                ParseDescriptors();

                foreach (ParameterDescriptor pd in ParameterDescriptors.Values)
                {
                    if (!pd.AllowSettingsCreationFromDefaultValues)
                    {
                        return false;
                    }
                }

                foreach (ParameterDescriptor pd in ArrayDescriptors.Values)
                {
                    if (!pd.AllowSettingsCreationFromDefaultValues)
                    {
                        return false;
                    }
                }

                foreach (LookupTableDescriptor ltd in LookupTableDescriptors.Values)
                {
                    if (!ltd.AllowSettingsCreationFromDefaultValues)
                    {
                        return false;
                    }
                }

                foreach (LogicManagerDescriptor lmi in LogicManagerDescriptors.Values)
                {
                    if (!lmi.AllowSettingsCreationFromDefaultValues)
                    {
                        return false;
                    }
                }

                foreach (StructureParameterDescriptor spd in StructureParameterDescriptors.Values)
                {
                    if (!spd.AllowSettingsCreationFromDefaultValues)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public IDictionary LookupTableDescriptors
        {
            get
            {
                ParseDescriptors();
                return _lookupTableDescriptors;
            }
        }

        public IDictionary ArrayDescriptors
        {
            get
            {
                ParseDescriptors();
                return _arrayDescriptors;
            }
        }

        public IDictionary ParameterDescriptors
        {
            get
            {
                ParseDescriptors();
                return _parameterDescriptors;
            }
        }

        public IDictionary ConstantDescriptors
        {
            get
            {
                ParseDescriptors();
                return _constantDescriptors;
            }
        }

        public SecurityDescriptor SecurityDescriptor
        {
            get
            {
                ParseDescriptors();
                return _securityDescriptor;
            }
        }

        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors
        {
            get
            {
                ParseDescriptors();
                return _commandSecurityLevelDescriptors;
            }
        }

        /// <summary>
        /// Reading SecurityDescriptor triggers descriptor parsing. A file without a security
        /// element leaves the descriptor null, so this returns false.
        /// </summary>
        public bool SupportsSecurity
        {
            get { return SecurityDescriptor != null; }
        }

        public IDictionary GroupDescriptors
        {
            get
            {
                ParseDescriptors();
                return _groupDescriptors;
            }
        }

        /// <summary>
        /// True only when the group table exists and holds at least one group.
        /// </summary>
        public bool SupportsGroups
        {
            get
            {
                ParseDescriptors();

                return (_groupDescriptors != null) && (_groupDescriptors.Count > 0);
            }
        }

        public IDictionary FunctionDescriptors
        {
            get
            {
                ParseDescriptors();
                return _functionDescriptors;
            }
        }

        public IDictionary EventStatusDescriptors
        {
            get
            {
                ParseDescriptors();
                return _eventStatusDescriptors;
            }
        }

        public IDictionary BitVectorEventDescriptors
        {
            get
            {
                ParseDescriptors();
                return _bitVectorEventDescriptors;
            }
        }

        /// <summary>
        /// Looks up SaveValues by name. The Hashtable indexer gives null when no entry matches, so
        /// this is null if the file defines no such function.
        /// </summary>
        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get
            {
                ParseDescriptors();
                return (IFunctionDescriptor)_functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)];
            }
        }

        /// <summary>
        /// Like NonVolatileGroupSaveFunction, but for PrepareValues. The entry is cast to the
        /// concrete FunctionDescriptor type.
        /// </summary>
        public FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get
            {
                ParseDescriptors();
                return (FunctionDescriptor)_functionDescriptors[new ParameterName(NonVolatilePrepareProtocolFunctionName)];
            }
        }

        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get
            {
                ParseDescriptors();
                return _structureParameterDescriptors;
            }
        }

    	/// <summary>
    	/// Collects each distinct non-volatile group id, first from parameters and then from
    	/// arrays, in the order first seen. For example, parameters with ids 1, 2, 1 and arrays
    	/// with ids 3, 2 give [1, 2, 3]. Reading ParameterDescriptors triggers parsing.
    	/// </summary>
    	public uint[] NonVolatileGroupIds
        {
            get
            {
                List<uint> groupIds = new List<uint>();
                foreach (ParameterDescriptor descriptor in ParameterDescriptors.Values)
                {
                    if (!groupIds.Contains(descriptor.NonVolatileGroupId))
                    {
                        groupIds.Add(descriptor.NonVolatileGroupId);
                    }
                }

                foreach (ParameterDescriptor descriptor in ArrayDescriptors.Values)
                {
                    if (!groupIds.Contains(descriptor.NonVolatileGroupId))
                    {
                        groupIds.Add(descriptor.NonVolatileGroupId);
                    }
                }

                return groupIds.ToArray();
            }
        }

        public IDictionary LogicManagerDescriptors
        {
            get
            {
                ParseDescriptors();
                return _logicMgrDescriptors;
            }
        }

        /// <summary>
        /// Accepts a schema name only if it matches the pattern and its number is in
        /// SupportedSidVersions. For example, "Sid12.xsd" gives 12 and passes, while "Sid1.xsd" and
        /// "sid12.xsd" fail. Digits too long for an int make TryParse fail, which also returns
        /// false.
        /// </summary>
        private bool IsSupportedSchema(string schema)
        {
            Match match = Regex.Match(schema, SidSchemaPattern);
            int version;
            if (!match.Success || !Int32.TryParse(match.Result("${ver}"), out version))
            {
                return false;
            }

            return Array.IndexOf(SupportedSidVersions, version) >= 0;
        }

        /// <summary>
        /// Reads the first two nodes from the reader. The first must be the XML declaration, and
        /// the second is the root, read with its whole subtree. Because the root is held in memory,
        /// the finally block can close the reader in every case. Xml, Format and Overflow
        /// exceptions go through HandleException and reach callers as FormatException.
        /// </summary>
        private void ParseSidAttributes()
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // ReadNode returns the next node, so this requires the declaration to come first.
                // A file without one fails here.
                if (xmlDocument.ReadNode(_xmlReader).NodeType != XmlNodeType.XmlDeclaration)
                {
                    throw new XmlException("Missing declaration element in SID file.");
                }

                _serviceIntDefNode = xmlDocument.ReadNode(_xmlReader);
                // Header attributes come from the root node. A null or unsupported schema is
                // rejected right after.
                _sidAttributes = new SidAttributesDescriptor(_serviceIntDefNode);

                if (_sidAttributes.Schema == null || !IsSupportedSchema(_sidAttributes.Schema))
                {
                    //Close The Document, otherwise it will stay open because we don't continue through the rest of the file.
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }

                    throw new XmlException(String.Format("Invalid SID file. Unsupported schema version({0}).", _sidAttributes.Schema));
                }
            }
            catch (XmlException e)
            {
                HandleException(e);
            }
            catch (FormatException e)
            {
                HandleException(e);
            }
            catch (OverflowException e)
            {
                HandleException(e);
            }
            finally
            {
                _xmlReader.Close();
            }
        }

        /// <summary>
        /// Parses the header if it has not been read yet, then parses the content. All public
        /// descriptor properties call this, so the first one to be read pays the parsing cost. The
        /// same three exception types are rewrapped here. This includes the FormatExceptions thrown
        /// by the validation and settings code, which reach callers wrapped as "Invalid SID
        /// format."
        /// </summary>
        private void ParseDescriptors()
        {
            if (_contentHasBeenParsed)
            {
                return;
            }
            _contentHasBeenParsed = true;
            try
            {
                // The header must be read first, because it reads the root node that ParseContent
                // walks.
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }
                ParseContent();
            }
            catch (XmlException e)
            {
                HandleException(e);
            }
            catch (FormatException e)
            {
                HandleException(e);
            }
            catch (OverflowException e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Always throws. It traces the original message under the "SID Parser" category, then
        /// raises a FormatException with the original as the inner exception.
        /// </summary>
        private void HandleException(Exception e)
        {
            Trace.WriteLine("Exception thrown while parsing SID file. Exception: " + e.Message, "SID Parser");
            throw new FormatException("Invalid SID format.", e);
        }

        /// <summary>
        /// Creates empty tables, then dispatches each child of the root by exact, case-sensitive
        /// element name. Each table is passed by reference to the parsers that fill it, so a parser
        /// can read what earlier elements added. Once all children are handled, three validation
        /// passes run.
        /// </summary>
        private void ParseContent()
        {
            _lookupTableDescriptors = new Hashtable();
            _arrayDescriptors = new Hashtable();
            _parameterDescriptors = new Hashtable();
            _constantDescriptors = new Hashtable();
            _enumerationDescriptors = new Hashtable();
            _functionDescriptors = new Hashtable();
            _groupDescriptors = new Hashtable();
            _eventStatusDescriptors = new HybridDictionary();
            _bitVectorEventDescriptors = new HybridDictionary();
            _logicMgrDescriptors = new HybridDictionary();
            _structureDescriptors = new Dictionary<string, StructureDescriptor>();
            _structureParameterDescriptors = new Dictionary<ParameterName, StructureParameterDescriptor>();

            // Children are handled in document order. For single-value elements such as security,
            // command security levels and the non-volatile protocol, a later element replaces the
            // result of an earlier one.
            foreach (XmlNode node in _serviceIntDefNode.ChildNodes)
            {
                if (node.Name.Equals("Namespace"))
                {
                    // Each Namespace gets its own new stack, and it fills the same tables as
                    // top-level elements.
                    NamespaceParser parser = new NamespaceParser(_sidAttributes.Schema, node, _lookupTableDescriptors, _arrayDescriptors,
                        _parameterDescriptors, _constantDescriptors, _enumerationDescriptors, _eventStatusDescriptors,
                        _bitVectorEventDescriptors, _logicMgrDescriptors, _structureDescriptors, _structureParameterDescriptors, new Stack());
                    parser.ParseNamespace();
                }
                else if (node.Name.Equals("DataItem"))
                {
                    (new DataItemParser(_sidAttributes.Schema, node, _arrayDescriptors, _parameterDescriptors, _enumerationDescriptors)).ParseDataItem();
                }
                else if (node.Name.Equals("Constant"))
                {
                    ConstantDescriptor.Parse(_sidAttributes.Schema, node, _constantDescriptors, String.Empty);
                }
                else if (node.Name.Equals("LookupTable"))
                {
                    (new LookupTableParser(node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors)).ParseTable();
                }
                else if (node.Name.Equals("NonVolatileProtocol"))
                {
                    ParseNonVolatileProtocol(node);
                }
                else if (node.Name.Equals("CommunicationProperties"))
                {
                    // Only the first child of CommunicationProperties is passed on.
                    _xcpApplicationProtocolConfiguration.ParseCommunicationProperties(node.ChildNodes[0]);
                }
                else if (node.Name.Equals("SecurityProtocols")
                    || node.Name.Equals("SecurityProtocol")
                    || node.Name.Equals("SecurityProtocol-ServlinkMsg")
                    || node.Name.Equals("SecurityProtocol-ServlinkDA")
                    || node.Name.Equals("SecurityProtocol-AccountBased")
                    || node.Name.Equals("SecurityProtocol-Seed-Key"))
                {
                    // Any of these six element names produces the one security descriptor. It gets
                    // the file folder for relative data and the shared communication
                    // configuration.
                    _securityDescriptor = new SecurityDescriptor(_sidAttributes.Schema, node, _sidDirectory, _xcpApplicationProtocolConfiguration);
                }
                else if (node.Name.Equals("CommandSecurityLevels"))
                {
                    _commandSecurityLevelDescriptors = CommandSecurityLevelDescriptor.ParseCommandSecurityLevels(node);
                }
                else if (node.Name.Equals("SettingsPolicies"))
                {
                    // Pre- and post-load functions found here are added to the same function table
                    // as Function elements. Hashtable.Add throws on a name that is already
                    // present.
                    ParseSettingsPolicies(node);
                }
                else if (node.Name.Equals("Enumeration"))
                {
                    EnumerationDescriptor.Parse(node, _enumerationDescriptors, null);
                }
                else if (node.Name.Equals("Group"))
                {
                    Obtanix.Sid.Descriptors.GroupDescriptor.Parse(node, _groupDescriptors);
                }
                else if (node.Name.Equals("Function"))
                {
                    FunctionDescriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                }
                else if (node.Name.Equals("LegacyFunction1"))
                {
                    LegacyFunction1Descriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                }
                else if (node.Name.Equals("LegacyFunction2"))
                {
                    LegacyFunction2Descriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                }
                else if (node.Name.Equals("LegacyFunction3"))
                {
                    LegacyFunction3Descriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                }
                else if ((node.Name.Equals("MomentaryFunction")) ||
                         (node.Name.Equals("MomentaryBooleanFunction")))
                {
                    MomentaryFunctionDescriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors, _enumerationDescriptors);
                }
                else if (node.Name.Equals("EventStatus"))
                {
                    EventStatusDescriptor.Parse(_sidAttributes.Schema, node, _eventStatusDescriptors, _enumerationDescriptors);
                }
                else if (node.Name.Equals("LogicManager"))
                {
                    LogicManagerDescriptor.Parse(node, _logicMgrDescriptors, _enumerationDescriptors);
                }
                else if (node.Name.Equals("Structure"))
                {
                    StructureDescriptor.Parse(node, _sidAttributes.Schema, _structureDescriptors, _enumerationDescriptors, String.Empty);
                }
                else if (node.Name.Equals("StructureItem"))
                {
                    StructureParameterDescriptor.Parse(node, _structureParameterDescriptors, _structureDescriptors, _parameterDescriptors,
                        String.Empty);
                }
                else
                {
                    // Unknown elements are traced and skipped, not treated as errors.
                    Trace.WriteLine(String.Format("Unsupported element ({0}) found in Service Interface Definition in SID File.", node.Name), "SID Parser");
                }
            }

            // Dependency checks run after every child is parsed, so references are resolved across
            // the whole file. Parameters are pruned before lookup tables, so a table that depends
            // on a removed parameter is dropped too.
            ValidateNonVolatileProtocol();
            ValidateParameterDependencies();
            ValidateLookupTableDependencies();
        }


        /// <summary>
        /// The NonVolatileGroup protocol needs both SaveValues and PrepareValues; the three legacy
        /// group protocols need only SaveValues. Other protocol values need neither. A missing
        /// function closes the reader and throws.
        /// </summary>
        private void ValidateNonVolatileProtocol()
        {
            if (_nonVolatileProtocol == NonVolatileProtocolType.NonVolatileGroup)
            {
                if ((_functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)] == null) ||
                    (_functionDescriptors[new ParameterName(NonVolatilePrepareProtocolFunctionName)] == null))
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }
                    throw new FormatException("Missing SaveValues or Prepare function in SID file.");
                }
            }

            if (_nonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatileGroup1 ||
                _nonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatileGroup2 ||
                _nonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatileGroup3)
            {
                if (_functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)] == null)
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }
                    throw new FormatException("Missing SaveValues function in SID file.");
                }
            }
        }

        /// <summary>
        /// Removes each parameter whose dependencies do not resolve against the parameter table.
        /// Names are gathered first and removed after the loop, because removing from a Hashtable
        /// during enumeration throws.
        /// </summary>
        private void ValidateParameterDependencies()
        {
            List<ParameterName> invalidParams = new List<ParameterName>();
            foreach (ParameterDescriptor descriptor in _parameterDescriptors.Values)
            {
                if (!descriptor.ValidateDependencies(_parameterDescriptors))
                {
                    invalidParams.Add(descriptor.Name);
                }
            }
            invalidParams.ForEach(delegate(ParameterName invalid) { _parameterDescriptors.Remove(invalid); });
        }

        /// <summary>
        /// Removes each lookup table whose dependencies do not resolve against the already pruned
        /// parameter table. Removal is deferred for the same enumeration reason.
        /// </summary>
        private void ValidateLookupTableDependencies()
        {
            List<ParameterName> invalidTableKeys = new List<ParameterName>();
            foreach (LookupTableDescriptor descriptor in _lookupTableDescriptors.Values)
            {
                if (!descriptor.HasValidDependencies(_parameterDescriptors))
                {
                    invalidTableKeys.Add(descriptor.Name);
                }
            }
            invalidTableKeys.ForEach(delegate(ParameterName invalid) { _lookupTableDescriptors.Remove(invalid); });
        }

        /// <summary>
        /// Reads three optional boolean attributes, then the optional pre- and post-load function
        /// children. XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws
        /// FormatException on anything else. Attributes with other names are ignored.
        /// </summary>
        private void ParseSettingsPolicies(XmlNode settingsPoliciesNode)
        {
            foreach (XmlNode attributeNode in settingsPoliciesNode.Attributes)
            {
                if (attributeNode.Name.Equals("AllowGroupCombinations"))
                {
                    _allowSettingsGroupCombinations = XmlConvert.ToBoolean(attributeNode.Value);
                }

                if (attributeNode.Name.Equals("StrictConversion"))
                {
                    _enforceStrictSettingsConversion = XmlConvert.ToBoolean(attributeNode.Value);
                }

                if (attributeNode.Name.Equals("AllowPartial"))
                {
                    _allowPartialSettingsCreation = XmlConvert.ToBoolean(attributeNode.Value);
                }
            }

            foreach (XmlNode parameterNode in settingsPoliciesNode.ChildNodes)
            {
                // Parse pre and post load function
                if (parameterNode.Name.Equals("PreLoadFunction"))
                {
                    _preSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.Schema, parameterNode);
                    _functionDescriptors.Add(_preSettingsLoadFunction.Name, _preSettingsLoadFunction);
                }

                if (parameterNode.Name.Equals("PostLoadFunction"))
                {
                    _postSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.Schema, parameterNode);
                    _functionDescriptors.Add(_postSettingsLoadFunction.Name, _postSettingsLoadFunction);
                }
            }

            // Pre- and post-load functions must come as a pair. Having only one of them is an
            // error, while having neither is allowed.
            if ((_preSettingsLoadFunction != null && _postSettingsLoadFunction == null) ||
               (_postSettingsLoadFunction != null && _preSettingsLoadFunction == null))
            {
                throw new FormatException("Missing Settings Pre-Load or Post-Load function");
            }

            // Strict specification compatibility in the header forces strict conversion,
            // overriding a StrictConversion="false" attribute. This happens only when a
            // SettingsPolicies element exists.
            if (SidAttributes.StrictSpecificationCompatibility)
            {
                _enforceStrictSettingsConversion = true;
            }
        }

        /// <summary>
        /// Sets the protocol from the Type attribute, with names matched case-sensitively by
        /// Enum.Parse. A numeric string is also accepted by Enum.Parse. An unknown name becomes a
        /// FormatException. Each attribute other than Type writes a trace line.
        /// </summary>
        private void ParseNonVolatileProtocol(XmlNode nonVolatileNode)
        {
            foreach (XmlNode attributeNode in nonVolatileNode.Attributes)
            {
                if (attributeNode.Name.Equals("Type"))
                {
                    try
                    {
                        _nonVolatileProtocol =
                            (NonVolatileProtocolType)Enum.Parse(typeof(NonVolatileProtocolType), attributeNode.Value);
                    }
                    catch (ArgumentException)
                    {
                        throw new FormatException("Invalid NonVolatileProtocol type");
                    }
                }
                else
                {
                    Trace.WriteLine("Missing NonVolatileProtocol element in SID file.", "SID Parser");
                }
            }
        }

        /// <summary>
        /// Two documents are equal when their header descriptors are equal; descriptor content is
        /// not compared. This parses the header of both documents if needed.
        /// </summary>
        public override bool Equals(object obj)
        {
            SidDocument other = obj as SidDocument;
            return (other != null) && this.SidAttributes.Equals(other.SidAttributes);
        }

        /// <summary>
        /// Hashes the same header descriptor that Equals compares, so equal documents hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return SidAttributes.GetHashCode();
        }
    }
}
