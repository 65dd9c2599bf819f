/*
 * Builds one XCP session per remembered device identifier on a CAN channel. BuildSessions is
 * handed a channel and protocol properties and skips devices that already have a session. For each
 * other device it wraps the channel in a TransportChannelBuilder and a Session and passes the
 * session to the caller's sessionCreated callback. Construction failures are posted through the
 * synchronizing object to ConnectRequestFailed. That method forwards them to the connectFailed
 * callback stored by the last BuildSessions call, unless the factory was disposed or
 * AbortBuildingSessions cleared it first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Can {
	public class ApplicationProtocolFactory : ICanApplicationProtocolFactory {
		private readonly TimeSpan _getSlaveIdWaitTime = TimeSpan.FromSeconds(2);
		private enum BuildSessionsStatus {
			Initialized,
			WaitingForIdentities,
			WaitingForConfirmation,
			Finished
		}

		private ICanChannel _canChannel;
		readonly ISynchronizeInvoke _synchronizingObject;
		private ParameterBuilder _parameterBuilder = new ParameterBuilder();
		private Action<Exception> _connectFailed;
		private bool _isDisposed;
		private XcpProtocolProperties _protocolProperties;

		public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject) {
			_synchronizingObject = synchronizingObject;
		}

		public void Dispose() {
			_isDisposed = true;
			AbortBuildingSessions();
		}

        public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptionRequired, Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession) {
            _canChannel = channel;
            // The cast throws InvalidCastException for any other properties type; IsCompatible is
            // the check that avoids this.
            _protocolProperties = (XcpProtocolProperties)protocolProperties;
            _connectFailed = connectFailed;

            foreach (XcpProtocolProperties.DeviceIdentifier deviceId in _protocolProperties.LastConnectedDeviceIdentifiers) {
            	// The string from GetIdentiferAsString is the key containsSession is asked about,
            	// so it must match how existing sessions are identified.
            	if (!containsSession(GetIdentiferAsString(deviceId))) {
            		try {
            			ITransportChannelBuilder channelBuilder = new TransportChannelBuilder(channel, deviceId, _synchronizingObject);
            			ISession xcpSession = new Session(channelBuilder, _synchronizingObject, interfaceDescriptionRequired);
            			sessionCreated (xcpSession);
            		} 
					catch (Exception e) {
						Debug.WriteLine("Unable to connect to: " + this.ToString() + "\n");
						// Failures are queued rather than reported inline, so the loop still tries
						// the remaining devices.
						_synchronizingObject.BeginInvoke(new Action<Exception>(ConnectRequestFailed), new object[] { e });
					}
            	}
            }
        }

        public static string GetIdentiferAsString(XcpProtocolProperties.DeviceIdentifier identifier)
        {
            // Only CommandId forms the key, so two identifiers with the same CommandId count as
            // the same session.
            return identifier.CommandId.ToString();
        }

		/// <summary>
		/// After this, queued failures find a null callback and are dropped, and IsConnected
		/// becomes false.
		/// </summary>
		public void AbortBuildingSessions() {
			_canChannel = null;
			_connectFailed = null;
		}

		public IParameterBuilder ParameterBuilder {
			get { return _parameterBuilder; }
		}

		public bool IsCompatible(IProtocolProperties protocolProperties) {
			return protocolProperties is XcpProtocolProperties;
		}

		public ISecurity CreateSecurity(ISession session) {
			return null;
		}

		public void ConfigureMessageFilter(ICanChannel canChannel) {
		}

		/// <summary>
		/// Nothing is written: the finished callback runs at once, before this returns, and no
		/// operation object is returned.
		/// </summary>
		public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, SaveFinishedDelegate saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject) {
			saveFinishedDelegate();
			return null;
		}

		public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated) {
			return new UpdateGroup(priority, updated);
		}


		private bool IsConnected {
			get { return _canChannel != null; }
		}

		private void ConnectRequestFailed(Exception e) {
			if (_isDisposed) {
				return;
			}
			// The callback is copied to a local so the null check and the call see the same
			// delegate.
			Action<Exception> connectFailed = _connectFailed;
			if (connectFailed != null) {
				connectFailed(e);
			}
		}

		public override string ToString() {
			if (_protocolProperties == null) {
				return base.ToString();
			}

			return _protocolProperties.ToString();
		}
	}
}
