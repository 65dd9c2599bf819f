/*
 * Defines the XML model of an application document: memory data stores, variable declarations and
 * an OBD fault-manager section, read and written through XmlSerializer by Document.Load and
 * Document.Save. Each named collection lives in a dictionary keyed by the item's Name, and that
 * dictionary is marked XmlIgnore. An array property stands in for it in the XML. When a file is
 * read, the serializer passes each array to the property's setter, which rebuilds the dictionary.
 * When a file is written, each getter copies the dictionary values into a new array. Root
 * attributes and child elements that the model does not map are held so that a load-then-save
 * keeps them.
 */
namespace cyrerel
{
	using System;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	
	/// <summary>
	/// The root element is named Application and has no namespace, so files must use that element
	/// name with no xmlns.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("Application", Namespace="", IsNullable=false)]
	public class Document 
	{
        #region Private data
        private string version;
        private string name;
        /// <summary>
        /// Keyed by DataStore.Name. The Memory array in the XML is built from and rebuilt into this
        /// dictionary, so code adds or removes stores here, not through the array.
        /// </summary>
        Dictionary <string, DataStore> dataStoreDictionary = new Dictionary <string,DataStore>();
        Dictionary<string, DataStoreVarDec> dataStoreVarDecDictionary = new Dictionary<string, DataStoreVarDec>();
        /// <summary>
        /// Stays null unless it is assigned or the file contains the element. While it is null,
        /// XmlSerializer leaves the element out on save.
        /// </summary>
        OBDFaultManagerService odbFaultManagerService;
		#endregion

		#region Construction
        public Document()
		{
			// XmlSerializer calls this constructor before it applies the file's values, so a
			// Version element in the file replaces this default. A file without one loads as
			// 0.0.1.
			this.version = "0.0.1";
		}
		#endregion

		#region Public properties 

        /// <summary>
        /// XmlSerializer cannot write a Dictionary, so this is hidden from it. DataStores carries
        /// the same content.
        /// </summary>
        [XmlIgnoreAttribute()]
        public Dictionary <string, DataStore> DataStoreDictionary
        {
            get { return dataStoreDictionary; }
            // Replacing the dictionary also replaces what DataStores returns and what Save writes.
            set { dataStoreDictionary = value; }
        }

        [XmlIgnoreAttribute()]
        public Dictionary<string, DataStoreVarDec> DataStoreVarDecDictionary
        {
            get { return dataStoreVarDecDictionary; }
            set { dataStoreVarDecDictionary = value; }
        }
        
        public string Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Written as a Memory wrapper element holding one DataStore element per store.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(DataStore), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute("Memory")]
        public DataStore[] DataStores
        {
            get
            {
                // Each get returns a new array. Changing its slots does not change the dictionary.
                // Items come out in dictionary enumeration order, which the dictionary does not
                // promise to match the order they were loaded in.
                DataStore[] dsets = new DataStore[dataStoreDictionary.Values.Count];
                dataStoreDictionary.Values.CopyTo(dsets, 0);
                return dsets;
            }
            set
            {
                 // The setter replaces the whole set, and assigning null leaves it empty.
                 dataStoreDictionary.Clear();
                 
                if (value != null)
                {
                    for (uint b = 0; b < value.Length; b++)
                    {
                        // Dictionary.Add throws on a repeated or null Name. The dictionary has
                        // already been cleared, so the entries added before the failing one stay.
                        // When this happens during Load, the serializer reports it as an
                        // InvalidOperationException.
                        dataStoreDictionary.Add(value[b].Name, value[b]);
                    }
                }
            }
        }

