/*
 * Parses a Servlink application text file into address-keyed byte blocks in the constructor, then
 * drives an IFirmwareLoader through the load one block at a time. Load stores the loader, rewinds
 * _nextBlock and asks the loader to prepare the whole address range. Each completion callback then
 * hands over the next block, and the callback after the last block calls FinishLoad. Load must run
 * before the callbacks; Dispose drops the loader so later callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Obtanix.Firmware
{
    /// <summary>
    /// A Servlink application file (.scp): text, first line "SCP 1", then "Platform &lt;id&gt;"
    /// and "Sid &lt;identifier&gt;" (each optional), then blocks: "Block &lt;hex address&gt;"
    /// followed by lines of hex bytes (spaces allowed). Loaded block by block, after the memory
    /// from the first block's address to the last one's end is prepared. Another file is refused
    /// with a FormatException.
    /// </summary>
    public class ScpFirmware : IFirmware
    {
        private const string Header = "SCP 1";

        /// <summary>
        /// Blocks are held in file order, and Write follows that order; only Load sorts them, to
        /// find the range's end.
        /// </summary>
        private readonly List<KeyValuePair<uint, byte[]>> _blocks = new List<KeyValuePair<uint, byte[]>>();
        private readonly string _platformId = string.Empty;
        private IFirmwareLoader _loader;
        private int _nextBlock;

        public ScpFirmware(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            // Trimming lets the header carry surrounding spaces; an empty file is refused here as
            // well.
            if (lines.Length == 0 || lines[0].Trim() != Header)
            {
                throw new FormatException(fileName + " is not a Servlink application file.");
            }
            SidId = string.Empty;
            uint address = 0;
            List<byte> block = null;
            // Lines are trimmed and blank ones skipped, so only keywords and hex data reach the
            // switch.
            foreach (string line in lines.Skip(1).Select(text => text.Trim()).Where(text => text.Length > 0))
            {
                // Only the first space splits, so "Block 1000" gives keyword "Block" and value
                // "1000". A data line falls to default, which parses the whole line.
                string[] fields = line.Split(new[] { ' ' }, 2);
                string value = fields.Length > 1 ? fields[1].Trim() : string.Empty;
                switch (fields[0])
                {
                    case "Platform":
                        _platformId = value;
                        break;
                    case "Sid":
                        SidId = value;
                        break;
                    case "Block":
                        // Closes the block being read before the next one starts. On the first
                        // "Block" it is null, and a block with no data is dropped.
                        AddBlock(address, block);
                        // Plain hex with no prefix: "1000" gives 4096. A "0x" prefix makes
                        // uint.Parse throw a FormatException.
                        address = uint.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        block = new List<byte>();
                        break;
                    default:
                        if (block == null)
                        {
                            throw new FormatException("Data before the first block in " + fileName + ".");
                        }
                        block.AddRange(HexBytes(line));
                        break;
                }
            }
            // The loop only closes a block when the next one starts, so the final block is added
            // here.
            AddBlock(address, block);
            if (_blocks.Count == 0)
            {
                throw new FormatException(fileName + " holds no application.");
            }
        }

        public bool RequiresSoftBootLoading => false;

        public int TotalApplicationBytes => _blocks.Sum(block => block.Value.Length);

        public int TotalSoftBootBytes => 0;

        public string SidId { get; private set; }

        /// <summary>
        /// A file that names no platform runs on any.
        /// </summary>
        public bool IsCompatible(string platformId)
        {
            return _platformId.Length == 0 || string.Equals(_platformId, platformId, StringComparison.OrdinalIgnoreCase);
        }

        public void Load(IFirmwareLoader loader)
        {
            _loader = loader;
            _nextBlock = 0;
            // The end is inclusive. For a last block at 0x1000 with 16 bytes, the end is 0x1000 +
            // 16 - 1 = 0x100F. The constructor guarantees at least one block, so Last cannot fail.
            KeyValuePair<uint, byte[]> last = _blocks.OrderBy(block => block.Key).Last();
            _loader.PrepareForLoading(_blocks.Min(block => block.Key), last.Key + (uint)last.Value.Length - 1);
        }

        public void PrepareFinished()
        {
            WriteNextBlock();
        }

        public void SoftbootStarted()
        {
            WriteNextBlock();
        }

        public void WriteFinished()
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
            // Ignores callbacks before Load or after Dispose.
            if (_loader == null)
            {
                return;
            }
            // With two blocks, PrepareFinished writes block 0 and WriteFinished writes block 1.
            // The next WriteFinished finds all loaded and calls FinishLoad.
            if (AllBlocksLoaded())
            {
                _loader.FinishLoad();
                return;
            }
            // The index advances before Write, so AllBlocksLoaded is already true while the last
            // write is still running.
            KeyValuePair<uint, byte[]> block = _blocks[_nextBlock++];
            _loader.Write(block.Key, block.Value, block.Value.Length);
        }

        private void AddBlock(uint address, List<byte> block)
        {
            if (block != null && block.Count > 0)
            {
                _blocks.Add(new KeyValuePair<uint, byte[]>(address, block.ToArray()));
            }
        }

        private static IEnumerable<byte> HexBytes(string line)
        {
            // Only spaces are removed: "0A 1b" gives bytes 0x0A and 0x1B. A tab makes byte.Parse
            // throw.
            string hex = line.Replace(" ", string.Empty);
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Odd number of hex digits: " + line);
            }
            // The iterator is lazy, so the odd-length check runs when AddRange enumerates it,
            // still inside the constructor.
            for (int i = 0; i < hex.Length; i += 2)
            {
                yield return byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
        }
    }
}
