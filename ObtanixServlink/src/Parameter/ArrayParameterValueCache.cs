/*
 * Caches an array parameter of a Servlink device as one TextValue, which a whole-array read fills
 * and each successful write patches, both through ValueAccess. Pending requests are held as
 * disposable handles: while one is outstanding, a second read is ignored and a second write
 * throws. Assigning Session or a reconnect of the session cancels both and clears the value.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// An array of a Servlink device in device units: read whole at its handle, written from the
    /// first element changed on. One read at a time, as for single values.
    /// </summary>
    internal class ArrayParameterValueCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private Obtanix.DataAccess.ISession _session;
        /// <summary>
        /// Non-null while a request is pending; disposing one cancels it.
        /// </summary>
        private IDisposable _read;
        private IDisposable _write;

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public ArrayParameterValueCache(Obtanix.DataAccess.ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        /// <summary>
        /// A direct cast: the descriptor's data type must be an array descriptor, or every read and
        /// write throws InvalidCastException.
        /// </summary>
        private IArrayDescriptor ArrayDescriptor => (IArrayDescriptor)_descriptor.DataTypeDescriptor;

        public Obtanix.DataAccess.ISession Session
        {
            get { return _session; }
            set
            {
                // Requests made over the old session are cancelled; the value is cleared in every
                // case, even when the new session is null.
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                TextValue = null;
                _session = value;
                if (_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }

        public TextValue TextValue { get; set; }

        public bool IsValued => TextValue != null;

        public DateTime ValueUpdatedTime { get; set; }

        public bool IsWriting => _write != null;

        public bool HasChanges { get; private set; }

        public bool IsReadRestricted => !_session.AuthorizedAt(_descriptor.ReadSecurityLevel);

        public bool IsWriteRestricted => !_session.AuthorizedAt(_descriptor.WriteSecurityLevel);

        public bool IsMultiParameterArray => false;

        public TextValue GetElementValue(uint index)
        {
            return TextValue[index];
        }

        public void BeUnvalued()
        {
            TextValue = null;
            AbortReadRequest();
        }

        public void AbortReadRequest()
        {
            _read?.Dispose();
            _read = null;
        }

        public void AbortWriteRequest()
        {
            _write?.Dispose();
            _write = null;
        }

        public void ClearChanges()
        {
            HasChanges = false;
            Changed?.Invoke();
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
            // A pending read answers this call too; its caller learns the result from that read's
            // ValueUpdated.
            if (_read != null)
            {
                return;
            }
            // Reads bytes 0 to ArrayDescriptor.ByteCount; _read is cleared first so a ValueUpdated
            // handler may start the next read, and a failed reply leaves the cache unvalued.
            _read = ValueAccess.Read(_session, _descriptor, 0, ArrayDescriptor.ByteCount, priority, stream =>
            {
                _read = null;
                TextValue = stream == null ? null : ReadArray(stream);
                ValueUpdatedTime = DateTime.Now;
                ValueUpdated?.Invoke(this);
            });
            // ValueAccess.Read made no request (not a Servlink session, no SID document or no
            // Servlink handle), so the cache is cleared and listeners are told at once.
            if (_read == null)
            {
                TextValue = null;
                ValueUpdated?.Invoke(this);
            }
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("Write already pending");
            }
            IDataTypeDescriptor elementType = ArrayDescriptor.DeviceDataType;
            // The byte offset is start element times element size: with 4-byte elements,
            // beginIndex 3 and two values, bytes 12 to 19 are written in the SID's byte order.
            _write = ValueAccess.Write(_session, _descriptor, (int)beginIndex * elementType.ByteCount, stream =>
            {
                foreach (TextValue value in newValues)
                {
                    elementType.WriteValueToStream(value, stream);
                }
            }, priority, succeeded =>
            {
                _write = null;
                // On success the cached elements are cloned and overwritten from beginIndex, so
                // the array is not read back and the old TextValue's array is untouched; an
                // unvalued cache stays unvalued.
                if (succeeded && IsValued)
                {
                    var values = (TextValue[])TextValue.Elements.Clone();
                    Array.Copy(newValues, 0, values, beginIndex, newValues.Length);
                    TextValue = new TextValue(values);
                }
                if (succeeded)
                {
                    Changed?.Invoke();
                    ValueUpdated?.Invoke(this);
                }
                writeFinished?.Invoke(succeeded);
            });
            // No request was made, so the write fails at once without Changed or ValueUpdated.
            if (_write == null)
            {
                writeFinished?.Invoke(false);
            }
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }

        private TextValue ReadArray(Obtanix.Utility.DataStream stream)
        {
            // A reply too short or malformed for the array type gives no value rather than an
            // exception.
            try
            {
                return ArrayDescriptor.ReadValueFromStream(stream);
            }
            catch (Exception exception) when (exception is System.IO.EndOfStreamException || exception is FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A new link drops the value and both pending requests; a later UpdateValue reads afresh.
        /// </summary>
        private void SessionReconnecting(Obtanix.DataAccess.ISession session)
        {
            BeUnvalued();
            AbortWriteRequest();
        }
    }
}
