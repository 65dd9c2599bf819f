/*
 * Links live device sessions from all networks to device applications designed in the chosen
 * online view, and keeps a lazily built communications panel in step with them. Sessions arrive
 * through each network's SessionCreated event, and the controller then subscribes to their
 * connect, abort, SID and credential events. A binding flows through DeviceBound, which creates
 * the device, saves the binding cache and opens the parameter document. Security login is driven
 * by device events and panel buttons, with one login dialog at a time and cached credentials tried
 * first. The owner hears back through CommunicationStatusChanged and SessionDisconnectRequested.
 * Dispose detaches the handlers from the cache, the view, the current devices and sessions, and
 * the panel.
 */
namespace Obtanix.ToolKit
{
	#region Using Directives

    using System.Windows;
	using Obtanix.DataAccess;
	using Obtanix.DataAccess.Security;
	using Obtanix.Localize;
	using Obtanix.ToolKit.SaveValues;
	using Obtanix.ToolKit.Security;
    using Obtanix.ToolKit.WpfUtility;
    using System;
    using Obtanix.ToolKit.Tool;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Sid;
    using Obtanix.ToolKit.SidSelection;
    using System.ComponentModel;
    using System.Windows.Forms;

	#endregion

	
	internal class ToolController : IDisposable
	{
		#region Public Properties

		/// <summary>
		///  Occurs when the communication status of the tool changes.
		/// </summary>
		public event Action<bool> CommunicationStatusChanged;

        /// <summary>
        /// Raised with the sessions the user chose to disconnect in the panel; the controller only
        /// forwards the request and does not disconnect them itself.
        /// </summary>
        public event Action<ISession[]> SessionDisconnectRequested;

		#endregion


		#region Public constructor

		/// <summary>
		/// Construct a tool controller object.
		/// </summary>
		/// <param name="parent">Dialog parent.</param>
		/// <param name="toolDocument">Tool document.</param>
		/// <param name="bindingCache">All device objects.</param>
		/// <param name="networks">Networks.</param>
		/// <param name="synchronizingObject">Form synchronizing object.</param>
		/// <param name="userInteraction">User interactions.</param>
        /// <param name="serviceProvider">Provides user interface</param>
		public ToolController
        (   Window                  parent, 
            ToolDocument            toolDocument, 
            BindingCache            bindingCache,
            NetworkCollection       networks, 
            ISynchronizeInvoke      synchronizingObject,
            IUserInteraction        userInteraction, 
            IServiceProvider        serviceProvider)
		{
			_parent				= parent;
			_synchronizingObject = synchronizingObject;
			_networks			= networks;
            _serviceProvider    = serviceProvider;

			// The ToolDocument setter calls Refresh, which creates the panel and hooks the current
			// view's events. _bindingCache is still null here, so Refresh skips it, and
			// InitializeBindings below hands the view to the cache instead.
			ToolDocument		= toolDocument;
			
			_userInteraction	= userInteraction;

            // Hooking every network lets each session created later reach SessionCreated and
            // receive its own handlers.
            foreach (var network in _networks)
            {
                network.SessionCreated += SessionCreated;
            }

            InitializeBindings(bindingCache);
		}

		#endregion

        #region IDisposable

	    public void Dispose()
	    {
            _bindingCache.BindingCreated -= DeviceBound;
            if(_onlineView != null)
            {
                _onlineView.DeviceApplications.ToolDeviceAdded -= _deviceApps_ToolDeviceAdded;
                _onlineView.DeviceApplications.ToolDeviceRemoved -= _deviceApps_ToolDeviceRemoved;
                _onlineView.DeviceApplications.ToolDeviceRenamed -= _deviceApps_ToolDeviceRenamed;
            }
            foreach (var network in _networks)
            {
                network.SessionCreated -= SessionCreated;
                foreach (var device in network.Devices)
                {
                    device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
                    // SecurityInitialized was attached in DeviceBound and is detached here too.
                    device.SecurityInitialized -= SecurityInitialized;
                    device.SecurityReLogInFailed -= SecurityLoginRequested;
                }
                foreach (var session in network.Sessions)
                {
                    session.Disposed -= SessionDisposed;
                    session.Connected -= SessionConnected;
                    session.Reconnecting -= SessionReconnecting;
                    session.SidRequested -= FindSidFile;
                    session.Aborted -= SessionAborted;
                    session.CredentialsRequested -= GetAccountSecurityCredentials;
                    session.DeviceIdentityChanged -= UnexpectedDeviceIdChange;
                }
            }
	        // The panel goes last; once the field is cleared, reading CommunicationsPanel again
	        // would build a fresh one.
	        DisposeCurrentCommunicationsPanel();
	    }

