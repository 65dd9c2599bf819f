/*
 * Runs XCP operations over one transport channel, one at a time, in the order the priority queue
 * gives. Execute queues an operation, and ExecuteNextOperation takes the next one only when none
 * is pending, then runs it on the synchronizing object's thread. The operation's Finished or
 * Aborted event clears the pending slot and starts the next operation. The packet limits and
 * block-transfer settings come from the connect operation. The reader's disposed state is also the
 * connection's.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
	class Connection
	{
		private readonly Reader _reader;
		private readonly ITransportChannel _transportChannel;
		private readonly int _maximumCommandTransferObjectSize;
		private readonly int _maximumDataTransferObjectSize;
		private ISynchronizeInvoke _synchronizingObject;
		private readonly PriorityQueue<XcpOperation> _unsentOperations = new PriorityQueue<XcpOperation>();
		/// <summary>
		/// Holds the one operation in flight; null means the connection is idle and the next queued
		/// operation may start.
		/// </summary>
		private XcpOperation _pendingOperation;
		public event Action CommunicationFailed;
		private XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration = new XcpApplicationProtocolConfiguration();

		public Connection(ITransportChannel transportChannel, ConnectOperation connectOperation, ISynchronizeInvoke synchronizingObject)
		{
			_transportChannel = transportChannel;
			_synchronizingObject = synchronizingObject;
			_maximumCommandTransferObjectSize = connectOperation.MaximumCommandTransferObjectSize;
			_maximumDataTransferObjectSize = connectOperation.MaximumDataTransferObjectSize;
			SupportsApplicationLoading = connectOperation.SupportsProgramming;
			SupportsBlockTransfer = connectOperation.SupportsBlockTransfer;
			MaximumBlockSize = connectOperation.MaximumBlockSize;
			MinimumBlockSeperationTime = connectOperation.MinimumSeperationTime;
			// Every operation shares this reader, which uses the byte order from the CONNECT
			// reply; disposing it is what marks the connection disposed.
			_reader = new Reader(null, _transportChannel, connectOperation.IsLittleEndian, synchronizingObject);
		}

		public void Dispose()
		{ 
			// A second Dispose returns here because the reader is already disposed.
			if (_reader.IsDisposed)
			{
				return;
			}

			// Operations are aborted before the reader is disposed. After this, IsDisposed turns
			// true and Execute ignores new work.
			AbortAllOperations();
			_reader.Dispose();
			CommunicationFailed = null;
			if (TimeOutCount > 0)
			{
				Trace.WriteLine(DateTime.Now.TimeOfDay + " Communication Errors");
				Trace.WriteLine("    Time outs: " + TimeOutCount);
			}
		}

		public bool IsDisposed
		{
			get { return _reader.IsDisposed; }
		}

		public bool SupportsApplicationLoading
		{
			get;
			private set;
		}

		public bool SupportsBlockTransfer
		{
			get;
			private set;
		}

		public int MaximumBlockSize
		{
			get;
			private set;
		}

		public TimeSpan MinimumBlockSeperationTime
		{
			get;
			private set;
		}

		public bool IsLittleEndian
		{
			get { return _reader.IsLittleEndian; }
		}

		public void SetXcpApplicationProtocolConfiguration(XcpApplicationProtocolConfiguration xcpAppConfig)
		{
			_xcpApplicationProtocolConfiguration = xcpAppConfig;
		}

		public void Abort(XcpOperation operation)
		{
			if (operation == null)
			{
				return;
			}

			operation.Abort();
			// Removing it from the queue matters only for operations not yet dequeued.
			_unsentOperations.Remove(operation);
		}

		private void AbortAllOperations()
		{
			while (_unsentOperations.Count > 0)
			{
				Abort(_unsentOperations.Dequeue());
			}
			// The pending operation is aborted after the queue is emptied. If that leads to
			// OperationFinished, ExecuteNextOperation finds nothing to start.
			Abort(_pendingOperation);
		}

		public int TimeOutCount
		{
			get;
			private set;
		}

		public string CommunicationStatistics
		{
			get { return "Errors for this connection:" + "\n Time outs " + TimeOutCount; }
		}

		public void Execute(XcpOperation operation)
		{
			// Operations queued without a priority get the default one.
			Execute(operation, (int)DataAccess.Priority.Default);
		}

		public void Execute(XcpOperation operation, int priority)
		{
			if (_reader.IsDisposed)
			{
				Trace.WriteLine(GetType() + ".Send() called after dispose().");
				return;
			}

			_unsentOperations.Enqueue(operation, priority);
			ExecuteNextOperation();
		}

		private void ExecuteNextOperation()
		{
			// With this guard, calls from Execute and from OperationFinished cannot start a second
			// operation while one is pending.
			if (_reader.IsDisposed || _pendingOperation != null || _unsentOperations.Count == 0)
			{
				return;
			}

			// The slot is claimed now, not when the posted call runs, so an Execute in between
			// only queues its operation.
			_pendingOperation = _unsentOperations.Dequeue();

			// Execution is posted to the synchronizing object, so operations run on its thread. An
			// abort that happens before the posted call runs is caught by the IsAborted check.
			_synchronizingObject.BeginInvoke(new Action(delegate
		        {
					try
					{
						if (_pendingOperation == null || _pendingOperation.IsAborted)
						{
							// A null slot means the operation already finished; an aborted
							// operation still in the slot is cleared here so the queue moves on.
							if (_pendingOperation != null)
							{
								_pendingOperation = null;
								ExecuteNextOperation();
							}
							return;
						}

						// Both Finished and Aborted lead to OperationFinished, which unhooks these
						// handlers and starts the next queued operation.
						_pendingOperation.Finished += OperationFinished;
						_pendingOperation.Aborted += OperationFinished;
						_pendingOperation.CommunicationFailed += SignalCommunicationFailed;
						_pendingOperation.Execute(_transportChannel, _reader, _xcpApplicationProtocolConfiguration, RequestByteCountLimit, _synchronizingObject);
					}
					catch (IOException)
					{
						// An IOException, such as the one Send throws on a closed channel or a
						// packet longer than 8 bytes, is raised as CommunicationFailed instead of
						// escaping onto the synchronizing thread.
						SignalCommunicationFailed();
					}
		        }), null);
		}

		private void OperationFinished(XcpOperation operation)
		{
			// Timeouts are added up per connection from each operation as it completes.
			TimeOutCount += _pendingOperation.TimeOutCount;
			_pendingOperation.CommunicationFailed -= SignalCommunicationFailed;
			_pendingOperation.Finished -= OperationFinished;
			_pendingOperation.Aborted -= OperationFinished;
			_pendingOperation = null;
			ExecuteNextOperation();
		}

		private void SignalCommunicationFailed()
		{
			// Reads _pendingOperation, so this handler relies on being raised only while an
			// operation is pending.
			TimeOutCount += _pendingOperation.TimeOutCount;
			if (CommunicationFailed != null)
			{
				CommunicationFailed();
			}
		}

		public int RequestByteCountLimit
		{
			get
			{
				// This is MAX_CTO from CONNECT. For example, with MAX_CTO 8,
				// Download.GetAvailableDataBytes leaves 8 - 2 = 6 data bytes per frame.
				return _maximumCommandTransferObjectSize;
			}
		}

		public int ReplyByteCountLimit
		{
			get
			{
				// This is MAX_DTO, which was put together in the reply's own byte order.
				return _maximumDataTransferObjectSize;
			}
		}

		public bool HasPendingExchanges
		{
			// Stays true from Execute until the last queued operation has finished or been
			// aborted.
			get { return _pendingOperation != null || _unsentOperations.Count > 0; }
		}
	}
}
