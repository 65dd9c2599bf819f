/*
 * Buffers time-stamped samples for each parameter, plus a log of events, for a data logger. Start
 * records a Start event and enables storing. StoreValue appends samples, skipping one equal to the
 * last, then calls the abstract SampleAdded so a subclass can trim the list. Stop logs a Stop
 * event and appends a NaN sample to each buffer to mark a gap. Readers walk a time window with
 * IterateSamples and IterateEvents, which expect every list in time order. Storage exceptions stop
 * logging and are reported through the constructor's callback. CircularDataLogBuffer drops the
 * oldest sample once a buffer reaches its capacity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    public abstract class DataLogBuffer : IDisposable
    {
        #region Types ---

        public enum Event
        {
            Start,
            Stop,
            Reconnecting,
            Reconnected,
            SecurityLockout,
            SecurityLevelChaged,
            SampleRateChanged
        }

        public struct EventInstance
        {
            public Event Event;
            public DateTime Time;

            public EventInstance(Event e, DateTime time)
            {
                Event = e;
                Time = time;
            }
        }

        #endregion Types ---

        /// <summary>
        /// One list per parameter, created by Add. Storing a value for a name that was never added
        /// throws KeyNotFoundException, which StoreValue reports as a storage failure.
        /// </summary>
        private Dictionary<ToolParameterName, List<ParameterValueSample>> _valueBuffers = new Dictionary<ToolParameterName, List<ParameterValueSample>>();
        private List<EventInstance> _events = new List<EventInstance>(DefaultMinimumCapacity);
        /// <summary>
        /// DateTime.MaxValue means nothing has been recorded yet; HasData tests for it.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MaxValue;
        private Action<Exception> _onStorageFailure;
        private const int DefaultMinimumCapacity = 256;
        private int _minimumCapacity = DefaultMinimumCapacity;

        public DataLogBuffer(Action<Exception> onStorageFailure)
        {
            _onStorageFailure = onStorageFailure;
        }

        public virtual void Dispose()
        {
            IsDataLogStarted = false;
        }

        public bool IsDataLogStarted { get; set; }
        public virtual bool HasStorageFailure { get; set; }

        public virtual DateTime OriginalStartTime
        {
            get
            {
                // Returns the first Start event in list order, which is the earliest session start
                // because events are appended as they happen. Returns MaxValue when no Start has
                // been logged.
                foreach (EventInstance ei in _events)
                {
                    if (ei.Event == Event.Start)
                    {
                        return ei.Time;
                    }
                }
                return DateTime.MaxValue;
            }
        }

        public DateTime LastUpdateTime
        {
            get => _lastUpdateTime;
            protected set => _lastUpdateTime = value;
        }

        public void SessionsReconnecting()
        {
            // Makes HasData true from this moment even if no sample has arrived.
            _lastUpdateTime = DateTime.Now;
        }

        public bool HasData => _lastUpdateTime != DateTime.MaxValue;

        public int MinimumCapacity
        {
            get => _minimumCapacity;
            set
            {
                int oldCapacity = MinimumCapacity;

                // Capacity only grows; values equal to or smaller than the current minimum are
                // ignored.
                if (value <= oldCapacity)
                {
                    return;
                }

                try
                {
                    // Pre-sizes every existing buffer and the event list. Buffers created later by
                    // Add start at _minimumCapacity.
                    foreach (List<ParameterValueSample> buffer in _valueBuffers.Values)
                    {
                        buffer.Capacity = value;
                    }
                    _events.Capacity = value;
                }
                catch (OutOfMemoryException)
                {
                    // On OutOfMemoryException the sample buffers get their old capacity back,
                    // _minimumCapacity is left unchanged and the exception is rethrown.
                    foreach (List<ParameterValueSample> buffer in _valueBuffers.Values)
                    {
                        buffer.Capacity = oldCapacity;
                    }
                    _events.Capacity = value;
                    throw;
                }
                _minimumCapacity = value;
            }

        }

        /// <summary>
        /// Emits the last sample before startTime, so a trace begins from a known value, then each
        /// sample from startTime on, stopping after the first one past the end. With samples at 1,
        /// 3, 5, 7 and 9, start 4 and duration 2, the output is 3, 5, 7. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public virtual void IterateSamples(ToolParameterName name, DateTime startTime, TimeSpan duration, Action<ParameterValueSample> action)
        {
            DateTime endTime = startTime + duration;
            List<ParameterValueSample> buffer = _valueBuffers[name];
            ParameterValueSample beforeStartTimeSample = ParameterValueSample.Invalid;

            foreach (ParameterValueSample value in _valueBuffers[name])
            {
                if (value.Time < startTime)
                {
                    beforeStartTimeSample = value;
                }
                else
                {
                    if (beforeStartTimeSample.HasValue)
                    {
                        action(beforeStartTimeSample);

                        beforeStartTimeSample = ParameterValueSample.Invalid;
                    }

                    action(value);

                    if (value.Time > endTime)
                    {
                        break;
                    }
                }
            }
        }

        public virtual void IterateSamples(DateTime startTime, TimeSpan duration, ParameterValueSampleDelegate action)
        {
            // Find index in the buffer at the start time
            Dictionary<ToolParameterName, int> indexes = FindDataBufferStartIndex(startTime);
            // Clamping avoids the ArgumentOutOfRangeException that startTime + duration would
            // throw past DateTime.MaxValue.
            DateTime endTime = duration >= DateTime.MaxValue - startTime ? DateTime.MaxValue : startTime + duration;

            List<ToolParameterName> chronSamples;
            // Each pass emits every parameter that shares the earliest pending time, then advances
            // those parameters. The loop ends when every buffer is exhausted, or after the first
            // group of samples past the window end.
            do
            {
                // Find the next sample that happens chronologically.
                chronSamples = GetNextChronologicalSample(indexes);
                // The time shared by this group, or MaxValue once every buffer is exhausted.
                DateTime chronTime = chronSamples.Count > 0 ? _valueBuffers[chronSamples[0]][indexes[chronSamples[0]]].Time : DateTime.MaxValue;

                // Iterate all parameters with that occurred at this time and add to the data view.
                foreach (ToolParameterName name in chronSamples)
                {
                    action(name, _valueBuffers[name][indexes[name]]);
                    // Only the emitted parameters advance; the others keep their pending sample
                    // for a later pass.
                    indexes[name]++;
                }

                // The group past the window end has already been emitted, so callers get one point
                // beyond the edge, as in the single-parameter overload.
                if (chronTime > endTime)
                {
                    break;
                }
            } while (chronSamples.Count > 0);
        }

        /// <summary>
        /// Linear scan for each buffer's first index at or after startTime. The index equals Count
        /// when every sample is earlier.
        /// </summary>
        private Dictionary<ToolParameterName, int> FindDataBufferStartIndex(DateTime startTime)
        {
            Dictionary<ToolParameterName, int> startIndex = new Dictionary<ToolParameterName, int>();
            foreach (ToolParameterName key in _valueBuffers.Keys)
            {
                int i = 0;
                while (i < _valueBuffers[key].Count &&
                       _valueBuffers[key][i].Time < startTime)
                {
                    i++;
                }
                startIndex.Add(key, i);
            }
            return startIndex;
        }

        /// <summary>
        /// Returns all names whose pending sample has the earliest time. For pending times A=5, B=3
        /// and C=3 it returns B and C; it returns an empty list when every buffer is exhausted.
        /// </summary>
        private List<ToolParameterName> GetNextChronologicalSample(Dictionary<ToolParameterName, int> startIndexes)
        {
            List<ToolParameterName> names = new List<ToolParameterName>();
            DateTime earliestTime = DateTime.MaxValue;

            foreach (KeyValuePair<ToolParameterName, List<ParameterValueSample>> kvp in _valueBuffers)
            {
                ToolParameterName name = kvp.Key;

                if (!startIndexes.ContainsKey(name) ||
                    kvp.Value.Count <= startIndexes[name])
                    continue;

                int index = startIndexes[name];
                ParameterValueSample value = kvp.Value[index];

                // Find the earliest value
                if (earliestTime > value.Time)
                {
                    earliestTime = value.Time;
                    names.Clear();
                    names.Add(name);
                }
                // Found duplicate new earliest value
                else if (earliestTime == value.Time)
                {
                    names.Add(name);
                }
            }
            return names;
        }

        /// <summary>
        /// Includes both window ends and stops at the first event after the end, which relies on
        /// events being in time order.
        /// </summary>
        public virtual void IterateEvents(DateTime startTime, TimeSpan duration, Action<EventInstance> action)
        {
            foreach (EventInstance e in _events)
            {
                if (e.Time < startTime) continue;
                if (e.Time > startTime + duration) break;
                action(e);
            }
        }

        /// <summary>
        /// Clears any earlier storage failure and turns on StoreValue and LogEvent.
        /// </summary>
        public void Start()
        {
            HasStorageFailure = false;
            _events.Add(new EventInstance(Event.Start, DateTime.Now));
            _lastUpdateTime = DateTime.Now;
            IsDataLogStarted = true;
        }

        public virtual void Stop()
        {
            DateTime stopTime = DateTime.Now;
            _events.Add(new EventInstance(Event.Stop, stopTime));
            // Must come before IsDataLogStarted is cleared, because StoreValue ignores samples
            // once logging has stopped.
            InsertBreakInData(stopTime);
            IsDataLogStarted = false;
        }

        /// <summary>
        /// Adding a name a second time keeps the existing buffer; paramDesc is not used here.
        /// </summary>
        public void Add(ToolParameterName name, ParameterDescriptor paramDesc)
        {
            if (!_valueBuffers.ContainsKey(name))
            {
                _valueBuffers.Add(name, new List<ParameterValueSample>(_minimumCapacity));
            }
        }

        protected Dictionary<ToolParameterName, List<ParameterValueSample>> ValueBuffers => _valueBuffers;

        protected List<EventInstance> Events => _events;

        /// <summary>
        /// Called after each stored sample with that parameter's list, so a subclass can trim it.
        /// </summary>
        protected abstract void SampleAdded(List<ParameterValueSample> parameterValueSamples);

        public void StoreValue(ToolParameterName name, ParameterValueSample sample)
        {
            if (!IsDataLogStarted)
                return;

            // Set before the checks, so even a sample that is skipped as a duplicate refreshes
            // LastUpdateTime.
            _lastUpdateTime = sample.Time;
            try
            {
                List<ParameterValueSample> sampleBuffer = _valueBuffers[name];
                if (sampleBuffer.Count > 0)
                {
                    if (sampleBuffer[sampleBuffer.Count - 1].Value == double.NaN)
                    {
                        return;
                    }
                    // A sample equal to the last stored one is not added.
                    if (sampleBuffer[sampleBuffer.Count - 1].Equals(sample))
                    {
                        Trace.WriteLine("DataLogBuffer.StoreValue - duplicate sample");
                        return; 
                    }
                }
                sampleBuffer.Add(sample);
                SampleAdded(sampleBuffer);
            }
            catch (Exception e)
            {
                // Any failure, including an unknown name or one thrown by SampleAdded, stops
                // logging through NotifyStorageFailure.
                NotifyStorageFailure(e);
            }
        }

        /// <summary>
        /// Earliest first sample across all buffers, or MaxValue when every buffer is empty.
        /// </summary>
        protected DateTime OldestSampleTime
        {
            get
            {
                long ticks = DateTime.MaxValue.Ticks;
                foreach (List<ParameterValueSample> buffer in _valueBuffers.Values)
                {
                    if (buffer.Count > 0)
                    {
                        ticks = Math.Min(buffer[0].Time.Ticks, ticks);
                    }
                }
                return new DateTime(ticks);
            }
        }

        public void LogEvent(DataLogBuffer.EventInstance eventInstance)
        {
            if (!IsDataLogStarted)
                return;

            _events.Add(eventInstance);
        }

        /// <summary>
        /// Clearing IsDataLogStarted makes later StoreValue and LogEvent calls be ignored until
        /// Start is called again.
        /// </summary>
        protected void NotifyStorageFailure(Exception failure)
        {
            HasStorageFailure = true;
            IsDataLogStarted = false;
            Trace.WriteLine(failure.ToString(), "DataLogBuffer");

            if (_onStorageFailure != null)
            {
                _onStorageFailure(failure);
            }
        }

        /// <summary>
        /// Adds a NaN sample at the stop time to every buffer, but only when at least one buffer
        /// holds data.
        /// </summary>
        private void InsertBreakInData(DateTime breakTimeStamp)
        {
            bool hasData = false;
            foreach (List<ParameterValueSample> samples in ValueBuffers.Values)
            {
                if (samples.Count > 0)
                {
                    hasData = true;
                    break;
                }
            }
            if (!hasData)
                return;
            foreach (ToolParameterName name in ValueBuffers.Keys)
            {
                // Goes through StoreValue, so it depends on logging still being started and on the
                // duplicate check.
                StoreValue(name, new ParameterValueSample(breakTimeStamp, double.NaN));
            }
        }
    }

    class CircularDataLogBuffer : DataLogBuffer
    {
        public CircularDataLogBuffer(Action<Exception> onStorageFailure)
            : base(onStorageFailure)
        { }

        /// <summary>
        /// Older samples are dropped, so the start time is the oldest sample still held rather than
        /// the first Start event.
        /// </summary>
        public override DateTime OriginalStartTime => OldestSampleTime;

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            // Trims after each add, so a buffer never holds more than Capacity - 1 samples: with a
            // capacity of 256, 255 samples are kept.
            if (parameterValueSamples.Count == parameterValueSamples.Capacity)
                parameterValueSamples.RemoveAt(0);
        }
    }

}
