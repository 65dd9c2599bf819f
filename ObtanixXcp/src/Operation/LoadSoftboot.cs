using System;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Downloads the softboot (the programming kernel) to its address after PROGRAM_PREPARE: a
    /// write of the raw bytes in DOWNLOAD blocks. Progress is reported once, when all of it is in.
    /// </summary>
    internal class LoadSoftboot : WriteValue
    {
        private readonly byte[] _data;
        private readonly Action<uint> _progress;

        public LoadSoftboot(uint address, bool isLittleEndian, int maximumBlockSize, TimeSpan minimumBlockSeperationTime, byte[] data, Action<uint> progress, Action<XcpOperation> finished)
            : base(address, isLittleEndian, maximumBlockSize, minimumBlockSeperationTime, null, new ArrayDescriptor(new IntegerDescriptor(8, false), data.Length), finished)
        {
            Address = address;
            _data = data;
            _progress = progress;
        }

        public uint Address { get; private set; }

        protected override MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            return new MemoryDataStream(_data, isLittleEndian, true);
        }

        protected override void SignalFinished(bool succeeded)
        {
            if (succeeded && _progress != null)
                _progress((uint)_data.Length);
            base.SignalFinished(succeeded);
        }
    }
}
