/*
 * Shows the connection state of one INetwork in a WinForms status strip label. Assigning Network
 * subscribes to the network's events, and each session the network creates gets its own Connected,
 * Reconnecting and Disposed handlers, which push status text through UpdateConnectionStatus.
 * SetTextAndIgnoreUpdates and RestoreUpdateListening bracket a period when event text is dropped,
 * and the restore rebuilds the text from the network's current counts. ClearNetwork detaches the
 * network handlers and falls back to the disconnected text; it runs on reassignment, on disposal,
 * and when the network is disposed or disconnects.
 */
using Obtanix.DataAccess;
using System.Windows.Forms;

namespace Obtanix.ToolKit {
	/// <summary>
	/// Text:
	/// "Disconnected"
	/// "Establishing Connection {network}" --> network.SessionCreated, SessionCountChanged
	/// "Connected on {network}" --> network.Connected, SessionConnected
	/// "Reconnecting on {network}" --> network.Reconnecting, SessionReconnecting
	/// </summary>
	internal class CommunicationsStatusLabel : ToolStripStatusLabel {
		private const string DisconnectedText = "Disconnected";

		private INetwork _network;
		/// <summary>
		/// When false, UpdateConnectionStatus drops every event-driven text, so text set by a
		/// caller stays shown.
		/// </summary>
		private bool _displayCommunicationStatusNotificationUpdates = true;

		public CommunicationsStatusLabel() {
		}

		/// <summary>
		/// Detaching here stops the network's events from reaching a disposed label.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (IsDisposed == false) {
				if (disposing) {
					this.ClearNetwork();
				}
			}

			base.Dispose(disposing);
		}

		public INetwork Network {
			get {
				return _network;
			}
			set {
				// Detaches the previous network first; the disconnected text it sets is
				// overwritten below when a new network is given.
				this.ClearNetwork();

				_network = value;

				if (_network != null) {
					_network.SessionCreated += this._network_SessionCreated;
					_network.Disposed += this._network_Disposed;
					_network.Disconnected += this._network_Disconnected;

					this.UpdateConnectionStatus(string.Format("Establishing Connection on {0}", _network.ToString()));
				}
			}
		}

		public void SetTextAndIgnoreUpdates(string text) {
			this._displayCommunicationStatusNotificationUpdates = false;
			this.Text = text;
		}

		public void RestoreUpdateListening() {
			this._displayCommunicationStatusNotificationUpdates = true;

			// Refresh the status bar text here

			if (_network == null ||
				_network.Sessions.Length == 0) {
				this.Text = DisconnectedText;
			} else {
				if (_network.ReconnectingDeviceCount > 0) {
					this.Text = "Reconnecting on " + _network.ToString();
				} else if (_network.ConnectedDeviceCount > 0) {
					this.Text = "Connected on " + _network.ToString();
				} else {
					this.Text = "Establishing Connection on " + _network.ToString();
				}
			}
		}

		private void UpdateConnectionStatus(string status) {
			if (this._displayCommunicationStatusNotificationUpdates) {
				this.Text = status;
			}
		}

		/// <summary>
		/// Session handlers stay attached after ClearNetwork, so this method and
		/// SessionReconnecting return early once _network is null.
		/// </summary>
		private void SessionConnected(ISession session, bool isReconnecting) {
			if (_network == null) {
				return;
			}

			this.UpdateConnectionStatus("Connected on " + _network.ToString());
		}

		private void _network_SessionCreated(ISession session) {
			session.Connected += this.SessionConnected;
			session.Reconnecting += this.SessionReconnecting;
			session.Disposed += this.SessionDisposed;

			this.UpdateConnectionStatus("Connecting on " + _network.ToString());
		}

		private void SessionDisposed(ISession session) {
			session.Connected -= this.SessionConnected;
			session.Reconnecting -= this.SessionReconnecting;
			session.Disposed -= this.SessionDisposed;
		}

		private void _network_Disposed(INetwork network) {
			this.ClearNetwork();
			this.UpdateConnectionStatus(DisconnectedText);
		}
		private void _network_Disconnected(INetwork network) {
			this.ClearNetwork();
		}

		private void SessionReconnecting(ISession session) {
			if (_network == null) {
				return;
			}

			if (_network.ReconnectingDeviceCount > 0) {
				this.UpdateConnectionStatus("Reconnecting on " + _network.ToString());
			}
		}

		private void ClearNetwork() {
			if (_network != null) {
				_network.SessionCreated -= this._network_SessionCreated;
				_network.Disposed -= this._network_Disposed;
				_network.Disconnected -= this._network_Disconnected;

				_network = null;
			}

			this.UpdateConnectionStatus(DisconnectedText);
		}
	}
}
