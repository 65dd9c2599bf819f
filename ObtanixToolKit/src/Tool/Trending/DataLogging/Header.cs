/*
 * Keeps the two 64-bit locations at the start of a data log file: the block index location at
 * offset 0 and the parameter info location at offset 8. Each setter writes its value to the stream
 * at once and flushes.
 */
using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    class Header
    {
        public const long Size = sizeof(long) + sizeof(long);

        const long BlockIndexLocationLocation = 0;
        const long ParameterInfoLocationLocation = sizeof(long);

        private readonly BinaryWriter _writer;

        private long _blockIndexLocation;
        private long _parameterInfoLocation;

        public Header(BinaryWriter writer, BinaryReader reader)
        {
            _writer = writer;
            reader.BaseStream.Position = 0;
            _blockIndexLocation = reader.ReadInt64();
            _parameterInfoLocation = reader.ReadInt64();
        }

        /// <summary>
        /// Zeros both locations, which marks a new file as having no index or parameter table yet.
        /// </summary>
        public Header(BinaryWriter writer)
        {
            _writer = writer;
            _writer.BaseStream.Position = 0;
            _writer.Write(0L);
            _writer.Write(0L);
            _writer.Flush();
        }

        public long BlockIndexLocation
        {
            get
            {
                return _blockIndexLocation;
            }
            set
            {
                _blockIndexLocation = value;
                // The setter leaves the stream positioned just after the field it wrote, so later
                // writers must set Position themselves.
                _writer.BaseStream.Position = 0;
                _writer.Write(_blockIndexLocation);
                _writer.Flush();
            }
        }

        public long ParameterInfoLocation
        {
            get
            {
                return _parameterInfoLocation;
            }
            set
            {
                _parameterInfoLocation = value;
                _writer.BaseStream.Position = ParameterInfoLocationLocation;
                _writer.Write(_parameterInfoLocation);
                _writer.Flush();
            }
        }
    }
}
