/*
 * Loads a whole ELF file into memory, finds its sections through the section header table, then
 * decodes .debug_info unit by unit with the abbreviation tables in .debug_abbrev. Every decoded
 * entry is stored in _entries under its offset from the start of .debug_info, and reference
 * attributes are turned into the same kind of offset, so Find can follow a reference to its
 * target. The constructor fixes the byte order before anything else is read, because every
 * multi-byte read goes through Unsigned, which depends on it. Each unit's root entry is kept in
 * _units, and UnitReader builds the tree of children under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.Sid.ObjectFile
{
    /// <summary>
    /// Reads the debugging entries (DWARF versions 2 to 5) of an ELF object file: every entry of
    /// .debug_info with its tag, attributes and children. Entries are found by their offset in
    /// .debug_info, which is how one entry names another (a variable its type, for example).
    /// </summary>
    internal class ElfDebugInfo
    {
        /// <summary>
        /// DWARF tag codes of the entry kinds that callers look for.
        /// </summary>
        internal const int TagArrayType = 0x01, TagEnumerationType = 0x04, TagMember = 0x0d, TagStructureType = 0x13,
            TagTypedef = 0x16, TagSubrangeType = 0x21, TagBaseType = 0x24, TagConstType = 0x26, TagEnumerator = 0x28,
            TagVariable = 0x34, TagVolatileType = 0x35;
        /// <summary>
        /// DWARF attribute codes; these are the keys of Entry.Attributes.
        /// </summary>
        internal const int AtLocation = 0x02, AtName = 0x03, AtByteSize = 0x0b, AtConstValue = 0x1c, AtUpperBound = 0x2f,
            AtCount = 0x37, AtDataMemberLocation = 0x38, AtEncoding = 0x3e, AtSpecification = 0x47, AtType = 0x49;

        private readonly byte[] _data;
        private readonly bool _littleEndian;
        private readonly Dictionary<string, Section> _sections = new Dictionary<string, Section>();
        /// <summary>
        /// Keyed by offset within .debug_info across all units, so a reference from one unit can
        /// reach an entry in another.
        /// </summary>
        private readonly Dictionary<long, Entry> _entries = new Dictionary<long, Entry>();
        private readonly List<Entry> _units = new List<Entry>();

        internal class Section
        {
            /// <summary>
            /// File offset and size of the section, taken from its section header.
            /// </summary>
            internal long Offset;
            internal long Size;
        }

        internal class Entry
        {
            internal int Tag;
            /// <summary>
            /// Maps attribute code to decoded value; ReadForm determines the value's type.
            /// </summary>
            internal readonly Dictionary<int, object> Attributes = new Dictionary<int, object>();
            internal readonly List<Entry> Children = new List<Entry>();

            internal object this[int attribute]
            {
                // An absent attribute reads as null rather than throwing.
                get { object value; return Attributes.TryGetValue(attribute, out value) ? value : null; }
            }
        }

        /// <summary>
        /// One abbreviation-table entry: the shape that every entry using its code follows.
        /// </summary>
        private class Abbreviation
        {
            internal int Tag;
            internal bool HasChildren;
            internal readonly List<int[]> Specs = new List<int[]>();   // attribute, form, implicit constant
        }

        public ElfDebugInfo(string fileName)
        {
            _data = File.ReadAllBytes(fileName);
            // 52 bytes is the size of a 32-bit ELF header, the smaller of the two header sizes;
            // bytes 0 to 3 must hold the ELF magic number.
            if (_data.Length < 52 || _data[0] != 0x7f || _data[1] != 'E' || _data[2] != 'L' || _data[3] != 'F')
            {
                throw new InvalidDataException(fileName + " is not an ELF object file.");
            }
            // Byte 5 is the ELF data encoding, where 1 means little-endian; it must be set before
            // ReadSections, whose reads depend on it. Byte 4 equal to 2 marks a 64-bit file.
            _littleEndian = _data[5] == 1;
            ReadSections(_data[4] == 2);
            if (!_sections.ContainsKey(".debug_info") || !_sections.ContainsKey(".debug_abbrev"))
            {
                throw new InvalidDataException(fileName + " holds no debugging information; build it with debugging information on.");
            }
            ReadUnits();
        }

        public bool IsLittleEndian
        {
            get { return _littleEndian; }
        }

        /// <summary>
        /// The compilation units; their children are the file-level declarations.
        /// </summary>
        public IList<Entry> Units
        {
            get { return _units; }
        }

        /// <summary>
        /// Takes the raw attribute value, so anything that is not a long gives null, including null
        /// for an absent attribute; so does an offset with no entry.
        /// </summary>
        public Entry Find(object reference)
        {
            Entry entry;
            return reference is long && _entries.TryGetValue((long)reference, out entry) ? entry : null;
        }

        private void ReadSections(bool is64)
        {
            // e_shoff, e_shentsize, e_shnum and e_shstrndx sit at 40, 58, 60 and 62 in a 64-bit
            // ELF header and at 32, 46, 48 and 50 in a 32-bit one.
            long shoff = is64 ? (long)U64(40) : U32(32);
            int entrySize = U16(is64 ? 58 : 46);
            int count = U16(is64 ? 60 : 48);
            int names = U16(is64 ? 62 : 50);
            var headers = new List<long[]>();
            for (int i = 0; i < count; i++)
            {
                long h = shoff + (long)i * entrySize;
                // Each header keeps name offset, file offset and size; in a 64-bit section header
                // the offset and size are at 24 and 32, in a 32-bit one at 16 and 20.
                headers.Add(is64
                    ? new[] { U32(h), (long)U64(h + 24), (long)U64(h + 32) }
                    : new[] { U32(h), U32(h + 16), U32(h + 20) });
            }
            // Section names are offsets into the section-name string table at index e_shstrndx; a
            // later section with the same name overwrites an earlier one in _sections.
            long nameTable = headers[names][1];
            foreach (long[] header in headers)
            {
                _sections[CString(nameTable + header[0])] = new Section { Offset = header[1], Size = header[2] };
            }
        }

        private void ReadUnits()
        {
            Section info = _sections[".debug_info"];
            long position = info.Offset;
            long end = info.Offset + info.Size;
            while (position < end)
            {
                long unitStart = position;
                long length = U32(position);
                int offsetSize = 4;
                position += 4;
                // An initial length of 0xffffffff marks the 64-bit DWARF format: the real length
                // follows in eight bytes, and section offsets in this unit are eight bytes wide.
                if (length == 0xffffffff)
                {
                    length = (long)U64(position);
                    offsetSize = 8;
                    position += 8;
                }
                // The length counts from after the length field, so unitEnd is computed once that
                // field has been skipped.
                long unitEnd = position + length;
                int version = U16(position);
                position += 2;
                long abbrevOffset;
                int addressSize;
                // DWARF 5 puts the unit type and address size before the abbreviation offset;
                // earlier versions put the abbreviation offset first.
                if (version >= 5)
                {
                    position++;                                 // unit type
                    addressSize = _data[position++];
                    abbrevOffset = Offset(ref position, offsetSize);
                }
                else
                {
                    abbrevOffset = Offset(ref position, offsetSize);
                    addressSize = _data[position++];
                }
                // The unit's own offset within .debug_info is the base that unit-relative
                // reference forms are added to.
                var reader = new UnitReader(this, unitStart - info.Offset, offsetSize, addressSize, version,
                    ReadAbbreviations(_sections[".debug_abbrev"].Offset + abbrevOffset));
                Entry unit = reader.ReadEntries(ref position, unitEnd, info.Offset);
                if (unit != null)
                {
                    _units.Add(unit);
                }
                // Jumping to unitEnd starts the next unit at its header, whatever ReadEntries
                // consumed.
                position = unitEnd;
            }
        }

        private Dictionary<ulong, Abbreviation> ReadAbbreviations(long position)
        {
            var abbreviations = new Dictionary<ulong, Abbreviation>();
            // The table is a list of codes that ends with code 0; each code gives a tag, a
            // has-children byte and attribute/form pairs that end with 0, 0.
            for (ulong code = ULeb(ref position); code != 0; code = ULeb(ref position))
            {
                var abbreviation = new Abbreviation { Tag = (int)ULeb(ref position), HasChildren = _data[position++] != 0 };
                for (;;)
                {
                    int attribute = (int)ULeb(ref position);
                    int form = (int)ULeb(ref position);
                    if (attribute == 0 && form == 0)
                    {
                        break;
                    }
                    // Form 0x21 (implicit_const) keeps its value here in the abbreviation, as a
                    // signed LEB128, instead of in each entry.
                    abbreviation.Specs.Add(new[] { attribute, form, form == 0x21 ? (int)SLeb(ref position) : 0 });
                }
                abbreviations[code] = abbreviation;
            }
            return abbreviations;
        }

        private class UnitReader
        {
            private readonly ElfDebugInfo _file;
            private readonly long _unitOffset;
            private readonly int _offsetSize;
            private readonly int _addressSize;
            private readonly int _version;
            private readonly Dictionary<ulong, Abbreviation> _abbreviations;

            internal UnitReader(ElfDebugInfo file, long unitOffset, int offsetSize, int addressSize, int version,
                Dictionary<ulong, Abbreviation> abbreviations)
            {
                _file = file;
                _unitOffset = unitOffset;
                _offsetSize = offsetSize;
                _addressSize = addressSize;
                _version = version;
                _abbreviations = abbreviations;
            }

            /// <summary>
            /// Reads the unit's entry tree; a null entry (code 0) closes the children of its parent.
            /// </summary>
            internal Entry ReadEntries(ref long position, long end, long sectionStart)
            {
                // Holds the open entries that have children; the top of the stack is the parent of
                // the next entry.
                var parents = new Stack<Entry>();
                Entry root = null;
                while (position < end)
                {
                    long entryOffset = position - sectionStart;
                    ulong code = _file.ULeb(ref position);
                    if (code == 0)
                    {
                        // A null entry with no open parent is skipped, which lets padding at the
                        // end of a unit pass through.
                        if (parents.Count > 0)
                        {
                            parents.Pop();
                        }
                        continue;
                    }
                    Abbreviation abbreviation = _abbreviations[code];
                    var entry = new Entry { Tag = abbreviation.Tag };
                    foreach (int[] spec in abbreviation.Specs)
                    {
                        entry.Attributes[spec[0]] = ReadForm(spec[1], spec[2], ref position);
                    }
                    // Stored by offset even when the entry is not linked into the tree.
                    _file._entries[entryOffset] = entry;
                    // Only the first top-level entry becomes the root; later entries with no open
                    // parent are reachable only through _entries.
                    if (parents.Count > 0)
                    {
                        parents.Peek().Children.Add(entry);
                    }
                    else if (root == null)
                    {
                        root = entry;
                    }
                    // Pushing after linking means the entries read next attach to this one until
                    // its closing null entry.
                    if (abbreviation.HasChildren)
                    {
                        parents.Push(entry);
                    }
                }
                return root;
            }

            /// <summary>
            /// Constants come back as long, references as long offsets into .debug_info, strings
            /// as string and blocks (location expressions) as byte[].
            /// </summary>
            private object ReadForm(int form, int implicitConstant, ref long p)
            {
                ElfDebugInfo f = _file;
                switch (form)
                {
                    case 0x01: return f.Unsigned(ref p, _addressSize);                       // addr
                    // For block2 and block4 the total length passed in includes the length field
                    // itself, which Block skips before copying.
                    case 0x03: return f.Block(ref p, f.U16(p - 0) + 2, 2);                    // block2
                    case 0x04: return f.Block(ref p, f.U32(p) + 4, 4);                        // block4
                    case 0x05: return f.Unsigned(ref p, 2);                                  // data2
                    case 0x06: return f.Unsigned(ref p, 4);                                  // data4
                    case 0x07: return f.Unsigned(ref p, 8);                                  // data8
                    // Inline string: p moves past its UTF-8 bytes and the terminating zero.
                    case 0x08: { string s = f.CString(p); p += Encoding.UTF8.GetByteCount(s) + 1; return s; }
                    case 0x09: case 0x18: { long n = (long)f.ULeb(ref p); return f.Block(ref p, n, 0); }  // block, exprloc
                    case 0x0a: { long n = f._data[p++]; return f.Block(ref p, n, 0); }       // block1
                    case 0x0b: case 0x0c: case 0x11: return (long)f._data[p++];              // data1, flag, ref1
                    case 0x0d: return f.SLeb(ref p);                                         // sdata
                    // strp and line_strp are offsets into a string section; the result is null
                    // when that section is absent.
                    case 0x0e: return f.SectionString(".debug_str", f.Offset(ref p, _offsetSize));
                    case 0x1f: return f.SectionString(".debug_line_str", f.Offset(ref p, _offsetSize));
                    case 0x0f: return (long)f.ULeb(ref p);                                   // udata
                    // In DWARF 2, ref_addr is address-sized; later versions use the offset size.
                    // Either way it is an offset from the start of .debug_info, not from the unit.
                    case 0x10: return _version <= 2 ? f.Unsigned(ref p, _addressSize) : f.Offset(ref p, _offsetSize);  // ref_addr
                    // Unit-relative references plus the unit offset give _entries keys: ref4 value
                    // 0x2b in a unit at 0x100 gives 0x12b.
                    case 0x12: return _unitOffset + f.Unsigned(ref p, 2);
                    case 0x13: return _unitOffset + f.Unsigned(ref p, 4);
                    case 0x14: return _unitOffset + f.Unsigned(ref p, 8);
                    case 0x15: return _unitOffset + (long)f.ULeb(ref p);
                    // The actual form code is read from the entry data itself.
                    case 0x16: return ReadForm((int)f.ULeb(ref p), 0, ref p);                // indirect
                    // sec_offset and the supplementary forms come back as offsets; 0x1c is always
                    // four bytes, while the other two follow the unit's offset size.
                    case 0x17: case 0x1c: case 0x1d: return f.Offset(ref p, form == 0x1c ? 4 : _offsetSize);
                    case 0x19: return 1L;                                                    // flag_present
                    // Index forms return the index itself; nothing looks it up in the string,
                    // address or list tables.
                    case 0x1a: case 0x1b: case 0x22: case 0x23: return (long)f.ULeb(ref p);  // strx, addrx, loclistx, rnglistx
                    // Sixteen-byte constants are skipped and read as null.
                    case 0x1e: p += 16; return null;                                         // data16
                    case 0x20: return f.Unsigned(ref p, 8);                                  // ref_sig8
                    case 0x21: return (long)implicitConstant;
                    // Fixed-width index forms; 0x25 to 0x28 and 0x29 to 0x2c span widths of 1 to 4
                    // bytes.
                    case 0x25: case 0x29: return f.Unsigned(ref p, 1);                       // strx1, addrx1
                    case 0x26: case 0x2a: return f.Unsigned(ref p, 2);
                    case 0x27: case 0x2b: return f.Unsigned(ref p, 3);
                    case 0x28: case 0x2c: return f.Unsigned(ref p, 4);
                    default: throw new InvalidDataException(string.Format("Unsupported debugging information form 0x{0:x}.", form));
                }
            }
        }

        private byte[] Block(ref long p, long totalLength, int lengthSize)
        {
            // Example: totalLength 7 with lengthSize 2 copies 5 bytes starting after the length
            // field and leaves p 7 bytes further on.
            long length = totalLength - lengthSize;
            p += lengthSize;
            var block = new byte[length];
            Array.Copy(_data, p, block, 0, length);
            p += length;
            return block;
        }

        /// <summary>
        /// The value of a DW_OP_addr location expression, which is how a static variable names its
        /// address; null for any other location.
        /// </summary>
        public long? Address(byte[] expression)
        {
            // One opcode byte is followed by the address, so the address size is the expression
            // length minus one: {0x03, 0x10, 0x20, 0x00, 0x00} in a little-endian file gives
            // 0x2010.
            int addressSize = expression == null ? 0 : expression.Length - 1;
            // 0x03 is the DW_OP_addr opcode; any other first byte, or an expression with no
            // address bytes, gives null.
            if (addressSize < 1 || expression[0] != 0x03)
            {
                return null;
            }
            long value = 0;
            for (int i = 0; i < addressSize; i++)
            {
                int shift = _littleEndian ? 8 * i : 8 * (addressSize - 1 - i);
                value |= (long)expression[1 + i] << shift;
            }
            return value;
        }

        private string SectionString(string section, long offset)
        {
            Section s;
            return _sections.TryGetValue(section, out s) ? CString(s.Offset + offset) : null;
        }

        private string CString(long position)
        {
            long end = position;
            // Scans up to the terminating zero byte, then decodes the bytes as UTF-8.
            while (_data[end] != 0)
            {
                end++;
            }
            return Encoding.UTF8.GetString(_data, (int)position, (int)(end - position));
        }

        private long Offset(ref long p, int size)
        {
            return Unsigned(ref p, size);
        }

        private long Unsigned(ref long p, int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                // Uses the file's byte order: bytes 12 34 read as 0x3412 little-endian and as
                // 0x1234 big-endian.
                int shift = _littleEndian ? 8 * i : 8 * (size - 1 - i);
                value |= (ulong)_data[p + i] << shift;
            }
            p += size;
            // An 8-byte value above long.MaxValue comes back negative; U64 casts it back to ulong.
            return (long)value;
        }

        private int U16(long p) { return (int)Unsigned(ref p, 2); }
        private long U32(long p) { return Unsigned(ref p, 4); }
        private ulong U64(long p) { return (ulong)Unsigned(ref p, 8); }

        private ulong ULeb(ref long p)
        {
            ulong value = 0;
            int shift = 0;
            byte b;
            do
            {
                // Seven bits per byte, lowest group first, for as long as the high bit is set: E5
                // 8E 26 decodes to 624485.
                b = _data[p++];
                value |= (ulong)(b & 0x7f) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return value;
        }

        private long SLeb(ref long p)
        {
            long value = 0;
            int shift = 0;
            byte b;
            do
            {
                b = _data[p++];
                value |= (long)(b & 0x7f) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            // If the sign bit of the last group (0x40) is set, it extends into all higher bits: a
            // single 0x7f byte gives -1, while 0x3f gives 63.
            if (shift < 64 && (b & 0x40) != 0)
            {
                value |= -1L << shift;
            }
            return value;
        }
    }
}
