/*
 * Reads fetch the data type's whole byte count from offset 0 through ValueAccess.Read. Writes
 * encode the value with the data type descriptor through ValueAccess.Write. `_read` and `_write`
 * hold the request in flight; the reply callback clears them, and the abort methods dispose them.
 * When ValueAccess returns null, the base class gets a failure at once.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// One value of a Servlink device, read and written at its handle. One read at a time: asked
    /// again while it runs, it waits for the answer under way.
    /// </summary>
    internal class BasicParameterValueCache : Obtanix.DataAccess.BasicParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private IDisposable _read;
        private IDisposable _write;

        public BasicParameterValueCache(Obtanix.DataAccess.ISession session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            _descriptor = descriptor;
        }

        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(Session, _descriptor);
        }

        /// <summary>
        /// True from BeginWrite until the write's reply or AbortWrite.
        /// </summary>
        public override bool IsWriting => _write != null;

        public override void AbortReadRequest()
        {
            _read?.Dispose();
            _read = null;
        }

        protected override void AbortWrite()
        {
            _write?.Dispose();
            _write = null;
        }

        /// <summary>
        /// A call while a read is pending sends nothing, and its priority is ignored.
        /// </summary>
        public override void UpdateValue(int priority)
        {
            if (_read != null)
            {
                return;
            }
            _read = ValueAccess.Read(Session, _descriptor, 0, _descriptor.DataTypeDescriptor.ByteCount, priority, stream =>
            {
                _read = null;
                // Stamped on failure too, when the stream is null.
                ValueUpdatedTime = DateTime.Now;
                UpdateFinished(stream != null, stream);
            });
            // Null means no request was sent and the callback will never run, so failure is
            // reported here.
            if (_read == null)
            {
                ReadValueFinished(false, null);
            }
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            _write = ValueAccess.Write(Session, _descriptor, 0, stream => _descriptor.DataTypeDescriptor.WriteValueToStream(value, stream), priority, succeeded =>
            {
                _write = null;
                WriteOperationFinished(succeeded, value);
            });
            // Same as for reads: with no request sent, the write is reported failed at once.
            if (_write == null)
            {
                WriteOperationFinished(false, (TextValue)null);
            }
        }
    }
}
