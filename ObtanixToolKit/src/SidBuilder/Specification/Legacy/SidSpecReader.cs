/*
 * Loads a legacy service interface definition from a compressed file and builds a
 * ServiceInterfaceDefinitionSpecification, plus a lookup of its data items keyed by Name. The
 * constructor does all the work. ExtractXMLData inflates the first compressed block into memory,
 * Parse loads it as XML, and TraverseChildNodes walks the tree depth-first, calling the handler
 * registered in _parseNodeList for each element name. Handlers write into the header or into
 * _dataItem, the item being filled. Each DataItem element commits the previous item, and Parse
 * commits the last one after the walk.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    public class SidSpecReader
    {
        private string _sidSpecFileName = null;
        private ServiceInterfaceDefinitionSpecification _serviceInterfaceDefSpec = new ServiceInterfaceDefinitionSpecification();
        /// <summary>
        /// The item under construction. It is null until the first DataItem element, so any field
        /// element must come after one.
        /// </summary>
        private DataItem _dataItem = null;
        /// <summary>
        /// Set only between an enumeration entry's Name and its Value elements; null otherwise.
        /// </summary>
        private EnumerationDataType _enumDataType = null;
        /// <summary>
        /// A handler sets this to false to keep the general walk out of the current node's
        /// children.
        /// </summary>
        private Boolean _scanChildren = true;
        /// <summary>
        /// Committed items keyed by Name; SortedList.Add throws on a duplicate or null name.
        /// </summary>
        private SortedList<string, DataItem> _accessList = new SortedList<string, DataItem>();
        /// <summary>
        /// Maps element names to handlers. Elements with any other name are still descended into,
        /// but do nothing themselves.
        /// </summary>
        private SortedList<string, Action<XmlNode>> _parseNodeList = new SortedList<string, Action<XmlNode>>();

        /// <summary>
        /// Parses at once, so file, decompression, XML and enum-parsing errors all come out of the
        /// constructor.
        /// </summary>
        public SidSpecReader(string SidSpecFileName)
        {
            _sidSpecFileName = SidSpecFileName;
            this.Parse();
        }

        /// <summary>
        /// Returns null for a name that is not in the file; a null nodeName makes SortedList throw.
        /// </summary>
        public DataItem GetDataItem(string nodeName)
        {
            if(_accessList.ContainsKey(nodeName))
            {
                return _accessList[nodeName];
            }

            return null;
        }

        public ServiceInterfaceDefinitionSpecification ServiceInterfaceDefinitionSpecification
        {
            get
            {
                return _serviceInterfaceDefSpec;
            }
        }

        /// <summary>
        /// Returns the inflated bytes of the first compressed block, rewound to position 0, with
        /// the file already closed.
        /// </summary>
        private MemoryStream ExtractXMLData()
        {
            MemoryStream decompressedStream = null;
            using (FileStream zippedFile = new FileStream(_sidSpecFileName, FileMode.Open, FileAccess.Read))
            {
                // Reads the 16-bit little-endian lengths at offsets 26 and 28, then skips both
                // blocks. The compressed data therefore starts at 30 + both lengths; lengths of 12
                // and 0 put it at byte 42.
                zippedFile.Position = 26;

                // Low byte first: the bytes 0x0C then 0x00 give 12 | (0 << 8) = 12.
                int blockLength = zippedFile.ReadByte() | (zippedFile.ReadByte() << 8);
                int extraLength = zippedFile.ReadByte() | (zippedFile.ReadByte() << 8);
                zippedFile.Position += blockLength + extraLength;

                // leaveOpen is true, so only the using block closes the file; all data is copied
                // out before that happens.
                decompressedStream = ReadAllBytesFromStream(new DeflateStream(zippedFile, CompressionMode.Decompress, true));
            }

            return decompressedStream;
        }

        /// <summary>
        /// Copies until Read returns 0. A 250-byte stream arrives as reads of 100, 100 and 50
        /// bytes, and the fourth read returns 0.
        /// </summary>
        private MemoryStream ReadAllBytesFromStream(Stream stream)
        {
            MemoryStream dataStream = new MemoryStream();
            Byte[] buffer = new Byte[0x64];
            int count;
            while (true)
            {
                count = stream.Read(buffer, 0x0, buffer.Length);

                if (count == 0)
                    break;

                dataStream.Write(buffer, 0x0, count);
            }
            // Rewound so XmlDocument.Load reads from the first byte.
            dataStream.Position = 0x0;

            return dataStream;
        }

        /// <summary>
        /// Expects Name and Value in pairs. Name starts an entry and Value completes it and appends
        /// it to EnumType, so entries keep document order. A Value with no Name before it finds
        /// _enumDataType null and throws.
        /// </summary>
        private void TraverseEnumChildNodes(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if(node.Name.Equals("Name"))
                {
                    _enumDataType = new EnumerationDataType();

                    _enumDataType.Name = this.GetLeafValue(node.ChildNodes);
                }
                else if(node.Name.Equals("Value"))
                {
                    _enumDataType.Value = this.GetLeafValue(node.ChildNodes);
                    _dataItem.DataType.EnumType.Add(_enumDataType);

                    _enumDataType = null;
                }
            }
        }

        /// <summary>
        /// Each child whose name contains "Bit" appends its text to BitValues in document order;
        /// the ExposeBaseType test runs first.
        /// </summary>
        private void TraverseBitVectorChildNodes(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if (node.Name.Equals("ExposeBaseType"))
                {
                    _dataItem.DataType.BitVector.ExposeBaseType = this.GetLeafValue(node.ChildNodes);
                }
                else if(node.Name.Contains("Bit"))
                {
                    _dataItem.DataType.BitVector.BitValues.Add( this.GetLeafValue(node.ChildNodes));
                }
            }
        }

        /// <summary>
        /// Returns the value of the first plain text child. An empty element, or one holding only
        /// CDATA or elements, yields null.
        /// </summary>
        private string GetLeafValue(XmlNodeList nodeList)
        {

            foreach (XmlNode node in nodeList)
            {
                if (node.Name.Equals("#text"))
                    return node.Value.ToString();
            }
            return null;
        }

        /// <summary>
        /// Runs a node's handler before visiting its children, so the DataItem handler runs before
        /// the fields inside that item.
        /// </summary>
        private void TraverseChildNodes(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if(_parseNodeList.ContainsKey(node.Name))
                {
                    _parseNodeList[node.Name].Invoke(node);
                }

                if (node.HasChildNodes)
                {
                    if (_scanChildren)
                    {
                        TraverseChildNodes(node.ChildNodes);
                    }

                    // Resets the flag after any node that has children, whether or not that node
                    // was skipped.
                    _scanChildren = true;
                }
            }
        }

        /// <summary>
        /// Must run only once per reader, because SortedList.Add throws on a repeated name. All
        /// three bit-vector widths share one handler.
        /// </summary>
        private void BuildParseNodeList()
        {
            _parseNodeList.Add("SIDNameVariable", new Action<XmlNode>(ParseSIDNameVariable));
            _parseNodeList.Add("WordSize", new Action<XmlNode>(ParseWordSize));
            _parseNodeList.Add("DataItem", new Action<XmlNode>(ParseDataItem));
            _parseNodeList.Add("Name", new Action<XmlNode>(ParseName));
            _parseNodeList.Add("ProgramDefinedName", new Action<XmlNode>(ParseProgramDefinedName));
            _parseNodeList.Add("Access", new Action<XmlNode>(ParseAccess));
            _parseNodeList.Add("InitialValue", new Action<XmlNode>(ParseInitialValue));
            _parseNodeList.Add("InputMinimum", new Action<XmlNode>(ParseInputMinimum));
            _parseNodeList.Add("InputMaximum", new Action<XmlNode>(ParseInputMaximum));
            _parseNodeList.Add("Real", new Action<XmlNode>(ParseReal));
            _parseNodeList.Add("Integer", new Action<XmlNode>(ParseInteger));
            _parseNodeList.Add("Enumeration", new Action<XmlNode>(ParseEnumeration));
            _parseNodeList.Add("String", new Action<XmlNode>(ParseString));
            _parseNodeList.Add("ExposeBaseType", new Action<XmlNode>(ParseExposeBaseType));
            _parseNodeList.Add("Size", new Action<XmlNode>(ParseSize));
            _parseNodeList.Add("BitVector8", new Action<XmlNode>(ParseBitVector));
            _parseNodeList.Add("BitVector16", new Action<XmlNode>(ParseBitVector));
            _parseNodeList.Add("BitVector32", new Action<XmlNode>(ParseBitVector));
            _parseNodeList.Add("Units", new Action<XmlNode>(ParseUnits));
        }

        private void ParseSIDNameVariable(XmlNode node)
        {
            _serviceInterfaceDefSpec.Header.SIDNameVariable = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseWordSize(XmlNode node)
        {
            _serviceInterfaceDefSpec.Header.WordSize = this.GetLeafValue(node.ChildNodes);
        }

        /// <summary>
        /// A DataItem element marks the end of the previous item, so that item is committed here;
        /// the first DataItem has nothing to commit.
        /// </summary>
        private void ParseDataItem(XmlNode node)
        {
            if (_dataItem != null)
            {
                _serviceInterfaceDefSpec.DataItem.Add(_dataItem);
                _accessList.Add(_dataItem.Name, _dataItem);
            }

            _dataItem = new DataItem();
        }

        /// <summary>
        /// Any Name element the walk reaches, at any depth and outside a skipped enumeration, sets
        /// the current item's name.
        /// </summary>
        private void ParseName(XmlNode node)
        {
            _dataItem.Name = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseProgramDefinedName(XmlNode node)
        {
            _dataItem.ProgramDefinedName = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseAccess(XmlNode node)
        {
            // Enum.Parse takes an Access member name or a number as text; it throws on unknown
            // text or on null from an empty element.
            _dataItem.Access = (Access)Enum.Parse(typeof(Access), this.GetLeafValue(node.ChildNodes));
        }

        private void ParseInitialValue(XmlNode node)
        {
            _dataItem.InitialValue = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseInputMinimum(XmlNode node)
        {
            _dataItem.InputMinimum = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseInputMaximum(XmlNode node)
        {
            _dataItem.InputMaximum = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseReal(XmlNode node)
        {
            _dataItem.DataType.Value = this.GetLeafValue(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.Real;
        }

        private void ParseInteger(XmlNode node)
        {
            _dataItem.DataType.Value = this.GetLeafValue(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.Integer;
        }

        /// <summary>
        /// Reads the entries itself, then sets _scanChildren so the general walk skips them;
        /// otherwise their Name elements would overwrite the item's Name.
        /// </summary>
        private void ParseEnumeration(XmlNode node)
        {
            this.TraverseEnumChildNodes(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.Enumeration;
            _scanChildren = false;
        }

        /// <summary>
        /// Walks its own children so ExposeBaseType and Size fill StringDataType, then marks the
        /// type as String.
        /// </summary>
        private void ParseString(XmlNode node)
        {
            this.TraverseChildNodes(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.String;
        }

        private void ParseExposeBaseType(XmlNode node)
        {
            _dataItem.DataType.StringDataType.ExposeBaseType = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseSize(XmlNode node)
        {
            _dataItem.DataType.StringDataType.Size = this.GetLeafValue(node.ChildNodes);
        }

        private void ParseBitVector(XmlNode node)
        {
            // The element's own name, such as BitVector16, is parsed as the ValueType member.
            _dataItem.DataType.TypeValue = (ValueType)Enum.Parse(typeof(ValueType), node.Name);
            this.TraverseBitVectorChildNodes(node.ChildNodes);
        }

        private void ParseUnits(XmlNode node)
        {
            _dataItem.Units = this.GetLeafValue(node.ChildNodes);
        }

        private void Parse()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;

            this.BuildParseNodeList();
            using (MemoryStream decompressedStream = ExtractXMLData())
            {
                doc.Load(decompressedStream);
                TraverseChildNodes(doc.ChildNodes);

                //Last data item
                _serviceInterfaceDefSpec.DataItem.Add(_dataItem);
                // Needs at least one DataItem element; with none, _dataItem is still null here and
                // reading its Name throws.
                _accessList.Add(_dataItem.Name, _dataItem);
            }
        }
    }
}
