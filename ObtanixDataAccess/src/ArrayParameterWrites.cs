using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The write path of ArrayParameter: checks a sub-range and queues it as an ArrayWrite.
    /// </summary>
    public partial class ArrayParameter
    {
        /// <summary>
        /// The values are checked against the array's limits (and, for a monotonic array, against
        /// their neighbours as they will be after the write), then turned into device units. The
        /// first write takes this parameter's turn from the write scheduler; writes arriving
        /// while it runs wait in _deferredWrites and follow it under the same lock, in order, so
        /// an index written twice ends with the later value.
        /// </summary>
        private void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, ArrayWrite.WriteValuesDelegate write, int priority, object writeLock)
        {
            if (_isDisposed) throw new ObjectDisposedException(GetType().ToString());
            if (!IsWriteable) throw new InvalidOperationException("The parameter is not writable");
            if (IsWriteRestricted) throw new InvalidOperationException("Not authorized to write");
            if (!IsValidValue(beginIndex, newValues))
            {
                TraceInvalidValues(newValues);
                throw new ArgumentException(String.Format("Invalid values for array parameter ({0})", _descriptor.Name));
            }

            TextValue[] deviceValues = Array.ConvertAll(newValues, value => ArrayDescriptor.UserToDevice(value));
            ArrayWrite arrayWrite = new ArrayWrite(beginIndex, deviceValues, priority, writeFinished, write);
            if (_currentWrite != null)
            {
                _deferredWrites.Enqueue(arrayWrite);
                return;
            }
            _currentWrite = arrayWrite;
            _parameterWriteScheduler.ScheduleWrite(this, BeginCurrentWrite, writeLock);
        }
    }
}
