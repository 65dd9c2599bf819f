using System.Xml.Serialization;

namespace LorlaVex.TDB.DataModel
{
    /// <summary>
    /// A variable of the target: Name, or Struct when set, is its path in the ELF symbols and types
    /// ("symbol[index].member..."); the addresses are what this program fills in.
    /// </summary>
    public class VarDec
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Struct { get; set; }

        /// <summary>
        /// "r", "rw", ...: a "w" marks the variable as writable.
        /// </summary>
        [XmlAttribute]
        public string Access { get; set; }

        [XmlAttribute]
        public Storage Storage { get; set; }

        [XmlAttribute]
        public uint OnlineAddress { get; set; }

        [XmlAttribute]
        public uint OfflineAddress { get; set; }

        [XmlIgnore]
        public string FormattedOnlineAddress
        {
            get { return string.Format("0x{0:X8}", OnlineAddress); }
        }
    }

    /// <summary>
    /// Whether the variable's value is stored in the offline image (Y) or not (N): only a stored
    /// variable gets an offline address.
    /// </summary>
    public enum Storage
    {
        N,
        Y
    }
}
