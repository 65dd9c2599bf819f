/*
 * Describes, for the XML serializer, one compilation unit's debug information: variables,
 * typedefs, structures and enumerations, each naming its type through a TypeReference. Optional
 * numbers use the serializer's Specified pattern, so an unset value is left out instead of written
 * as zero.
 */
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    /// <summary>
    /// The variables and types one source file declares.
    /// </summary>
    public class CompilationUnit
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Each array sits in a wrapper element named after the property, with one item element per
        /// entry.
        /// </summary>
        [XmlArrayItem("Variable")]
        public Variable[] Variables { get; set; }

        [XmlArrayItem("TypeDef")]
        public TypeDefinition[] TypeDefs { get; set; }

        [XmlArrayItem("Struct")]
        public Struct[] Structs { get; set; }

        [XmlArrayItem("Enum")]
        public Enumeration[] Enums { get; set; }
    }

    public class Variable
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Set for a static variable, which has its own address; a global one uses its symbol's.
        /// </summary>
        [XmlIgnore]
        public uint? Address { get; set; }

        /// <summary>
        /// The attribute can't be a nullable type, so this maps Address to it: an unset Address
        /// reads as 0, and reading the attribute sets Address.
        /// </summary>
        [XmlAttribute("Address")]
        public uint AddressValue
        {
            get { return Address ?? 0; }
            set { Address = value; }
        }

        /// <summary>
        /// Get-only, so the attribute is written just when Address has a value.
        /// </summary>
        [XmlIgnore]
        public bool AddressValueSpecified
        {
            get { return Address.HasValue; }
        }

        [XmlAttribute]
        public uint SizeInBytes { get; set; }

        /// <summary>
        /// The serializer sets this when the attribute is present; before saving it must be set by
        /// hand, or SizeInBytes is left out.
        /// </summary>
        [XmlIgnore]
        public bool SizeInBytesSpecified { get; set; }

        public TypeReference TypeReference { get; set; }
    }

    public class TypeDefinition
    {
        [XmlAttribute]
        public string Name { get; set; }

        public TypeReference TypeReference { get; set; }
    }

    public class Struct
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public uint SizeInBytes { get; set; }

        [XmlIgnore]
        public bool SizeInBytesSpecified { get; set; }

        /// <summary>
        /// Members sit directly in the Struct element, with no wrapper element.
        /// </summary>
        [XmlElement("Member")]
        public Member[] Members { get; set; }
    }

    public class Member
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Offset in bytes from the start of the structure.
        /// </summary>
        [XmlAttribute]
        public uint Offset { get; set; }

        [XmlIgnore]
        public bool OffsetSpecified { get; set; }

        public TypeReference TypeReference { get; set; }
    }

    public class Enumeration
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Enumerator")]
        public Enumerator[] Enumerators { get; set; }
    }

    public class Enumerator
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public uint Value { get; set; }
    }
}
