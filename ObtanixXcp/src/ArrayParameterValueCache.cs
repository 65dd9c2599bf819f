/*
 * Caches one array parameter's value, read and written through the session's XCP connection at the
 * parameter's address. UpdateValue starts a ReadArray unless one is pending. ReadFinished stores
 * the result, or clears the cache on failure, and raises ValueUpdated either way. WriteValues
 * starts a WriteArray for a sub-range; on success the written elements are merged into a copy of
 * the held value, and ValueUpdated and Changed are raised before the caller's callback. Assigning
 * a session, or the session starting to reconnect, drops the value and aborts pending operations.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// A whole array at its XCP address, held in device units. Reads take the whole array, writes
    /// the sub-range given, from the address of its first element. One read at a time, and every
    /// read ends in ValueUpdated, failed or not (a failed one leaves the cache unvalued).
    /// </summary>
    internal class ArrayParameterValueCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        /// <summary>
        /// Connection casts this to Session, so reads and writes need a session of that concrete
        /// type.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Non-null means a read is pending. ReadFinished compares against it to ignore operations
        /// that were aborted or replaced.
        /// </summary>
        private ReadArray _readOperation;
        /// <summary>
        /// Non-null means a write is pending and IsWriting is true. WriteFinished ignores any other
        /// operation.
        /// </summary>
        private WriteArray _writeOperation;
        private WriteFinishedDelegate _writeFinished;

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public ArrayParameterValueCache(Session session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        public TextValue TextValue { get; set; }

        public DateTime ValueUpdatedTime { get; set; }

        public bool HasChanges { get; private set; }

        public bool IsValued
        {
            get { return TextValue != null; }
        }

        public bool IsWriting
        {
            get { return _writeOperation != null; }
        }

        public bool IsMultiParameterArray
        {
            get { return false; }
        }

        public bool IsReadRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        /// <summary>
        /// A new session drops the value and what ran on the old one.
        /// </summary>
        public ISession Session
        {
            get { return _session; }
            set
            {
                // Aborts are sent through the old session before switching. AbortOperation sends
                // nothing once that session is disconnected.
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                // The value is cleared on every assignment, even of the same session again.
                TextValue = null;
                _session = value;
                if (_session != null)
                    _session.Reconnecting += SessionReconnecting;
            }
        }

        private IArrayDescriptor ArrayDescriptor
        {
            get { return (IArrayDescriptor)_descriptor.DataTypeDescriptor; }
        }

        private Connection Connection
        {
            get { return ((Session)_session).Connection; }
        }

        private uint Address
        {
            get { return _descriptor.CommunicationProperties.XcpAddress.Value; }
        }

        private bool IsConnected
        {
            get { return _session != null && _session.IsConnected; }
        }

        public TextValue GetElementValue(uint index)
        {
            // Requires IsValued, since TextValue is null otherwise.
            return TextValue[index];
        }

        public void BeUnvalued()
        {
            TextValue = null;
            // The read reference is cleared, so a later completion of the aborted read fails the
            // identity check and is ignored.
            AbortReadRequest();
        }

        public void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        public void AbortWriteRequest()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
            // Dropping the callback means an aborted write never reports back to its caller.
            _writeFinished = null;
        }

        public void ClearChanges()
        {
            HasChanges = false;
            if (Changed != null)
                Changed();
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public void UpdateValue()
        {
            UpdateValue((int)Priority.Default);
        }

        public void UpdateValue(int priority)
        {
            // A pending read absorbs further requests at the priority it started with. Its one
            // completion serves them all.
            if (_readOperation != null)
                return;

            if (!IsConnected)
            {
                // When disconnected, a failed read is reported at once: the value clears and
                // ValueUpdated is raised synchronously.
                ReadFinished(false, null);
                return;
            }

            _readOperation = new ReadArray(Address, ArrayDescriptor, ReadFinished);
            Connection.Execute(_readOperation, priority);
        }

        /// <summary>
        /// ReadArray gives one value per array read: this array's elements.
        /// </summary>
        private void ReadFinished(XcpOperation operation)
        {
            if (operation != _readOperation)
                return;

            _readOperation = null;
            // A failed read passes null, leaving the cache unvalued.
            ReadFinished(operation.DidSucceed, operation.DidSucceed ? ((ReadArray)operation).Value[0] : null);
        }

        private void ReadFinished(bool succeeded, TextValue value)
        {
            TextValue = succeeded ? value : null;
            if (ValueUpdated != null)
                ValueUpdated(this);
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (!IsConnected)
            {
                writeFinished(false);
                return;
            }

            IDataTypeDescriptor elementDescriptor = ArrayDescriptor.DeviceDataType;
            // A new write replaces any pending write's references. The earlier write's completion
            // then no longer matches, and its callback is not called.
            _writeFinished = writeFinished;
            // Targets the first written element: base 0x1000, 4-byte elements and beginIndex 3
            // give 0x100C. The connection's byte order and block limits shape the transfer.
            _writeOperation = new WriteArray(Address + beginIndex * (uint)elementDescriptor.ByteCount, Connection.IsLittleEndian, Connection.MaximumBlockSize, Connection.MinimumBlockSeperationTime, beginIndex, newValues, elementDescriptor, WriteFinished);
            Connection.Execute(_writeOperation, priority);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }

        /// <summary>
        /// A written sub-range is merged into the value held.
        /// </summary>
        private void WriteFinished(XcpOperation operation)
        {
            if (operation != _writeOperation)
                return;

            // Both references are taken and cleared before any handler runs, so a handler can
            // start a new write without it being wiped.
            WriteArray write = _writeOperation;
            WriteFinishedDelegate writeFinished = _writeFinished;
            _writeOperation = null;
            _writeFinished = null;
            if (write.DidSucceed)
            {
                if (IsValued)
                {
                    // The held elements are cloned, not edited in place. With ten elements held,
                    // writing three at index 4 replaces elements 4 to 6. An unvalued cache stays
                    // unvalued, but the events still fire.
                    TextValue[] values = (TextValue[])TextValue.Elements.Clone();
                    Array.Copy(write.Values, 0, values, write.BeginIndex, write.Values.Length);
                    TextValue = new TextValue(values);
                }
                if (ValueUpdated != null)
                    ValueUpdated(this);
                if (Changed != null)
                    Changed();
            }
            // The caller's callback also runs on failure, with false. ValueUpdated and Changed
            // fire only on success.
            if (writeFinished != null)
                writeFinished(write.DidSucceed);
        }

        private void AbortOperation(XcpOperation operation)
        {
            if (operation != null && IsConnected)
                Connection.Abort(operation);
        }

        private void SessionReconnecting(ISession session)
        {
            // Reconnecting drops the value and aborts both the pending read and the pending write,
            // so neither completion is acted on.
            BeUnvalued();
            AbortWriteRequest();
        }
    }
}
