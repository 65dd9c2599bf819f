/*
 * Describes a compound type built from an ordered list of field types, taken from bare types or
 * from the Field children of a Structure element. Each value operation walks the fields by index
 * and hands element i of the TextValue to field i's descriptor, so element order must match field
 * order. Writing and reading run the fields in turn on one DataStream, so the fields follow one
 * another. Parse wraps construction, so a bad structure, or a second one with the same name, is
 * traced and skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A structure type: its fields one after another in device memory. A value has one element
    /// per field. The SID defines one as &lt;Structure Name="..."&gt; with a Field element per
    /// field; StructureItem parameters then name it.
    /// </summary>
    [Serializable]
    public class StructureDescriptor : ICompoundDataTypeDescriptor
    {
        private readonly string _name;
        private readonly List<StructureFieldDescriptor> _fields;

        /// <summary>
        /// An unnamed structure of fields named Field0, Field1, ...
        /// </summary>
        public StructureDescriptor(IEnumerable<IDataTypeDescriptor> fieldTypes)
        {
            // The name stays null, so ToString gives "Structure"; for two types the fields are
            // named Field0 and Field1.
            _fields = fieldTypes.Select((type, index) => new StructureFieldDescriptor("Field" + index, type)).ToList();
        }

        private StructureDescriptor(XmlNode structureNode, string schemaVersion, IDictionary enumerationDescriptors, string namePrefix)
        {
            XmlAttribute name = structureNode.Attributes["Name"];
            if (name == null)
            {
                throw new FormatException("Missing Name attribute in Structure definition in SID file.");
            }
            // The prefix goes straight in front of the declared name, and the result is the key
            // Parse uses in the dictionary.
            _name = namePrefix + name.Value;
            _fields = new List<StructureFieldDescriptor>();
            foreach (XmlNode fieldNode in structureNode.ChildNodes)
            {
                if (fieldNode.Name.Equals("Field"))
                {
                    _fields.Add(new StructureFieldDescriptor(fieldNode, schemaVersion, enumerationDescriptors));
                }
                else
                {
                    // Other children are traced and skipped, XML comment nodes (named "#comment")
                    // among them.
                    Trace.WriteLine(string.Format("Unsupported element ({0}) found in Structure ({1}) in SID file.", fieldNode.Name, _name), "SID Parser");
                }
            }
            // Checked after the loop, so a structure whose children were all unsupported is
            // rejected as well.
            if (_fields.Count == 0)
            {
                throw new FormatException(string.Format("Structure ({0}) has no fields in SID file.", _name));
            }
        }

        /// <summary>
        /// Adds the parsed structure under its name; a malformed one is traced and left out.
        /// </summary>
        public static void Parse(XmlNode structureNode, string schemaVersion, Dictionary<string, StructureDescriptor> structureDescriptors,
            IDictionary enumerationDescriptors, string namePrefix)
        {
            SidXml.Parse("Structure", () =>
            {
                StructureDescriptor descriptor = new StructureDescriptor(structureNode, schemaVersion, enumerationDescriptors, namePrefix);
                // Dictionary.Add throws ArgumentException for a name already present, which
                // SidXml.Parse catches and traces, so the first definition stays.
                structureDescriptors.Add(descriptor.Name, descriptor);
            });
        }

        public string Name => _name;

        /// <summary>
        /// Callers get a read-only wrapper over the list.
        /// </summary>
        public IList<StructureFieldDescriptor> Fields => _fields.AsReadOnly();

        public TextValue ExtractFieldValue(TextValue value, int fieldIndex) => value[fieldIndex];

        /// <summary>
        /// A copy of the value with one field replaced.
        /// </summary>
        public TextValue InsertFieldValue(TextValue value, TextValue fieldValue, int fieldIndex)
        {
            // Elements is cloned so the caller's value keeps its old field; an index past the end
            // throws.
            TextValue[] elements = (TextValue[])value.Elements.Clone();
            elements[fieldIndex] = fieldValue;
            return new TextValue(elements);
        }

        /// <summary>
        /// Summed on each call: fields of 2 and 4 bytes give 6, and a nested structure adds its own
        /// total.
        /// </summary>
        public int ByteCount => _fields.Sum(f => f.DataTypeDescriptor.ByteCount);

        /// <summary>
        /// True when any field reports searchable data, nested structures included through their
        /// own answer.
        /// </summary>
        public bool SupportsTextSearch => _fields.Any(f => f.DataTypeDescriptor.SupportsTextSearch);

        /// <summary>
        /// A structure has no range; its fields have.
        /// </summary>
        public RangeLimitDescriptor DefaultMinimumRangeLimit() => null;

        public RangeLimitDescriptor DefaultMaximumRangeLimit() => null;

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum) => false;

        public bool CanParse(TextValue value)
        {
            if (value == null)
            {
                return false;
            }
            // A value with one element per field is used as is; otherwise its text is split on
            // spaces, so "1 2" is checked against a two-field structure.
            TextValue elements = value.ElementCount == _fields.Count ? value : TextValue.FromSpaceDelimited(value.ToString());
            if (elements.ElementCount != _fields.Count)
            {
                return false;
            }
            // Each element must pass its own field's check; the first failure ends the check.
            for (int i = 0; i < _fields.Count; i++)
            {
                if (!_fields[i].DataTypeDescriptor.CanParse(elements[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any partial input is accepted; the full check is left to CanParse.
        /// </summary>
        public bool IsPartialInputValid(TextValue value) => true;

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            for (int i = 0; i < _fields.Count; i++)
            {
                // Fields are written in declaration order, each taking its own byte count, the
                // same order ReadValueFromStream reads them in.
                _fields[i].DataTypeDescriptor.WriteValueToStream(value[i], dataStream);
            }
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // ToArray runs the reads in field order, so each field reads the bytes that follow the
            // previous field's.
            return new TextValue(_fields.Select(field => field.DataTypeDescriptor.ReadValueFromStream(dataStream)).ToArray());
        }

        /// <summary>
        /// Servlink has no structure type; each field has its own.
        /// </summary>
        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotSupportedException("Servlink has no type for structures.");
        }

        /// <summary>
        /// Field by field, the first differing field decides.
        /// </summary>
        public int Compare(TextValue value1, TextValue value2)
        {
            for (int i = 0; i < _fields.Count; i++)
            {
                // For example, (1, 5) against (1, 3) ties on field 0, and field 1's comparison of
                // 5 with 3 decides.
                int result = _fields[i].DataTypeDescriptor.Compare(value1[i], value2[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        public string FormatValue(IFormattable value, CultureInfo cultureInfo) => value.ToString(null, cultureInfo);

        public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo)
        {
            // Value i is formatted by field i's type, so passing more values than there are fields
            // throws.
            return values.Select((value, i) => _fields[i].DataTypeDescriptor.FormatValue(value, cultureInfo)).ToArray();
        }

        public TextValue ConvertCulture(TextValue value, CultureInfo cultureInfo)
        {
            return new TextValue(_fields.Select((field, i) => field.DataTypeDescriptor.ConvertCulture(value[i], cultureInfo)).ToArray());
        }

        /// <summary>
        /// Throws ArgumentException unless the space-separated text holds a valid value per field.
        /// </summary>
        public TextValue CreateValue(string value)
        {
            // For example, "3 abc" with an integer field and a string field splits into two
            // elements, which CanParse then checks one per field.
            TextValue elements = TextValue.FromSpaceDelimited(value);
            if (!CanParse(elements))
            {
                throw new ArgumentException(string.Format("The value \"{0}\" is not valid for structure {1}.", value, _name));
            }
            return elements;
        }

        public IConvertible[] ConvertToPrimitive(TextValue value)
        {
            // Each field is cast to a basic type descriptor, so a field that is itself compound
            // fails the cast with InvalidCastException.
            return _fields.Select((field, i) => ((IBasicDataTypeDescriptor)field.DataTypeDescriptor).ConvertToPrimitive(value[i])).ToArray();
        }

        public override bool Equals(object obj)
        {
            StructureDescriptor other = obj as StructureDescriptor;
            // Both the name and every field, compared in order by their own Equals, must match.
            return other != null && other._name == _name && other._fields.SequenceEqual(_fields);
        }

        /// <summary>
        /// Field count only, which equal structures always share.
        /// </summary>
        public override int GetHashCode() => _fields.Count;

        public override string ToString() => _name ?? "Structure";
    }
}
