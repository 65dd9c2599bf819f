/*
 * Writes a typed value to device memory. The value is serialized into a stream with the requested
 * byte order. If it fits one ShortDownload, a single command writes it at the address. Otherwise a
 * SetMta comes first, and the bytes are split into write arrays. Each array goes out as one
 * Download followed by DownloadNext commands, which a PreciseTimer fires at least the minimum
 * separation time apart. GetNextData takes bytes from the current array, with _currentWriteLength
 * counting what is left. A timeout restarts the write from the first array, and Abort stops the
 * timer.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class WriteValue : XcpOperation
    {
        #region Nested Types

        private enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForShortDownload,
            WaitForDownload,
            Finished,
            Aborted,
        }

        #endregion
        #region Constructors

        /// <summary>
        /// maximumBlockSize is the number of commands allowed in one block, counting the Download
        /// and its DownloadNext commands, and minimumBlockSeperationTime is the least delay between
        /// them.
        /// </summary>
        public WriteValue(uint address, bool isLittleEndian, int maximumBlockSize, TimeSpan minimumBlockSeperationTime, TextValue value, IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _isLittleEndian = isLittleEndian;
            _maximumBlockSize = maximumBlockSize;
            _minimumBlockSeperationTime = minimumBlockSeperationTime;

            _currentDownloadAddress = _address;

            Value = value;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        #endregion
        #region Public Methods

        public TextValue Value { get; private set; }

        /// <summary>
        /// The Aborted state makes a timer callback that is already queued return without sending
        /// anything.
        /// </summary>
        public override void Abort()
        {
            _currentState = State.Aborted;

            if (_blockSeperationTimer != null)
                _blockSeperationTimer.Stop();

            base.Abort();
        }

        #endregion
        #region Private & Protected Methods

        protected override bool CanExecute
        {
            get { return _currentState == State.Initialized; }
        }

        protected override void BeginExecute()
        {
            // Each run creates its own timer, whose callbacks go through SynchronizingObject and
            // send the next DownloadNext.
            _blockSeperationTimer = new PreciseTimer(_minimumBlockSeperationTime, SendNextDownloadNext, SynchronizingObject);

            InitializeData();

            SendFirstCommand();
        }

        private void SendFirstCommand()
        {
            // The decision uses the serialized length, which depends on the descriptor and not
            // only on the value.
            if (ShortDownload.SupportsDataSize((int)_valueStream.Length, RequestByteCountLimit) == false)
            {
                _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
                _currentState = State.WaitForSetMta;
                Send(_setMta);
            }
            else
            {
                // GetNextData takes up to one Download payload from the first write array.
                _shortDownload = new ShortDownload(GetNextData(), _address, ApplicationProtocolConfiguration);
                _currentState = State.WaitForShortDownload;
                Send(_shortDownload);
            }
        }

        private void InitializeData()
        {
            // Stored so CreateWriteArrays can read it from the start; _valueStream is also rewound
            // when the write finishes.
            _valueStream = GetValueStream(_isLittleEndian);
            _valueStream.Position = 0;

            CreateWriteArrays();

            // Prepares the first array so that GetNextData can serve both the ShortDownload and
            // the first Download.
            _currentWriteArrayIndex = 0;
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
        }

        private void CreateWriteArrays()
        {
            int totalByteCount = (int)_valueStream.Length;
            int currentByteCount = 0;
            // An array holds what one block can carry: one Download plus the remaining block
            // commands as DownloadNext, capped at 255. For example, if both payloads were 6 bytes
            // and maximumBlockSize were 10, the size would be 9*6+6 = 60, and a 100-byte value
            // would become arrays of 60 and 40.
            int maximumWriteSize = Math.Min((_maximumBlockSize - 1) * DownloadNext.GetAvailableDataBytes(RequestByteCountLimit) + Download.GetAvailableDataBytes(RequestByteCountLimit), byte.MaxValue);
            while (totalByteCount > 0)
            {
                currentByteCount = Math.Min(totalByteCount, maximumWriteSize);

                byte[] writeData = new byte[currentByteCount];
                for (int i = 0; i < currentByteCount; i++)
                    writeData[i] = _valueStream.ReadUInt8();

                _writeArrays.Add(writeData);

                totalByteCount -= currentByteCount;
            }
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    SendNextDownload();
                    break;

                case State.WaitForDownload:
                    // The block's final reply has arrived, so the next array starts just past this
                    // one.
                    _currentDownloadAddress += (uint)_currentWriteData.Length;
                    _currentWriteArrayIndex++;
                    if (_currentWriteArrayIndex >= _writeArrays.Count)
                    {
                        _valueStream.Position = 0;
                        SignalFinished(true);
                    }
                    else
                        SendNextDownload();
                    break;

                case State.WaitForShortDownload:
                    _valueStream.Position = 0;
                    SignalFinished(true);
                    break;
            }
        }

        protected virtual MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            MemoryDataStream stream = new MemoryDataStream(isLittleEndian, true);

            _dataTypeDescriptor.WriteValueToStream(Value, stream);
            stream.Position = 0;

            return stream;
        }

        private void SendNextDownload()
        {
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
            // Arguments are evaluated left to right, so GetNextData runs first and the Download
            // still receives the array's full length. For a 20-byte array with 6-byte payloads, it
            // carries 6 bytes and a length of 20.
            _remainingDataLength = _currentWriteData.Length;

            _download = new Download(GetNextData(), _remainingDataLength, _address, ApplicationProtocolConfiguration);
            _currentState = State.WaitForDownload;

            // Now counts only the bytes not yet sent, 14 in the example, which decides whether the
            // timer must send DownloadNext commands.
            _remainingDataLength = _currentWriteLength;
            // The flag is true only for the block's final command, the one after which
            // CommandFinished moves on.
            Send(_download, _remainingDataLength <= 0); 
            if (_remainingDataLength > 0)
                _blockSeperationTimer.Start();
        }

        private void SendNextDownloadNext(PreciseTimer timer)
        {
            // A tick can arrive after an abort or a finished write, and it must then send nothing.
            if (_currentState == State.Aborted || _currentState == State.Finished)
                return;

            // Offsets the array's start address by the bytes of this array already taken by GetNextData.
            uint downloadAddress = _currentDownloadAddress + ((uint)_currentWriteData.Length - (uint)_currentWriteLength);
            // GetNextData runs before _remainingDataLength is read, so each DownloadNext reports
            // the bytes left before its own chunk, e.g. 14, then 8, then 2.
            DownloadNext downloadNext = new DownloadNext(GetNextData(), _remainingDataLength, downloadAddress, ApplicationProtocolConfiguration);

            _remainingDataLength = _currentWriteLength;
            Send(downloadNext, _remainingDataLength <= 0);
            if (_remainingDataLength > 0)
                _blockSeperationTimer.Start();
        }

        /// <summary>
        /// Reads from the array at Length minus _currentWriteLength, so bytes go out in order, e.g.
        /// with 20 bytes and 14 left, reading starts at index 6.
        /// </summary>
        private byte[] GetNextData()
        {
            byte[] data = new byte[NextWriteSize];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = _currentWriteData[_currentWriteData.Length - _currentWriteLength];
                _currentWriteLength--;
            }

            return data;
        }

        /// <summary>
        /// At most one Download payload, so the last chunk is smaller, e.g. 2 when only 2 bytes
        /// remain.
        /// </summary>
        private uint NextWriteSize
        {
            get { return (uint)Math.Min(Download.GetAvailableDataBytes(RequestByteCountLimit), _currentWriteLength); }
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        /// <summary>
        /// Keeps the write arrays from BeginExecute but resets the array index, byte count and
        /// address, so the whole value is written again from its start.
        /// </summary>
        protected override void ContinueAfterTimeOut()
        {
            _currentWriteArrayIndex = 0;
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
            _remainingDataLength = _currentWriteLength;
            _currentDownloadAddress = _address;
            SendFirstCommand();
        }

        #endregion
        #region Private Members
        private readonly uint _address;
        private uint _currentDownloadAddress;
        private MemoryDataStream _valueStream;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private readonly bool _isLittleEndian;
        private readonly int _maximumBlockSize;
        private readonly TimeSpan _minimumBlockSeperationTime;

        private SetMta _setMta;
        private Download _download;
        private int _currentWriteLength;
        private int _remainingDataLength;
        private List<byte[]> _writeArrays = new List<byte[]>();
        private int _currentWriteArrayIndex;
        private byte[] _currentWriteData;

        private State _currentState;

        private ShortDownload _shortDownload;
        private PreciseTimer _blockSeperationTimer;
        #endregion
    }
}
