/*
 * Keeps one parameter value in step with the device by queuing XCP read and write operations on
 * the session's connection and passing each outcome to the base cache. One read and one write are
 * tracked at a time. Each completion callback checks that the finished operation is still the
 * tracked one, so an aborted or replaced operation reports nothing. While the session is not
 * connected, reads and writes report failure at once without touching the connection.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// One value at its XCP address, read and written through the session's connection in device
    /// units. One read at a time: asking again while a read runs gives that read's answer. Every
    /// read ends in ValueUpdated, failed or not (a failed one leaves the cache unvalued).
    /// </summary>
    internal class BasicParameterValueCache : DataAccess.BasicParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private ReadValue _readOperation;
        private WriteValue _writeOperation;

        public BasicParameterValueCache(Session session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            _descriptor = descriptor;
        }

        public override IBasicParameterValueCache Clone()
        {
            // The clone shares the session and descriptor but starts with no read or write in
            // flight.
            return new BasicParameterValueCache((Session)Session, _descriptor);
        }

        public override bool IsWriting
        {
            get { return _writeOperation != null; }
        }

        private Connection Connection
        {
            get { return ((Session)Session).Connection; }
        }

        private uint Address
        {
            get { return _descriptor.CommunicationProperties.XcpAddress.Value; }
        }

        private bool IsConnected
        {
            get { return Session != null && Session.IsConnected; }
        }

        public override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            // The field is cleared even when no abort reached the connection, so a late completion
            // fails the check in ReadFinished and is dropped.
            _readOperation = null;
        }

        protected override void AbortWrite()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
        }

        public override void UpdateValue(int priority)
        {
            // The priority given to this call is ignored when a read is already running.
            if (_readOperation != null)
                return;

            if (!IsConnected)
            {
                ReadValueFinished(false, null);
                return;
            }

            _readOperation = new ReadValue(Address, _descriptor.DataTypeDescriptor, ReadFinished);
            Connection.Execute(_readOperation, priority);
        }

        private void ReadFinished(XcpOperation operation)
        {
            if (operation != _readOperation)
                return;

            _readOperation = null;
            ReadValueFinished(operation.DidSucceed, ((ReadValue)operation).Value);
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            if (!IsConnected)
            {
                WriteOperationFinished(false, (TextValue)null);
                return;
            }

            // Byte order and block limits are taken from the connection when the write is queued.
            _writeOperation = new WriteValue(Address, Connection.IsLittleEndian, Connection.MaximumBlockSize, Connection.MinimumBlockSeperationTime, value, _descriptor.DataTypeDescriptor, WriteFinished);
            Connection.Execute(_writeOperation, priority);
        }

        private void WriteFinished(XcpOperation operation)
        {
            if (operation != _writeOperation)
                return;

            _writeOperation = null;
            WriteOperationFinished(operation.DidSucceed, ((WriteValue)operation).Value);
        }

        /// <summary>
        /// After the link is gone the operation went with the connection.
        /// </summary>
        private void AbortOperation(XcpOperation operation)
        {
            // Callers clear their field either way, so an operation whose abort was skipped still
            // has its completion ignored.
            if (operation != null && IsConnected)
                Connection.Abort(operation);
        }
    }
}
