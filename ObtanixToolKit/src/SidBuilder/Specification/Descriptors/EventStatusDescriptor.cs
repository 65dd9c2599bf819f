/*
 * Holds one event status definition: its name, the state, invoke and selector communication
 * parameters, command names, read and write security levels, and the attribute and event lists
 * shown in a property grid. The static Parse methods build one from an XML element, reading the
 * element's own attributes and then its child elements, and add it to a dictionary keyed by name,
 * leaving it out on a FormatException. Another constructor builds one from a runtime event status
 * descriptor instead. The constant-attribute methods at the end pass attribute changes on to every
 * event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.EventStatusDefinition;
namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    public sealed class EventStatusDescriptor : IEventStatusDetail, IDisposable
    {
        #region Fields

        /// <summary>
        /// Escaped full name; it is the dictionary key used by Parse and the only input to
        /// GetHashCode.
        /// </summary>
        private ParameterName _name;

        /// <summary>
        /// Start as empty strings, so a missing CommandName or CommandAllName attribute still
        /// leaves a non-null value.
        /// </summary>
        private string _commandName = string.Empty;
        private string _commandAllName = string.Empty;

        /// <summary>
        /// Each stays null when its communication element is absent or has no ParameterName; the
        /// parser requires only the state one.
        /// </summary>
        private ParameterName _stateCommParameterName;
        private ParameterName _invokeCommParameterName;
        private ParameterName _selectorCommParameterName;

        /// <summary>
        /// Both default to 0; ParseSecurityElement keeps the write level at least as high as the
        /// read level.
        /// </summary>
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        /// <summary>
        /// Holds constant and variable attributes together in document order; GetConstantAttributes
        /// and GetConstantAttributeCount filter it by IsConstant.
        /// </summary>
        private List<EventAttributeDescriptor> _attributes = new List<EventAttributeDescriptor>();
        private List<EventDescriptor> _events = new List<EventDescriptor>();

        /// <summary>
        /// Kept for ParseAttributeElement, which hands it to DataTypeParser.
        /// </summary>
        private string _schemaVersion;
        #endregion

        #region Constructors

        private EventStatusDescriptor()
        {
        }

        #region Parse
        /// <summary>
        /// Same as the four-argument overload with an empty name prefix.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode eventStatusNode, IDictionary eventStatusDescriptors)
        {
            Parse(schemaVersion, eventStatusNode, eventStatusDescriptors, string.Empty);
        }

        /// <summary>
        /// A FormatException from the constructor is swallowed, so a malformed element is simply
        /// not added. A duplicate name is not caught: IDictionary.Add throws ArgumentException for
        /// a key already present.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode eventStatusNode, IDictionary eventStatusDescriptors, string namePrefix)
        {
            try
            {
                EventStatusDescriptor descriptor =
                    new EventStatusDescriptor(schemaVersion, eventStatusNode, namePrefix);

                eventStatusDescriptors.Add(descriptor.Name, descriptor);

            } catch (FormatException)
            {
                
            }
        }
        #endregion
        /// <summary>
        /// Creates an otherwise empty descriptor; the name is used as given, without the dot
        /// doubling that parsing applies.
        /// </summary>
        public EventStatusDescriptor(string name)
        {
            _name = new ParameterName(name);
        }

        /// <summary>
        /// Copies the name and turns the source attributes into variable attributes, skipping the
        /// first one enumerated; with a single source attribute the list ends empty. Communication
        /// parameters, security levels, command names and events keep their defaults.
        /// </summary>
        public EventStatusDescriptor(Obtanix.Sid.Descriptors.EventStatusDescriptor eventStatusDescriptor)
        {
            _name = eventStatusDescriptor.Name;
            bool first = true;
            foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor desc in eventStatusDescriptor.Attributes)
            {
                if (first)
                {
                    first = false;
                } else
                {
                    EventVariableAttributeDescriptor attribute = new EventVariableAttributeDescriptor(desc.DataTypeDescriptor, desc.Name);
                    _attributes.Add(attribute);
                }
            }
            
        }

        /// <summary>
        /// The schema version is stored first because ParseAttributeElement passes it to
        /// DataTypeParser. XML attributes are read before children so _name appears in Trace
        /// messages from child parsing; a FormatException is traced and rethrown.
        /// </summary>
        public EventStatusDescriptor(string schemaVersion, XmlNode eventStatusNode, string namePrefix)
        {
            _schemaVersion = schemaVersion;
            try
            {
                ParseAttributes(eventStatusNode, namePrefix);
                ParseSubElements(eventStatusNode);

            }
            catch (FormatException e)
            {
                Trace(e.Message);
                throw e;
            }
        }
   #endregion

        /// <summary>
        /// Disposes every attribute and event, then empties both lists, so a second call finds
        /// nothing left to dispose.
        /// </summary>
        public void Dispose()
        {
            foreach (EventAttributeDescriptor attribute in _attributes)
            {
                attribute.Dispose();
            }
            foreach (EventDescriptor eventDescriptor in _events)
            {
                eventDescriptor.Dispose();
            }
            _attributes.Clear();
            _events.Clear();
        }

        #region Properties
        /// <summary>
        /// Read-only in the grid; only the constructors and parsing set the name.
        /// </summary>
        [DisplayName("Occurred Events Array")]
        [Category("Event Monitoring Parameters")]
        [ReadOnly(true)]
        public ParameterName Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The Editor attribute limits picking to parameters passing
        /// Int32ParameterDescriptorFilter; the property itself accepts any ParameterName, including
        /// null.
        /// </summary>
        [Category("Event Monitoring Parameters")]
        [Editor(typeof(ParameterNameEditor<Int32ParameterDescriptorFilter>), typeof(UITypeEditor))]
        [DisplayName("State")]
        [Description("A parameter that changes value when the events are updated on the device and triggers a read of the OccurredEvents parameter.")]
        public ParameterName StateCommunicationParameterName
        {
            get { return _stateCommParameterName; }
            set { _stateCommParameterName = value; }
        }

        [DisplayName("Invoke")]
        [Category("Command Parameters")]
        [Editor(typeof(ParameterNameEditor<BooleanParameterDescriptorFilter>), typeof(UITypeEditor))]
        [Description("The parameter used to invoke the command and to indicate command status.")]
        public ParameterName InvokeCommuncationParameterName
        {
            get { return _invokeCommParameterName; }
            set { _invokeCommParameterName = value; }
        }

        [DisplayName("Selector")]
        [Editor(typeof(ParameterNameEditor<SignedInt32ParameterDescriptorFilter>), typeof(UITypeEditor))]
        [Description("The parameter that selects which events the command is applied to.")]
        [Category("Command Parameters")]
        public ParameterName SelectorCommuncationParameterName
        {
            get { return _selectorCommParameterName; }
            set { _selectorCommParameterName = value; }
        }

        [Description("The name for the command when applied to selected events.")]
        [Category("Command Names")]
        [DisplayName("Selected Events")]
        public string CommandName
        {
            get { return _commandName; }
            set { _commandName = value; }
        }

        [Category("Command Names")]
        [DisplayName("All Events")]
        [Description("The name for the command when applied to all events.")]
        public string CommandAllName
        {
            get { return _commandAllName; }
            set { _commandAllName = value; }
        }

        [DisplayName("Read Security Level")]
        [Description("The minimum security level required to read this item's value.")]
        [DefaultValue(0)]
        [Category("Security")]
        public int ReadSecurityLevel
        {
            get { return _readSecurityLevel; }
            set { _readSecurityLevel = value; }
        }

        [DisplayName("Write Security Level")]
        [Description("The minimum security level required to invoke the command.")]
        [DefaultValue(0)]
        [Category("Security")]
        public int WriteSecurityLevel
        {
            get { return _writeSecurityLevel; }
            set { _writeSecurityLevel = value; }
        }

        [Category("Display")]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// The setter swaps the list object itself; Dispose, Equals and the constant-attribute
        /// methods all use whichever list is current.
        /// </summary>
        [DisplayName("Attributes")]
        [Description("List of the attributes defined for this Event Status.  This list contains both variable and constant attributes.  Only constant attributes can be modified.")]
        [Editor(typeof(EventAttributeDescriptorListSelector), typeof(UITypeEditor))]
        [Category("Event Data")]
        public List<EventAttributeDescriptor> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        [DisplayName("Events")]
        [Description("List of the events that are defined for this Event Status.")]
        [Editor(typeof(EventDescriptorListSelector), typeof(UITypeEditor))]
        [Category("Event Data")]
        public List<EventDescriptor> Events
        {
            get { return _events; }
            set { _events = value; }
        }
        #endregion

        /// <summary>
        /// Compares name, communication parameters, security levels and strings, then the attribute
        /// and event lists element by element in order, so the same items in a different order are
        /// not equal.
        /// </summary>
        public override bool Equals(Object obj)
        {

            if (obj == this) return true;
            EventStatusDescriptor member = obj as EventStatusDescriptor;
            if (null == member)
                return false;
            return Object.Equals(_name, member._name) &&
                Object.Equals(_stateCommParameterName, member._stateCommParameterName) &&
                Object.Equals(_invokeCommParameterName, member._invokeCommParameterName) &&
                Object.Equals(_selectorCommParameterName, member._selectorCommParameterName) &&
                   _readSecurityLevel == member._readSecurityLevel &&
                   _writeSecurityLevel == member._writeSecurityLevel &&
                   String.Equals(_description, member._description) &&
                   String.Equals(_commandName, member._commandName) &&
                   String.Equals(_commandAllName, member._commandAllName) &&
                   ArrayEquals(Attributes.ToArray(), member.Attributes.ToArray()) &&
                   ArrayEquals(Events.ToArray(), member.Events.ToArray());

        }
        /// <summary>
        /// Uses only the name, which agrees with Equals because equal instances always have equal
        /// names.
        /// </summary>
        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }

        /// <summary>
        /// Counts attributes whose IsConstant is true; an empty list gives 0.
        /// </summary>
        public int GetConstantAttributeCount()
        {
            int numconst = 0;

            foreach (EventAttributeDescriptor attribute in _attributes)
            {
                if (attribute.IsConstant)
                {
                    ++numconst;
                }
            }
            return numconst;
        }
        #region Private stuff

        #region Schema v0.2
        /// <summary>
        /// Name is required and its absence throws a FormatException; CommandName and
        /// CommandAllName are optional, and any other XML attribute is only traced. Each dot in the
        /// name is doubled before the prefix is added, so Name "Pump.Alarms" with prefix "Dev."
        /// gives "Dev.Pump..Alarms"; the prefix itself is not changed.
        /// </summary>
        private void ParseAttributes(XmlNode eventStatusNode, string namePrefix)
        {
            XmlNode eventStatusNameNode = null;
            XmlNode commandNameNode = null;
            XmlNode commandAllNameNode = null;

            foreach (XmlNode attribute in eventStatusNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    eventStatusNameNode = attribute;
                }
                else if (attribute.Name.Equals("CommandName"))
                {
                    commandNameNode = attribute;
                }
                else if (attribute.Name.Equals("CommandAllName"))
                {
                    commandAllNameNode = attribute;
                }
                else
                {
                    // _name is still null at this point, so the traced message shows a blank name.
                    Trace(string.Format("Unexpected attribute ({0})", attribute.Name));
                }
            }

            if ((eventStatusNameNode == null))
            {
                throw new FormatException("Missing attributes");
            }
            else
            {
                string eventStatusName = eventStatusNameNode.Value;
                eventStatusName = eventStatusName.Replace(".", "..");
                _name = new ParameterName(namePrefix + eventStatusName);

                if (commandNameNode != null)
                {
                    _commandName = commandNameNode.Value;
                }

                if (commandAllNameNode != null)
                {
                    _commandAllName = commandAllNameNode.Value;
                }

            }
        }

        /// <summary>
        /// Dispatches each child element by its name. Events are built inside the loop, so each
        /// Event element sees only the Attribute elements that come before it. After the loop at
        /// least one Event, one Attribute and a state communication parameter are required,
        /// otherwise a FormatException is thrown.
        /// </summary>
        private void ParseSubElements(XmlNode eventStatusNode)
        {
            List<EventDescriptor> eventsList = new List<EventDescriptor>();
            List<EventAttributeDescriptor> attributeList = new List<EventAttributeDescriptor>();
            foreach (XmlNode node in eventStatusNode.ChildNodes)
            {
                if (node.Name.Equals("Attribute"))
                {
                    ParseAttributeElement(node, attributeList);

                }
                else if (node.Name.Equals("Event"))
                {
                    // _attributes becomes the same list object being filled, but the constant
                    // count passed below is fixed at this moment.
                    _attributes = attributeList;
                    eventsList.Add(new EventDescriptor(node, _attributes, GetConstantAttributeCount()));
                }
                else if (node.Name.Equals("Security"))
                {
                    ParseSecurityElement(node);
                }
                else if (node.Name.Equals("Description"))
                {
                    // A later Description element replaces an earlier one.
                    _description = node.InnerText;
                }
                else if (node.Name.Equals("StateCommunicationProperties"))
                {
                    _stateCommParameterName = ParseCommunicationParameters(node);
                }
                else if (node.Name.Equals("CommandCommunicationProperties"))
                {
                    _invokeCommParameterName = ParseCommunicationParameters(node);
                }
                else if (node.Name.Equals("SelectorCommunicationProperties"))
                {
                    _selectorCommParameterName = ParseCommunicationParameters(node);
                }
                else
                {
                    Trace(string.Format("Unsupported Element ({0})", node.Name));
                }
            }

            if (eventsList.Count < 1 || attributeList.Count < 1)
            {
                throw new FormatException("Missing Event/Attribute elements");
            }


            // Invoke and selector parameters may stay null; only the state parameter is mandatory.
            if ((_stateCommParameterName == null))
            {
                throw new FormatException("Missing StateCommunicationProperties element");
            }

            // Set through the property so the parsed events replace the empty initial list.
            Events = eventsList;
        }

        /// <summary>
        /// Returns the value of the ParameterName XML attribute, or null when it is missing or
        /// empty; other attributes are ignored without a trace.
        /// </summary>
        private ParameterName ParseCommunicationParameters(XmlNode communicationParameterElement)
        {
            string parameterName = null;
            foreach (XmlNode node in communicationParameterElement.Attributes)
            {
                if (node.Name.Equals("ParameterName"))
                {
                    parameterName = node.Value;
                }
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                return null;
            }

            return new ParameterName(parameterName);
        }

        /// <summary>
        /// Requires Name and IsConst attributes and a first child holding the data type; later
        /// Description children are kept and other children traced. The data type is parsed with a
        /// fresh empty Hashtable each time, and IsConst chooses a constant or variable attribute
        /// descriptor, which is appended to the given list.
        /// </summary>
        private void ParseAttributeElement(XmlNode attributeElement, IList attributes)
        {

            XmlNode nameNode = null;
            XmlNode isConstNode = null;

            foreach (XmlNode node in attributeElement.Attributes)
            {
                if (node.Name.Equals("Name"))
                {
                    nameNode = node;
                }
                else if (node.Name.Equals("IsConst"))
                {
                    isConstNode = node;
                }
                else
                {
                    Trace(string.Format("Unexpected attribute ({0}) in Attribute", node.Name));
                }
            }

            if ((nameNode == null) || (isConstNode == null))
            {
                throw new FormatException("Missing attributes in Attribute");
            }

            if (attributeElement.ChildNodes.Count < 1)
            {
                throw new FormatException(String.Format("Missing data type element in Attribute ({0})", nameNode.Value));
            }
            // FirstChild is taken as the data type element, so the data type must come before any
            // Description.
            IDataTypeDescriptor dataTypeDescriptor = new DataTypeParser(_schemaVersion, new Hashtable()).ParseDataType(attributeElement.FirstChild);

            if (dataTypeDescriptor == null)
            {
                throw new FormatException(string.Format("Invalid data type ({0}) in Attribute ({1})", attributeElement.FirstChild.Name, nameNode.Value));
            }
            string description = null;
            foreach (XmlNode childNode in attributeElement.ChildNodes)
            {
                if (childNode != attributeElement.FirstChild)
                {
                    if (childNode.Name.Equals("Description"))
                    {
                        description = childNode.InnerText;
                    }
                    else
                    {
                        Trace(string.Format("Unsupported Element ({0}) in Attribute ({1})", childNode.Name, nameNode.Value));
                    }
                }
            }

            // Lower-casing lets "True" or "FALSE" parse; XmlConvert.ToBoolean accepts true, false,
            // 1 and 0, and anything else throws a FormatException that aborts the whole event
            // status.
            bool isConstant = XmlConvert.ToBoolean(isConstNode.Value.ToLower());

            EventAttributeDescriptor attribute = null;

            if (isConstant)
            {
                attribute = new EventConstantAttributeDescriptor(dataTypeDescriptor, nameNode.Value);
            }
            else
            {
                attribute = new EventVariableAttributeDescriptor(dataTypeDescriptor, nameNode.Value);
            }
            // An empty Description element leaves the descriptor's own description as it was.
            if (!string.IsNullOrEmpty(description))
            {
                attribute.Description = description;
            }
            attributes.Add(attribute);
        }


        /// <summary>
        /// Level defaults to 0 when absent and throws a FormatException when not an integer. The
        /// write level never ends below the read level, in either element order: Write 2 then Read
        /// 3 gives read 3 and write 3, and Read 3 then Write 2 also gives write 3. An unknown or
        /// missing Operation is only traced.
        /// </summary>
        private void ParseSecurityElement(XmlNode securityNode)
        {
            string operation = string.Empty;
            int level = 0;

            foreach (XmlNode attribute in securityNode.Attributes)
            {
                if (attribute.Name.Equals("Operation"))
                {
                    operation = attribute.Value;
                }
                else if (attribute.Name.Equals("Level"))
                {
                    level = XmlConvert.ToInt32(attribute.Value);
                }
                else
                {
                    Trace(string.Format("Unexpected security attribute ({0})", attribute.Name));
                }
            }

            if (operation.Equals("Read"))
            {
                _readSecurityLevel = level;
                //Make sure that the write level is at least as much as the read level.
                _writeSecurityLevel = Math.Max(_readSecurityLevel, _writeSecurityLevel);
            }
            else if (operation.Equals("Write"))
            {
                _writeSecurityLevel = Math.Max(_readSecurityLevel, level);
            }
            else
            {
                Trace(string.Format("Unsupported Security Operation ({0})", operation));
            }
        }
        #endregion
        /// <summary>
        /// Writes to the trace listeners under the category "SID Parser", naming the event status;
        /// before the name is parsed the name appears blank.
        /// </summary>
        private void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("{0} in EventStatus ({1}) in SID file.", message, _name),
                "SID Parser");
        }

        /// <summary>
        /// True for the same reference or two nulls; false for one null or a differing runtime
        /// array type, length or rank; multidimensional arrays throw. Otherwise items are compared
        /// pairwise with Object.Equals, so each element type's own Equals decides.
        /// </summary>
        private bool ArrayEquals(Array a1, Array a2)
        {
            if (a1 == a2)
            {
                return true;
            }

            if (a1 == null || a2 == null ||
                a1.GetType() != a2.GetType() ||
                a1.Length != a2.Length ||
                a1.Rank != a2.Rank)
            {
                return false;
            }

            if (a1.Rank != 1)
            {
                throw new ArgumentException("can't compare multidimensional arrays");
            }

            for (int i = 0; i < a1.Length; ++i)
            {
                if (!Object.Equals(a1.GetValue(i), a2.GetValue(i)))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Constant attribute behaviors

        /// <summary>
        /// Builds a new list on every get, so changing the result does not affect _attributes. Each
        /// attribute with IsConstant set must be an EventConstantAttributeDescriptor, or the cast
        /// throws InvalidCastException.
        /// </summary>
        [Browsable(false)]
        public List<EventConstantAttributeDescriptor> GetConstantAttributes
        {
            get
            {
                List<EventConstantAttributeDescriptor> attributes = new List<EventConstantAttributeDescriptor>();

                foreach (EventAttributeDescriptor attribute in _attributes)
                {
                    if (attribute.IsConstant)
                    {
                        attributes.Add((EventConstantAttributeDescriptor)attribute);
                    }
                }

                return attributes;
            }
        }

        /// <summary>
        /// Passes the changed constant attribute to each event's ChangeConstantEntryType.
        /// </summary>
        public void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor)
        {
            foreach (EventDescriptor eventDescriptor in _events)
            {
                eventDescriptor.ChangeConstantEntryType(attributeDescriptor);
            }
        }

        /// <summary>
        /// Removes the attribute's entry from each event's Constants collection; the attribute list
        /// itself is not changed here.
        /// </summary>
        public void RemoveConstantEntry(EventConstantAttributeDescriptor attributeDescriptor)
        {
            foreach (EventDescriptor eventDescriptor in _events)
            {
                eventDescriptor.Constants.Remove(attributeDescriptor);
            }
        }

        /// <summary>
        /// For a newly added event: gives it an entry for every current constant attribute.
        /// </summary>
        public void AddChangeConstantEntry(EventDescriptor eventDescriptor)
        {
            foreach (EventConstantAttributeDescriptor attributeDescriptor in GetConstantAttributes)
            {
                eventDescriptor.AddAndIntializeConstantEntry(attributeDescriptor);
            }
        }
        /// <summary>
        /// For a newly added constant attribute: gives every existing event an entry for it. The
        /// attribute list itself is not changed here.
        /// </summary>
        public void AddChangeConstantEntry(EventConstantAttributeDescriptor attributeDesciptor)
        {
            foreach (EventDescriptor eventDescriptor in _events)
            {
                eventDescriptor.AddAndIntializeConstantEntry(attributeDesciptor);
            }
        }

        #endregion
    }
}