        /// <summary>
        /// Items in the VarDecs wrapper are matched by element name: VarDec elements become the
        /// VarDec subclass and DataStoreVarDec elements become the base type. On save, each item's
        /// runtime type picks its element name.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("VarDec", typeof(VarDec), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(DataStoreVarDec), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute("VarDecs")]
        public DataStoreVarDec[] DataStoreVarDecs
        {
            get
            {
                DataStoreVarDec[] dsets = new DataStoreVarDec[dataStoreVarDecDictionary.Values.Count];
                dataStoreVarDecDictionary.Values.CopyTo(dsets, 0);
                return dsets;
            }
            set
            {
                dataStoreVarDecDictionary.Clear();
                 
                if (value != null)
                {
                    for (uint b = 0; b < value.Length; b++)
                    {
                        // Name and RefName share one field, so an entry that only has a ref
                        // attribute is still keyed by that value.
                        dataStoreVarDecDictionary.Add(value[b].Name, value[b]);
                    }
                }
            }
        }

        public OBDFaultManagerService OBDFaultManagerService
        {
            get { return this.odbFaultManagerService; }
            set { this.odbFaultManagerService = value; }
        }
        #endregion

        #region Load and Save Methods
        /// <summary>
        /// The file must exist and hold an Application root. Otherwise the reader throws, or
        /// Deserialize throws InvalidOperationException. The using block closes the reader even
        /// when deserialization fails.
        /// </summary>
        public static Document Load(string filename)
        {
            using (System.IO.TextReader reader = new System.IO.StreamReader(filename))
            {
                // A new serializer is built on each call. Load and Save do not share one.
                System.Xml.Serialization.XmlSerializer sx = new System.Xml.Serialization.XmlSerializer(typeof(Document));
                
                return sx.Deserialize(reader) as Document;
            }
        }

        public void Save(string filename)
        {
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd declarations to the root.
            System.Xml.Serialization.XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            ns.Add("", "");

            // StreamWriter creates the file, or overwrites it if it exists, and writes UTF-8. The
            // using block flushes and closes it after Serialize.
            using (System.IO.TextWriter writer = new System.IO.StreamWriter(filename))
            {
                System.Xml.Serialization.XmlSerializer sx = new System.Xml.Serialization.XmlSerializer(typeof(Document));
                sx.Serialize(writer, this, ns);
            }
        }
        #endregion

		#region Unknown XML support
		
