using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// Class to encapsualte write data to an array for isolation purposes.
	/// </summary>
	internal class ArrayWrite
	{
		/// <summary>
		/// Delegate to represents functions to write the array
		/// </summary>
		/// <param name="beginIndex"></param>
		/// <param name="values"></param>
		/// <param name="writeFinished"></param>
		/// <param name="priority"></param>
		/// <param name="writeLock"></param>
    public delegate void WriteValuesDelegate(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock);

		/// <summary>
		/// Begin index and values stay fixed, so overlap checks against a queued write always see
		/// the range it was created with.
		/// </summary>
		private readonly uint _beginIndex;
		private readonly TextValue[] _newValues;
		private Action<ArrayWrite, object> _finished;
    private readonly WriteFinishedDelegate _writeFinished;
    private readonly WriteValuesDelegate _write;
    private readonly int _priority;
    private object _writeLock;

		/// <summary>
    /// Construct an instance of of this array write object, that will be used to create isolation on write requests to protocol and logs these requests for prioritization when called
		/// </summary>
		/// <param name="beginIndex"></param>
		/// <param name="newValues"></param>
    /// <param name="priority"></param>
		/// <param name="writeFinished"></param>
    /// <param name="write"></param>
    public ArrayWrite(uint beginIndex, TextValue[] newValues, int priority, WriteFinishedDelegate writeFinished, WriteValuesDelegate write)
		{
			_beginIndex = beginIndex;
			_newValues = newValues;
			_writeFinished = writeFinished;
			_write = write;
      _priority = priority;
		}

		/// <summary>
		/// Function to indicate if the write is overlapping with other writes.
		/// </summary>
		/// <param name="beginIndex"></param>
		/// <param name="newValues"></param>
		/// <returns></returns>
		public bool Overlaps(uint beginIndex, TextValue[] newValues)
		{
			// Inclusive-range overlap test: true when either write's first index falls inside the
			// other's span. For example a pending write at 2 with 3 values covers 2..4, so a new
			// write starting at 4 overlaps but one starting at 5 does not. With uint arithmetic an
			// empty value array makes the upper bound wrap around, so an empty pending write
			// starting above zero counts as covering everything from its begin index upward.
			return (beginIndex >= _beginIndex && beginIndex <= (_beginIndex + _newValues.Length - 1)) || (_beginIndex >= beginIndex && _beginIndex <= (beginIndex + newValues.Length - 1));
		}

		/// <summary>
		/// Begin the write.
		/// </summary>
		/// <param name="finished">Function to call when iteration is complete</param>
		/// <param name="writeLock">Lock to be held to indicate that a write transaction is in process</param>
		public void Begin(Action<ArrayWrite, object> finished, object writeLock)
		{
			_finished = finished;
			_writeLock = writeLock;
			// The lock is kept so the completion callback can hand it to the next queued write.
			_write(_beginIndex, _newValues, Finished, _priority, writeLock);
		}

		/// <summary>
		/// A flag to indicate if the write was successful.
		/// </summary>
		public bool Succeeded { get; private set; }

    /// <summary>
    /// Records the result before notifying the owner, which reads Succeeded to decide whether to
    /// clear the queue.
    /// </summary>
    private void Finished(bool succeeded)
    {
      Succeeded = succeeded;
      _finished(this, _writeLock);
    }

		/// <summary>
		/// The caller's callback is separate from the internal completion, so the owner can update
		/// its state before the caller sees the result.
		/// </summary>
		internal void IndicateFinished()
		{
			if (_writeFinished != null)
				_writeFinished(Succeeded);
		}
	}
}
