using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    /// <summary>
    /// The type of a variable, member or typedef: a named type of some kind, with any array or
    /// pointer modifiers applied to it.
    /// </summary>
    public class TypeReference
    {
        public enum TypeNamespace
        {
            /// <summary>A base type, or a type the debug information does not describe.</summary>
            UnknownType,
            Enumeration,
            Structure,
            Union,
            Typedef,
            FunctionPointer
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public TypeNamespace Namespace { get; set; }

        [XmlAttribute]
        public uint SizeInBytes { get; set; }

        [XmlIgnore]
        public bool SizeInBytesSpecified { get; set; }

        [XmlArrayItem("Array", typeof(ArrayModifier))]
        [XmlArrayItem("Pointer", typeof(PointerModifier))]
        public TypeModifier[] TypeModifiers { get; set; }
    }

    public abstract class TypeModifier
    {
        [XmlAttribute]
        public uint SizeInBytes { get; set; }

        [XmlIgnore]
        public bool SizeInBytesSpecified { get; set; }
    }

    public class PointerModifier : TypeModifier
    {
    }

    public class ArrayModifier : TypeModifier
    {
        [XmlElement("Dimension")]
        public DimensionInfo[] Dimensions { get; set; }
    }

    /// <summary>
    /// The bounds of one array dimension, both inclusive; an array of 4 has bounds 0 and 3.
    /// </summary>
    public class DimensionInfo
    {
        [XmlAttribute]
        public uint LowerBound { get; set; }

        [XmlIgnore]
        public bool LowerBoundSpecified { get; set; }

        [XmlAttribute]
        public uint UpperBound { get; set; }

        [XmlIgnore]
        public bool UpperBoundSpecified { get; set; }
    }
}