        #endregion

		#region Private

		/// <summary>
		/// Replaces the cache reference and gives it the current online view. It also subscribes
		/// DeviceBound, so each binding the cache creates becomes a device.
		/// </summary>
		private void InitializeBindings(BindingCache bindingCache)
		{
    	    _bindingCache = bindingCache;
    	    _bindingCache.OnlineView = _onlineView;
            _bindingCache.BindingCreated += DeviceBound;
		}

		/// <summary>
		/// called when the SelectView() method completes.
		/// </summary>
		/// <param name="viewName"> view name selected. </param>		
		private void ViewNameSelected(LocalizedString viewName)
		{
			// Looks the view up by its localized name and makes it the document's current view.
			_toolDocument.CurrentOnlineView = _toolDocument.GetOnlineView(viewName);
		}
		#endregion Private

		#region Dialog Management Methods

		/// <summary>
		/// Projects the views to their names in the same order, so the dialog's list lines up with
		/// the document's view list; an empty input gives an empty list.
		/// </summary>
		private List<LocalizedString> GetViewNames(List<OnlineView> views)
		{
            List<LocalizedString> viewNames = new List<LocalizedString>();
			
			foreach (OnlineView view in views)
			{
				viewNames.Add(view.Name);
			}

			return viewNames;
		}

		#endregion Dialog Management Methods

		#region Private Fields

		/// <summary>
		/// A sentinel "no device" entry handed to the panel; SelectedDeviceChanged compares the
		/// user's choice against this instance to mean the binding was cleared.
		/// </summary>
		private readonly DesignedDeviceApplication _toolDeviceNone		= new DesignedDeviceApplication(new DeviceName("<None>"), new Sid.SidDescription(null, null));

		/// <summary>
		/// Only stored and returned through NetworkSelectionEnabled within this class.
		/// </summary>
		private bool _networkSelectionEnabled					= true;

		private BindingCache _bindingCache;
		private ToolDocument _toolDocument;
		                      
        private OnlineViewDialog _onlineViewDialog;
                             
        private OnlineView _onlineView;
                               
        private CurrentCommunicationsPanel _currentCommunicationsPanel;

        /// <summary>
        /// Cached login credentials keyed by device identity plus SID specification. A null value
        /// means none are cached, and login then falls back to prompting. Disposing any session
        /// clears it.
        /// </summary>
        private Dictionary<DeviceIdAndSidSpecification, object> _securityCredentials;

        /// <summary>
        /// Non-null while a login is queued or its dialog is showing; SecurityLoginRequested uses
        /// it to ignore further requests until that login finishes.
        /// </summary>
        private SecurityLoginDialogController _securityLoginDialogController;
        /// <summary>
        /// Sessions already offered a login, so SecurityInitialized does not prompt for them again;
        /// logout and session disposal remove entries.
        /// </summary>
        private List<ISession> _loginPromptedSessions = new List<ISession>();
	    private readonly NetworkCollection _networks;
        private readonly System.Windows.Window _parent;
	    private readonly IServiceProvider _serviceProvider;
	    private readonly System.ComponentModel.ISynchronizeInvoke _synchronizingObject;
	    private readonly IUserInteraction _userInteraction;

	    #endregion
		
		#region Private Properties

		/// <summary>
		/// Creates the dialog on first read; SelectView disposes it and resets the field, so the
		/// next selection gets a new instance.
		/// </summary>
		private OnlineViewDialog OnlineViewDialog
		{
        	get
        	{
				if (_onlineViewDialog == null)
				{
					_onlineViewDialog = new OnlineViewDialog();
    	        }
        	    return _onlineViewDialog;
			}
		}

	    /// <summary>
	    /// Reading this creates the panel and wires its events if it does not exist yet.
	    /// </summary>
	    public System.Windows.Forms.UserControl CommunicationsPanel
	    {
	        get
	        {
	            return CurrentCommunicationsPanel;
	        }
	    }

		private CurrentCommunicationsPanel CurrentCommunicationsPanel
		{
			get
			{
                CreateCurrentCommunicationsPanel();
				return _currentCommunicationsPanel;
			}
		}

		#endregion Private Properties

		#region Security

