using System.IO;

namespace Obtanix.Utility
{
    /// <summary>
    /// A data stream held in memory; it grows as values are written.
    /// </summary>
    public class MemoryDataStream : DataStream
    {
        private readonly MemoryStream _memoryStream;

        public MemoryDataStream(bool isLittleEndian, bool isPacked)
            : this(new MemoryStream(), isLittleEndian, isPacked)
        {
        }

        /// <summary>
        /// Starts at the first of the given bytes; writing past them grows the stream.
        /// </summary>
        public MemoryDataStream(byte[] data, bool isLittleEndian, bool isPacked)
            : this(CopyOf(data), isLittleEndian, isPacked)
        {
        }

        private MemoryDataStream(MemoryStream memoryStream, bool isLittleEndian, bool isPacked)
            : base(memoryStream, isLittleEndian, isPacked)
        {
            _memoryStream = memoryStream;
        }

        /// <summary>
        /// All bytes of the stream, whatever the current position.
        /// </summary>
        public byte[] EncodedData => _memoryStream.ToArray();

        private static MemoryStream CopyOf(byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
            return stream;
        }
    }
}
