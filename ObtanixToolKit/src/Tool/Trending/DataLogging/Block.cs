namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// One block of a .wlog file: the samples of each parameter (by id) and the events logged
    /// since the block before. On disk a block is
    ///   Int32 marker, Int64 length (bytes, marker to end marker), Int64 start ticks, Int64 end ticks,
    ///   Int32 series count, per series: Int32 parameter id, Int32 sample count, per sample:
    ///   Int64 ticks, Double value;
    ///   Int32 event count, per event: Int32 event, Int64 ticks;
    ///   Int32 end marker.
    /// The length and markers let a file whose trailer was never written be rescanned (Recover).
    /// The data is read from the file when it is iterated; only the times are kept.
    /// </summary>
    internal class Block
    {
        private const int Marker = 0x4B4C4257;     // "WBLK"
        private const int EndMarker = 0x444E4557;  // "WEND"
        private const long TimesOffset = sizeof(int) + sizeof(long);

        private readonly BinaryReader _reader;

        /// <summary>
        /// A block listed in the block index, read when iterated.
        /// </summary>
        public Block(BinaryReader reader, DateTime startTime, long location)
        {
            _reader = reader;
            Location = location;
            StartTime = startTime;
            long position = reader.BaseStream.Position;
            reader.BaseStream.Position = location + sizeof(int);
            EndLocation = location + reader.ReadInt64();
            reader.ReadInt64();
            EndTime = new DateTime(reader.ReadInt64());
            reader.BaseStream.Position = position;
        }

        /// <summary>
        /// Writes a new block at the location.
        /// </summary>
        public Block(BinaryWriter writer, BinaryReader reader, long location, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            _reader = reader;
            Location = location;
            StartTime = DateTime.MaxValue;
            EndTime = DateTime.MinValue;
            foreach (List<ParameterValueSample> samples in sampleSeries.Values)
            {
                foreach (ParameterValueSample sample in samples)
                {
                    Extend(sample.Time);
                }
            }
            foreach (DataLogBuffer.EventInstance eventInstance in events)
            {
                Extend(eventInstance.Time);
            }
            if (StartTime > EndTime)
            {
                StartTime = EndTime = DateTime.Now;
            }

            writer.BaseStream.Position = location;
            writer.Write(Marker);
            writer.Write(0L);
            writer.Write(StartTime.Ticks);
            writer.Write(EndTime.Ticks);
            writer.Write(sampleSeries.Count);
            foreach (KeyValuePair<int, List<ParameterValueSample>> series in sampleSeries)
            {
                writer.Write(series.Key);
                writer.Write(series.Value.Count);
                foreach (ParameterValueSample sample in series.Value)
                {
                    writer.Write(sample.Time.Ticks);
                    writer.Write(sample.Value);
                }
            }
            writer.Write(events.Count);
            foreach (DataLogBuffer.EventInstance eventInstance in events)
            {
                writer.Write((int)eventInstance.Event);
                writer.Write(eventInstance.Time.Ticks);
            }
            writer.Write(EndMarker);
            EndLocation = writer.BaseStream.Position;
            writer.BaseStream.Position = location + sizeof(int);
            writer.Write(EndLocation - location);
            writer.BaseStream.Position = EndLocation;
            writer.Flush();
        }

        private Block(BinaryReader reader, long location, long endLocation, DateTime startTime, DateTime endTime)
        {
            _reader = reader;
            Location = location;
            EndLocation = endLocation;
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public long Location { get; private set; }

        public long EndLocation { get; private set; }

        /// <summary>
        /// The block starting at the reader's position, or null when there is no whole block there
        /// (the end of a file cut short).
        /// </summary>
        public static Block Recover(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            long location = stream.Position;
            try
            {
                if (stream.Length - location < TimesOffset + 2 * sizeof(long) + sizeof(int) || reader.ReadInt32() != Marker)
                {
                    return null;
                }
                long length = reader.ReadInt64();
                DateTime startTime = new DateTime(reader.ReadInt64());
                DateTime endTime = new DateTime(reader.ReadInt64());
                if (length <= TimesOffset || location + length > stream.Length)
                {
                    return null;
                }
                stream.Position = location + length - sizeof(int);
                if (reader.ReadInt32() != EndMarker)
                {
                    return null;
                }
                return new Block(reader, location, location + length, startTime, endTime);
            }
            catch (Exception ex) when (ex is EndOfStreamException || ex is ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        public void ForEachSample(int paramId, DateTime startTime, DateTime endTime, Action<ParameterValueSample> action)
        {
            ForEachSample(startTime, endTime, (id, sample) =>
            {
                if (id == paramId)
                {
                    action(sample);
                }
            });
        }

        public void ForEachSample(DateTime startTime, DateTime endTime, ParameterValueSampleIdDelegate action)
        {
            var found = new List<KeyValuePair<int, ParameterValueSample>>();
            ReadData((id, sample) =>
            {
                if (sample.Time >= startTime && sample.Time <= endTime)
                {
                    found.Add(new KeyValuePair<int, ParameterValueSample>(id, sample));
                }
            }, null);
            foreach (KeyValuePair<int, ParameterValueSample> sample in found)
            {
                action(sample.Key, sample.Value);
            }
        }

        public void ForEachEvent(DateTime startTime, DateTime endTime, Action<DataLogBuffer.EventInstance> action)
        {
            var found = new List<DataLogBuffer.EventInstance>();
            ReadData(null, eventInstance =>
            {
                if (eventInstance.Time >= startTime && eventInstance.Time <= endTime)
                {
                    found.Add(eventInstance);
                }
            });
            found.ForEach(action);
        }

        /// <summary>
        /// Reads the block's samples and events; the stream is left where it was.
        /// </summary>
        private void ReadData(ParameterValueSampleIdDelegate sampleRead, Action<DataLogBuffer.EventInstance> eventRead)
        {
            long position = _reader.BaseStream.Position;
            try
            {
                _reader.BaseStream.Position = Location + TimesOffset + 2 * sizeof(long);
                int seriesCount = _reader.ReadInt32();
                for (int i = 0; i < seriesCount; i++)
                {
                    int paramId = _reader.ReadInt32();
                    int sampleCount = _reader.ReadInt32();
                    for (int j = 0; j < sampleCount; j++)
                    {
                        var sample = new ParameterValueSample(new DateTime(_reader.ReadInt64()), _reader.ReadDouble());
                        sampleRead?.Invoke(paramId, sample);
                    }
                }
                int eventCount = _reader.ReadInt32();
                for (int i = 0; i < eventCount; i++)
                {
                    var e = (DataLogBuffer.Event)_reader.ReadInt32();
                    var eventInstance = new DataLogBuffer.EventInstance(e, new DateTime(_reader.ReadInt64()));
                    eventRead?.Invoke(eventInstance);
                }
            }
            finally
            {
                _reader.BaseStream.Position = position;
            }
        }

        private void Extend(DateTime time)
        {
            if (time == DateTime.MaxValue)
            {
                return;
            }
            if (time < StartTime)
            {
                StartTime = time;
            }
            if (time > EndTime)
            {
                EndTime = time;
            }
        }
    }
}
