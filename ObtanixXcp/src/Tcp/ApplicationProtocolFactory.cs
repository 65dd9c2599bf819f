using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Tcp;
using static Obtanix.Tcp.NetworkProperties;

namespace Obtanix.Xcp.Tcp {
	/// <summary>
	/// XCP over TCP/IP: one session per device (host:port). A device that does not take the
	/// connection is reported through connectFailed on the synchronizing object. XCP devices have
	/// no session security, and "save values" finishes at once.
	/// </summary>
	public class ApplicationProtocolFactory : ITcpApplicationProtocolFactory {
		private readonly ISynchronizeInvoke _synchronizingObject;
		private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();
		private Action<Exception, string> _connectFailed;
		private bool _isDisposed;

		public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject) {
			_synchronizingObject = synchronizingObject;
		}

		public void Dispose() {
			_isDisposed = true;
			_connectFailed = null;
		}

		/// <summary>
		/// XCP on TCP has no port of its own; the device's is always given.
		/// </summary>
		public int? DefaultPort {
			get { return null; }
		}

		public bool IsPortConfigurable {
			get { return true; }
		}

		public IParameterPollingGroup CreatePollingGroup() {
			return new ParameterPollingGroup(_synchronizingObject, CreateUpdateGroup);
		}

		public void BuildSessions(DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired, Action<Exception, string> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession) {
			_connectFailed = connectFailed;

			foreach (DeviceIdentifier deviceId in deviceIds) {
				string sessionId = GetIdentiferAsString(deviceId);
				if (containsSession(sessionId)) {
					continue;
				}

				try {
					sessionCreated(new Session(new TransportChannelBuilder(deviceId, _synchronizingObject), _synchronizingObject, interfaceDescriptoinRequired));
				}
				catch (Exception exception) {
					Debug.WriteLine("Unable to connect to: " + sessionId);
					_synchronizingObject.BeginInvoke(new Action<Exception, string>(ConnectRequestFailed), new object[] { exception, sessionId });
				}
			}
		}

		public static string GetIdentiferAsString(DeviceIdentifier identifier) {
			return identifier.ToString();
		}

		public DeviceIdentifier CreateDeviceIdentifier(string host, int port) {
			return new DeviceIdentifier(host, port);
		}

		public IParameterBuilder ParameterBuilder {
			get { return _parameterBuilder; }
		}

		/// <summary>
		/// TCP devices carry no protocol properties, so none are this protocol's.
		/// </summary>
		public bool IsCompatible(IProtocolProperties protocolProperties) {
			return false;
		}

		public ISecurity CreateSecurity(ISession session) {
			return null;
		}

		public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, SaveFinishedDelegate saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject) {
			// XCP devices keep no separate non-volatile copy: nothing to save, and no operation
			// to dispose.
			saveFinishedDelegate();
			return null;
		}

		public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated) {
			return new UpdateGroup(priority, updated);
		}

		private void ConnectRequestFailed(Exception exception, string sessionId) {
			// A failure queued before Dispose is dropped.
			if (_isDisposed || _connectFailed == null) {
				return;
			}
			_connectFailed(exception, sessionId);
		}
	}
}