        /// <summary>
        /// The list of user credentials for each connected device.
        /// </summary>
        public Dictionary<DeviceIdAndSidSpecification, object> SecurityCredentials
		{
			get { return _securityCredentials; }
            set { _securityCredentials = value; }
		}

		#endregion

		#region OnlineView Update

		/// <summary>
		/// Select an OnlineView. Show modal dialog if necessary.
		/// </summary>
		public bool SelectView()
		{
			bool result = true;

            // Reading the property here creates a new dialog, since the previous call left the
            // field null.
            OnlineViewDialog.ViewNames = GetViewNames(_toolDocument.OnlineViews);

			// The using block disposes this dialog at its end; each read inside the block returns
			// the same instance because the field is still set.
			using (OnlineViewDialog)
			{
                if(OnlineViewDialog.ShowDialog(new WpfUtility.WindowWrapper(_parent)) == DialogResult.OK)
				{
					ViewNameSelected(OnlineViewDialog.SelectedViewName);
				}
				else
				{
					result = false;
				}
			}

			// Clearing the field makes the next SelectView build a new dialog rather than reuse
			// the disposed one.
			_onlineViewDialog = null;

			return result;
		}

		/// <summary>
		/// Select an OnlineView, based on the command line specification.
		/// </summary>
		public bool SelectView(string specification)
		{
			bool result = true;

			// Resolution order: a document with exactly one view uses it whatever the
			// specification says. Otherwise a specification matching exactly one view picks it,
			// and zero or several matches fall back to the modal dialog, where cancel returns
			// false. Example: three views with two matches shows the dialog.
			if (_toolDocument.OnlineViews.Count == 1)
			{
				ViewNameSelected(_toolDocument.OnlineViews[0].Name);
			}
			else
			{
				List<OnlineView> views = _toolDocument.GetMatchingViews(specification);

				if (views.Count == 1)
				{
					ViewNameSelected(views[0].Name);
				}
				else
				{
					result = SelectView();
				}
			}

			return result;
		}

		/// <summary>
		/// Write-only; setting it switches the controller to the document's current online view
		/// through Refresh.
		/// </summary>
		public ToolDocument ToolDocument
		{
			set
			{
				_toolDocument = value;
				Refresh(_toolDocument.CurrentOnlineView);
			}
		}

		public bool NetworkSelectionEnabled
		{
			get
			{
				return _networkSelectionEnabled;
			}
			set
			{
				_networkSelectionEnabled = value;
			}
		}

		#endregion OnlineView Update

		#region DeviceObject Update

		public void SelectDevice(ISession [] sessions, INetwork network)
		{
            // There are four outcomes. With no online view, only the status and panel are
            // refreshed. A view with one designed application, one session and a single-device
            // network binds them directly. Otherwise the cache tries to restore saved bindings; if
            // it cannot, the sessions are shown for manual binding, and if it can, the form is
            // refreshed.
            if (_onlineView == null)
            {
                UpdateCommunicationsForm();
            }
			else if ( 1 == _onlineView.DeviceApplications.Count && 
                      1 == sessions.Length &&
                      network.IsSingleDeviceNetwork)
			{
        	    // Calling DeviceBound directly creates the device even though the cache raised no
        	    // BindingCreated; DeviceBound then adds this binding to the cache itself.
        	    DeviceBound(new DeviceBinding(sessions[0], _onlineView.DeviceApplications[0]));
			}
			else if (!_bindingCache.RestoreBindings(sessions))
			{
				DisplayDevices(sessions);
			}
			else
			{
				UpdateCommunicationsForm();
			}
		}

		private void DeviceBound(DeviceBinding binding)
		{
			try
			{
                var network = _networks.NetworkThatOwns(binding.Session);
				Device device = network.GetDevice(binding);

				// If a device already exists for this binding, the work is done, so a repeated
				// binding for the same session is ignored.
				if (null != device)
				{
					return;
				}

				device = network.CreateDevice(binding);
				
				// The new binding is added to the cache and saved immediately after the device is
				// created.
				_bindingCache.Add(binding);
				_bindingCache.Save();

				// Security events are hooked only for devices that support security;
				// SecurityInitialized later starts the login.
				if (device.SupportsSecurity)
				{
					device.SecurityLevelChanged += DeviceSecurityLevelChanged;
					device.SecurityInitialized += SecurityInitialized;
				}

				device.OpenParameterDocument();  

				UpdateCommunicationsForm();
                // Save-values state is recomputed for the panel's current selection now that a
                // device and its parameter document exist.
                SetSaveValuesButtonEnable(_currentCommunicationsPanel.SelectedSessions);
			}
			catch( System.FormatException e )
			{
				// A FormatException from any step above is shown to the user; other exception
				// types propagate to the caller.
				_userInteraction.DisplayError(null, e.Message);
			}
		}

