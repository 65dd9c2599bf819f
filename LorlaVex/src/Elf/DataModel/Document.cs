using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    /// <summary>
    /// What the program needs of an ELF file, stored as XML: its sections, its global symbols and,
    /// per compilation unit, the variables and types of the debug information.
    /// </summary>
    [XmlRoot("ELF")]
    public class Document
    {
        [XmlArrayItem("Section")]
        public Section[] Sections { get; set; }

        [XmlArrayItem("Symbol")]
        public Symbol[] GlobalSymbols { get; set; }

        [XmlElement("CompilationUnit")]
        public CompilationUnit[] CompilationUnits { get; set; }

        /// <summary>
        /// The global symbols by name.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Symbol> GlobalSymbolDictionary { get; } = new Dictionary<string, Symbol>();

        public static Document Load(string path)
        {
            Document document;
            using (FileStream stream = File.OpenRead(path))
            {
                document = (Document)new XmlSerializer(typeof(Document)).Deserialize(stream);
            }

            if (document.GlobalSymbols != null)
            {
                foreach (Symbol symbol in document.GlobalSymbols)
                    document.GlobalSymbolDictionary.Add(symbol.Name, symbol);
            }
            return document;
        }
    }

    public class Section
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public uint Address { get; set; }

        [XmlAttribute]
        public uint Size { get; set; }
    }

    public class Symbol
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public uint Address { get; set; }
    }
}
