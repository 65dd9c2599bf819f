/*
 * Builds the descriptor of one structure-typed parameter from its StructureItem node and splits it
 * into one field parameter per field of the named structure type. Parse is the entry point: it
 * runs the private constructor inside SidXml.Parse, then adds the structure to its own table and
 * each field descriptor to the general parameter table. The constructor resolves the structure
 * type first and reads the child elements. Only then does it create the field descriptors, because
 * each field takes the structure's communication properties, its access and its slot of the
 * initial value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A parameter whose value is a structure: &lt;StructureItem Name="Amp" Access="ReadWrite"
    /// Structure="RtIO"&gt; with CommunicationProperties, InitialValue (the fields' values
    /// separated by spaces), Security and Description children. Each field is also a parameter of
    /// its own, "Amp.Gain", added to the parameter table.
    /// </summary>
    [Serializable]
    public class StructureParameterDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly StructureDescriptor _dataType;
        private readonly AccessType _access;
        private readonly CommunicationProperties _communication;
        private readonly TextValue _initialValue;
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        private readonly string _description;
        /// <summary>
        /// One entry per field of _dataType, in the same order, so index i here matches Fields[i]
        /// and the i-th value of _initialValue.
        /// </summary>
        private readonly List<StructureFieldParameterDescriptor> _fieldParameterDescriptors = new List<StructureFieldParameterDescriptor>();

        private StructureParameterDescriptor(XmlNode itemNode, Dictionary<string, StructureDescriptor> structureDescriptors, string namePrefix)
        {
            string name = SidXml.Attribute(itemNode, "Name", null);
            string structureName = SidXml.Attribute(itemNode, "Structure", null);
            // TryGetValue fills _dataType while it checks. A missing Name, a missing Structure or
            // a structure name that is not in structureDescriptors all raise the same
            // FormatException, so the structures must already be in that dictionary when items are
            // parsed.
            if (name == null || structureName == null || !structureDescriptors.TryGetValue(structureName, out _dataType))
            {
                throw new FormatException(string.Format("Missing name or unknown structure ({0}) in StructureItem ({1}) in SID file.", structureName, name));
            }
            // A null namePrefix concatenates as empty, so the name is then just the Name
            // attribute.
            _name = new ParameterName(namePrefix + name);
            XmlNode accessNode = itemNode.Attributes["Access"];
            // Without an Access attribute the item gets AccessType.None.
            _access = accessNode == null ? AccessType.None : AccessTypeFunctions.Parse(accessNode, "StructureItem " + _name);
            foreach (XmlNode node in itemNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "CommunicationProperties": _communication = CommunicationProperties.Parse(node); break;
                    // The structure type splits the text into field values; a later InitialValue
                    // element replaces an earlier one.
                    case "InitialValue": _initialValue = _dataType.CreateValue(node.InnerText); break;
                    case "Security": SidXml.ParseSecurity(node, ref _readSecurityLevel, ref _writeSecurityLevel, "StructureItem " + _name); break;
                    case "Description": _description = node.InnerText; break;
                    default: Trace.WriteLine(string.Format("Unsupported element ({0}) in StructureItem ({1}) in SID file.", node.Name, _name), "SID Parser"); break;
                }
            }
            // Runs after the child loop so every field sees the final communication properties and
            // initial value; with no InitialValue element, _initialValue?[i] gives each field a
            // null initial value.
            for (int i = 0; i < _dataType.Fields.Count; i++)
            {
                _fieldParameterDescriptors.Add(new StructureFieldParameterDescriptor(_communication, _access,
                    _initialValue?[i], _dataType.Fields[i], _name, i));
            }
        }

        /// <summary>
        /// Adds the structure parameter, and its fields to the parameter table; a malformed one is
        /// traced and left out.
        /// </summary>
        public static void Parse(XmlNode itemNode, Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors,
            Dictionary<string, StructureDescriptor> structureDescriptors, IDictionary parameterDescriptors, string namePrefix)
        {
            SidXml.Parse("StructureItem", () =>
            {
                StructureParameterDescriptor descriptor = new StructureParameterDescriptor(itemNode, structureDescriptors, namePrefix);
                // The structure is added before its fields, so if adding a field throws, the
                // structure entry and any fields added before it stay in the tables;
                // Dictionary.Add throws on a name already present.
                structureParameterDescriptors.Add(descriptor.Name, descriptor);
                foreach (StructureFieldParameterDescriptor field in descriptor._fieldParameterDescriptors)
                {
                    parameterDescriptors.Add(field.Name, field);
                }
            });
        }

        public ParameterName Name => _name;

        public StructureDescriptor DataType => _dataType;

        public IList<StructureFieldDescriptor> Fields => _dataType.Fields;

        /// <summary>
        /// A read-only wrapper over the live list, so callers can't add or remove fields.
        /// </summary>
        public IList<StructureFieldParameterDescriptor> FieldParameterDescriptors => _fieldParameterDescriptors.AsReadOnly();

        public AccessType Access => _access;

        public CommunicationProperties Communication => _communication;

        public TextValue InitialValue => _initialValue;

        public int ReadSecurityLevel => _readSecurityLevel;

        public int WriteSecurityLevel => _writeSecurityLevel;

        public string Description => _description;

        public bool IsReadOnly => AccessTypeFunctions.IsReadOnly(_access);

        public bool IsHidden => AccessTypeFunctions.IsHidden(_access);

        public bool IsSetting => AccessTypeFunctions.IsSetting(_access);

        public bool SupportsTextSearch => _dataType.SupportsTextSearch;

        /// <summary>
        /// A setting needs an initial value to be created from defaults.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues => !(IsSetting && _initialValue == null);

        public override string ToString() => _name.DisplayName;
    }
}