		/// <summary>
		/// The sessions argument is not used; the panel redraws from all sessions of all networks.
		/// </summary>
		public void DisplayDevices(ISession [] sessions)
		{
			UpdateCommunicationsForm();
		}

		public void Refresh(IBindingCache bindingCache)
		{
			// Detaching from the old cache before attaching the new one keeps a replaced cache
			// from still driving DeviceBound.
			_bindingCache.BindingCreated -= DeviceBound;
			InitializeBindings(bindingCache as BindingCache);
		}

		/// <summary>
		/// Switch the window into a new online view.
		/// </summary>
		/// <param name="onlineView">Online view to be set into the window.</param>
		public void Refresh(OnlineView onlineView)
		{
			// Handlers on the outgoing view are removed first, so its later changes no longer
			// reach the panel.
			if (_onlineView != null)
			{
				_onlineView.DeviceApplications.ToolDeviceAdded	    -= _deviceApps_ToolDeviceAdded;
				_onlineView.DeviceApplications.ToolDeviceRemoved	-= _deviceApps_ToolDeviceRemoved;
				_onlineView.DeviceApplications.ToolDeviceRenamed	-= _deviceApps_ToolDeviceRenamed;
			}

			_onlineView = onlineView;

			// The cache is null while the constructor runs, and this guard lets Refresh work
			// before InitializeBindings.
			if (_bindingCache != null)
			{
				_bindingCache.OnlineView = _onlineView;
			}

			if (_onlineView != null)
			{
				_onlineView.DeviceApplications.ToolDeviceAdded	    += _deviceApps_ToolDeviceAdded;
				_onlineView.DeviceApplications.ToolDeviceRemoved	+= _deviceApps_ToolDeviceRemoved;
				_onlineView.DeviceApplications.ToolDeviceRenamed	+= _deviceApps_ToolDeviceRenamed;
			}

            // With no view, the panel gets an empty DeviceApplications collection, so it lists no
            // designed devices instead of keeping the previous view's list.
            if (!CurrentCommunicationsPanel.IsDisposed)
            CurrentCommunicationsPanel.Update(_onlineView != null ? _onlineView.DeviceApplications : new DeviceApplications());
		}

		#endregion

        #region Security Updates

        private void SecurityInitialized(Device device)
		{
		    // With cached credentials, the device logs in without a prompt, and re-login failures
		    // are routed to the interactive prompt, which is also passed to LogIn. Without cached
		    // credentials, the user is prompted once per session.
		    if (null != _securityCredentials)
		    {
                device.SecurityReLogInFailed += SecurityLoginRequested;
                device.LogIn(_securityCredentials, null, SecurityLoginRequested);
            }
            else if (!_loginPromptedSessions.Contains(device.Session))
            {
                SecurityLoginRequested(device);
            }
        }

        private void SecurityLoginRequested(Device device)
        {
            //ignore login requests while the login dialog is already open
            if (_securityLoginDialogController != null)
                return;

            // The session counts as prompted even if the device proves to be logged in already
            // just below.
            if (!_loginPromptedSessions.Contains(device.Session))
            {
                _loginPromptedSessions.Add(device.Session);
            }
            
            if (device.IsLoggedIn)
                return;

            try
            {
                // If the dialog controller cannot be built, the error is shown and the field stays
                // null, so a later request can try again.
                _securityLoginDialogController = new SecurityLoginDialogController(device, new WpfUtility.WindowWrapper(_parent));
            }
            catch (Exception e)
            {
                _userInteraction.DisplayError("Login Failure", e.Message);
                return;
            }

            // The login runs later through the synchronizing object. Until then the field stays
            // set, which keeps the guard above closed. The array holds the single null argument
            // the Action<object> delegate expects.
            _synchronizingObject.BeginInvoke((Action<object>)(obj =>
                {
                    _securityLoginDialogController.LogIn();
                    _securityLoginDialogController.Dispose();
                    _securityLoginDialogController = null;
                    // After the login, button states are recomputed from whatever the panel has
                    // selected at that moment.
                    SetSecurityButtonsEnable(CurrentCommunicationsPanel.SelectedSessions);
                }),
                new object[1]);

        }

