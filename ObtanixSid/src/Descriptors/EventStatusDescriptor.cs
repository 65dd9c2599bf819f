using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device's list of active events, with commands (such as acknowledge) that apply to
    /// selected events or to all:
    /// &lt;EventStatus Name="Alarms" CommandName="Acknowledge" CommandAllName="Acknowledge All"&gt;
    /// with CommunicationProperties (the events array), StateCommunicationProperties (a state
    /// word and the event count, which change when the list changes), CommandCommunicationProperties,
    /// SelectorCommunicationProperties (the event a command applies to), Security, one Attribute
    /// per column of an event (data type first; IsConst attributes are not read from the device
    /// but given per event) and one Event per known event with its Constant values.
    /// </summary>
    [Serializable]
    public class EventStatusDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly string _commandName;
        private readonly string _commandAllName;
        private readonly List<AttributeDescriptor> _attributes;
        private readonly List<EventDescriptor> _events = new List<EventDescriptor>();
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        private List<CommandDescriptor> _commands;

        /// <summary>
        /// An event status of the given columns and no commands.
        /// </summary>
        public EventStatusDescriptor(List<AttributeDescriptor> attributes)
        {
            _name = new ParameterName();
            _attributes = attributes;
            _commands = new List<CommandDescriptor>();
        }

        /// <summary>
        /// An event status read from elsewhere than a SID, such as an object file: its columns
        /// only, with no commands and no known events.
        /// </summary>
        internal EventStatusDescriptor(ParameterName name, List<AttributeDescriptor> attributes)
            : this(attributes)
        {
            _name = name;
        }

        private EventStatusDescriptor(string schemaVersion, XmlNode eventStatusNode, IDictionary enumerationDescriptors, string namePrefix)
        {
            string name = SidXml.Attribute(eventStatusNode, "Name", null);
            if (name == null)
            {
                throw new FormatException("Missing Name attribute in EventStatus in SID file.");
            }
            _name = new ParameterName(namePrefix + name.Replace(".", ".."));
            _commandName = SidXml.Attribute(eventStatusNode, "CommandName", string.Empty);
            _commandAllName = SidXml.Attribute(eventStatusNode, "CommandAllName", string.Empty);
            _attributes = new List<AttributeDescriptor>();
            foreach (XmlNode node in eventStatusNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "CommunicationProperties": CommunicationProperties = CommunicationProperties.Parse(node); break;
                    case "StateCommunicationProperties": StateCommunicationProperties = CommunicationProperties.Parse(node); break;
                    case "CommandCommunicationProperties": CommandCommunicationProperties = CommunicationProperties.Parse(node); break;
                    case "SelectorCommunicationProperties": SelectorCommunicationProperties = CommunicationProperties.Parse(node); break;
                    case "Security": SidXml.ParseSecurity(node, ref _readSecurityLevel, ref _writeSecurityLevel, "EventStatus " + _name); break;
                    case "Attribute": _attributes.Add(new AttributeDescriptor(schemaVersion, node, enumerationDescriptors)); break;
                    case "Event": _events.Add(new EventDescriptor(node, _attributes.Count(attribute => attribute.IsConstant))); break;
                    default: Trace.WriteLine(string.Format("Unsupported element ({0}) in EventStatus ({1}) in SID file.", node.Name, _name), "SID Parser"); break;
                }
            }
            if (_attributes.Count < 1 || CommunicationProperties == null || StateCommunicationProperties == null)
            {
                throw new FormatException(string.Format("EventStatus ({0}) needs attributes and its events and state communication properties.", _name));
            }
            _commands = CreateCommands();
        }

        /// <summary>
        /// Adds the event status under its name; a malformed one is traced and left out.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode eventStatusNode, IDictionary eventStatusDescriptors, IDictionary enumerationDescriptors,
            string namePrefix = null)
        {
            SidXml.Parse("EventStatus", () =>
            {
                EventStatusDescriptor descriptor = new EventStatusDescriptor(schemaVersion, eventStatusNode, enumerationDescriptors, namePrefix);
                eventStatusDescriptors.Add(descriptor.Name, descriptor);
            });
        }

        public ParameterName Name => _name;

        public string CommandName => _commandName;

        public string CommandAllName => _commandAllName;

        public List<AttributeDescriptor> Attributes => _attributes;

        /// <summary>
        /// The events the SID knows, with the values of the constant attributes.
        /// </summary>
        public List<EventDescriptor> Events => _events;

        public List<CommandDescriptor> Commands => _commands;

        public CommunicationProperties CommunicationProperties { get; private set; }
        public CommunicationProperties StateCommunicationProperties { get; private set; }
        public CommunicationProperties CommandCommunicationProperties { get; private set; }
        public CommunicationProperties SelectorCommunicationProperties { get; private set; }

        public int ReadSecurityLevel => _readSecurityLevel;

        public int WriteSecurityLevel => _writeSecurityLevel;

        /// <summary>
        /// A command can pick single events only when the device has a selector.
        /// </summary>
        public bool IsSelectionSupported => SelectorCommunicationProperties != null;

        public bool IsHidden => false;

        public bool SupportsTextSearch => false;

        /// <summary>
        /// Tools saved before commands were kept hold none; they are built again from the names.
        /// </summary>
        public void FinishDeserializing(StreamingContext context)
        {
            if (_commands == null)
            {
                _commands = CreateCommands();
            }
        }

        /// <summary>
        /// A command is named only with a command parameter; it writes True to it (8-bit).
        /// </summary>
        private List<CommandDescriptor> CreateCommands()
        {
            List<CommandDescriptor> commands = new List<CommandDescriptor>();
            if (CommandCommunicationProperties != null)
            {
                if (!string.IsNullOrEmpty(_commandName))
                {
                    commands.Add(new CommandDescriptor(_commandName, false));
                }
                if (!string.IsNullOrEmpty(_commandAllName))
                {
                    commands.Add(new CommandDescriptor(_commandAllName, true));
                }
            }
            return commands;
        }

        public override bool Equals(object obj)
        {
            EventStatusDescriptor other = obj as EventStatusDescriptor;
            return other != null && Equals(other._name, _name) && other._commandName == _commandName && other._commandAllName == _commandAllName &&
                   Equals(other.CommunicationProperties, CommunicationProperties) && Equals(other.StateCommunicationProperties, StateCommunicationProperties) &&
                   Equals(other.CommandCommunicationProperties, CommandCommunicationProperties) &&
                   Equals(other.SelectorCommunicationProperties, SelectorCommunicationProperties) && other._attributes.SequenceEqual(_attributes);
        }

        public override int GetHashCode() => _name.GetHashCode();

        public override string ToString() => _name.DisplayName;

        [Serializable]
        public class AttributeDescriptor : IEventAttributeDescriptor
        {
            internal AttributeDescriptor(string name, IDataTypeDescriptor dataTypeDescriptor)
            {
                Name = name;
                DataTypeDescriptor = dataTypeDescriptor;
            }

            internal AttributeDescriptor(string schemaVersion, XmlNode attributeNode, IDictionary enumerationDescriptors)
            {
                Name = SidXml.Attribute(attributeNode, "Name", null);
                string isConstant = SidXml.Attribute(attributeNode, "IsConst", null);
                DataTypeDescriptor = new DataTypeParser(schemaVersion, enumerationDescriptors).ParseDataType(attributeNode.FirstChild, null);
                if (Name == null || isConstant == null || DataTypeDescriptor == null)
                {
                    throw new FormatException(string.Format("Missing Name, IsConst or data type in Attribute ({0}).", Name));
                }
                IsConstant = SidXml.ToBoolean(isConstant);
                Description = attributeNode.SelectSingleNode("Description")?.InnerText;
            }

            public string Name { get; private set; }

            public IDataTypeDescriptor DataTypeDescriptor { get; private set; }

            public bool IsConstant { get; private set; }

            public string Description { get; private set; }

            public override bool Equals(object obj)
            {
                AttributeDescriptor other = obj as AttributeDescriptor;
                return other != null && other.Name == Name && other.IsConstant == IsConstant && Equals(other.DataTypeDescriptor, DataTypeDescriptor);
            }

            public override int GetHashCode() => Name.GetHashCode();
        }

        [Serializable]
        public class CommandDescriptor
        {
            internal CommandDescriptor(string name, bool isCommandAll)
            {
                Name = name;
                IsCommandAll = isCommandAll;
            }

            public string Name { get; private set; }

            /// <summary>
            /// True for the command that applies to all events.
            /// </summary>
            public bool IsCommandAll { get; private set; }

            public IDataTypeDescriptor DataTypeDescriptor => new BooleanDescriptor(8);

            public TextValue InvokeValue => new TextValue(bool.TrueString);

            public override bool Equals(object obj)
            {
                CommandDescriptor other = obj as CommandDescriptor;
                return other != null && other.Name == Name && other.IsCommandAll == IsCommandAll;
            }

            public override int GetHashCode() => Name.GetHashCode() ^ (IsCommandAll ? 1 : 0);
        }

        /// <summary>
        /// A known event: its identifier and a Constant value per constant attribute, in the order
        /// of those attributes.
        /// </summary>
        [Serializable]
        public class EventDescriptor
        {
            internal EventDescriptor(XmlNode eventNode, int constantCount)
            {
                string identifier = SidXml.Attribute(eventNode, "Identifier", null);
                if (identifier == null)
                {
                    throw new FormatException("Missing Identifier in Event.");
                }
                Identifier = XmlConvert.ToInt32(identifier);
                Constants = eventNode.SelectNodes("Constant").Cast<XmlNode>().Select(node => new TextValue(node.InnerText)).ToArray();
                if (Constants.Length != constantCount)
                {
                    throw new FormatException(string.Format("Event {0} has {1} constants for {2} constant attributes.", Identifier, Constants.Length, constantCount));
                }
                Description = eventNode.SelectSingleNode("Description")?.InnerText;
            }

            public int Identifier { get; private set; }

            public TextValue[] Constants { get; private set; }

            public string Description { get; private set; }
        }
    }
}
