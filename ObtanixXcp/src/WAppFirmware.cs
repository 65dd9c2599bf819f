/*
 * Loads a WApp application through a loader, one step per callback. Load resets the shared state
 * and asks the loader to prepare. PrepareFinished writes the softboot, and the first WriteFinished
 * starts it. SoftbootStarted writes the first block, and each later WriteFinished writes the next
 * block or finishes the load. Because Load resets _softBootLoaded and _nextBlock, the same object
 * can be loaded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Firmware;

namespace Obtanix.Xcp
{
    /// <summary>
    /// The application of a WApp file: its softboot is loaded and started first, then each block
    /// is written in the order of the file, then the load is finished.
    /// </summary>
    internal class WAppFirmware : IFirmware
    {
        /// <summary>
        /// Data is written at Address; the length passed to the loader is always all of Data.
        /// </summary>
        internal class Image
        {
            public Image(uint address, byte[] data)
            {
                Address = address;
                Data = data;
            }

            public uint Address { get; private set; }
            public byte[] Data { get; private set; }
        }

        private readonly string _platformId;
        private readonly Image _softBoot;
        private readonly List<Image> _blocks;
        private IFirmwareLoader _loader;
        private bool _softBootLoaded;
        private int _nextBlock;

        public WAppFirmware(string platformId, string sidId, Image softBoot, List<Image> blocks)
        {
            _platformId = platformId;
            SidId = sidId;
            _softBoot = softBoot;
            _blocks = blocks;
        }

        public bool RequiresSoftBootLoading
        {
            get { return true; }
        }

        public string SidId { get; private set; }

        public int TotalApplicationBytes
        {
            // Counts only the blocks; the softboot's bytes are counted separately by
            // TotalSoftBootBytes.
            get { return _blocks.Sum(block => block.Data.Length); }
        }

        public int TotalSoftBootBytes
        {
            get { return _softBoot.Data.Length; }
        }

        public bool IsCompatible(string platformId)
        {
            return string.Equals(_platformId, platformId, StringComparison.Ordinal);
        }

        public void Load(IFirmwareLoader loader)
        {
            _loader = loader;
            _softBootLoaded = false;
            _nextBlock = 0;
            // The range runs from the lowest block address to the end of the block ending last,
            // and it leaves out the softboot. For example, blocks at 0x1000 of 0x200 bytes and at
            // 0x4000 of 0x100 bytes give (0x1000, 0x4100). Min and Max throw on an empty list, and
            // WAppDocument.Open refuses a package without a block.
            _loader.PrepareForLoading(_blocks.Min(block => block.Address), _blocks.Max(block => block.Address + (uint)block.Data.Length));
        }

        public void PrepareFinished()
        {
            _loader.WriteSoftBoot(_softBoot.Address, _softBoot.Data, _softBoot.Data.Length);
        }

        /// <summary>
        /// The first write finished is the softboot's; then each is a block's.
        /// </summary>
        public void WriteFinished()
        {
            // Only the first completion after Load belongs to the softboot; every later one
            // belongs to a block.
            if (!_softBootLoaded)
            {
                _softBootLoaded = true;
                _loader.StartSoftBoot();
            }
            else if (AllBlocksLoaded())
                _loader.FinishLoad();
            else
                WriteNextBlock();
        }

        public void SoftbootStarted()
        {
            WriteNextBlock();
        }

        public bool AllBlocksLoaded()
        {
            return _nextBlock >= _blocks.Count;
        }

        public void Dispose()
        {
            _loader = null;
        }

        private void WriteNextBlock()
        {
            // The post-increment moves _nextBlock on before the write, so the next WriteFinished
            // sees every block as started. With 2 blocks: SoftbootStarted writes block 0
            // (_nextBlock becomes 1). The next WriteFinished writes block 1 (2), and the one after
            // that sees 2 >= 2 and calls FinishLoad.
            Image block = _blocks[_nextBlock++];
            _loader.Write(block.Address, block.Data, block.Data.Length);
        }
    }
}