        public void GetAccountSecurityCredentials(ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied)
        {
            // Cached credentials are used when an entry matches this session's identifier and SID
            // specification; otherwise a modal pre-connection dialog asks for them. Either way,
            // CredentialsSupplied is invoked synchronously.
            if (null != _securityCredentials)
            {
                var deviceSpec = new DeviceIdAndSidSpecification(session.Identifier, session.SidDocument.Specification);
                if (_securityCredentials.ContainsKey(deviceSpec))
                {
                    // Entries are stored as object, so this cast succeeds only if the entry holds
                    // account-based credentials.
                    CredentialsSupplied((AccountBasedSecurityCredentials)_securityCredentials[deviceSpec]);
                    return;
                }
            }

		    using (var dialogController = new PreconnectionSecurityDialogController(new WindowWrapper(_parent), session.Identifier))
            {
                dialogController.PromptForCredentials();
                CredentialsSupplied(dialogController.Credentials);
            }
        }

        #endregion Security Updates

        #region Session Handling

        private void SessionCreated(ISession session)
        {
            // The panel lists the session as soon as it is created, before it connects.
            if (!CurrentCommunicationsPanel.IsDisposed)
                CurrentCommunicationsPanel.Add(session);

            session.Disposed += SessionDisposed;
            session.Connected += SessionConnected;
            session.Reconnecting += SessionReconnecting;
            session.SidRequested += FindSidFile;
            session.DeviceIdentityChanged += UnexpectedDeviceIdChange;
			session.Aborted += SessionAborted;
            session.CredentialsRequested += GetAccountSecurityCredentials;
        }

        private void SessionDisposed(ISession session)
        {
            // Disposing any session drops the whole credential cache, so every device falls back
            // to prompting at its next security initialization.
            _securityCredentials = null;
            session.Disposed -= SessionDisposed;
            session.Connected -= SessionConnected;
            session.Reconnecting -= SessionReconnecting;
            session.SidRequested -= FindSidFile;
			session.Aborted -= SessionAborted;
            session.CredentialsRequested -= GetAccountSecurityCredentials;
            session.DeviceIdentityChanged -= UnexpectedDeviceIdChange;
            // Forgetting the session keeps the prompted list from holding disposed sessions.
            _loginPromptedSessions.Remove(session);

            UpdateCommunicationsForm();
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            // Once connected, a later abort of this session no longer shows the connection-failed
            // message.
            session.Aborted -= SessionAborted;

            var network = _networks.NetworkThatOwns(session);
            var device = network.GetDevice(session);

            // A session with no device, or with an unbound one, triggers binding for all sessions
            // of its network, not just this one.
            if ((null == device) ||
                (!device.IsBound))
            {
                SelectDevice(network.Sessions, network);
            }

            // These use the field rather than the property, so the panel must already exist; the
            // constructor's Refresh creates it.
            SetSecurityButtonsEnable(_currentCommunicationsPanel.SelectedSessions);
            SetSaveValuesButtonEnable(_currentCommunicationsPanel.SelectedSessions);
            UpdateCommunicationsForm();
        }

		private void SessionAborted(ISession session)
		{
			// Unsubscribing first means each session reports at most one connection failure.
			session.Aborted -= SessionAborted;
			// The message is queued on the synchronizing object, so it is shown on that object's
			// thread rather than on the thread that raised Aborted.
			_synchronizingObject.BeginInvoke((Action)delegate
			                                     {
			                                     	const string message = "Connection failed. See the diagnostics log for more information.";
													_userInteraction.DisplayError(null, message);
			                                     }, null);
		}

        private void SessionReconnecting(ISession session)
        {
            UpdateCommunicationsForm();
            SetSecurityButtonsEnable(_currentCommunicationsPanel.SelectedSessions);
            SetSaveValuesButtonEnable(_currentCommunicationsPanel.SelectedSessions);
        }

        private void UnexpectedDeviceIdChange(ISession session)
        {
            // As with aborts, the error is queued on the synchronizing object; the message names
            // the session's device ID.
            _synchronizingObject.BeginInvoke((Action)delegate
                                                    {
                                                        _userInteraction.DisplayError(null, "Communication with device " + session.DeviceId + " has stopped because the device identity changed.");
                                                    }, null);
        }

        /// <summary>
        /// Passed to GetSidFromDevice as its failure callback; the text is shown as an error.
        /// </summary>
        private void GetSidFromDeviceFailure(string failure)
        {
            _userInteraction.DisplayError(null, failure);
        }

