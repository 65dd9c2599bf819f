/*
 * Holds a SID project's specification in memory. Load picks gzip or plain XML, and Parse hands
 * each root child to the matching parser, which fills the shared descriptor tables. Panels edit
 * those tables and the browsable properties, IsValid checks them, and Save writes them through
 * SidProjectWriter. The HasChanged and NonVolatileProtocol setters raise events so that listeners
 * follow edits. Load builds on the public constructor, so the defaults hold for anything the file
 * does not set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.SidBuilder.SidWriter;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using EventStatusDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;
using FunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.FunctionDescriptor;
using LegacyFunction1Descriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LegacyFunction1Descriptor;
using LegacyFunction2Descriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LegacyFunction2Descriptor;
using LegacyFunction3Descriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LegacyFunction3Descriptor;
using MomentaryFunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.MomentaryFunctionDescriptor;
using IFunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.IFunctionDescriptor;
using LookupTableDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

namespace Obtanix.ToolKit.SidBuilder.Specification
{
    /// <summary>
    /// The SID specification of a SID project (.wsid_prj): everything the builder's panels edit and
    /// the SID file is written from. It reads the file written by <see cref="SidProjectWriter"/>
    /// (gzip-compressed XML, root ServiceInterfaceDefinitionSpecification) with the spec parsers.
    /// The Application Properties panel edits its browsable properties.
    /// </summary>
    internal class SidSpecDocument
    {
        /// <summary>
        /// Takes no arguments; a listener reads NonVolatileProtocol itself, and by then it already
        /// holds the new value.
        /// </summary>
        public delegate void NonVolatileChangeHandler();

        private string _fileName;
        /// <summary>
        /// Set only through HasChanged, so that Changed fires.
        /// </summary>
        private bool _hasChanged;
        private string _applicationDescription;
        private NonVolatileProtocolType _nonVolatileProtocol;

        /// <summary>
        /// Parameters and function parameters are kept apart. AllParameterDescriptors and IsValid
        /// take only the first table, together with the computed parameters.
        /// </summary>
        private readonly Dictionary<ParameterName, SpecItemDescriptor> _parameterDescriptors = new Dictionary<ParameterName, SpecItemDescriptor>();
        private readonly Dictionary<ParameterName, SpecItemDescriptor> _functionParameterDescriptors = new Dictionary<ParameterName, SpecItemDescriptor>();
        private readonly Dictionary<ParameterName, EnumerationDescriptor> _enumerationDescriptors = new Dictionary<ParameterName, EnumerationDescriptor>();
        private readonly Dictionary<string, GroupDescriptor> _groupDescriptors = new Dictionary<string, GroupDescriptor>();
        /// <summary>
        /// These Hashtables take values of any type, and readers cast them. IsValid, for example,
        /// casts function descriptors to IFunctionDescriptor, so a value of another type would
        /// throw InvalidCastException there.
        /// </summary>
        private readonly IDictionary _computedParamDescriptors = new Hashtable();
        private readonly IDictionary _arrayDescriptors = new Hashtable();
        private readonly IDictionary _lookupTableDescriptors = new Hashtable();
        private readonly IDictionary _functionDescriptors = new Hashtable();
        /// <summary>
        /// Keyed by the event status's name; SidProjectDocument removes entries by that key.
        /// </summary>
        private readonly IDictionary _eventStatusDescriptors = new Hashtable();

        /// <summary>
        /// Raised when the non-volatile protocol changes, so the save functions follow it.
        /// </summary>
        public event NonVolatileChangeHandler NonVolatileChangeListener;

        /// <summary>
        /// Raised when HasChanged is set.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// A new, empty specification that will be saved as the given file.
        /// </summary>
        public SidSpecDocument(string fileName)
        {
            _fileName = fileName;
            SecurityDescriptors = new SecurityLevelDescriptorCollection();
            // The default for a new specification; Parse overwrites it when the file has a
            // ServlinkProperties element.
            ServlinkHandleFormat = ServlinkHandleBuilder.HandleFormat.Format2;
            // Specification is derived from _fileName, so _fileName has to be set first. For
            // example, "Pump.wsid_prj" gives the description "Pump"; a loaded file replaces it in
            // Parse.
            _applicationDescription = Specification;
        }

        /// <summary>
        /// Reads a saved specification.
        /// </summary>
        public static SidSpecDocument Load(string fileName)
        {
            // Built through the constructor, so a file lacking an element keeps the default: an
            // empty security collection, Format2 handles, or the file name as description.
            var document = new SidSpecDocument(fileName);
            XmlDocument xml = new XmlDocument();
            // Saved projects are gzip-compressed behind a FormattedStream header, as SIDs are; a
            // file without that header is read as plain XML.
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Reading the header advances fileStream's position.
                var formattedStream = new FormattedStream(fileStream);
                if (formattedStream.FormatType == FormattedStream.FormatTypes.GZipCompression)
                {
                    // Decompresses from formattedStream, which is already past the header.
                    xml.Load(new GZipStream(formattedStream, CompressionMode.Decompress));
                }
                else
                {
                    // Rewinds past the bytes the header check consumed; without this the XML
                    // reader would start partway into the document.
                    fileStream.Position = 0;
                    xml.Load(fileStream);
                }
            }
            // Parsing runs after the file is closed, on the document already in memory.
            document.Parse(xml.DocumentElement);
            return document;
        }

        private void Parse(XmlNode root)
        {
            // Any other root is refused with an XmlException that names the file, before any table
            // is touched.
            if (root == null || root.Name != "ServiceInterfaceDefinitionSpecification")
            {
                throw new XmlException(_fileName + " is not a SID project file.");
            }
            var attributes = new SidAttributesDescriptor(root);
            string schema = attributes.Schema;
            _applicationDescription = attributes.ApplicationDescription;
            SidSpecVersion = attributes.SidSpecVersion;
            StrictSpecificationCompatibility = attributes.StrictSpecificationCompatibility;
            // Event statuses of bit vectors are not part of a specification; the parser still
            // wants a table for them.
            IDictionary bitVectorEventDescriptors = new Hashtable();

            // Children are handled in file order, each filling the tables as it is read.
            foreach (XmlNode node in root.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ServlinkProperties":
                        // An unknown format name makes Enum.Parse throw ArgumentException, and a
                        // missing HandleFormat attribute gives a NullReferenceException; either
                        // way the load stops.
                        ServlinkHandleFormat = (ServlinkHandleBuilder.HandleFormat)Enum.Parse(typeof(ServlinkHandleBuilder.HandleFormat),
                            node.Attributes["HandleFormat"].Value);
                        break;
                    case "NonVolatileProtocol":
                        // Assigns the field rather than the property, so no
                        // NonVolatileChangeListener fires while loading.
                        _nonVolatileProtocol = (NonVolatileProtocolType)Enum.Parse(typeof(NonVolatileProtocolType), node.Attributes["Type"].Value);
                        break;
                    case "SecurityProtocol":
                        // The element's presence alone turns security on. Without it,
                        // IsSecurityEnabled stays false and the constructor's empty collection
                        // remains.
                        IsSecurityEnabled = true;
                        SecurityDescriptors = SecurityLevelDescriptorCollection.Parse(node);
                        break;
                    case "SettingsPolicies":
                        ParseSettingsPolicies(schema, node);
                        break;
                    case "Enumeration":
                        EnumerationDescriptor.Parse(node, _enumerationDescriptors);
                        break;
                    case "Namespace":
                        // A namespace may hold items of any kind, so its parser gets every table.
                        new NamespaceParser(schema, node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors,
                            _functionParameterDescriptors, _computedParamDescriptors, _enumerationDescriptors, _eventStatusDescriptors,
                            bitVectorEventDescriptors, new Stack()).ParseNamespace();
                        break;
                    case "DataItem":
                        new DataItemParser(schema, node, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors,
                            _enumerationDescriptors).ParseDataItem();
                        break;
                    case "LookupTable":
                        new LookupTableParser(node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors,
                            _computedParamDescriptors).ParseTable();
                        break;
                    case "Group":
                        ParseGroup(node);
                        break;
                    case "Function":
                        FunctionDescriptor.Parse(schema, node, _functionDescriptors, _functionParameterDescriptors);
                        break;
                    case "MomentaryFunction":
                        MomentaryFunctionDescriptor.Parse(schema, node, _functionDescriptors, _functionParameterDescriptors);
                        break;
                    case "LegacyFunction1":
                        LegacyFunction1Descriptor.Parse(schema, node, _functionDescriptors);
                        break;
                    case "LegacyFunction2":
                        LegacyFunction2Descriptor.Parse(schema, node, _functionDescriptors);
                        break;
                    case "LegacyFunction3":
                        LegacyFunction3Descriptor.Parse(schema, node, _functionDescriptors);
                        break;
                    case "EventStatus":
                        EventStatusDescriptor.Parse(schema, node, _eventStatusDescriptors);
                        break;
                    default:
                        // An unknown element is skipped with a trace message instead of failing
                        // the load.
                        Trace.WriteLine(string.Format("Unsupported element ({0}) in SID project file.", node.Name), "SID Parser");
                        break;
                }
            }
        }

        private void ParseSettingsPolicies(string schema, XmlNode node)
        {
            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other text throws
            // FormatException.
            AllowSettingsGroupCombinations = XmlConvert.ToBoolean(node.Attributes["AllowGroupCombinations"].Value);
            EnforceStrictSettingsConversion = XmlConvert.ToBoolean(node.Attributes["StrictConversion"].Value);
            PartialSettingsCreationAllowed = XmlConvert.ToBoolean(node.Attributes["AllowPartial"].Value);
            foreach (XmlNode child in node.ChildNodes)
            {
                // Other children are ignored. A second PreLoadFunction or PostLoadFunction
                // replaces the first.
                if (child.Name == "PreLoadFunction")
                    PreSettingsLoadFunction = new FunctionDescriptor(schema, child, _functionParameterDescriptors);
                else if (child.Name == "PostLoadFunction")
                    PostSettingsLoadFunction = new FunctionDescriptor(schema, child, _functionParameterDescriptors);
            }
        }

        private void ParseGroup(XmlNode node)
        {
            // Only Parameter children count, in file order; their text becomes the parameter name.
            var names = new List<ParameterName>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "Parameter")
                    names.Add(new ParameterName(child.InnerText));
            }
            string name = node.Attributes["Name"].Value;
            var type = (GroupDescriptor.GroupType)Enum.Parse(typeof(GroupDescriptor.GroupType), node.Attributes["Type"].Value);
            // A later group with the same Name replaces the earlier one.
            _groupDescriptors[name] = new GroupDescriptor(name, type, names);
        }

        /// <summary>
        /// Writes the specification to FileName, naming the application by the identifier of the
        /// given document.
        /// </summary>
        public void Save(ISidDocument sidDocument)
        {
            new SidProjectWriter(this).Write(sidDocument);
            // Cleared only after the writer returns; if Write throws, HasChanged stays true and
            // the project still counts as unsaved.
            HasChanged = false;
        }

        /// <summary>
        /// Lets each item check itself: errors for what cannot go into a SID, warnings for what
        /// only limits its use. True when no error was added.
        /// </summary>
        public bool IsValid(IUserMessages messages)
        {
            // The messages may already hold errors, so only errors added by this call decide the
            // result. For example, 2 errors before and 2 after gives true.
            int errors = messages.ErrorCount;
            foreach (SpecItemDescriptor descriptor in AllParameterDescriptors.Values)
                descriptor.Validate(messages);
            foreach (SpecItemDescriptor descriptor in _arrayDescriptors.Values)
                descriptor.Validate(messages);
            foreach (IFunctionDescriptor descriptor in _functionDescriptors.Values)
                descriptor.Validate(messages);
            // Lookup tables also get the document itself, unlike the other kinds.
            foreach (LookupTableDescriptor descriptor in _lookupTableDescriptors.Values)
                descriptor.Validate(messages, this);
            return messages.ErrorCount == errors;
        }

        #region Properties

        [Browsable(false)]
        public string FileName
        {
            get { return _fileName; }
            // Renaming also renames Specification, which is derived from the file name;
            // ApplicationDescription is left as it is.
            set { _fileName = value; }
        }

        [Browsable(false)]
        public bool HasChanged
        {
            get { return _hasChanged; }
            set
            {
                // Changed fires on every set, even when the value stays the same or becomes false.
                // Save raises it with false.
                _hasChanged = value;
                if (Changed != null)
                    Changed();
            }
        }

        /// <summary>
        /// The specification's name, which the SID gives with its version: the project file's name.
        /// </summary>
        [Category("Application"), ReadOnly(true)]
        [Description("The name of the specification; it is the project file's name.")]
        [DisplayName("Specification")]
        public string Specification
        {
            get { return Path.GetFileNameWithoutExtension(_fileName); }
        }

        [Category("Application")]
        [Description("The description of the device application shown to users.")]
        [DisplayName("Application Description")]
        public string ApplicationDescription
        {
            get { return _applicationDescription; }
            set { _applicationDescription = value; }
        }

        /// <summary>
        /// Read-only in the property grid; SidProjectDocument raises it through
        /// IncrementSidSpecVersion.
        /// </summary>
        [Category("Application"), ReadOnly(true)]
        [Description("The version of the specification; it rises when changes are saved.")]
        [DisplayName("Version")]
        public int SidSpecVersion { get; set; }

        [Category("Application")]
        [Description("When true, settings and tools are used only with this very specification and version.")]
        [DisplayName("Strict Compatibility")]
        public bool StrictSpecificationCompatibility { get; set; }

        [Category("Communication")]
        [Description("How Servlink handles are built from the addresses in the object file.")]
        [DisplayName("Servlink Handle Format")]
        public ServlinkHandleBuilder.HandleFormat ServlinkHandleFormat { get; set; }

        [Category("Non-Volatile Memory")]
        [Description("The protocol used to save values to the device's non-volatile memory.")]
        [DisplayName("Protocol")]
        public NonVolatileProtocolType NonVolatileProtocol
        {
            get { return _nonVolatileProtocol; }
            set
            {
                // Compared before assigning, so the listener fires only on a real change and sees
                // the new value once it runs.
                bool changed = value != _nonVolatileProtocol;
                _nonVolatileProtocol = value;
                if (changed && NonVolatileChangeListener != null)
                    NonVolatileChangeListener();
            }
        }

        [Category("Security")]
        [Description("When true, the SID declares the security levels and the levels of each parameter.")]
        [DisplayName("Security Enabled")]
        public bool IsSecurityEnabled { get; set; }

        [Browsable(false)]
        public SecurityLevelDescriptorCollection SecurityDescriptors { get; private set; }

        [Category("Settings")]
        [Description("Allows settings files to combine several groups.")]
        [DisplayName("Allow Group Combinations")]
        public bool AllowSettingsGroupCombinations { get; set; }

        [Category("Settings")]
        [Description("Refuses settings conversions that would lose values.")]
        [DisplayName("Strict Conversion")]
        public bool EnforceStrictSettingsConversion { get; set; }

        [Category("Settings")]
        [Description("Allows settings files that hold only some of the settings.")]
        [DisplayName("Allow Partial Settings")]
        public bool PartialSettingsCreationAllowed { get; set; }

        [Browsable(false)]
        public FunctionDescriptor PreSettingsLoadFunction { get; set; }

        [Browsable(false)]
        public FunctionDescriptor PostSettingsLoadFunction { get; set; }

        [Browsable(false)]
        public Dictionary<ParameterName, SpecItemDescriptor> ParameterDescriptors
        {
            get { return _parameterDescriptors; }
        }

        [Browsable(false)]
        public IDictionary ComputedParamDescriptors
        {
            get { return _computedParamDescriptors; }
        }

        [Browsable(false)]
        public IDictionary ArrayDescriptors
        {
            get { return _arrayDescriptors; }
        }

        /// <summary>
        /// The parameters and the computed parameters together: the items written as data items.
        /// A new table on each call.
        /// </summary>
        [Browsable(false)]
        public IDictionary AllParameterDescriptors
        {
            get
            {
                // A new Hashtable on each call, so adding or removing entries here leaves the
                // document's tables alone; the descriptor objects themselves are shared.
                var all = new Hashtable();
                foreach (KeyValuePair<ParameterName, SpecItemDescriptor> pair in _parameterDescriptors)
                    all[pair.Key] = pair.Value;
                // Computed parameters are copied second, so one whose name matches a parameter
                // replaces that parameter in the result.
                foreach (DictionaryEntry entry in _computedParamDescriptors)
                    all[entry.Key] = entry.Value;
                return all;
            }
        }

        [Browsable(false)]
        public Dictionary<ParameterName, SpecItemDescriptor> FunctionParameterDescriptors
        {
            get { return _functionParameterDescriptors; }
        }

        [Browsable(false)]
        public Dictionary<ParameterName, EnumerationDescriptor> EnumerationDescriptors
        {
            get { return _enumerationDescriptors; }
        }

        [Browsable(false)]
        public IDictionary FunctionDescriptors
        {
            get { return _functionDescriptors; }
        }

        [Browsable(false)]
        public IDictionary LookupTableDescriptors
        {
            get { return _lookupTableDescriptors; }
        }

        [Browsable(false)]
        public Dictionary<string, GroupDescriptor> GroupDescriptors
        {
            get { return _groupDescriptors; }
        }

        [Browsable(false)]
        public IDictionary EventStatusDescriptors
        {
            get { return _eventStatusDescriptors; }
        }

        #endregion
    }
}