		/// <summary>
		/// Holds root attributes that match no property. They are written back on Save, so they
		/// survive a round trip.
		/// </summary>
		private System.Xml.XmlAttribute[] unknownAttributes;
		
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] UnknownAttributes 
		{
			get 
			{
				return this.unknownAttributes;
			}
			set 
			{
				this.unknownAttributes = value;
			}
		}

        private System.Xml.XmlElement[] unknownElements;

        /// <summary>
        /// Holds child elements of the root that match no property, kept for Save in the same way
        /// as the unknown attributes.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] UnknownElements 
		{
			get 
			{
				return this.unknownElements;
			}
			set 
			{
				this.unknownElements = value;
			}
		}		

		#endregion
	}

    /// <summary>
    /// RefName and Name read and write the same field. Both are saved with the same value: a ref
    /// attribute and a name element. On load, XmlSerializer reads attributes before child elements,
    /// so a name element overrides the ref attribute.
    /// </summary>
    public class DataStoreVarDec
    {
        #region Private data

        String name;
        String model;
        
        #endregion

        #region Public properties

        [System.Xml.Serialization.XmlAttributeAttribute("ref")]
        public String RefName
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("name")]
        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("model")]
        public String Model
        {
            get { return this.model; }
            set { this.model = value; }
        }

        #endregion
    }

    /// <summary>
    /// Adds no members. Its type lets the VarDecs array map VarDec elements separately from
    /// DataStoreVarDec elements.
    /// </summary>
    public class VarDec : DataStoreVarDec
    {
    }


	/// <summary>
	/// One memory entry. MemoryType is saved as the ref attribute, and the other properties are
	/// saved as child elements named after them. Document keys entries by Name.
	/// </summary>
	public class DataStore 
	{
		#region Private data

        private string memoryType;
        private string dataType;
        private string _default;
        private string name;        
        private String component;
        
		#endregion

		#region Public properties
		
		[System.Xml.Serialization.XmlAttributeAttribute("ref")]
		public string MemoryType 
		{
			get 
			{
				return this.memoryType;
			}
			set 
			{
				this.memoryType = value;
			}
		}
		
		public string DataType 
		{
			get 
			{
				return this.dataType;
			}
			set 
			{
				this.dataType = value;
			}
		}

		public string Default 
		{
			get 
			{
				return this._default;
			}
			set 
			{
				this._default = value;
			}
		}
		
		public string Name 
		{
			get 
			{
				return this.name;
			}
			set 
			{
				this.name = value;
			}
		}
	        
        public String Component
        {
            get { return component; }
            set { component = value; }
        }

		#endregion        
    }

    /// <summary>
    /// Keeps faults, actions, routes and custom-field definitions in dictionaries keyed by Name,
    /// with the same clear-and-rebuild array properties as Document. These arrays have no wrapper,
    /// so each item is a repeated element directly under this one. The two reference lists are
    /// plain string arrays, stored as given.
    /// </summary>
    public class OBDFaultManagerService
    {
        #region Private data
        Dictionary<String,OBDFault> obdFaultDictionary = new Dictionary<string,OBDFault>();
        Dictionary<String,OBDFaultAction> obdFaultActionDictionary = new Dictionary<string,OBDFaultAction>();
        Dictionary<String, OBDFaultActionRoute> obdFaultActionRouteDictionary = new Dictionary<string, OBDFaultActionRoute>();
        Dictionary<String, OBDCustomField> obdCustomFieldDictionary = new Dictionary<string, OBDCustomField>();
        /// <summary>
        /// Null until assigned or loaded. The names are saved as OBDFaultRef elements and are not
        /// checked against the fault dictionary. The same applies to obdFaultActionRefs.
        /// </summary>
        String[] obdFaultRefs;
        String[] obdFaultActionRefs;
        #endregion

        #region Properties
        [XmlIgnoreAttribute()]
        public Dictionary<String, OBDFault> OBDFaultDictionary
        {
            get { return obdFaultDictionary; }
            set { obdFaultDictionary = value; }
        }

        [XmlIgnoreAttribute()]
        public Dictionary<String, OBDFaultAction> OBDFaultActionDictionary
        {
            get { return obdFaultActionDictionary; }
            set { obdFaultActionDictionary = value; }
        }

        [XmlIgnoreAttribute()]
        public Dictionary<String, OBDFaultActionRoute> OBDFaultActionRouteDictionary
        {
            get { return obdFaultActionRouteDictionary; }
            set { obdFaultActionRouteDictionary = value; }
        }

        [XmlIgnoreAttribute()]
        public Dictionary<String, OBDCustomField> OBDCustomFieldDictionary
        {
            get { return obdCustomFieldDictionary; }
            set { obdCustomFieldDictionary = value; }
        }

        /// <summary>
        /// Each fault is saved as its own OBDFault element, with no enclosing list element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("OBDFault")]
        public OBDFault[] OBDFaults
        {
            get
            {
                OBDFault[] values = new OBDFault[obdFaultDictionary.Values.Count];
                obdFaultDictionary.Values.CopyTo(values, 0);
                return values;
            }
            set
            {
                obdFaultDictionary.Clear();
                
                if (value != null)
                {
                    for (uint b = 0; b < value.Length; b++)
                    {
                        // A repeated or null Name throws here as well, and the entries added
                        // before it stay.
                        obdFaultDictionary.Add(value[b].Name, value[b]);
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OBDFaultRef")]
        public String[] OBDFaultRefs
        {
            get { return obdFaultRefs; }
            set { obdFaultRefs = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("OBDFaultAction")]
        public OBDFaultAction[] OBDFaultActions
        {
            get
            {
                OBDFaultAction[] values = new OBDFaultAction[obdFaultActionDictionary.Values.Count];
                obdFaultActionDictionary.Values.CopyTo(values, 0);
                return values;
            }
            set
            {
                obdFaultActionDictionary.Clear();
                
                if (value != null)
                {
                    for (uint b = 0; b < value.Length; b++)
                    {
                        obdFaultActionDictionary.Add(value[b].Name, value[b]);
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OBDFaultActionRef")]
        public String[] OBDFaultActionRefs
        {
            get { return obdFaultActionRefs; }
            set { obdFaultActionRefs = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("OBDFaultActionRoute")]
        public OBDFaultActionRoute[] OBDFaultActionRoutes
        {
            get
            {
                OBDFaultActionRoute[] values = new OBDFaultActionRoute[obdFaultActionRouteDictionary.Values.Count];
                obdFaultActionRouteDictionary.Values.CopyTo(values, 0);
                return values;
            }
            set
            {
                obdFaultActionRouteDictionary.Clear();
                
                if (value != null)
                {
                    for (uint b = 0; b < value.Length; b++)
                    {
                        obdFaultActionRouteDictionary.Add(value[b].Name, value[b]);
                    }
                }
            }
        }

        /// <summary>
        /// The XML element name, OBDCustomFieldDefinition, differs from the type name, so files
        /// must use the element name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("OBDCustomFieldDefinition")]
        public OBDCustomField[] OBDCustomFields
        {
            get
            {
                OBDCustomField[] values = new OBDCustomField[obdCustomFieldDictionary.Values.Count];
                obdCustomFieldDictionary.Values.CopyTo(values, 0);
                return values;
            }
            set
            {
                obdCustomFieldDictionary.Clear();
                
                if (value != null)
                {
                    for (uint b = 0; b < value.Length; b++)
                    {
                        obdCustomFieldDictionary.Add(value[b].Name, value[b]);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Fault entry whose three strings are saved as child elements. The service uses Name as its
    /// dictionary key.
    /// </summary>
    public class OBDFault
    {
        #region Private data
        private String name;
        private String component;
        private String appLink;
        
        #endregion

        #region Public properties

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public String Component
        {
            get { return this.component; }
            set { this.component = value; }
        }

        public String AppLink
        {
            get { return this.appLink; }
            set { this.appLink = value; }
        }
        
        #endregion
    }

    /// <summary>
    /// Same shape as OBDFault. Entries are kept in the action dictionary, keyed by Name.
    /// </summary>
    public class OBDFaultAction
    {
        #region Private data
        private String name;
        private String component;
        private String appLink;
        #endregion

        #region Public properties

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public String Component
        {
            get { return this.component; }
            set { this.component = value; }
        }

        public String AppLink
        {
            get { return this.appLink; }
            set { this.appLink = value; }
        }
        #endregion
    }

    /// <summary>
    /// Same shape as OBDFault. Entries are kept in the route dictionary, keyed by Name.
    /// </summary>
    public class OBDFaultActionRoute
    {
        #region Private data
        private String name;
        private String component;
        private String appLink;
        
        #endregion

        #region Public properties

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public String Component
        {
            get { return this.component; }
            set { this.component = value; }
        }

        public String AppLink
        {
            get { return this.appLink; }
            set { this.appLink = value; }
        }
        #endregion
    }

    /// <summary>
    /// Custom-field definition. It adds DataType and Default to the fields the other fault types
    /// have, and the service keys it by Name.
    /// </summary>
    public class OBDCustomField
    {
        #region Private data
        private String name;
        private String component;
        private String dataType;
        private String _default;
        private String appLink;
       
        #endregion

        #region Public properties

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public String Component
        {
            get { return this.component; }
            set { this.component = value; }
        }

        public String DataType
        {
            get { return this.dataType; }
            set { this.dataType = value; }
        }

        public String Default
        {
            get { return this._default; }
            set { this._default = value; }
        }

        public String AppLink
        {
            get { return this.appLink; }
            set { this.appLink = value; }
        }
        #endregion
    }
}