        private void FindSidFile(ISession session)
        {
            // Attempt to obtain the sid document that corresponds to the current session.

            ISidDocumentProvider sidFileProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            // Declared outside the try so the catch can dispose a document that was already
            // obtained.
            ISidDocument sidDocument = null;

            try
            {
                sidDocument = sidFileProvider.GetSidDocument(session.ApplicationId);
                // There are three paths. A document from the provider is attached. If this
                // provider is the only source, a missing document ends the session with a notice.
                // Otherwise the device is asked for its SID, and if that returns false, the user
                // picks one in the SID-not-found dialog.
                if (null != sidDocument)
                {
                    session.SidDocument = sidDocument;
                }
                else if (sidFileProvider.IsOneAndOnlySidProvider)
                {
                    _userInteraction.InformUser(null, "Unable to locate the proper SID file for application ID: " + session.ApplicationId);
                    session.Dispose();
                }
                else
                {
                    // A true result ends handling here; failures during the attempt are reported
                    // through GetSidFromDeviceFailure.
                    if (session.GetSidFromDevice(sidFileProvider, GetSidFromDeviceFailure))
                    {
                        return;
                    }
                    // Present the SID not found dialog.

                    var view = new SidNotFoundView();
                    view.Owner = this._parent;

                    var sidNotFoundViewModel =
                        new SidNotFoundViewModel(session.ApplicationId, view, this._serviceProvider, view.SetDialogResult);

                    view.DataContext = sidNotFoundViewModel;

                    // The nullable result is compared to false only. Cancel disposes the session,
                    // and a true or null result takes the document from the view model.
                    bool? result = view.ShowDialog();

                    // If the cancel button was selected, exit, disposing the current session.
                    if (false == result)
                    {
                        session.Dispose();

                        return;
                    }

                    // Obtain the sid document from the dialog.

                    sidDocument = sidNotFoundViewModel.SidDocument;
                    session.SidDocument = sidDocument;
                }
            }
            catch (Exception ex)
            {
                // On any exception, the document obtained so far and the session are disposed, the
                // full exception is traced, and the user sees its message with the application ID.
                if (sidDocument != null)
                {
                    sidDocument.Dispose();
                }

                session.Dispose();

                Trace.WriteLine(ex.ToString());

                this._userInteraction.InformUser(
                    null,
                    ex.Message + "\n" +
                    "Application ID: " + session.ApplicationId
                    );
            }
        }

        #endregion Session Handling

        #region Private

        private void UpdateCommunicationsForm()
        {
            if (null != CommunicationStatusChanged)
            {
                // The full-connection check runs only when there are listeners. It is true only if
                // every session in every network is connected and has a binding, and it is also
                // true when there are no sessions at all. Example: two networks with one unbound
                // session give false, and the loops stop at that session.
                bool fullyConnected = true;
                foreach (var network in _networks)
                {
                    foreach (var session in network.Sessions)
                    {
                        if (!session.IsConnected ||
                            null == _bindingCache.FindBinding(session))
                        {
                            fullyConnected = false;
                            break;
                        }
                    }
                    if (!fullyConnected)
                        break;
                }
                CommunicationStatusChanged(fullyConnected);
            }

            // The panel is refreshed from all sessions and the cache whether or not the event has
            // listeners.
            if (!CurrentCommunicationsPanel.IsDisposed)
            CurrentCommunicationsPanel.Update(_networks.Sessions, _bindingCache);
        }

		#endregion Private

		#region CommunicationsForm handling.
		
		/// <summary>
		/// Called when a tool device is added to the tool document.
		/// </summary>
		/// <param name="toolDevice"> the added tool device. </param>
		public void _deviceApps_ToolDeviceAdded(DesignedDeviceApplication toolDevice)
		{
            // The panel follows the current view's device applications; updates are skipped once
            // the panel is disposed.
            if (!CurrentCommunicationsPanel.IsDisposed)
                CurrentCommunicationsPanel.Add(toolDevice);
		}

		/// <summary>
		/// Called when a tool device is removed from the tool document.
		/// </summary>
		/// <param name="toolDevice"> the removed tool device. </param>
		public void _deviceApps_ToolDeviceRemoved(DesignedDeviceApplication toolDevice)
		{
            if (!CurrentCommunicationsPanel.IsDisposed)
                CurrentCommunicationsPanel.Remove(toolDevice);
        }

