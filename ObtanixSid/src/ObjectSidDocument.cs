/*
 * Turns the debugging information of an ELF object file into parameter, enumeration and event
 * status descriptors, all in the constructor. For each static variable that has an address and a
 * name, Add removes typedef, const and volatile layers and then branches: structures recurse
 * member by member with each offset added to the address, arrays go to AddArray, and base or
 * enumeration types go to DataType. AddArray turns character arrays into strings and arrays of
 * structures into event statuses, whose addresses EventStatusAddress returns. _debugInfo is set
 * only while the constructor runs, so every helper that reads it must run inside the constructor;
 * subclasses add parameters through AddParameter, which does not read it. The ISidDocument members
 * report the collected tables and fixed answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid.ObjectFile;

namespace Obtanix.Sid
{
    /// <summary>
    /// The parameters of a device application as its object file (*.cof, *.out, *.abs: ELF with
    /// debugging information) declares them: each static variable becomes a parameter at its
    /// address, with a data type from its declared type. Structure members become parameters of
    /// their own ("Limit.Low"); an array of characters is a string; an array of structures whose
    /// first member is an integer (the event identifier) is an event status, its other members the
    /// attributes. Variables of other types are left out. The object file names no identifier,
    /// so the application is identified by the file's name.
    /// </summary>
    public class ObjectSidDocument : ISidDocument
    {
        /// <summary>
        /// The file name without its extension, or the given identifier, serves as specification,
        /// identifier and description alike.
        /// </summary>
        private readonly string _name;
        private readonly bool _littleEndian;
        /// <summary>
        /// Keyed by descriptor name; a later parameter with the same name replaces the earlier one.
        /// </summary>
        private readonly Hashtable _parameterDescriptors = new Hashtable();
        private readonly Hashtable _eventStatusDescriptors = new Hashtable();
        /// <summary>
        /// Kept beside the descriptors because EventStatusDescriptor carries no address; a
        /// descriptor not added here makes EventStatusAddress throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ParameterName, uint> _eventStatusAddresses = new Dictionary<ParameterName, uint>();
        /// <summary>
        /// Keyed by the name before dots are doubled, so variables sharing an enumeration name
        /// share one descriptor.
        /// </summary>
        private readonly Dictionary<string, EnumerationDescriptor> _enumerations = new Dictionary<string, EnumerationDescriptor>();
        /// <summary>
        /// Non-null only during the public constructor; Find and Address are reached through it.
        /// </summary>
        private ElfDebugInfo _debugInfo;

        public ObjectSidDocument(string objectFileName)
        {
            _name = Path.GetFileNameWithoutExtension(objectFileName);
            _debugInfo = new ElfDebugInfo(objectFileName);
            _littleEndian = _debugInfo.IsLittleEndian;
            foreach (ElfDebugInfo.Entry unit in _debugInfo.Units)
            {
                foreach (ElfDebugInfo.Entry entry in unit.Children.Where(e => e.Tag == ElfDebugInfo.TagVariable))
                {
                    // Variables without a static address (Address gives null) are skipped, as are
                    // those without a name.
                    long? address = _debugInfo.Address(entry[ElfDebugInfo.AtLocation] as byte[]);
                    // A definition that refers to a separate declaration through its specification
                    // takes its name or type from that declaration when it lacks them itself.
                    ElfDebugInfo.Entry declaration = _debugInfo.Find(entry[ElfDebugInfo.AtSpecification]) ?? entry;
                    string name = (string)(entry[ElfDebugInfo.AtName] ?? declaration[ElfDebugInfo.AtName]);
                    object type = entry[ElfDebugInfo.AtType] ?? declaration[ElfDebugInfo.AtType];
                    if (address.HasValue && name != null)
                    {
                        // A dot in a name is doubled so that a single dot can only separate
                        // structure members: variable "a.b" becomes "a..b", and its member x
                        // becomes "a..b.x". The variable starts writable; a const in its type
                        // makes it read only.
                        Add(name.Replace(".", ".."), (uint)address.Value, _debugInfo.Find(type), false);
                    }
                }
            }
            // Releases the parsed debugging information; the helpers that read _debugInfo must not
            // run after this.
            _debugInfo = null;
        }

        /// <summary>
        /// For an application whose parameters another source lists (a device's symbol table):
        /// named and identified by its identifier, with no parameters until they are added.
        /// </summary>
        protected ObjectSidDocument(string identifier, bool littleEndian)
        {
            _name = identifier;
            _littleEndian = littleEndian;
        }

        /// <summary>
        /// The address of the events array of an event status of this document.
        /// </summary>
        public uint EventStatusAddress(EventStatusDescriptor descriptor)
        {
            return _eventStatusAddresses[descriptor.Name];
        }

        private void Add(string name, uint address, ElfDebugInfo.Entry type, bool readOnly)
        {
            string typeName = null;
            // Qualifiers and typedefs stand in front of the type itself; const makes it read only,
            // and the innermost typedef names an enumeration.
            while (type != null && (type.Tag == ElfDebugInfo.TagTypedef || type.Tag == ElfDebugInfo.TagConstType || type.Tag == ElfDebugInfo.TagVolatileType))
            {
                // A const anywhere in the chain makes the variable read only, and Add passes this
                // flag down, so every member of a const structure is read only too.
                readOnly |= type.Tag == ElfDebugInfo.TagConstType;
                if (type.Tag == ElfDebugInfo.TagTypedef)
                {
                    // Overwritten at each step, so the innermost typedef wins: typedef A of
                    // typedef B of an enumeration yields "B".
                    typeName = (string)type[ElfDebugInfo.AtName];
                }
                type = _debugInfo.Find(type[ElfDebugInfo.AtType]);
            }
            // An unresolved or absent type, such as void, adds nothing.
            if (type == null)
            {
                return;
            }
            switch (type.Tag)
            {
                case ElfDebugInfo.TagStructureType:
                    foreach (ElfDebugInfo.Entry member in type.Children.Where(e => e.Tag == ElfDebugInfo.TagMember && e[ElfDebugInfo.AtName] != null))
                    {
                        // An absent member offset counts as 0. For example, structure Limit at
                        // 0x1000 with member High at offset 4 gives "Limit.High" at 0x1004.
                        uint offset = (uint)Convert.ToInt64(member[ElfDebugInfo.AtDataMemberLocation] ?? 0L);
                        Add(name + "." + ((string)member[ElfDebugInfo.AtName]).Replace(".", ".."), address + offset,
                            _debugInfo.Find(member[ElfDebugInfo.AtType]), readOnly);
                    }
                    break;
                case ElfDebugInfo.TagArrayType:
                    // Unlike structure members, array parameters are always added as writable.
                    AddArray(name, address, type);
                    break;
                default:
                    // The enumeration is named after the innermost typedef, else the type's own
                    // name, else the variable for an anonymous enumeration.
                    IDataTypeDescriptor dataType = DataType(type, typeName ?? (string)type[ElfDebugInfo.AtName] ?? name);
                    if (dataType != null)
                    {
                        AddParameter(name, address, dataType, readOnly);
                    }
                    break;
            }
        }

        /// <summary>
        /// A variable that can be written gets VariableReadWrite, the device's access from which the
        /// SID builder builds its Servlink handle (with the write bit); the SID names it ReadWrite.
        /// </summary>
        protected void AddParameter(string name, uint address, IDataTypeDescriptor dataType, bool readOnly)
        {
            var descriptor = new ParameterDescriptor(name, null, address, readOnly ? AccessType.ReadOnly : AccessType.VariableReadWrite,
                dataType, null, null, null);
            // Replaces any parameter of the same name, for example one added earlier by a
            // subclass.
            _parameterDescriptors[descriptor.Name] = descriptor;
        }

        private void AddArray(string name, uint address, ElfDebugInfo.Entry arrayType)
        {
            ElfDebugInfo.Entry subrange = arrayType.Children.FirstOrDefault(e => e.Tag == ElfDebugInfo.TagSubrangeType);
            // Arrays with no dimension or with more than one dimension are left out.
            if (subrange == null || arrayType.Children.Count(e => e.Tag == ElfDebugInfo.TagSubrangeType) > 1)
            {
                return;
            }
            object count = subrange[ElfDebugInfo.AtCount];
            object upperBound = subrange[ElfDebugInfo.AtUpperBound];
            if (count == null && upperBound == null)
            {
                return;
            }
            // A count is taken as it is; otherwise the upper bound is taken as zero-based, so
            // bound 9 gives 10 elements.
            int length = count != null ? Convert.ToInt32(count) : Convert.ToInt32(upperBound) + 1;
            ElfDebugInfo.Entry element = Resolve(_debugInfo.Find(arrayType[ElfDebugInfo.AtType]));
            if (element == null)
            {
                return;
            }
            // A one-byte character element, signed or unsigned, makes an ASCII string that is
            // length bytes long.
            if (element.Tag == ElfDebugInfo.TagBaseType && ByteSize(element) == 1 && IsCharacter(element))
            {
                AddParameter(name, address, new StringDescriptor(Encoding.ASCII, length), false);
            }
            else if (element.Tag == ElfDebugInfo.TagStructureType)
            {
                // Arrays of any other element type are left out.
                AddEventStatus(name, address, element);
            }
        }

        private void AddEventStatus(string name, uint address, ElfDebugInfo.Entry structure)
        {
            var attributes = new List<EventStatusDescriptor.AttributeDescriptor>();
            foreach (ElfDebugInfo.Entry member in structure.Children.Where(e => e.Tag == ElfDebugInfo.TagMember))
            {
                ElfDebugInfo.Entry memberType = Resolve(_debugInfo.Find(member[ElfDebugInfo.AtType]));
                IDataTypeDescriptor dataType = memberType == null ? null : DataType(memberType, (string)member[ElfDebugInfo.AtName]);
                if (dataType == null || member[ElfDebugInfo.AtName] == null)
                {
                    // One member without a name or usable data type, for example a nested
                    // structure, a pointer or a 64-bit integer, drops the whole event status.
                    return;
                }
                attributes.Add(new EventStatusDescriptor.AttributeDescriptor((string)member[ElfDebugInfo.AtName], dataType));
            }
            // Requires the identifier plus at least one attribute, with the first member's data
            // type an IntegerDescriptor.
            if (attributes.Count < 2 || !(attributes[0].DataTypeDescriptor is IntegerDescriptor))
            {
                return;
            }
            var descriptor = new EventStatusDescriptor(new ParameterName(name), attributes);
            _eventStatusDescriptors[descriptor.Name] = descriptor;
            // The array's address, that of its first element, is kept for EventStatusAddress.
            _eventStatusAddresses[descriptor.Name] = address;
        }

        /// <summary>
        /// Removes the same layers as Add does, but neither tracks const nor keeps the typedef
        /// name.
        /// </summary>
        private ElfDebugInfo.Entry Resolve(ElfDebugInfo.Entry type)
        {
            while (type != null && (type.Tag == ElfDebugInfo.TagTypedef || type.Tag == ElfDebugInfo.TagConstType || type.Tag == ElfDebugInfo.TagVolatileType))
            {
                type = _debugInfo.Find(type[ElfDebugInfo.AtType]);
            }
            return type;
        }

        private static int ByteSize(ElfDebugInfo.Entry type)
        {
            // A missing byte size gives 0, which DataType rejects for base types.
            return Convert.ToInt32(type[ElfDebugInfo.AtByteSize] ?? 0L);
        }

        private static bool IsCharacter(ElfDebugInfo.Entry baseType)
        {
            long encoding = Convert.ToInt64(baseType[ElfDebugInfo.AtEncoding] ?? 0L);
            // DWARF base type encodings for the two character kinds.
            return encoding == 0x06 || encoding == 0x08;          // signed_char, unsigned_char
        }

        /// <summary>
        /// The data type of a base or enumeration type; null for any other.
        /// </summary>
        private IDataTypeDescriptor DataType(ElfDebugInfo.Entry type, string enumerationName)
        {
            int bits = 8 * ByteSize(type);
            if (type.Tag == ElfDebugInfo.TagEnumerationType)
            {
                // Each enumerator becomes an element whose value is its constant taken as an int.
                var elements = type.Children.Where(e => e.Tag == ElfDebugInfo.TagEnumerator)
                    .Select(e => new EnumerationDescriptor.EnumerationElement((string)e[ElfDebugInfo.AtName], Convert.ToInt32(e[ElfDebugInfo.AtConstValue])))
                    .ToList();
                EnumerationDescriptor enumeration;
                // The first descriptor made under a name is reused, together with its elements;
                // only bits and signedness come from this type.
                if (!_enumerations.TryGetValue(enumerationName, out enumeration))
                {
                    enumeration = new EnumerationDescriptor(new ParameterName(enumerationName.Replace(".", "..")), elements);
                    _enumerations[enumerationName] = enumeration;
                }
                // The integer is signed when any enumerator is negative.
                return new EnumeratedIntegerDescriptor(bits, enumeration, elements.Any(e => e.Value < 0));
            }
            if (type.Tag != ElfDebugInfo.TagBaseType || bits == 0)
            {
                return null;
            }
            switch (Convert.ToInt64(type[ElfDebugInfo.AtEncoding] ?? 0L))
            {
                case 0x02: return new BooleanDescriptor(bits);                                        // boolean
                // Only 32-bit and 64-bit floating types are accepted; other widths give null.
                case 0x04: return bits == 32 ? new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single)   // float
                    : bits == 64 ? new FloatDescriptor(FloatDescriptor.PrecisionEnum.Double) : null;
                // Integers wider than 32 bits are left out, here and in the unsigned case.
                case 0x05: case 0x06: return bits <= 32 ? new IntegerDescriptor(bits, true) : null;   // signed, signed_char
                case 0x07: case 0x08: return bits <= 32 ? new IntegerDescriptor(bits, false) : null;  // unsigned, unsigned_char
                default: return null;
            }
        }

        #region ISidDocument

        public string Specification => _name;
        public ApplicationIdentifier Identifier => new ApplicationIdentifier(_name);
        /// <summary>
        /// No identifier is stored in the device, because the identity comes from the file name.
        /// </summary>
        public uint? IdentifierAddress => null;
        public string SidSchema => null;
        public string ApplicationDescription => _name;
        public int HandleSize => 32;
        /// <summary>
        /// The byte order is read from the ELF header, or given to the protected constructor.
        /// </summary>
        public bool IsMostSignificantByteFirst => !_littleEndian;
        public bool StrictSpecificationCompatibility => false;
        /// <summary>
        /// The only settable member; this class stores the value but does not read it.
        /// </summary>
        public NonVolatileProtocolType NonVolatileProtocol { get; set; }
        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration => null;
        public bool AllowSettingsGroupCombinations => false;
        public bool AllowPartialSettingsCreation => false;
        public bool EnforceStrictSettingsConversion => false;
        public bool AllowSettingsCreationFromDefaultValues => false;
        public FunctionDescriptor PreSettingsLoadFunction => null;
        public FunctionDescriptor PostSettingsLoadFunction => null;
        public IDictionary ParameterDescriptors => _parameterDescriptors;
        public IDictionary ArrayDescriptors { get; } = new Hashtable();
        public IDictionary LookupTableDescriptors { get; } = new Hashtable();
        public IDictionary ConstantDescriptors { get; } = new Hashtable();
        public IDictionary GroupDescriptors { get; } = new Hashtable();
        public IDictionary FunctionDescriptors { get; } = new Hashtable();
        public IDictionary EventStatusDescriptors => _eventStatusDescriptors;
        public IDictionary BitVectorEventDescriptors { get; } = new Hashtable();
        public IDictionary LogicManagerDescriptors { get; } = new Hashtable();
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; } =
            new Dictionary<ParameterName, StructureParameterDescriptor>();
        public SecurityDescriptor SecurityDescriptor => null;
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors { get; } = new List<CommandSecurityLevelDescriptor>();
        public bool SupportsSecurity => false;
        public bool SupportsGroups => false;
        public IFunctionDescriptor NonVolatileGroupSaveFunction => null;
        public FunctionDescriptor NonVolatileGroupPrepareFunction => null;
        /// <summary>
        /// A new empty array is returned on each call.
        /// </summary>
        public uint[] NonVolatileGroupIds => new uint[0];

        /// <summary>
        /// Nothing to release: the debugging information is already dropped when construction ends.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
