/*
 * Runs a device firmware update as a state machine: it checks the file, optionally saves the
 * device's settings, programs the firmware, then reconnects and restores the settings. Each public
 * Continue… method is the host's answer to an event raised while the procedure waits at a state.
 * VerifyCurrentStateIs throws when such a call arrives at the wrong step. Failure, cancellation
 * and Dispose all set LoadCancelledOrFailed, release the loader, firmware, save procedure and
 * network, and drop the subscribers listed in ClearDelegates. SetSession and
 * RemoveNetworkListeners keep the session's Reconnecting and Aborted handlers, which detect
 * connection loss, attached only to the current session.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp;

namespace Obtanix.ToolKit.Wizard
{
	public class FirmwareUpdateProcedure : IDisposable
	{
		public event Action ClearCachedDeviceNetworkId;
		public event Action FirmwareFileInvalid;
		public event Action FirmwareFileIncompatible;
		public event Action RequestForSettingsPreserve;
		public event Action RequestForNetworkAndSession;
		public event Action<int> GettingProductInformation;
		public event Action ProductIdMismatch;
		public event Action<IParameterDocument> ReadyForSettingsGroups;
		public event Action<int> SaveSettingsStarted;
		public event Action<int> SettingRead;
		public event RequestToConvertSettingsDelegate RequestToConvertSettings;
		public event Action FirmwareLoadingStarted;
		public event Action<string> FirmwareLoadingStateChange;
		public event Action<byte[], ISession> RequestForProgrammingLoginCredentials;
		public event Action<byte[], ISession> ProgrammingLoginFailed;
		public event Action<int> FirmwareWrite;
		public event Action<ISession> RequestForSidDocument;
		public event Action<Device> RequestForSecurityLogin;
		public event RequestToLoadSettingsDelegate RequestToLoadSettings;

		/// <summary>
		/// The three outcome callbacks end the procedure. _loadFailed and _loadCancelled are nulled
		/// after their first call, so each runs at most once. resettingDuringSettingLoad is asked
		/// whether a reconnect during settings restore is expected. synchronizer marshals the
		/// security-initialized callback.
		/// </summary>
		public FirmwareUpdateProcedure(Action loadFinished, Action<string> loadFailed, Action loadCancelled, ResettingDuringSettingLoadDelegate resettingDuringSettingLoad, ISynchronizeInvoke synchronizer)
		{
			_loadFailed = loadFailed;
			_loadCancelled = loadCancelled;
			_loadFinished = loadFinished;
			_resettingDuringSettingLoad = resettingDuringSettingLoad;
			_synchronizer = synchronizer;
		}

		/// <summary>
		/// The state is set before anything is released, so later loader or network callbacks that
		/// reach SignalFailed or FirmwareLoadFinished return early.
		/// </summary>
		public void Dispose()
		{
			_currentState = State.LoadCancelledOrFailed;
			Disconnect();
			DisposeReferences();
		}

		/// <summary>
		/// Releases everything a run created, so the instance is unusable afterwards.
		/// </summary>
		private void DisposeReferences()
		{
			if (_firmwareLoader != null)
			{
				_firmwareLoader.Dispose();
				_firmwareLoader = null;
			}

			if (_firmware != null)
			{
				_firmware.Dispose();
				_firmware = null;
			}

			_session = null;

			if (_saveSettingsProcedure != null)
			{
				_saveSettingsProcedure.Dispose();
				_saveSettingsProcedure = null;
			}

			if (_network != null)
			{
				RemoveNetworkListeners();
				// The network is disconnected only when it still has sessions.
				if (_network.Sessions.Length > 0)
					_network.Disconnect();
				_network = null;
			}

			_settingsFile = null;
			ClearDelegates();
		}

		private void ClearDelegates()
		{
			ClearCachedDeviceNetworkId = null;
			FirmwareFileInvalid = null;
			RequestForSettingsPreserve = null;
			GettingProductInformation = null;
			ProductIdMismatch = null;
			ReadyForSettingsGroups = null;
			SaveSettingsStarted = null;
			SettingRead = null;
			FirmwareLoadingStateChange = null;
			RequestForProgrammingLoginCredentials = null;
			ProgrammingLoginFailed = null;
			FirmwareWrite = null;
			RequestForSidDocument = null;
			RequestForSecurityLogin = null;
			RequestToLoadSettings = null;
		}

		/// <summary>
		/// Only valid from Initial. An invalid or incompatible file resets the state to Initial, so
		/// Start can be called again with another file. A readable, compatible file moves on to
		/// asking whether to preserve settings.
		/// </summary>
		public void Start(string applicationFileName)
		{
			VerifyCurrentStateIs(State.Initial);
			_currentState = State.ValidatingFile;
			BuildFirmware(applicationFileName);
			if (_firmware == null)
				SignalFirmwareFileInvalid();
			else if (!_firmwareLoader.IsCompatible(_firmware))
				SignalFirmwareFileIncompatible();
			else
				SignalRequestForSettingsPreserve();
		}

		/// <summary>
		/// Tries the SCP format first with the Servlink loader. A FormatException falls back to a
		/// WApp document with the Xcp loader. If both formats throw FormatException, _firmware
		/// stays null and Start reports an invalid file. Any other exception goes to SignalFailed
		/// with its message appended.
		/// </summary>
		private void BuildFirmware(string firmwareFileName)
		{
			try
			{
				try
				{
					_firmware = new ScpFirmware(firmwareFileName);
					_firmwareLoader = new Servlink.FirmwareLoader(FirmwareLoadFinished, SignalFailed);
				}
				catch (FormatException)
				{
					try
					{
						_firmware = WAppDocument.Open(firmwareFileName).Firmware;
						_firmwareLoader = new Xcp.FirmwareLoader(FirmwareLoadFinished, SignalFailed);
					}
					catch (FormatException){}
				}
			}
			catch (Exception exception)
			{
				SignalFailed("An error occurred while loading the application.  The device application did not load." + "\n\nDetails:\n" + exception.Message);
			}
		}

		public void Cancel(string reason)
		{
			SignalFailed(reason);
		}

		/// <summary>
		/// Any temporary settings file is deleted first. The outcome then depends on how far the
		/// load got. Before the loader writes anything, it is a plain cancel. Once firmware writing
		/// has started, or settings restore is under way, the device is partly changed, so it is
		/// reported as a failure. The two terminal states match no case and do nothing.
		/// </summary>
		public void UserCancelled()
		{
			if (_settingsFile != null && _settingsFile.FilePath != null && File.Exists(_settingsFile.FilePath))
				File.Delete(_settingsFile.FilePath);

			switch (_currentState)
			{
				case State.Initial:
				case State.ValidatingFile:
				case State.WaitForPreserveSettingsResponse:
				case State.WaitForNetworkAndSessionSelectResponse:
				case State.WaitForGetProductIdentification:
				case State.WaitForProductIdMismatchReply:
				case State.WaitForSettingsSaveReply:
				case State.WaitForSettingsConversionReply:
					SignalLoadCancelled();
					break;

				case State.WaitForFirmwareLoadComplete:
					if (_firmwareLoader.StartedLoading)
					{
						Trace.WriteLine(" Application load failed: User cancelled during write.");
						SignalFailed("The device application was partially loaded and may need to be reloaded.");
					}
					else
						SignalLoadCancelled();
					break;

				case State.WaitForSettingsLoadConnectReply:
				case State.WaitForSettingsLoadParameterDocument:
				case State.WaitForSettingsLoadReply:
					Trace.WriteLine(" Application load failed: User cancelled during settings write.");
					SignalFailed("The settings were partially loaded and may need to be reloaded.");
					break;
			}
		}

		/// <summary>
		/// Unlike SignalFailed, this has no state guard. Nulling the callback makes it fire only
		/// once.
		/// </summary>
		private void SignalLoadCancelled()
		{
			_currentState = State.LoadCancelledOrFailed;
			DisposeReferences();
			if (_loadCancelled != null)
			{
				_loadCancelled();
				_loadCancelled = null;
			}
		}

		/// <summary>
		/// The early return turns repeated failures from the loader, connection loss or connect
		/// errors into no-ops, so the first message is the one reported.
		/// </summary>
		private void SignalFailed(string failure)
		{
			if (_currentState == State.LoadCancelledOrFailed)
				return;

			_currentState = State.LoadCancelledOrFailed;
			DisposeReferences();
			if (_loadFailed != null)
			{
				_loadFailed(failure);
				_loadFailed = null;
			}
		}

		/// <summary>
		/// Returning to Initial lets the host retry Start with a different file.
		/// </summary>
		private void SignalFirmwareFileInvalid()
		{
			_currentState = State.Initial;
			if (FirmwareFileInvalid != null)
				FirmwareFileInvalid();
		}

		private void SignalFirmwareFileIncompatible()
		{
			_currentState = State.Initial;
			if (FirmwareFileIncompatible != null)
				FirmwareFileIncompatible();
		}

		private void SignalRequestForSettingsPreserve()
		{
			_currentState = State.WaitForPreserveSettingsResponse;
			if (RequestForSettingsPreserve != null)
				RequestForSettingsPreserve();
		}

		public void ContinueLoadWithSettingsPreserve()
		{
			VerifyCurrentStateIs(State.WaitForPreserveSettingsResponse);
			_preserveSettings = true;
			SignalRequestForDevice();
		}

		public void ContinueLoadWithoutSettingsPreserve()
		{
			VerifyCurrentStateIs(State.WaitForPreserveSettingsResponse);
			_preserveSettings = false;
			SignalRequestForDevice();
		}

		/// <summary>
		/// Has no state check, so the host can call it again to re-ask for a device.
		/// </summary>
		public void SignalRequestForDevice()
		{
			_currentState = State.WaitForNetworkAndSessionSelectResponse;
			if (RequestForNetworkAndSession != null)
				RequestForNetworkAndSession();
		}

		/// <summary>
		/// Has no state check. SetSession attaches the loss handlers before the loader queries the
		/// platform id. The loader answers with ProductIdMatched or ProductIdMismatched, and both
		/// require WaitForGetProductIdentification.
		/// </summary>
		public void ContinueLoadWithNetworkAndSession(INetwork network, ISession session)
		{
			_network = network;
			_device = network.GetDevice(session);
			SetSession(session);

			SignalGettingProductInformation();
			_firmwareLoader.GetPlatformId(_firmware, _network, _session, ProductIdMatched, ProductIdMismatched);
		}

		/// <summary>
		/// Detaches the handlers from the previous session so a replaced session's events no longer
		/// trigger connection-loss handling. A freshly created delegate with the same target and
		/// method compares equal, so -= removes the earlier subscription.
		/// </summary>
		private void SetSession(ISession session)
		{
			if (_session != null)
			{
				_session.Reconnecting -= new Action<ISession>(SessionReconnecting);
				_session.Aborted -= new Action<ISession>(SessionAborted);
			}
			_session = session;
			_session.Reconnecting += new Action<ISession>(SessionReconnecting);
			_session.Aborted += new Action<ISession>(SessionAborted);
		}

		/// <summary>
		/// The reset callback is consulted only in WaitForSettingsLoadReply, because ||
		/// short-circuits. For example, in that state a true result ignores the reconnect. In any
		/// other state, every reconnect counts as connection lost.
		/// </summary>
		private void SessionReconnecting(ISession session)
		{
			if (_currentState != State.WaitForSettingsLoadReply || !_resettingDuringSettingLoad())
				NotifyConnectionLost();
		}

		private void SessionAborted(ISession session)
		{
			NotifyConnectionLost();
		}

		/// <summary>
		/// The message depends on the state. During the settings save, the save procedure's Cancel
		/// gets the message. During settings restore, firmware is already loaded. Otherwise the
		/// firmware may be partial.
		/// </summary>
		private void NotifyConnectionLost()
		{
			RemoveNetworkListeners();

			Trace.WriteLine(" Application load failed: Connection lost.");
			if (_currentState == State.WaitForSettingsSaveReply)
				_saveSettingsProcedure.Cancel("Connection with the device was lost.  Settings were not saved.  The device application did not load.");
			else if (_currentState == State.WaitForSettingsLoadReply)
				SignalFailed("Connection with the device was lost.  The device application loaded but the settings were partially loaded and may need to be reloaded.");
			else
				SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
		}

		private void SignalGettingProductInformation()
		{
			_currentState = State.WaitForGetProductIdentification;
			if (GettingProductInformation != null)
				GettingProductInformation(_firmware.TotalApplicationBytes + _firmware.TotalSoftBootBytes);
		}

		private void ProductIdMatched()
		{
			VerifyCurrentStateIs(State.WaitForGetProductIdentification);
			ContinueLoadAfterProductIdAcknowledge();
		}

		private void ProductIdMismatched()
		{
			VerifyCurrentStateIs(State.WaitForGetProductIdentification);
			SignalProductIdMismatch();
		}

		private void SignalProductIdMismatch()
		{
			_currentState = State.WaitForProductIdMismatchReply;
			if (ProductIdMismatch != null)
				ProductIdMismatch();
		}

		/// <summary>
		/// Public and unchecked, so the host can proceed after confirming a product id mismatch.
		/// </summary>
		public void ContinueLoadAfterProductIdAcknowledge()
		{
			if (_preserveSettings)
				SaveSettings();
			else
				LoadFirmware();
		}

		private void SaveSettings()
		{
			_currentState = State.WaitForSettingsSaveReply;

			// The name is the application id plus a local timestamp of year, month abbreviation,
			// day and hour.minute.second. Periods are used because colons are not allowed in
			// Windows file names.
			_settingsFile = new SettingsFile(ApplicationProperties.Singleton.SettingsFileDirectory + '\\' + _session.ApplicationId.AsFilenameWithoutExtension + " " + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset");
			// SaveSettingsFinished continues the update on success, and SignalFailed ends it on
			// failure.
			_saveSettingsProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _settingsFile, true, false, SaveSettingsFinished, SignalFailed);
			// Inside the class, += on an event adds the handlers subscribed at this moment.
			// Handlers attached to this procedure's events later are not forwarded.
			_saveSettingsProcedure.ReadyForGroups += ReadyForSettingsGroups;
			_saveSettingsProcedure.SaveStarted += SaveSettingsStarted;
			_saveSettingsProcedure.SettingRead += SettingRead;
			_saveSettingsProcedure.ReadyForNotes += ReadyForSettingsNotes;
			_saveSettingsProcedure.Start();
		}

		public void ContinueLoadWithGroups(ICollection<GroupDescriptor> groups)
		{
			_saveSettingsProcedure.ContinueSaveWithGroups(groups);
		}

		private void ReadyForSettingsNotes()
		{
			// The notes step is answered automatically with no notes.
			_saveSettingsProcedure.ContinueSaveWithNotes(null, _synchronizer);
		}

		/// <summary>
		/// Firmware without a SID id loads at once. Otherwise the host is asked to convert the
		/// saved settings for the new SID and replies through ContinueLoadWithConvertedSettings.
		/// </summary>
		private void SaveSettingsFinished()
		{
			VerifyCurrentStateIs(State.WaitForSettingsSaveReply);
			_saveSettingsProcedure.Dispose();
			_saveSettingsProcedure = null;

			if (String.IsNullOrEmpty(_firmware.SidId))
				LoadFirmware();
			else
			{
				_currentState = State.WaitForSettingsConversionReply;
				if (RequestToConvertSettings != null)
					RequestToConvertSettings(_settingsFile, new ApplicationIdentifier(_firmware.SidId, ".sid"));
			}
		}

		public void ContinueLoadWithConvertedSettings(SettingsFile settingsFile)
		{
			// The converted file replaces the saved one and is the file restored after the load.
			_settingsFile = settingsFile;
			LoadFirmware();
		}

		/// <summary>
		/// Listeners are removed before programming, so disconnects during the write are not
		/// reported as connection loss. If the session was logged in, its last credentials are
		/// kept, keyed by device id and SID specification, for the automatic login in
		/// AttemptSecurityLogin. A new session is taken up only when SessionCreated runs after the
		/// load.
		/// </summary>
		private void LoadFirmware()
		{
			SignalLoadingFirmware();
			RemoveNetworkListeners();
			if (_session != null)
			{
				if (_session.IsLoggedIn)
				{
					_securityCredentials = new Dictionary<DeviceIdAndSidSpecification, object>();
					_securityCredentials.Add(new DeviceIdAndSidSpecification(_session.DeviceId, _session.SidDocument.Specification), _session.Security.LastLoginCredentials);
				}
				_session = null;
			}
			// The host's event delegates are passed as they stand now. Later subscriptions do not
			// reach the loader.
			_firmwareLoader.StartLoading(FirmwareLoadingStateChange, RequestForProgrammingLoginCredentials, ProgrammingLoginFailed, FirmwareWrite, ClearCachedDeviceNetworkId);
		}

		private void SignalLoadingFirmware()
		{
			_currentState = State.WaitForFirmwareLoadComplete;
			if (FirmwareLoadingStarted != null)
				FirmwareLoadingStarted();
		}

		public void ContinueLoadWithSecurityLogin(string key)
		{
			_firmwareLoader.ContinueLoadWithSecurityLogin(key);
		}

		/// <summary>
		/// A completion that arrives after a cancel or failure is ignored. Without preserved
		/// settings the update is finished; otherwise the device is reconnected to restore them.
		/// </summary>
		private void FirmwareLoadFinished()
		{
			if (_currentState == State.LoadCancelledOrFailed)
				return;

			VerifyCurrentStateIs(State.WaitForFirmwareLoadComplete);
			if (!_preserveSettings)
				SignalFinished();
			else
				PostLoadApplicationConnect();
		}

		private void NetworkConnectFailed(string deviceId)
		{
			RemoveNetworkListeners();
			Trace.WriteLine(" Application load falied: Unable to connect to device.");
			// This goes through SignalFailed, so a callback after a cancel or failure is ignored.
			SignalFailed("Unable to connect to device " + deviceId + ". Try again later.");
		}

		private void Disconnect()
		{
			RemoveNetworkListeners();

			_session = null;
			if (_network != null && _network.Sessions.Length > 0)
				_network.Disconnect();
		}

		private void RemoveNetworkListeners()
		{
			if (_device != null)
				_device.ParameterDocumentAvailable -= new Action<IParameterDocument>(SettingsLoadParameterDocumentAvailable);

			if (_network != null)
				_network.SessionCreated -= new Action<ISession>(SessionCreated);

			if (_session != null)
			{
				_session.Aborted -= new Action<ISession>(SessionAborted);
				_session.Reconnecting -= new Action<ISession>(SessionReconnecting);
			}
		}

		/// <summary>
		/// Acts only while waiting to reconnect after the load. Connected and SidRequested are
		/// routed through _sessionConnected and _sessionSidRequested. Each handler nulls its own
		/// field, so a reconnect cannot repeat that step.
		/// </summary>
		private void SessionCreated(ISession session)
		{
			if (_currentState != State.WaitForSettingsLoadConnectReply)
				return;

			SetSession(session);
			_session.Connected += new SessionConnectedDelegate(SessionConnected);
			_session.SidRequested += new Action<ISession>(SessionSidRequested);
		}

		private void SessionConnected(ISession session, bool isReconnecting)
		{
			if (_sessionConnected != null)
				_sessionConnected();
		}

		private void SessionSidRequested(ISession session)
		{
			if (_sessionSidRequested != null)
				_sessionSidRequested();
		}

		private void SignalFinished()
		{
			_currentState = State.LoadSucceeded;
			Disconnect();
			if (_loadFinished != null)
				_loadFinished();
		}

		/// <summary>
		/// The cached network id is cleared and the one-shot handlers are set before Connect is
		/// called. SessionCreated is subscribed before Connect, so the new session is not missed.
		/// </summary>
		private void PostLoadApplicationConnect()
		{
			_currentState = State.WaitForSettingsLoadConnectReply;

			SignalToClearCachedDeviceNetworkId();
			_sessionConnected = SettingsLoadSessionConnected;
			_sessionSidRequested = SettingsLoadSessionSidRequested;
			_network.SessionCreated += new Action<ISession>(SessionCreated);
			_network.Connect(true, NetworkConnectFailed);
		}

		private void SignalToClearCachedDeviceNetworkId()
		{
			if (ClearCachedDeviceNetworkId != null)
				ClearCachedDeviceNetworkId();
		}

		private void SettingsLoadSessionConnected()
		{
			VerifyCurrentStateIs(State.WaitForSettingsLoadConnectReply);
			_sessionConnected = null;
			OpenParameterDocumentForSettingsLoad();
		}

		private void SettingsLoadSessionSidRequested()
		{
			VerifyCurrentStateIs(State.WaitForSettingsLoadConnectReply);
			_sessionSidRequested = null;
			SignalRequestForSettingsLoadSidDocument();
		}

		private void OpenParameterDocumentForSettingsLoad()
		{
			_currentState = State.WaitForSettingsLoadParameterDocument;
			// The new device is bound to the network's first session.
			_device = _network.CreateDevice(new DeviceBinding(_network.Sessions[0], null));
			_device.ParameterDocumentAvailable += new Action<IParameterDocument>(SettingsLoadParameterDocumentAvailable);
			_device.OpenParameterDocument();
		}

		private void SignalRequestForSettingsLoadSidDocument()
		{
			if (RequestForSidDocument != null)
				RequestForSidDocument(_session);
		}

		public void ContinueLoadWithSidDocument(ISidDocument sidDocument)
		{
			// Answers RequestForSidDocument on the session taken up in SessionCreated.
			_session.SidDocument = sidDocument;
		}

		/// <summary>
		/// Ignored unless the procedure is waiting for the document. The device's parameter
		/// document session becomes the watched session. A device with security waits for
		/// SecurityInitialized before the settings are restored.
		/// </summary>
		private void SettingsLoadParameterDocumentAvailable(IParameterDocument parameterDocument)
		{
			if (_currentState != State.WaitForSettingsLoadParameterDocument)
				return;

			_parameterDocument = parameterDocument;
			SetSession(_parameterDocument.Session);

			// don't attempt a login if the device doesn't support security
			if (!_device.SupportsSecurity)
				LoadSettings();
			else
				_device.Security.SecurityInitialized += new Action<ISecurity>(SecurityInitialized);
		}

		/// <summary>
		/// Runs on the synchronizer's thread and unsubscribes first, so it acts once. Credentials
		/// saved before the load are tried first; otherwise the host is asked for a login.
		/// </summary>
		private void SecurityInitialized(ISecurity security)
		{
			_synchronizer.BeginInvoke((Action) (() =>
			{
				security.SecurityInitialized -= SecurityInitialized;
				if (_securityCredentials != null)
					AttemptSecurityLogin();
				else
					SecurityLoginRequested();
			}), null);
		}

		private void AttemptSecurityLogin()
		{
			_device.Security.LogIn(_securityCredentials, ContinueLoadWithSecurity, SecurityLoginFailed);
		}

		/// <summary>
		/// A failed automatic login falls back to asking the host. The exception is not reported.
		/// </summary>
		private void SecurityLoginFailed(ISecurity security, Exception exception)
		{
			SecurityLoginRequested();
		}

		private void SecurityLoginRequested()
		{
			SignalRequestForSecurityLogin();
		}

		private void SignalRequestForSecurityLogin()
		{
			if (RequestForSecurityLogin != null)
				RequestForSecurityLogin(_device);
		}

		/// <summary>
		/// Serves both as the LogIn success callback and as the host's reply after a manual login.
		/// Both require the parameter-document state.
		/// </summary>
		public void ContinueLoadWithSecurity(ISecurity security)
		{
			VerifyCurrentStateIs(State.WaitForSettingsLoadParameterDocument);
			LoadSettings();
		}

		/// <summary>
		/// The host restores the file into the new parameter document and calls
		/// LoadSettingsFinished when done.
		/// </summary>
		private void LoadSettings()
		{
			_currentState = State.WaitForSettingsLoadReply;
			if (RequestToLoadSettings != null)
				RequestToLoadSettings(_settingsFile, _parameterDocument, LoadSettingsFinished);
		}

		/// <summary>
		/// The temporary settings file is deleted only after a successful restore.
		/// </summary>
		private void LoadSettingsFinished()
		{
			VerifyCurrentStateIs(State.WaitForSettingsLoadReply);
			File.Delete(_settingsFile.FilePath);
			SignalFinished();
		}

		/// <summary>
		/// Throws without changing the state, so a call that arrives out of order leaves the
		/// procedure where it was.
		/// </summary>
		private void VerifyCurrentStateIs(State expectedState)
		{
			if (_currentState != expectedState)
				throw new InvalidOperationException();
		}

		/// <summary>
		/// Values follow the order of the procedure. LoadCancelledOrFailed and LoadSucceeded are
		/// terminal.
		/// </summary>
		private enum State
		{
			Initial,
			ValidatingFile,
			WaitForPreserveSettingsResponse,
			WaitForNetworkAndSessionSelectResponse,
			WaitForGetProductIdentification,
			WaitForProductIdMismatchReply,
			WaitForSettingsSaveReply,
			WaitForSettingsConversionReply,
			WaitForFirmwareLoadComplete,
			WaitForSettingsLoadConnectReply,
			WaitForSettingsLoadParameterDocument,
			WaitForSettingsLoadReply,
			LoadCancelledOrFailed,
			LoadSucceeded
		}

		public delegate void RequestToConvertSettingsDelegate(SettingsFile settingsFile, ApplicationIdentifier appId);
		public delegate void RequestToLoadSettingsDelegate(SettingsFile settingsFile, IParameterDocument parameterDocument, Action finished);
		/// <summary>
		/// Returns true when a session reconnect during settings restore is expected and must not
		/// fail the load.
		/// </summary>
		public delegate bool ResettingDuringSettingLoadDelegate();

		private readonly ISynchronizeInvoke _synchronizer;
		private INetwork _network;
		private Device _device;
		private ISession _session;
		private SettingsFile _settingsFile;
		/// <summary>
		/// Null unless the session was logged in when the firmware load began.
		/// </summary>
		private Dictionary<DeviceIdAndSidSpecification, object> _securityCredentials;
		private State _currentState;
		private Action _loadFinished;
		private Action<string> _loadFailed;
		private ResettingDuringSettingLoadDelegate _resettingDuringSettingLoad;
		private Action _loadCancelled;
		private SaveSettingsProcedure _saveSettingsProcedure;
		private bool _preserveSettings;
		private IParameterDocument _parameterDocument;
		private IFirmware _firmware;
		private IFirmwareLoader _firmwareLoader;
		/// <summary>
		/// One-shot step for the post-load Connected event, nulled once it runs.
		/// </summary>
		private Action _sessionConnected;
		private Action _sessionSidRequested;
	}
}
