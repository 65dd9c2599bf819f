/*
 * Keeps an XCP event list in step with the slave. A state read fetches a 32-bit state counter and
 * a 16-bit event count. The event array is reloaded only when the counter changes or a fresh read
 * is required, and listeners are then signalled. Commands run as one or two writes. If the
 * descriptor supports selection, the event id is first written to a selector address, and only
 * after that succeeds is the command value written. Each completion callback returns early once
 * its operation field has been cleared. After a command, the status is refreshed through
 * UpdateValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;
using EventStatusDescriptor = Obtanix.Sid.Descriptors.EventStatusDescriptor;

namespace Obtanix.Xcp {
	internal class EventStatusParameter : DataAccess.EventStatusParameter {
		private int _eventState;
		private int _eventCount;
		private ReadValue _readOperation;
		private WriteValue _writeOperation;
		private readonly IntegerDescriptor _int32Descriptor = new IntegerDescriptor(32, true);
		/// <summary>
		/// Layout of the state read: element 0 is the state counter, element 1 the event count.
		/// </summary>
		private readonly StructureDescriptor _eventStateStructure = new StructureDescriptor(new IDataTypeDescriptor[] { new IntegerDescriptor(32, true), new IntegerDescriptor(16, true) });
		private EventStatusDescriptor.CommandDescriptor _executingCommand;

		public EventStatusParameter(Session session, EventStatusDescriptor descriptor)
			: base(session, descriptor) {
		}

		/// <summary>
		/// True while either the state read or the array read is pending, since both use
		/// _readOperation.
		/// </summary>
		protected override bool IsUpdating {
			get { return _readOperation != null; }
		}

		private Connection Connection {
			get { return ((Session) Session).Connection; }
		}

		protected override void AbortReadRequest() {
			AbortOperation(_readOperation);
			_readOperation = null;
		}

		protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId) {
			// Without selection only commands that act on all events can run, and they skip the
			// selector write.
			if (!Descriptor.IsSelectionSupported) {
				if (!command.IsCommandAll) {
					throw new InvalidOperationException("Command with selected events not supported");
				}

				BeginCommand(command);
				return;
			}

			_executingCommand = command;
			// The event id is written as a signed 32-bit integer to the selector address. The
			// command itself is held in _executingCommand until that write completes.
			_writeOperation = new WriteValue(Descriptor.SelectorCommunicationProperties.XcpAddress.Value, Connection.IsLittleEndian, Connection.MaximumBlockSize, Connection.MinimumBlockSeperationTime, new TextValue(eventId.ToString()), _int32Descriptor, WriteSelectorFinished);
			Connection.Execute(_writeOperation);
		}

		private void WriteSelectorFinished(XcpOperation writeOperation) {
			if (_writeOperation == null) {
				return;
			}
			_writeOperation = null;

			// If the selector write fails, the command is not sent and the status is not
			// refreshed.
			if (!writeOperation.DidSucceed) {
				Trace.WriteLine(GetType().Name + " Command selector write failed.", GetType().Assembly.FullName);
				return;
			}

			BeginCommand(_executingCommand);
		}

		protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command) {
			_writeOperation = new WriteValue(Descriptor.CommandCommunicationProperties.XcpAddress.Value, Connection.IsLittleEndian, Connection.MaximumBlockSize, Connection.MinimumBlockSeperationTime, command.InvokeValue, command.DataTypeDescriptor, CommandFinished);
			Connection.Execute(_writeOperation);
		}

		private void CommandFinished(XcpOperation writeOperation) {
			if (_writeOperation == null) {
				return;
			}
			_writeOperation = null;

			// A failed command is only traced; the status is refreshed in either case.
			Trace.WriteLineIf(!writeOperation.DidSucceed, GetType().Name + " Command failed.", GetType().Assembly.FullName);

			UpdateValue();
		}

		protected override void BeginReadEventsState() {
			_readOperation = new ReadValue(Descriptor.StateCommunicationProperties.XcpAddress.Value, _eventStateStructure, EventsStateUpdated);
			Connection.Execute(_readOperation);
		}

		private void EventsStateUpdated(XcpOperation readOperation) {
			if (_readOperation == null) {
				return;
			}
			if (!_readOperation.DidSucceed) {
				Trace.WriteLine(GetType() + " failed to read array state.", "XCP");
				_readOperation = null;
				return;
			}

			int newEventState = _readOperation.Value[0].AsInt();
			// Example: with a stored state of 5, a new read of 5 leaves the values alone. A read
			// of 6 with a count of 3 clears the values and reads three events; a count of 0
			// signals straight away with an empty list.
			if (IsInitialRead || newEventState != _eventState) {
				IsInitialRead = false;
				_eventState = newEventState;
				_eventCount = _readOperation.Value[1].AsInt();
				_readOperation = null;
				Values.Clear();

				if (_eventCount > 0) {
					ReadEvents();
				} else {
					SignalStatusChanged();
				}
			} else {
				_readOperation = null;
			}
		}

		private void ReadEvents() {
			// Array length comes from _eventCount, which must already be set by
			// EventsStateUpdated.
			_readOperation = new ReadArray(Descriptor.CommunicationProperties.XcpAddress.Value, CreateStructureArrayDescriptor(), EventsUpdated);
			Connection.Execute(_readOperation);
		}

		private void EventsUpdated(XcpOperation readOperation) {
			if (_readOperation == null) {
				return;
			}
			// Without listeners the values are dropped rather than kept.
			if (!HasStatusChangedListeners) {
				Values.Clear();
				_readOperation = null;
				return;
			}

			if (_readOperation.DidSucceed) {
				ArrayDescriptor arrayDescriptor = CreateStructureArrayDescriptor();
				IList<TextValue> textValues = arrayDescriptor.ExtractValues(_readOperation.Value);
				foreach (TextValue textValue in textValues) {
					Values.Add(new DataAccess.Structure(textValue.Elements));
				}
				_readOperation = null;
				SignalStatusChanged();
			} else {
				Trace.WriteLine(GetType() + " " + Descriptor.Name + " ReadArray failed.", "XCP");
				// Setting IsInitialRead forces a reload on the next state read even if the counter
				// has not changed.
				IsInitialRead = true;
				_readOperation = null;
				Values.Clear();
			}
		}

		/// <summary>
		/// Attributes marked constant are left out, so each element holds only the attributes read
		/// from the slave, in descriptor order.
		/// </summary>
		private ArrayDescriptor CreateStructureArrayDescriptor() {
			var descriptor = new List<IDataTypeDescriptor>();
			foreach (EventStatusDescriptor.AttributeDescriptor attributeDescriptor in Descriptor.Attributes) {
				if (!attributeDescriptor.IsConstant) {
					descriptor.Add(attributeDescriptor.DataTypeDescriptor);
				}
			}
			return new ArrayDescriptor(new StructureDescriptor(descriptor.ToArray()), _eventCount);
		}

		private void AbortOperation(XcpOperation operation) {
			if (operation == null) {
				return;
			}

			// Abort is asked of the connection only while the session is connected; otherwise the
			// caller just drops its reference.
			if (Session != null && Session.IsConnected) {
				Connection.Abort(operation);
			}
		}
	}
}