		/// <summary>
		/// Called when a tool device is renamed in the tool document.
		/// </summary>
		/// <param name="toolDevice"> the renamed tool device. </param>
		/// <param name="oldName"> the original name of the tool device. </param>
		public void _deviceApps_ToolDeviceRenamed(DesignedDeviceApplication toolDevice, System.String oldName)
		{
			// The cache entry moves from the old name to the renamed application and is saved, so
			// stored bindings follow the rename.
			_bindingCache.Rename(oldName, toolDevice);
			_bindingCache.Save();
		}

		private void _currentCommunicationsPanel_SelectionChanged(ISession[] sessions)
		{
			// Disconnect works on any number of selected sessions, while the save-values and
			// security buttons need exactly one.
			_currentCommunicationsPanel.DisconnectButtonEnabled = 1 <= sessions.Length;
			SetSaveValuesButtonEnable(sessions);
            SetSecurityButtonsEnable(sessions);
		}

		/// <summary>
		/// Disconnect an existing device.
		/// </summary>
		/// <param name="sessions">List of sessions to be disconnected.</param>
		void _currentCommunicationsPanel_DeviceDisconnectionRequested(ISession[] sessions)
		{
            // The request is only forwarded to the owner; with no subscribers it is dropped.
            if (null != SessionDisconnectRequested)
                SessionDisconnectRequested(sessions);
		}

		/// <summary>
		/// Change the device object bound to an existing device.
		/// </summary>
		/// <param name="session">Communicating device.</param>
		/// <param name="selectedToolDevice">Device object for the communicating device.</param>
		void _currentCommunicationsPanel_SelectedDeviceChanged(ISession session, DesignedDeviceApplication selectedToolDevice)
		{
            var network = _networks.NetworkThatOwns(session);
            var device = network.GetDevice(session);

			// Choosing the application the device is already bound to does nothing; any other
			// choice first removes the old binding.
			if (null != device)
			{
				if (device.BoundTo(selectedToolDevice)) 
					return;
				
				UnbindDevice(network, session);
			}

			// Choosing the None entry leaves the session unbound after the old binding is removed.
			if (selectedToolDevice == _toolDeviceNone)
			{
				return;
			}

            // The new choice is bound through the same path as a cache-created binding, which also
            // saves the cache.
            DeviceBound(new DeviceBinding(session, selectedToolDevice));

			SetSecurityButtonsEnable(_currentCommunicationsPanel.SelectedSessions);
			SetSaveValuesButtonEnable(_currentCommunicationsPanel.SelectedSessions);
		}

		/// <summary>
		/// Unbind a device
		/// </summary>
		/// <param name="network"> The network from which the session is</param>
		/// <param name="session">Session for which the binding is to be destroyed.</param>
		private void UnbindDevice(INetwork network, ISession session)
		{
			// Nothing happens unless the cache held a binding for this device's network ID. The
			// device is destroyed only after the cache is saved and the buttons are refreshed.
			if (_bindingCache.Remove(session.DeviceNetworkId))
			{
				_bindingCache.Save();

				SetSecurityButtonsEnable(_currentCommunicationsPanel.SelectedSessions);
				SetSaveValuesButtonEnable(_currentCommunicationsPanel.SelectedSessions);

				network.DestroyDevice(session);
			}
		}

		private void _currentCommunicationsPanel_DeviceLogoutRequested(ISession[] sessions)
		{
		    foreach (var session in sessions)
			{
                var network = _networks.NetworkThatOwns(session);
                if (null == network)
                    continue;
		        // Logout disables its button up front. It also removes the session from the
		        // prompted list, so the next SecurityInitialized can prompt for it again.
		        _currentCommunicationsPanel.LogoutButtonEnabled = false;
		        _loginPromptedSessions.Remove(session);
                network.GetDevice(session).Security.LogOut(null, null);
			}
        }

		private void _currentCommunicationsPanel_DeviceLoginRequested(ISession[] sessions)
		{
            foreach (var session in sessions)
            {
                var network = _networks.NetworkThatOwns(session);
                if (null == network)
                    continue;
                // SecurityLoginRequested may still ignore the request if a login is already
                // pending or the device is already logged in.
                _currentCommunicationsPanel.LoginButtonEnabled = false;
                SecurityLoginRequested(network.GetDevice(session));
            }
		}

		private void _currentCommunicationsPanel_DeviceSaveValuesRequested(ISession[] sessions)
		{
            foreach (var session in sessions)
            {
                var network = _networks.NetworkThatOwns(session);
                // A session is skipped without notice if its network is not found, it is
                // disconnected, or it cannot save values.
                if (null == network ||
                    !session.IsConnected ||
                    !session.SupportsSaveValues)
                    continue;

                SaveValuesViewModel.SaveValues(network.GetDevice(session).ParameterDocument, _synchronizingObject, this._parent);
            }
		}

