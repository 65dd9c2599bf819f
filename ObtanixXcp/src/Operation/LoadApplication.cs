/*
 * Writes an application image to the device with SetMta followed by Program and ProgramNext
 * commands. BeginExecute splits the image into blocks of at most 255 bytes, then sends SetMta at
 * the start address. Each block goes out as one Program packet followed by ProgramNext packets
 * paced by a timer at the minimum separation time. Only the packet that ends a block is sent with
 * a response timeout. Each reply reports the confirmed block's length as progress and starts the
 * next block; after the last block the operation finishes successfully.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class LoadApplication : XcpOperation
    {
        private readonly uint _address;
        private uint _currentProgramAddress;
        private MemoryDataStream _valueStream;
        private readonly bool _isLittleEndian;
        private readonly int _maximumBlockSize;
        private readonly TimeSpan _minimumBlockSeperationTime;
        private readonly Action<UInt32> _applicationLoadProgress;
        private SetMta _setMta;
        private Program _program;
        private int _currentDataLength;
        private int _remainingDataLength;
        private int _currentDataArrayIndex;
        private byte[] _currentProgramData;
        private State _currentState;
        private PreciseTimer _blockSeperationTimer;
        private List<byte[]> _writeArrays = new List<byte[]>();

        enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForProgram,
            Finished,
            Aborted
        }

        public LoadApplication(UInt32 address, Boolean isLittleEndian, Int32 maximumBlockSize, TimeSpan minimumBlockSeperationTime, Byte[] data, Action<UInt32> applicationLoadProgress, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _isLittleEndian = isLittleEndian;
            _maximumBlockSize = maximumBlockSize;
            _minimumBlockSeperationTime = minimumBlockSeperationTime;
            _currentProgramAddress = _address;
            ByteCount = (UInt32)data.Length;
            _applicationLoadProgress = applicationLoadProgress;
            InitializeValueStream(data);
        }

        public UInt32 ByteCount { get; private set; }

        public override void Abort()
        {
            _currentState = State.Aborted;
            // Stopping the pacing timer keeps further ProgramNext packets from going out after an
            // abort.
            if (_blockSeperationTimer != null)
                _blockSeperationTimer.Stop();
            base.Abort();
        }

        private void InitializeValueStream(Byte[] data)
        {
            _valueStream = new MemoryDataStream(_isLittleEndian, true);
            for (int index = 0; index < data.Length; ++index)
            {
                _valueStream.WriteUInt8(data[index]);
            }
            // Rewound so CreateWriteArrays reads the image from its first byte.
            _valueStream.Position = 0;
        }

        private void CreateWriteArrays()
        {
            int remainingLength = (int)_valueStream.Length;
            int readLength = 0;
            // Bytes one block can carry: a Program packet plus maximum-block-size minus one
            // ProgramNext packets, capped at 255 so Program's one-byte element count fits. With a
            // block size of 1 and a limit of 8 this is 6.
            Int32 maxBytesWritable = Math.Min((((_maximumBlockSize - 1) *
                 ProgramNext.GetAvailableDataBytes(RequestByteCountLimit))
                + Program.GetAvailableDataBytes(RequestByteCountLimit)), Byte.MaxValue);
            // A 20-byte image at 6 bytes per block gives arrays of 6, 6, 6 and 2 bytes; an empty
            // image leaves the list empty, and the following lookup of the first array throws.
            while (remainingLength > 0)
            {
                readLength = Math.Min(remainingLength, maxBytesWritable);
                Byte[] writeArray = new Byte[readLength];
                for (int index = 0; index < readLength; ++index)
                {
                    writeArray[index] = _valueStream.ReadUInt8();
                }
                _writeArrays.Add(writeArray);
                remainingLength = remainingLength - readLength;
            }
            _currentDataArrayIndex = 0;
            _currentProgramData = _writeArrays[_currentDataArrayIndex];
            _currentDataLength = _currentProgramData.Length;
        }

        protected override bool CanExecute
        {
            get { return (_currentState == State.Initialized); }
        }

        protected override void BeginExecute()
        {
            // Built here rather than in the constructor because SynchronizingObject is only set by
            // Execute.
            _blockSeperationTimer = new PreciseTimer(_minimumBlockSeperationTime, SendNextProgramNext, SynchronizingObject);
            // Needs RequestByteCountLimit, which Execute also sets just before BeginExecute.
            CreateWriteArrays();
            SendSetMta();
        }

        private void SendSetMta()
        {
            _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
            _currentState = State.WaitForSetMta;
            Send(_setMta);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForSetMta:
                    // After SetMta is confirmed, the block at the current array index is sent,
                    // which is the first block on a fresh start.
                    SendNextProgram();
                    break;
                case State.WaitForProgram:
                    // The callback gets the byte length of the block just confirmed, so the values
                    // reported over a run without timeouts add up to ByteCount.
                    SignalLoadProgress();
                    _currentDataArrayIndex = _currentDataArrayIndex + 1;
                    //Successfully confirmed every program command in the entire image.
                    if (_currentDataArrayIndex >= _writeArrays.Count)
                    {
                        //reset value stream
                        _valueStream.Position = 0;
                        SignalFinished(true);
                    }
                    else
                        SendNextProgram();
                    break;
                default:
                    break;
            }
        }

        private void SignalLoadProgress()
        {
            if (_applicationLoadProgress != null)
                _applicationLoadProgress((uint)_currentProgramData.Length);
        }

        private void SendNextProgram()
        {
            _currentProgramData = _writeArrays[_currentDataArrayIndex];
            _currentDataLength = _currentProgramData.Length; 
            // Holds the whole block length while the Program is built: arguments are evaluated
            // left to right, so GetNextData consumes the first chunk first but the count passed is
            // still the full block, e.g. 14.
            _remainingDataLength = _currentProgramData.Length;
            // Every array but the last has the first array's length, so the index times that
            // length is the block's offset; with 6-byte blocks the third block starts at _address
            // + 12.
            _currentProgramAddress = (uint)(_address + _currentDataArrayIndex * _writeArrays[0].Length);
            _program = new Program(GetNextData(), _remainingDataLength, _currentProgramAddress, ApplicationProtocolConfiguration);
            _currentState = State.WaitForProgram;
            // From here it holds the bytes left after this packet, e.g. 14 - 6 = 8, which the next
            // ProgramNext passes as its count.
            _remainingDataLength = _currentDataLength;
            // A response is awaited only when this packet completes the block; otherwise the
            // separation timer sends the next part.
            Send(_program, _remainingDataLength <= 0);
            if (_remainingDataLength > 0)
                _blockSeperationTimer.Start();
        }

        private void SendNextProgramNext(PreciseTimer timer)
        {          
            // The timer can still fire after the operation has ended; such late calls send
            // nothing.
            if (_currentState == State.Aborted || _currentState == State.Finished)
                return;
            // Block start plus the bytes already taken from this block, computed before GetNextData
            // consumes more.
            _currentProgramAddress = (uint)(_address + _currentDataArrayIndex * _writeArrays[0].Length + _currentProgramData.Length - _currentDataLength);
            // The count passed is the bytes left before this packet, e.g. 8 in a 14-byte block
            // after a 6-byte Program, then 2 on the following call.
            ProgramNext programNextCommand = new ProgramNext(GetNextData(), _remainingDataLength, _currentProgramAddress, ApplicationProtocolConfiguration);
            _remainingDataLength = _currentDataLength;
            Send(programNextCommand, _remainingDataLength <= 0);
            if (_remainingDataLength > 0)
                _blockSeperationTimer.Start();
        }

        private Byte[] GetNextData()
        {
            // Each packet carries the Program data room (6 bytes for a limit of 8) or whatever is
            // left of the block, whichever is smaller.
            Byte[] dataArray = new Byte[NextWriteSize];
            for (int index = 0; index < dataArray.Length; ++index)
            {
                // Block length minus bytes left is the offset of the next unsent byte; the
                // decrement advances it.
                dataArray[index] = _currentProgramData[_currentProgramData.Length - _currentDataLength];
                _currentDataLength--;
            }
            return dataArray;
        }

        private UInt32 NextWriteSize
        {
            get
            {
                return (uint)Math.Min(Program.GetAvailableDataBytes(RequestByteCountLimit), _currentDataLength);
            }
        }

        protected override void ContinueAfterTimeOut()
        {
            // A timeout restarts the load from the first block behind a fresh SetMta, so progress
            // for blocks already confirmed is reported again.
            _currentDataArrayIndex = 0;
            _currentProgramAddress = _address;
            SendSetMta();
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }
    }
}
