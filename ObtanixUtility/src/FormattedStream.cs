using System;
using System.IO;

namespace Obtanix.Utility
{
    /// <summary>
    /// A stream whose content follows a header naming its format type and format version. The
    /// header is 8 bytes of format type and 2 bytes of version, both little-endian. Position and
    /// Length leave the header out. Reading a stream that has no header (plain XML, say) does not
    /// fail: FormatType is then whatever its first 8 bytes say, and the caller decides.
    /// </summary>
    public class FormattedStream : Stream
    {
        public enum FormatTypes : long
        {
            GZipCompression = 6146398823450186571,
            /// <summary>Written by the SID writers; the same format as GZipCompression.</summary>
            GZip_Zip = GZipCompression,
            Bindings = -2961417780218417393,
            DataLog = 4709512466739512063,
            DataLogRecovery = -7493212081556312401,
            SealedTool = -4442398799591818727,
        }

        private const int HeaderSize = 10;

        private readonly Stream _baseStream;
        private readonly Stream _dataStream;
        private readonly long _origin;

        /// <summary>
        /// Reads the header at the stream's current position and leaves the stream after it.
        /// </summary>
        public FormattedStream(Stream stream)
        {
            _baseStream = _dataStream = stream;
            byte[] header = new byte[HeaderSize];
            int count = 0;
            int read;
            while (count < HeaderSize && (read = stream.Read(header, count, HeaderSize - count)) > 0)
            {
                count += read;
            }
            if (count == HeaderSize)
            {
                FormatType = (FormatTypes)BitConverter.ToInt64(header, 0);
                Version = BitConverter.ToUInt16(header, 8);
            }
            _origin = stream.CanSeek ? stream.Position : 0;
        }

        /// <summary>
        /// Writes the header at the stream's current position; what is written next follows it.
        /// </summary>
        public FormattedStream(Stream stream, FormatTypes formatType, ushort version)
            : this(stream, stream, formatType, version)
        {
        }

        /// <summary>
        /// Writes the header to baseStream and all later data through dataStream, which wraps
        /// baseStream (a compressing stream, for example). Closing closes dataStream.
        /// </summary>
        public FormattedStream(Stream baseStream, Stream dataStream, FormatTypes formatType, ushort version)
        {
            _baseStream = baseStream;
            _dataStream = dataStream;
            FormatType = formatType;
            Version = version;
            byte[] header = new byte[HeaderSize];
            BitConverter.GetBytes((long)formatType).CopyTo(header, 0);
            BitConverter.GetBytes(version).CopyTo(header, 8);
            baseStream.Write(header, 0, HeaderSize);
            baseStream.Flush();
            _origin = dataStream.CanSeek ? dataStream.Position : 0;
        }

        public FormatTypes FormatType { get; private set; }

        public ushort Version { get; private set; }

        public override bool CanRead => _dataStream.CanRead;

        public override bool CanSeek => _dataStream.CanSeek;

        public override bool CanWrite => _dataStream.CanWrite;

        public override long Length => _dataStream.Length - _origin;

        public override long Position
        {
            get => _dataStream.Position - _origin;
            set => _dataStream.Position = value + _origin;
        }

        public override int Read(byte[] buffer, int offset, int count) => _dataStream.Read(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => _dataStream.Write(buffer, offset, count);

        public override void Flush() => _dataStream.Flush();

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _dataStream.Seek(origin == SeekOrigin.Begin ? offset + _origin : offset, origin) - _origin;
        }

        public override void SetLength(long value) => _dataStream.SetLength(value + _origin);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataStream.Dispose();
                if (_baseStream != _dataStream)
                {
                    _baseStream.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
