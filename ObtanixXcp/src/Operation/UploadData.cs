using System;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Reads a number of bytes from the MTA in UPLOAD commands of at most Upload.MaxUploadSize
    /// bytes each. The operation sends NextCommand and hands each answered one to CommandFinished
    /// until Finished; Data then holds the bytes, from its first.
    /// </summary>
    internal class UploadData
    {
        private readonly XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration;
        private uint _remainingByteCount;
        private MemoryDataStream _data;
        private Upload _nextCommand;

        public UploadData(uint byteCount, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
        {
            _remainingByteCount = byteCount;
            _xcpApplicationProtocolConfiguration = xcpApplicationProtocolConfiguration;
        }

        public bool Finished
        {
            get { return _remainingByteCount == 0; }
        }

        public DataStream Data
        {
            get { return _data; }
        }

        public Command.Command NextCommand
        {
            get
            {
                if (_nextCommand == null)
                    _nextCommand = new Upload(Math.Min(_remainingByteCount, Upload.MaxUploadSize), _xcpApplicationProtocolConfiguration);
                return _nextCommand;
            }
        }

        public void CommandFinished(Command.Command command)
        {
            Upload upload = (Upload)command;
            // The bytes take the byte order of the replies, so values read from Data decode as
            // the device wrote them.
            if (_data == null)
                _data = new MemoryDataStream(upload.Data.IsLittleEndian, true);
            _data.WriteBytes(upload.Data.ReadBytes((int)upload.NumberOfElements));
            _remainingByteCount -= upload.NumberOfElements;
            _nextCommand = null;
            if (Finished)
                _data.Position = 0;
        }
    }
}
