/*
 * Keeps the ordered list of blocks in a data log file and the on-disk index that locates them. The
 * list comes from the index at the header's BlockIndexLocation, or from a sequential rescan in
 * Recover. Writers append blocks through Add, and Write stores the index after the last block. The
 * time-range queries choose the blocks that overlap the range and pass each one the callback.
 */
namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
   using System;
   using System.Collections.Generic;
   using System.IO;

   internal class BlockIndex
   {
      private readonly BinaryReader _reader;
      private readonly Header _header;
      /// <summary>
      /// The queries assume the blocks are in ascending time order, which is the order in which
      /// they are read or added.
      /// </summary>
      private List<Block> _blocks = new List<Block>();

      public BlockIndex(BinaryReader reader, Header header)
      {
         _reader = reader;
         _header = header;

         // check if the block index is valid 
         if (_header.BlockIndexLocation != 0)
         {
            reader.BaseStream.Position = _header.BlockIndexLocation;

            // Index entries run from BlockIndexLocation up to ParameterInfoLocation.
            while (reader.BaseStream.Position < _header.ParameterInfoLocation)
            {
               // C# evaluates arguments left to right, so each entry is read as start ticks and
               // then block location, two Int64 values, matching the order used in Write.
               _blocks.Add(new Block(_reader, new DateTime(_reader.ReadInt64()), _reader.ReadInt64()));
            }
         }
      }

      public static BlockIndex Recover(BinaryReader reader, Header header)
      {
         var blockIndex = new BlockIndex(reader, header);
         blockIndex._blocks.Clear();
         // Blocks are rescanned from offset 16, the same offset Write uses for the index when
         // there are no blocks. Any blocks the constructor read are discarded, since the rescan
         // finds them again.
         reader.BaseStream.Position = 16L;

         while (reader.BaseStream.Position < reader.BaseStream.Length)
         {
            // The scan stops at the first position where Block.Recover returns null, or at the end
            // of the stream.
            var block = Block.Recover(reader);
            if (block == null) break;

            blockIndex._blocks.Add(block);

            // The next block is expected to begin where this one ends.
            reader.BaseStream.Position = block.EndLocation;
         }

         return blockIndex;
      }

      public bool HasBlocks { get { return _blocks.Count > 0; } }

      public Block LastBlock { get { return HasBlocks ? _blocks[_blocks.Count - 1] : null; } }

      /// <summary>
      /// Requires at least one block, because indexing an empty list throws.
      /// </summary>
      public DateTime OriginalStartTime { get { return _blocks[0].StartTime; } }

      public Block Add(BinaryWriter writer, long blockLocation, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
      {
         // The new block is appended last, so callers must add blocks in time order to keep the
         // queries correct.
         var block = new Block(writer, _reader, blockLocation, sampleSeries, events);
         _blocks.Add(block);
         return block;
      }

      public void ForEachSample(DateTime startTime, DateTime endTime, int paramId, Action<ParameterValueSample> action)
      {
         if (!HasBlocks) return;

         // find blocks which apply
         var localStart = _blocks.FindIndex(block => block.EndTime >= startTime);

         if (localStart < 0) return;

         for (int i = localStart; i < _blocks.Count && _blocks[i].StartTime <= endTime; ++i)
         {
            _blocks[i].ForEachSample(paramId, startTime, endTime, action);
         }
      }

      public void ForEachSample(DateTime startTime, DateTime endTime, ParameterValueSampleIdDelegate action)
      {
         if (!HasBlocks) return;

         // find blocks which apply
         var localStart = _blocks.FindIndex(block => block.EndTime >= startTime);

         if (localStart < 0) return;

         for (int i = localStart; i < _blocks.Count && _blocks[i].StartTime <= endTime; ++i)
         {
            _blocks[i].ForEachSample(startTime, endTime, action);
         }
      }

      public void ForEachEvent(DateTime startTime, DateTime endTime, Action<DataLogBuffer.EventInstance> action)
      {
         if (!HasBlocks) return;

         // find blocks which apply
         var localStart = _blocks.FindIndex(block => block.EndTime >= startTime);

         if (localStart < 0) return;

         for (int i = localStart; i < _blocks.Count && _blocks[i].StartTime <= endTime; ++i)
         {
            _blocks[i].ForEachEvent(startTime, endTime, action);
         }
      }

      public void Write(BinaryWriter writer, Header header)
      {
         // find where the block index would go...
         header.BlockIndexLocation = HasBlocks ? LastBlock.EndLocation : 16L;

         writer.BaseStream.Position = _header.BlockIndexLocation;

         foreach (var block in _blocks)
         {
            // Each entry is written as ticks and then location, the same order the constructor
            // reads.
            writer.Write(block.StartTime.Ticks);
            writer.Write(block.Location);
         }

         writer.Flush();
      }
   }
}
