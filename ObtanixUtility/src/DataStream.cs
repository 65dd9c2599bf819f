using System;
using System.IO;
using System.Text;

namespace Obtanix.Utility
{
    /// <summary>
    /// Reads and writes device values in the device's byte order. A packed stream holds values
    /// back to back; otherwise each 2, 4 or 8 byte value starts at a multiple of its size from the
    /// start of the stream (zero bytes fill the gap on write and are skipped on read), as the
    /// fields of protocol packets are laid out.
    /// </summary>
    public abstract class DataStream
    {
        private readonly Stream _stream;
        private readonly bool _isPacked;

        protected DataStream(Stream stream, bool isLittleEndian, bool isPacked)
        {
            _stream = stream;
            IsLittleEndian = isLittleEndian;
            _isPacked = isPacked;
        }

        public bool IsLittleEndian { get; private set; }


        public long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        public long Length => _stream.Length;

        public byte ReadUInt8() => ReadBytes(1)[0];
        public sbyte ReadInt8() => (sbyte)ReadBytes(1)[0];
        public ushort ReadUInt16() => BitConverter.ToUInt16(ReadValue(2), 0);
        public short ReadInt16() => BitConverter.ToInt16(ReadValue(2), 0);
        public uint ReadUInt32() => BitConverter.ToUInt32(ReadValue(4), 0);
        public int ReadInt32() => BitConverter.ToInt32(ReadValue(4), 0);
        public long ReadInt64() => BitConverter.ToInt64(ReadValue(8), 0);
        public float ReadSingle() => BitConverter.ToSingle(ReadValue(4), 0);
        public double ReadDouble() => BitConverter.ToDouble(ReadValue(8), 0);

        public void WriteUInt8(byte value) => WriteBytes(new[] { value });
        public void WriteInt8(sbyte value) => WriteBytes(new[] { (byte)value });
        public void WriteUInt16(ushort value) => WriteValue(BitConverter.GetBytes(value));
        public void WriteInt16(short value) => WriteValue(BitConverter.GetBytes(value));
        public void WriteUInt32(uint value) => WriteValue(BitConverter.GetBytes(value));
        public void WriteInt32(int value) => WriteValue(BitConverter.GetBytes(value));
        public void WriteInt64(long value) => WriteValue(BitConverter.GetBytes(value));
        public void WriteSingle(float value) => WriteValue(BitConverter.GetBytes(value));
        public void WriteDouble(double value) => WriteValue(BitConverter.GetBytes(value));

        /// <summary>
        /// Reads raw bytes, as they stand in the stream; throws EndOfStreamException when fewer
        /// remain.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = _stream.Read(bytes, done, count - done);
                if (read <= 0)
                {
                    throw new EndOfStreamException("Data stream ended before the value.");
                }
                done += read;
            }
            return bytes;
        }

        public void WriteBytes(byte[] bytes) => _stream.Write(bytes, 0, bytes.Length);

        /// <summary>
        /// Reads the rest of the stream as text in the given encoding.
        /// </summary>
        public string ReadString(Encoding encoding) => encoding.GetString(ReadBytes((int)(Length - Position)));

        private byte[] ReadValue(int size)
        {
            if (!_isPacked)
            {
                Position += Padding(size);
            }
            return ToHostOrder(ReadBytes(size));
        }

        private void WriteValue(byte[] hostBytes)
        {
            if (!_isPacked)
            {
                WriteBytes(new byte[Padding(hostBytes.Length)]);
            }
            WriteBytes(ToHostOrder(hostBytes));
        }

        private int Padding(int size) => (int)((size - Position % size) % size);

        /// <summary>
        /// Swaps the bytes when the stream's order differs from this machine's; the swap is its
        /// own inverse, so it serves both directions.
        /// </summary>
        private byte[] ToHostOrder(byte[] bytes)
        {
            if (IsLittleEndian != BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
