/*
 * Opens an XCP connection over a transport channel by repeating a connect operation until it
 * succeeds. CreateConnection first aborts any earlier attempt, stores the callback and sends a
 * request with a fresh Reader. Both a finished operation and a communication failure arrive at
 * ConnectFinished. That method releases the reader and, on failure, sends a new request without
 * limit. On success it wraps the channel and operation in a Connection and passes it to the
 * callback with the connect reply bytes. Abort clears the callback and tears down the pending
 * operation and reader.
 */
using System;
using System.ComponentModel;
using Obtanix.Tcp;
using Obtanix.Utility;
using Obtanix.Xcp.Operation;
using Obtanix.Sid;

namespace Obtanix.Xcp {
	internal sealed class ConnectionBuilder {
		private readonly ISynchronizeInvoke _synchronizingObject;
		private readonly ITransportChannel _transportChannel;
		private readonly byte[] _expectedConnectReply;
		private Action<Connection, byte[]> _connectionEstablished;
		private Reader _reader;
		private ConnectOperation _connectOperation;


		public ConnectionBuilder(ITransportChannel transportChannel, byte[] expectedConnectReply, ISynchronizeInvoke synchronizingObject) {
			_transportChannel = transportChannel;
			_expectedConnectReply = expectedConnectReply;
			_synchronizingObject = synchronizingObject;
		}

		public void Dispose() {
			Abort();
		}

		public void CreateConnection(Action<Connection, byte[]> finished) {
			Abort();
			_connectionEstablished = finished;
			SendConnectRequest();
		}


		private void Abort() {
			_connectionEstablished = null;

			if (_connectOperation != null) {
				_connectOperation.Abort();
			}

			DisposeConnectOperation();
			DisposeReader();
		}

		private void DisposeConnectOperation() {
			if (_connectOperation != null) {
				_connectOperation.Dispose();
				_connectOperation = null;
			}
		}

		private void DisposeReader() {
			if (_reader != null) {
				_reader.Dispose();
				_reader = null;
			}
		}


		private void SendConnectRequest() {
			_connectOperation = new ConnectOperation(_expectedConnectReply, ConnectFinished);
			_connectOperation.CommunicationFailed += CommunicationFailed;

			_reader = new Reader(null, _transportChannel, false, _synchronizingObject);

			// Cleared so data left on the channel is not taken as the connect reply.
			_transportChannel.Clear();
			_connectOperation.Execute(_transportChannel, _reader, new XcpApplicationProtocolConfiguration(), 0, _synchronizingObject);
		}

		private void ConnectFinished(XcpOperation operation) {
			DisposeReader();
			_connectOperation.CommunicationFailed -= CommunicationFailed;
			if (!_connectOperation.DidSucceed) {
				SendConnectRequest();
				return;
			}

			// The succeeded operation is handed to the Connection; the field still refers to it,
			// so a later Abort would abort and dispose it too.
			_connectionEstablished(new Connection(_transportChannel, _connectOperation, _synchronizingObject), _connectOperation.ConnectReply);
		}

		/// <summary>
		/// Communication failures go through the same path as completion, so they also lead to a
		/// retry.
		/// </summary>
		private void CommunicationFailed() {
			ConnectFinished(_connectOperation);
		}
	}
}