		public void SetSecurityButtonsEnable(ISession[] sessions)
		{
			// Both buttons light only for exactly one selected session that supports security, is
			// connected and is bound to a named designed device, and then exactly one of them is
			// on. Example: one such session that is logged in enables Logout and disables Login;
			// two selected sessions disable both.
			if ((1 == sessions.Length)
				&& sessions[0].SupportsSecurity
				&& sessions[0].IsConnected
			    && string.Empty != _bindingCache.GetDesignedDeviceName(sessions[0]))
			{
				_currentCommunicationsPanel.LogoutButtonEnabled = sessions[0].IsLoggedIn;
				_currentCommunicationsPanel.LoginButtonEnabled = !_currentCommunicationsPanel.LogoutButtonEnabled;
			}
			else
			{
				_currentCommunicationsPanel.LogoutButtonEnabled = false;
				_currentCommunicationsPanel.LoginButtonEnabled = false;
			}
		}

		private void SetSaveValuesButtonEnable(ISession[] sessions)
		{
			// This follows the same single-selection rule as the security buttons, with
			// SupportsSaveValues in place of SupportsSecurity.
			bool enable = 1						== sessions.Length
				          && sessions[0].SupportsSaveValues
						  && sessions[0].IsConnected
                          && string.Empty       != _bindingCache.GetDesignedDeviceName(sessions[0]);

			_currentCommunicationsPanel.SaveValuesButtonEnabled = enable;
		}

		private void DeviceSecurityLevelChanged(Device device)
		{
            // A device's security level change refreshes login and logout state for the current
            // selection while the panel is alive.
            if (!CurrentCommunicationsPanel.IsDisposed)
                SetSecurityButtonsEnable(CurrentCommunicationsPanel.SelectedSessions);
        }

        private void CreateCurrentCommunicationsPanel()
        {
            // The panel and its handlers are set up only once, until
            // DisposeCurrentCommunicationsPanel clears the field.
            if (null != _currentCommunicationsPanel)
                return;
            _currentCommunicationsPanel = new CurrentCommunicationsPanel();
            // Gives the panel the same sentinel instance that SelectedDeviceChanged compares
            // against.
            _currentCommunicationsPanel.SetToolDeviceNone(_toolDeviceNone);
            _currentCommunicationsPanel.DeviceDisconnectionRequested += _currentCommunicationsPanel_DeviceDisconnectionRequested;
            _currentCommunicationsPanel.SelectedDeviceChanged += _currentCommunicationsPanel_SelectedDeviceChanged;
            _currentCommunicationsPanel.DeviceSaveValuesRequested += _currentCommunicationsPanel_DeviceSaveValuesRequested;
            _currentCommunicationsPanel.DeviceLoginRequested += _currentCommunicationsPanel_DeviceLoginRequested;
            _currentCommunicationsPanel.DeviceLogoutRequested += _currentCommunicationsPanel_DeviceLogoutRequested;
            _currentCommunicationsPanel.SelectedSessionChanged += _currentCommunicationsPanel_SelectionChanged;
        }

        private void DisposeCurrentCommunicationsPanel()
        {
            if (_currentCommunicationsPanel != null)
            {
                // Unsubscribing mirrors CreateCurrentCommunicationsPanel one for one; clearing the
                // field afterwards lets a later read build a new panel.
                _currentCommunicationsPanel.DeviceDisconnectionRequested -= _currentCommunicationsPanel_DeviceDisconnectionRequested;
                _currentCommunicationsPanel.SelectedDeviceChanged -= _currentCommunicationsPanel_SelectedDeviceChanged;
                _currentCommunicationsPanel.DeviceSaveValuesRequested -= _currentCommunicationsPanel_DeviceSaveValuesRequested;
                _currentCommunicationsPanel.DeviceLoginRequested -= _currentCommunicationsPanel_DeviceLoginRequested;
                _currentCommunicationsPanel.DeviceLogoutRequested -= _currentCommunicationsPanel_DeviceLogoutRequested;
                _currentCommunicationsPanel.SelectedSessionChanged -= _currentCommunicationsPanel_SelectionChanged;
                _currentCommunicationsPanel.Dispose();
                _currentCommunicationsPanel = null;
            }
        }

		#endregion CommunicationsForm handling.	
	}
}
