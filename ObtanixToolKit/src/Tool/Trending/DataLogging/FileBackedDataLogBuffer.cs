/*
 * Logs trending samples and events to a binary file: a 16-byte Header, then data blocks, then a
 * block index and a parameter table that are written when the file end is written. The base class
 * buffers values in ValueBuffers and Events; SampleAdded moves them to disk as a block every
 * 10,000 values, and Stop and Close flush what is left. Reads first walk the on-disk blocks
 * through BlockIndex, then let the base class add what is still in memory. Open treats a zero
 * block index location on a file longer than the header as unfinished, and RecoverPartialFile
 * rebuilds such a file using the recovery stream passed to Parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Object that keeps track of logging for trending tools.
    /// </summary>
    class FileBackedDataLogBuffer : DataLogBuffer
    {
        public const int CurrentFileFormatVersion = 1;
        public const int CurrentRecoveryFileFormatVersion = 1;
        public const string Extension = ".wlog";
        /// <summary>
        /// Size of DataLog file at which to stop logging to this file.
        /// This is currently 4.1 GB.
        /// </summary>
        const long MaxFileSize = 4100000000L;

        BinaryWriter _writer;
        BinaryReader _reader;
        BinaryWriter _recoveryWriter;

        Header _header;
        BlockIndex _blockIndex;
        Parameters _parameterMappings;

        /// <summary>
        /// Set only while the max-size shutdown in SampleAdded runs, so a nested SampleAdded call
        /// during that shutdown skips the size check.
        /// </summary>
        private bool _closingOnMaxFileSizeMet;
        /// <summary>
        /// True when the index and parameter table on disk match the written blocks; WriteBlock
        /// clears it and WriteFileEnd sets it. It starts true, so closing a buffer that never added
        /// a block does not rewrite the file end.
        /// </summary>
        private bool _fileEndWritten;

        /// <summary>
        /// Holds the caller's callback only for the duration of the whole-log IterateSamples, so
        /// SampleFound can turn parameter ids back into names.
        /// </summary>
        private ParameterValueSampleDelegate _iterateSampleAction;

        private FileBackedDataLogBuffer(Stream stream, Header header, 
            Stream recoveryStream, Action<Exception> onStorageFailure)
            : base(onStorageFailure)
        {
            _header = header;
            // The writer and reader share one buffered stream, so a position change by either one
            // moves the other.
            _writer = new BinaryWriter(stream);
            _reader = new BinaryReader(stream);
            _recoveryWriter = new BinaryWriter(recoveryStream);
            _blockIndex = new BlockIndex(_reader, _header);
            _parameterMappings = new Parameters(_reader, _recoveryWriter, _header);
            InitializeLastUpdateTime();
            _fileEndWritten = true;
        }

        public static FileBackedDataLogBuffer Create(Stream stream, Stream recoveryStream, 
            Action<Exception> onStorageFailure)
        {
            // The new Header writes two zero longs at the start, giving an empty log with no
            // blocks.
            BufferedStream buffStream = new BufferedStream(stream);
            Header header = new Header(new BinaryWriter(buffStream));
            return new FileBackedDataLogBuffer(buffStream, header, recoveryStream, onStorageFailure);
        }

        public static FileBackedDataLogBuffer Open(Stream stream, Stream recoveryStream, 
            Action<Exception> onStorageFailure)
        {
            BufferedStream buffStream = new BufferedStream(stream);
            Header header = new Header(new BinaryWriter(buffStream), new BinaryReader(buffStream));
            // A zero index location on a file with bytes past the header means blocks were written
            // but the file end was not.
            if (header.BlockIndexLocation == 0 && buffStream.Length > Header.Size)
            {
                throw new PartialDataLogFileException();
            }
            return new FileBackedDataLogBuffer(buffStream, header, recoveryStream, onStorageFailure);
        }

        //
        // Extra parameter names need to be retained from the recovery file.
        //
        public static void RecoverPartialFile(Stream stream, Stream recoveryStream)
        {
            BufferedStream buffStream = new BufferedStream(stream);
            BinaryWriter writer = new BinaryWriter(buffStream);
            BinaryReader reader = new BinaryReader(buffStream);
            Header header = new Header(writer, reader);
            // The parameters come from the recovery stream and the block index is rebuilt from the
            // data file. Both are then written after the last block, in the same order
            // WriteFileEnd uses.
            Parameters parameterMappings = Parameters.Recover(new BinaryReader(recoveryStream));
            BlockIndex blockIndex = BlockIndex.Recover(reader, header);
            blockIndex.Write(writer, header);
            parameterMappings.Write(writer, header);
            writer.Flush();
        }

        private void InitializeLastUpdateTime()
        {
            if (_blockIndex.HasBlocks)
            {
                // When blocks exist, LastUpdateTime resumes from the end time of the last stored
                // block.
                LastUpdateTime = _blockIndex.LastBlock.EndTime;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Close writes the file end if a block was added since the last one, then closes both
            // writers.
            Close();
            _header = null;
            _blockIndex = null;
        }

        #region Read APIs

        public override void IterateSamples(ToolParameterName name, DateTime startTime, TimeSpan duration,
            Action<ParameterValueSample> action)
        {
            // A name missing from the parameter table has no samples on disk, so only the base
            // class's in-memory samples are visited.
            DateTime endTime = startTime + duration;
            if (_parameterMappings.Contains(name))
            {
                int paramId = _parameterMappings.GetParameterId(name);
                _blockIndex.ForEachSample(startTime, endTime, paramId, action);
            }
            base.IterateSamples(name, startTime, duration, action);
        }

        public override void IterateSamples(DateTime startTime, TimeSpan duration, ParameterValueSampleDelegate action)
        {
            _iterateSampleAction = action;
            DateTime endTime = startTime + duration;
            // SampleFound is passed as the per-sample callback and forwards each one through
            // _iterateSampleAction.
            _blockIndex.ForEachSample(startTime, endTime, SampleFound);
            _iterateSampleAction = null;
            base.IterateSamples(startTime, duration, action);
        }

        private void SampleFound(int paramId, ParameterValueSample parameterValueSample)
        {
            _iterateSampleAction(_parameterMappings.GetParameterName(paramId), parameterValueSample);
        }

        public override void IterateEvents(DateTime startTime, TimeSpan duration, Action<EventInstance> action)
        {
            DateTime endTime = startTime + duration;
            _blockIndex.ForEachEvent(startTime, endTime, action);
            base.IterateEvents(startTime, duration, action);
        }

        #endregion Read APIs

        #region Block Management

        /// <summary>
        /// Counts SampleAdded calls since the last block write and resets at 10,000.
        /// </summary>
        protected int StoreValueCounter { get; set; }

        public override DateTime OriginalStartTime
        {
            get
            {
                // Once blocks exist, the start time comes from the oldest stored block instead of
                // the base class.
                if (_blockIndex.HasBlocks)
                {
                    return _blockIndex.OriginalStartTime;
                }
                else
                {
                    return base.OriginalStartTime;
                }
            }
        }

        #endregion Block Management

        #region Write APIs

        public override void Stop()
        {
            base.Stop();
            try
            {
                // A flush failure is reported through NotifyStorageFailure instead of being thrown
                // to the caller.
                FlushValueBuffers();
            }
            catch (Exception ex)
            {
                NotifyStorageFailure(ex);
            }
        }

        private void Close()
        {
            if (!_fileEndWritten)
            {
                WriteFileEnd();
            }
            // Closing the BinaryWriter also closes the shared buffered stream, which leaves
            // _reader unusable, so both are dropped.
            _writer.Close();
            _writer = null;
            _reader = null;
            _recoveryWriter.Close();
            _recoveryWriter = null;
        }

        private void WriteFileEnd()
        {
            // The remaining buffers become a block before the index is written, so the index
            // includes that last block.
            FlushValueBuffers();
            _blockIndex.Write(_writer, _header);
            _parameterMappings.Write(_writer, _header);
            _writer.Flush();
            _fileEndWritten = true;
        }

        private void FlushValueBuffers()
        {
            //
            // Make sure we have at least one sample in value buffer.
            //
            bool samplesPresent = false;
            // Only sample buffers are checked, so buffered events alone do not cause a block to be
            // written.
            foreach (var parameterValueSamples in ValueBuffers.Values)
            {
                if (parameterValueSamples.Count > 0)
                {
                    samplesPresent = true;
                    break;
                }
            }
            if (!samplesPresent)
            {
                return;
            }
            WriteBlock();
        }

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            // Close once the file has grown beyond the maximum size.
            if (!_closingOnMaxFileSizeMet && _writer.BaseStream.Length > MaxFileSize)
            {
                // Past 4,100,000,000 bytes, logging stops. The pending buffers are flushed and the
                // file end is written, and the owner is told through the storage-failure callback.
                // The current sample is not counted toward the next block.
                _closingOnMaxFileSizeMet = true;
                Stop();
                WriteFileEnd();
                NotifyStorageFailure(new Exception("Maximum file size reached.  DataLog file has been closed."));
                _closingOnMaxFileSizeMet = false;
                return;
            }

            StoreValueCounter++;
            // After every 10,000 stored values the buffers go to disk as a block, which limits
            // memory use.
            if (StoreValueCounter >= 10000)
            {
                WriteBlock();
                StoreValueCounter = 0;
            }
        }

        private void WriteBlock()
        {
            _fileEndWritten = false;
            Block lastBlock = _blockIndex.LastBlock;
            // The first block starts right after the 16-byte header; each later block starts where
            // the previous one ended.
            long lastBlockEndLocation = lastBlock == null ? Header.Size : lastBlock.EndLocation;
            if (_header.BlockIndexLocation != 0)
            {
                // Writing zero into the header at once marks the file as unfinished until the
                // index is written again, so a crash before the end makes Open throw. The write
                // happens only when the value is nonzero, which avoids a needless write and flush
                // per block.
                _header.BlockIndexLocation = 0;
            }
            _blockIndex.Add(_writer, lastBlockEndLocation, CreateSampleSeries(), Events);
            // What is in the block is read from the file from now on; kept here too, it would go
            // into the next block again.
            foreach (List<ParameterValueSample> value in ValueBuffers.Values)
            {
                // Blocked samples and events are cleared so they are read back from disk and not
                // written again in the next block.
                value.Clear();
            }
            Events.Clear();
        }

        /// <summary>
        /// Convert collection passed in (using ToolParameterNames) to a collection of collections 
        /// (using paramId's instead of ToolParameterNames).
        /// 
        /// Additionally only pass along collections that have data.
        /// </summary>
        /// <returns>Sample series that correspond to the parameters which have recorded values.</returns>
        private Dictionary<int, List<ParameterValueSample>> CreateSampleSeries()
        {
            // Only non-empty buffers get an entry. For example, buffers A with 3 samples and B
            // with 0 give one entry keyed by A's id.
            Dictionary<int, List<ParameterValueSample>> samples = new Dictionary<int, List<ParameterValueSample>>();
            foreach (var parameter in ValueBuffers)
            {
                if (parameter.Value.Count != 0)
                {
                    int paramId = _parameterMappings.GetParameterId(parameter.Key);
                    // A negative id means the name has no mapping yet, so one is created.
                    if (paramId < 0)
                    {
                        paramId = _parameterMappings.CreateParameterId(parameter.Key);
                    }
                    samples.Add(paramId, parameter.Value);
                }
            }
            return samples;
        }
        #endregion Write APIs
    }
}
