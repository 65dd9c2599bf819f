namespace Obtanix.ToolKit {
    using System;
    using System.Windows;
    
    public partial class App : System.Windows.Application, Obtanix.DataAccess.INetworkProvider, Obtanix.ToolKit.IPagesService, Obtanix.ToolKit.IDesignToolsFormService, Obtanix.ToolKit.IToolDocumentProvider, System.IServiceProvider, Obtanix.ToolKit.ISettingsActionService, Obtanix.ToolKit.IApplicationStateService, System.ComponentModel.INotifyPropertyChanged {
        
        private readonly System.ComponentModel.Design.IServiceContainer _serviceContainer;
        
        private readonly Obtanix.ToolKit.WorkspacePanel _workspacePanel;
        
        private StartPanel _startPanel = new StartPanel();
        
        private SidDocumentAssigner _sidDocumentAssigner;
        
        private Obtanix.ToolKit.Tool.ToolDocument _toolDocument;
        
        private Obtanix.ToolKit.ToolController _toolController;
        
        private Obtanix.ToolKit.OnlinePageView _pageView;
        
        private Obtanix.ToolKit.BindingCache _bindingCache;
        
        private Obtanix.ToolKit.Tool.Trending.DataLogging.DataLog.LoggingState _dataLoggingState = Obtanix.ToolKit.Tool.Trending.DataLogging.DataLog.LoggingState.NotLogging;

        private Obtanix.ToolKit.Tool.Trending.DataLogging.DataLogProvider _dataLogProvider;
        
        private Obtanix.DataAccess.INetwork _network;
        
        private Obtanix.ToolKit.NetworkCollection _networks;

        private System.Windows.Input.KeyBinding _deleteInputBinding = new System.Windows.Input.KeyBinding(System.Windows.Input.ApplicationCommands.Delete, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Delete));
        
        private Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _deleteCommandBinding = new Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding(System.Windows.Input.ApplicationCommands.Delete);

        private System.Windows.Input.KeyBinding _cutInputBinding = new System.Windows.Input.KeyBinding(System.Windows.Input.ApplicationCommands.Cut, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.X, System.Windows.Input.ModifierKeys.Control));
        
        private Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _cutCommandBinding = new Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding(System.Windows.Input.ApplicationCommands.Cut);

        private System.Windows.Input.KeyBinding _copyInputBinding = new System.Windows.Input.KeyBinding(System.Windows.Input.ApplicationCommands.Copy, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control));
        
        private Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _copyCommandBinding = new Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding(System.Windows.Input.ApplicationCommands.Copy);

        private System.Windows.Input.KeyBinding _pasteInputBinding = new System.Windows.Input.KeyBinding(System.Windows.Input.ApplicationCommands.Paste, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.V, System.Windows.Input.ModifierKeys.Control));
        
        private Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _pasteCommandBinding = new Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding(System.Windows.Input.ApplicationCommands.Paste);
        
        private TrendForm _trendView;
        
        private Obtanix.DataAccess.ParameterDocumentUserRegistry _trendLogParameterDocumentUserRegistry;

        private Obtanix.ToolKit.Tool.Page _lastVisiblePage;

        private bool _isFirstActivation = true;

        private System.Action<Obtanix.DataAccess.INetwork> _networkChanged;

        private Obtanix.ToolKit.Communications.NetworkSelectionViewModel _networkSelectionViewModel;

        private Obtanix.ToolKit.Design.WinFormsDesignEnvironment _designEnvironment;

        private Obtanix.ToolKit.Design.ToolDesignViewController _toolDesignViewController;

        private Obtanix.ToolKit.SaveValues.SaveValuesViewModel _saveValuesViewModel;

        private string _mainWindowTitle;
        
        private bool _sharedSerialHostActivated;
        
        private bool _canConfigureConnection;

        private bool _isConnected;

        private bool _toolOpen;

        private bool _designing;

        private bool _configuringConnection;

        private bool _canConfigureCommunications;

        private bool _configuringCommunications;

        private string _startupFileName;

        private Obtanix.ToolKit.IUserInteraction _userInteraction;

        private Obtanix.ToolKit.Tool.PageCollectionEnumerator _pageCollectionEnumerator;

        public event System.Action<object> ToolDocumentOpened;
        
        public event System.Action ToolDocumentClosed;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public event System.Action<Obtanix.ToolKit.Tool.Page> PageChanged;
        
        public App(System.ComponentModel.Design.IServiceContainer serviceContainer, string startupFileName) {
            this._serviceContainer = serviceContainer;
            _startupFileName = startupFileName;
            _workspacePanel = new WorkspacePanel(this);
            _workspacePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _sidDocumentAssigner = new SidDocumentAssigner(_serviceContainer);
            _deleteCommandBinding.Executed = "Delete";
            _deleteCommandBinding.CanExecute = "CanDelete";
            _cutCommandBinding.Executed = "Cut";
            _cutCommandBinding.CanExecute = "CanCutCopy";
            _copyCommandBinding.Executed = "Copy";
            _copyCommandBinding.CanExecute = "CanCutCopy";
            _pasteCommandBinding.Executed = "Paste";
            _pasteCommandBinding.CanExecute = "CanPaste";
            SetMainWindowTitle(string.Empty);
            _startPanel.CreateToolRequested += new System.Windows.Forms.MethodInvoker(StartPanelCreateToolRequested);
            _startPanel.OpenToolRequested += new Action<string>(StartPanelOpenToolRequested);
            _startPanel.NewSettingsRequested += new System.Windows.Forms.MethodInvoker(SaveSettingsFromDevice);
            _startPanel.EditSettingsRequested += new Action(OpenSettings);
            _startPanel.OpenSettingsFileRequested += new Action<string>(OpenSettingsFile);
            LicenseProvider.LicenseAuthorizationChanged += new Action(LicenseAuthorizationChanged);
            _serviceContainer.AddService(typeof(ISettingsActionService), this);
            _serviceContainer.AddService(typeof(IPagesService), this);
            _serviceContainer.AddService(typeof(IApplicationStateService), this);
            _serviceContainer.AddService(typeof(IDesignToolsFormService), this);
            Localize.LocalizationProvider.CurrentCulture = ApplicationProperties.Singleton.CurrentCulture;
            Localize.LocalizationProvider.LocalizationAddInFolderPath = ToolKitApplication.LocalizationAddInDirectory;
            Localize.LocalizationProvider.CurrentCultureChanged += new Action<System.Globalization.CultureInfo>(LocalizationProvider_CurrentCultureChanged);
            _trendLogParameterDocumentUserRegistry = new Obtanix.DataAccess.ParameterDocumentUserRegistry(this);
        }
        
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            Synchronizer = new Obtanix.ToolKit.WpfUtility.DispatcherISyncInvokeAdapter(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            base.OnStartup(e);
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            if (_isFirstActivation) {
                _designEnvironment = new Obtanix.ToolKit.Design.WinFormsDesignEnvironment(this, MainWindow);
                Obtanix.ToolKit.WindowPositioner.Singleton.SetWindowPosition(MainWindow, Obtanix.ToolKit.ApplicationProperties.MainWindowPosition);
                ((Obtanix.ToolKit.MainView)MainWindow).SetWorkspacePanel(_workspacePanel);
                MainWindow.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(MainView_PreviewMouseDown);
                MainWindow.SizeChanged += new System.Windows.SizeChangedEventHandler(MainView_SizeChanged);
                MainWindow.LocationChanged += new EventHandler(MainView_LocationChanged);
                MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
                MainWindow.Activated += new EventHandler(MainWindow_Activated);
                _startPanel.Padding = new System.Windows.Forms.Padding(10);
                _startPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                _startPanel.SetLinkLabelsVisibility(LicenseProvider.IsDeveloperLicenseAuthorized);
                _workspacePanel.Controls.Add(_startPanel);
                _isFirstActivation = false;
                _userInteraction = new WpfUserInteraction(MainWindow, ToolKitApplication.ProductName);
                _serviceContainer.AddService(typeof(WindowsManagerService), new WindowsManagerService(MainWindow));
                _serviceContainer.AddService(typeof(Obtanix.ToolKit.Settings.SettingsManagerService), new Settings.SettingsManagerService(_designEnvironment, _userInteraction, this));
                this.SettingsMenuViewModel = new Obtanix.ToolKit.Menus.SettingsMenuViewModel(MainWindow, _userInteraction, _serviceContainer);
                this.ToolsMenuViewModel = new Obtanix.ToolKit.Menus.ToolsMenuViewModel(MainWindow, this, _userInteraction, new Obtanix.ToolKit.Menus.ToolsMenuViewModel.EnsureToolSavedDelegate(EnsureToolSaved));
                this.HelpMenuViewModel = new Obtanix.ToolKit.Menus.HelpMenuViewModel(MainWindow, _userInteraction, this);
                this.ViewMenuViewModel = new Obtanix.ToolKit.Menus.ViewMenuViewModel(MainWindow, this);
                this.DeviceMenuViewModel = new Obtanix.ToolKit.Menus.DeviceMenuViewModel(MainWindow, this);
                this.StatusBarViewModel = new Obtanix.ToolKit.StatusBars.MainViewStatusBarViewModel(this);
                this.FileMenuViewModel = new Obtanix.ToolKit.Menus.FileMenuViewModel(this);
                this.MainToolBarViewModel = new Obtanix.ToolKit.ToolBars.MainViewToolBarViewModel(this);
                this.PagesViewModel = new Obtanix.ToolKit.PagesViewModel(this.UserInteraction, this);
                this.PageHistoryViewModel = new Obtanix.ToolKit.PageHistoryViewModel(this);
                this.PageHistoryViewModel.HideAllHistoryRequested += new System.Action(this.HideAllHistory);
                MainWindow.DataContext = this;
                EnforceProgramExpiration();
                if (_startupFileName != null && _sharedSerialHostActivated) {
                    this.Dispatcher.BeginInvoke((Action)(()=> {
                                OpenFileOnStartup();
                            }));
                }
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e) {
            if (IsDesignEnvironmentLoaded) {
                _designEnvironment.ChangeDesigningView(_userInteraction, _toolDocument.CurrentOnlineView);
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (!PromptAndDisconnect()) {
                e.Cancel = true;
                return;
            }

            if (!SettingsManagerService.CloseSettingsEditors(true)) {
                e.Cancel = true;
                return;
            }

            if (_toolDocument != null && !CloseToolDocument(true)) {
                e.Cancel = true;
            }
        }

        private void EnforceProgramExpiration() {
            HelpMenuViewModel.ShowAbout();
            if (HelpMenuViewModel.IsPreliminaryExpired()) {
                Close();
            }
        }
        
        private void OpenFileOnStartup() {
            string extension = System.IO.Path.GetExtension(_startupFileName);
            if (extension.Equals(".wtool") || extension.Equals(".wstool") || extension.Equals(".wprj")) {
                OpenToolDocument(_startupFileName);
            } else if (extension.Equals(".wset")) {
                OpenSettingsFile(_startupFileName);
            } else {
                System.Diagnostics.Trace.WriteLine("OpenFile() called with unsupported file type: " + _startupFileName + ".");
            }
        }

        private void MainView_LocationChanged(object sender, EventArgs e) {
            ConfiguringConnection = false;
        }

        private void MainView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            ConfiguringConnection = false;
        }

        private void MainView_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ConfiguringConnection = false;
        }

        public void Close() {
            MainWindow.Close();
        }

        public System.ComponentModel.ISynchronizeInvoke Synchronizer { get; private set; }

        public Obtanix.DataAccess.INetwork Network {
            get {
                return _network;
            }
            private set {
                _network = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Network"));
                }
            }
        }
        
        public event System.Action<Obtanix.DataAccess.INetwork> NetworkChanged {
            add {
                if (_networkChanged != null && Array.IndexOf(_networkChanged.GetInvocationList(), value) >= 0) {
                    return;
                }
                _networkChanged += value;
                value(this.Network);
            }
            remove {
                _networkChanged -= value;
            }
        }

        public Obtanix.ToolKit.Menus.SettingsMenuViewModel SettingsMenuViewModel { get; private set; }

        public Obtanix.ToolKit.Menus.ToolsMenuViewModel ToolsMenuViewModel { get; private set; }

        public Obtanix.ToolKit.Menus.HelpMenuViewModel HelpMenuViewModel { get; private set; }

        public Obtanix.ToolKit.Menus.ViewMenuViewModel ViewMenuViewModel { get; private set; }

        public Obtanix.ToolKit.Menus.DeviceMenuViewModel DeviceMenuViewModel { get; private set; }

        public Obtanix.ToolKit.StatusBars.MainViewStatusBarViewModel StatusBarViewModel { get; private set; }

        public Obtanix.ToolKit.Menus.FileMenuViewModel FileMenuViewModel { get; private set; }

        public Obtanix.ToolKit.ToolBars.MainViewToolBarViewModel MainToolBarViewModel { get; private set; }

        public Obtanix.ToolKit.PagesViewModel PagesViewModel { get; private set; }

        public Obtanix.ToolKit.PageHistoryViewModel PageHistoryViewModel { get; private set; }

        public Obtanix.ToolKit.IUserInteraction UserInteraction {
            get {
                return _userInteraction;
            }
        }
        
        private void NotifyNetworkChanged() {
            if (_networkChanged != null) {
                _networkChanged(Network);
            }
        }
        
        public void OpenTool() {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory;
            dialog.Filter = "Tools (*.wtool; *.wstool)|*.wtool;*.wstool";
            if (dialog.ShowDialog() == false) {
                return;
            }

            OpenToolDocument(dialog.FileName);
        }

        public void OpenToolDocument(object fileName) {
            if (!((WpfUserInteraction)_userInteraction).IsWaiting) {
                _workspacePanel.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                _userInteraction.Wait();
                Synchronizer.BeginInvoke(new Action<string>(OpenToolDocument), new object[] { fileName });
                return;
            }

            string filePath = fileName as string;

            if (_toolDocument != null && !CloseToolDocument(true)) {
                return;
            }

            System.Diagnostics.Trace.WriteLine("Opening tool:  " + filePath);
            try {
                CreateToolDocument(filePath, System.IO.Path.GetFileNameWithoutExtension(filePath));
                AssignToolDocumentDependencies();

                _workspacePanel.Controls.Clear();
                Designing = false;
                ShowToolHomePage();

                SetMainWindowTitle(filePath);
                ToolOpen = true;
                CanConfigureConnection = true;
                UpdateToolsMruMenu(filePath);
                PromptForLanguageSelection();
            } catch (Exception ex) {
                ToolOpen = false;
                CanConfigureConnection = false;
                SetMainWindowTitle(string.Empty);
                System.Diagnostics.Trace.WriteLine(string.Format("Unable to open tool {0} : {1}", filePath, ex));
                UserInteraction.InformUser(null, "Unable to open file. " + ex.Message);
            } finally {
                _userInteraction.StopWaiting();
                _workspacePanel.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }
        
        private void AssignToolDocumentDependencies() {
            if (_toolController == null) {
                ((Obtanix.ToolKit.MainView)MainWindow).SetCurrentCommunicationsPanel(NetworkUI.CommunicationsPanel);
            } else {
                _toolController.ToolDocument = _toolDocument;
                _toolController.Refresh(this.BindingCache);
            }

            SettingsManagerService.ToolDocument = _toolDocument;

            _dataLogProvider = new Obtanix.ToolKit.Tool.Trending.DataLogging.DataLogProvider(_toolDocument, _toolDocument, this, DataLoggingToFileChanged);

            _toolDocument.CurrentOnlineViewChanged += new Action<Tool.IView>(CurrentOnlineViewChanged);
        }

        private void UpdateToolsMruMenu(string toolDocumentFileName) {
            UpdateMruList(toolDocumentFileName, this.ApplicationProperties.ToolMRUList, this.ApplicationProperties.ToolMruCount.Value);
            this.FileMenuViewModel.ToolMruMenuViewModel.MruList = this.ApplicationProperties.ToolMRUList;
            this.FileMenuViewModel.ToolMruMenuViewModel.DisplayableCount = this.ApplicationProperties.ToolMruCount.Value;
        }

        private void UpdateSettingsMruMenu(string settingsFileName) {
            UpdateMruList(settingsFileName, this.ApplicationProperties.SettingsMRUList, this.ApplicationProperties.SettingsMruCount.Value);
            this.SettingsMenuViewModel.SettingsMruMenuViewModel.MruList = this.ApplicationProperties.SettingsMRUList;
            this.SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = this.ApplicationProperties.SettingsMruCount.Value;
        }

        private void UpdateMruList(string newMruItem, System.Collections.Specialized.StringCollection mruList, int mruCount) {
            if (mruList.Contains(newMruItem)) {
                mruList.Remove(newMruItem);                
            }
            mruList.Insert(0, newMruItem);
            while (mruList.Count > mruCount) {
                mruList.RemoveAt(mruCount);
            }
        }

        private void ShowToolHomePage() {
            if (_toolDocument.HideHomePage) {
                if (_toolDocument.CurrentOnlineView == null) {
                    _toolDocument.CurrentOnlineView = _toolDocument.OnlineViews[0];
                }
                GoToPage(_pageCollectionEnumerator.Current);
            }
            else {
                GoToPage(_toolDocument.ToolHomePage);
            }
        }

        public void NewTool() {
            if (_toolDocument != null && !CloseToolDocument(true)) {
                return;
            }

            System.Diagnostics.Trace.WriteLine("Creating a new tool.");
            try {
                _userInteraction.Wait();
                Obtanix.Sid.ISidDocument sidDocument = SelectSidSpecificationDocument("Select the Service Interface Definition (SID) Specification to associate with the tool.");
                if (sidDocument == null) {
                    return;
                }

                _toolDocument = new Obtanix.ToolKit.Tool.ToolDocument(sidDocument);

                AssignToolDocumentDependencies();

                Designing = true;
                ToolOpen = true;
                CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
                CanConfigureConnection = true;
                _pageView.NavigationHistory.Clear();

                ShowToolHomePage();
                this.NetworkUI.ToolDocument = _toolDocument;
                this.NetworkUI.Refresh(this.BindingCache);
                SignalToolOpened(_toolDocument);
            } catch (Exception ex) {
                CloseToolDocument(false);
                System.Diagnostics.Trace.WriteLine(string.Format("Unable to create tool: {0}", ex));
                UserInteraction.InformUser(null, "Unable to create tool: " + ex.Message);
            } finally {
                _userInteraction.StopWaiting();
            }
        }

        public bool CanAlwaysExecute() {
            return true;
        }

        public void CloseTool() {
            CloseToolDocument(true);
        }

        private bool CloseToolDocument(bool promptUserToSaveChanges) {
            if (promptUserToSaveChanges && _toolDocument.HasChanged && LicenseProvider.IsDeveloperLicenseAuthorized) {
                System.Windows.MessageBoxResult answer = System.Windows.MessageBox.Show(MainWindow, "Do you want to save changes to the current tool?", ToolKitApplication.ProductName, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
                if (answer == System.Windows.MessageBoxResult.Cancel) {
                    return false;
                }
                if (answer == System.Windows.MessageBoxResult.Yes) {
                    if (Save() == System.Windows.MessageBoxResult.Cancel) {
                        return false;
                    }
                }
            }

            if (promptUserToSaveChanges && !PromptAndDisconnect()) {
                return false;
            }

            if (!SettingsManagerService.CloseSettingsEditors(false)) {
                return false;
            }

            Designing = false;
            if (_pageView != null) {
                DestroyPageView();
            }

            if (_trendView != null) {
                _trendView.Close();
            }

            _toolDocument.CurrentOnlineViewChanged -= new Action<Tool.IView>(CurrentOnlineViewChanged);
	        if (_dataLogProvider != null)
	        {
	            _dataLogProvider.Dispose();
		        _dataLogProvider = null;
	        }

            _toolDocument.Dispose();
            _toolDocument = null;
            Localize.LocalizationProvider.Clear();

            if (ToolDocumentClosed != null) {
                ToolDocumentClosed();
            }

            _lastVisiblePage = null;
            this.PageHistoryViewModel.PageHistory = null;
            this.PageHistoryViewModel.Pages = null;
            SettingsManagerService.ToolDocument = null;
            ToolOpen = false;
            SignalPropertyChanged("ViewSelected");
            CanConfigureConnection = false;
            DataLoggingState = Obtanix.ToolKit.Tool.Trending.DataLogging.DataLog.LoggingState.NotLogging;
            SetMainWindowTitle(string.Empty);
            HideAllHistory();
            _workspacePanel.Controls.Clear();
            _startPanel.QueryFiles();
            _workspacePanel.Controls.Add(_startPanel);
            _bindingCache = null;
            return true;
        }

        public bool CanCloseTool() {
            return _toolDocument != null;
        }

        public void OpenSettings() {
            string filename = SettingsManagerService.PromptForSettingsFile(new WpfUtility.WindowWrapper(MainWindow));
            if (string.IsNullOrEmpty(filename)) {
                return;
            }
            OpenSettingsFile(filename);
        }

        public void OpenSettingsFile(object settingFileName) {
            SettingsManagerService.EditSettingsFile(new WpfUtility.WindowWrapper(MainWindow), settingFileName as string);
            UpdateSettingsMruMenu(settingFileName as string);
            _startPanel.QueryFiles();
	    }

        public bool CanCreateOrEditSettings() {
            return !Designing;
        }
        
        public bool CanConfigureConnection {
            get { return _sharedSerialHostActivated && _canConfigureConnection; }
            set {
                _canConfigureConnection = value;
                SignalPropertyChanged("CanConfigureConnection");
            }
        }

        public bool CanConfigureCommunications {
            get { return _canConfigureCommunications; }
            private set {
                _canConfigureCommunications = value;
                if (!_canConfigureCommunications) {
                    ConfiguringCommunications = false;
                }

                SignalPropertyChanged("CanConfigureCommunications");
            }
        }

        public bool ConfiguringCommunications {
            get { return _configuringCommunications; }
            set {
                _configuringCommunications = value;
                SignalPropertyChanged("ConfiguringCommunications");
            }
        }

        public void Disconnect() {
            PromptAndDisconnect();
        }

        public bool CanDisconnect() {
            return IsConnected;
        }

        public void SaveValues() {
            _saveValuesViewModel.SaveValues();
        }

        public bool CanSaveValues {
            get { return _saveValuesViewModel != null && _saveValuesViewModel.CanSaveValues; }
        }

        public void LoadApplication() {
            Obtanix.ToolKit.Wizard.WizardUI wizardUI = new Wizard.WizardUI("Load Application", ToolKit.Properties.Resources.LoadApplication_48x48);
            Obtanix.ToolKit.Wizard.FirmwareUpdater firmwareUpdater;

            System.Collections.Generic.Dictionary<DataAccess.DeviceIdAndSidSpecification, object> credentials = CreateSecurityCredentials();
            if (_network != null) {
                if (_network.ConnectedDeviceCount == 0) {
                    _network.Disconnect();
                    firmwareUpdater = new Wizard.FirmwareUpdater(wizardUI, Synchronizer, this);
                } else {
                    _network.SuspendCommunications();
                    firmwareUpdater = new Wizard.FirmwareUpdater(wizardUI, _network, Synchronizer, this);
                }
            } else {
                firmwareUpdater = new Wizard.FirmwareUpdater(wizardUI, Synchronizer, this);
            }

            this.StatusBarViewModel.SetCommunicationsTextAndIgnoreUpdates("Loading Application");

            firmwareUpdater.InitialDirectory = ApplicationProperties.Singleton.ApplicationFileDirectory;

            using (wizardUI) {
                using (firmwareUpdater) {
                    wizardUI.ShowDialog(new WpfUtility.WindowWrapper(MainWindow));
                }
            }

            if (_network != null) {
                _toolController.SecurityCredentials = credentials;
                _network.RestoreCommunications();
                if (_network.Sessions.Length == 0) {
                    _network.Connect(true, new Action<string>(_network_ConnectFailed));
                }
            }

            this.StatusBarViewModel.RestoreCommunicationsUpdateListening();
        }

        public bool SharedSerialHostActivated() {
            return _sharedSerialHostActivated;
        }

        public void ShowAllHistory() {
            this.AllHistoryShowing = true;
        }

        public bool CanShowAllHistory() {
            return !this.AllHistoryShowing;
        }

        public bool AllHistoryShowing {
            get {
                return this.PageHistoryViewModel.AllHistoryShowing;
            }
            private set {
                this.PageHistoryViewModel.AllHistoryShowing = value;
                this.SignalPropertyChanged("AllHistoryShowing");
            }
        }

        private void HideAllHistory() {
            this.AllHistoryShowing = false;
        }

        public bool ToolOpen {
            get { return _toolOpen; }
            private set {
                _toolOpen = value;
                SignalPropertyChanged("ToolOpen");
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool ViewSelected {
            get { return _toolDocument != null && _toolDocument.CurrentOnlineView != null; }
        }

        public bool Designing {
            get { return _designing; }
            set {
                _designing = value;
                try {
                    _userInteraction.Wait();
                    if (_designing) {
                        GoToDesignMode();
                    } else {
                        GoToRunMode();
                        CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
                    }
                } finally {
                    _userInteraction.StopWaiting();
                    SignalPropertyChanged("Designing");
                }
            }
        }

        public string ApplicationHelpFileName {
            get {
                string applicationName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
                return System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\" + applicationName + ".chm";
            }
        }

        public Obtanix.ToolKit.Tool.ToolDocument ToolDocument {
            get { return _toolDocument; }
        }

        public bool IsToolHelpAvailable {
            get {
                return (_toolDocument != null && _toolDocument.HelpFileName != null && System.IO.File.Exists(BuildToolHelpFileName()));
            }
        }

        public string ToolHelpFilePath {
            get {
                if (IsToolHelpAvailable) {
                    return BuildToolHelpFileName();
                } else {
                    return string.Empty;
                }
            }
        }

        private string BuildToolHelpFileName() {
            return System.IO.Path.GetDirectoryName(ToolDocument.FileName) + "\\" + ToolDocument.HelpFileName;
        }
        
        private void SignalPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsConnected {
            get { return _isConnected; }
            private set {
                _isConnected = value;
                SignalPropertyChanged("IsConnected");
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool ConfiguringConnection {
            get { return _configuringConnection; }
            set {
                if (value) {
                    if (ApplicationProperties.Singleton.UseDefaultPort && Networks.Contains(ApplicationProperties.Singleton.DefaultComPort)) {
                        ConfiguringCommunications = true;
                        this.CanConfigureCommunications = true;
                        MakeInitialConnection(Networks[ApplicationProperties.Singleton.DefaultComPort]);
                        return;
                    } else {
                        SetDesignerHandlesKeyboardInput(false);
                    }
                } else if (Designing) {
                    SetDesignerHandlesKeyboardInput(true);
                }
                _configuringConnection = value;
                SignalPropertyChanged("ConfiguringConnection");
            }
        }

        public Obtanix.ToolKit.Communications.NetworkSelectionViewModel NetworkSelectionViewModel {
            get { return _networkSelectionViewModel; }
            set {
                _networkSelectionViewModel = value;
                SignalPropertyChanged("NetworkSelectionViewModel");
            }
        }

        public string MainWindowTitle {
            get { return _mainWindowTitle; }
            private set {
                _mainWindowTitle = value;
                SignalPropertyChanged("MainWindowTitle");
            }
        }

        private Obtanix.ToolKit.ApplicationProperties ApplicationProperties {
            get {
                return (Obtanix.ToolKit.ApplicationProperties)GetService(typeof(Obtanix.ToolKit.ApplicationProperties));
            }
        }

        private Obtanix.ToolKit.BindingCache BindingCache {
            get {
                if (_bindingCache == null) {
                    _bindingCache = new BindingCache(System.IO.Path.ChangeExtension(_toolDocument.FileName, ".wbind"));
                }

                return _bindingCache;
            }
        }

        public Obtanix.ToolKit.NetworkCollection Networks {
            get {
                if (_networks == null) {
                    _networks = NetworkCollection.CreateNetworks(Synchronizer, ToolKitApplication.Singleton.SharedSerialClient, this);
                }

                return _networks;
            }
        }

        private Obtanix.ToolKit.ToolController NetworkUI {
            get {
                if (_toolController == null) {
                    _toolController = new Obtanix.ToolKit.ToolController(MainWindow, _toolDocument, BindingCache, Networks, Synchronizer, _userInteraction, _serviceContainer);
                    _toolController.CommunicationStatusChanged += new System.Action<bool>(_networkUI_CommunicationStatusChanged);
                    _toolController.SessionDisconnectRequested += new System.Action<Obtanix.DataAccess.ISession[]>(_networkUI_SessionDisconnectRequested);
                }
                return _toolController;
            }
        }

        public bool IsDesignEnvironmentLoaded {
            get {
                return _designEnvironment.IsLoaded;
            }
        }

        private Obtanix.ToolKit.Settings.SettingsManagerService SettingsManagerService {
            get {
                return (Obtanix.ToolKit.Settings.SettingsManagerService)GetService(typeof(Obtanix.ToolKit.Settings.SettingsManagerService));
            }
        }

        private void CreateToolDocument(string toolFileName, string defaultToolName) {
            try {
                Obtanix.ToolKit.Tool.SealedToolDocument sealedTool = Obtanix.ToolKit.Tool.SealedToolDocument.Open(toolFileName, defaultToolName);
                _toolDocument = sealedTool.ToolDocument;
                _toolDocument.FileName = toolFileName;
                SignalToolOpened(sealedTool);
            } catch (ArgumentException) {
                _toolDocument = Obtanix.ToolKit.Tool.ToolDocument.Open(toolFileName, defaultToolName);
                _toolDocument.FileName = toolFileName;
                SignalToolOpened(_toolDocument);
            }
            Obtanix.Localize.LocalizationProvider.ResourcesFolder = new System.IO.DirectoryInfo(toolFileName + ".Resources");
            Localize.LocalizationProvider.UpdateResourceSet();
        }

        private void SignalToolOpened(object toolFile) {
            if (this.ToolDocumentOpened != null) {
                this.ToolDocumentOpened(toolFile);
            }
        }

        public Obtanix.ToolKit.Tool.Trending.DataLogging.DataLog.LoggingState DataLoggingState {
            get { return _dataLoggingState; }
            set {
                _dataLoggingState = value;
                SignalPropertyChanged("DataLoggingState");
            }
        }

        private void DataLoggingToFileChanged(Obtanix.ToolKit.Tool.Trending.DataLogging.DataLog.LoggingState loggingState) {
            DataLoggingState = loggingState;
        }

        private Obtanix.DataAccess.IApplicationProtocolFactory GetApplicationProtocolFactory() {
            if (_network == null) {
                return null;
            }
            return _network.ApplicationProtocolFactory;
        }

        private void GoToRunMode() {
            this.SettingsManagerService.CloseSettingsEditors(false);
            DestroyDesignMode();
            _toolDocument.ExcludeHomePageFromOnlineViews();
            CreatePageView();
            this.SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = this.ApplicationProperties.SettingsMruCount.Value;
            SetDesignerHandlesKeyboardInput(false);
            Obtanix.ToolKit.ApplicationProperties.Singleton.SidFileDirectoriesChanged -= new System.Action<System.Collections.Generic.List<string>>(SidFileDirectoriesChanged);
        }

        private System.Collections.Generic.Dictionary<DataAccess.DeviceIdAndSidSpecification, object> CreateSecurityCredentials() {
            if (_network == null) {
                return null;
            }

            System.Collections.Generic.Dictionary<DataAccess.DeviceIdAndSidSpecification, object> credentials = new System.Collections.Generic.Dictionary<DataAccess.DeviceIdAndSidSpecification, object>();
            foreach (DataAccess.ISession session in _network.Sessions) {
                if (session.IsLoggedIn) {
                    credentials.Add(new DataAccess.DeviceIdAndSidSpecification(session.DeviceId, session.SidDocument.Specification), session.Security.LastLoginCredentials);
                }
            }

            if (credentials.Count > 0) {
                return credentials;
            } else {
                return null;
            }
        }

        public void RunSettingsSaveAction(string statusText, string procedureTitle, System.Drawing.Image procedureImage) {
            RunSettingsAction(delegate(Obtanix.ToolKit.Wizard.WizardUI wizardUI, System.ComponentModel.ISynchronizeInvoke syncObj) {
                return new Obtanix.ToolKit.Wizard.SettingsSaver(wizardUI, _network, this, Synchronizer);
            }, statusText, procedureTitle, procedureImage);
        }

        public void RunSettingsLoadAction(string statusText, string procedureTitle, System.Drawing.Image procedureImage) {
            RunSettingsAction(delegate(Obtanix.ToolKit.Wizard.WizardUI wizardUI, System.ComponentModel.ISynchronizeInvoke syncObj) {
                return new Obtanix.ToolKit.Wizard.SettingsLoader(wizardUI, _network, this, Synchronizer);
            }, statusText, procedureTitle, procedureImage);
        }

        private delegate IDisposable SettingsAction(Obtanix.ToolKit.Wizard.WizardUI wizardUI, System.ComponentModel.ISynchronizeInvoke syncObj);

        private void RunSettingsAction(SettingsAction settingsAction, string statusText, string procedureTitle, System.Drawing.Image procedureImage) {
            System.Collections.Generic.Dictionary<DataAccess.DeviceIdAndSidSpecification, object> credentials = null;
            if (_network != null) {
                if (!_saveValuesViewModel.PromptToSaveValuesAndContinue()) {
                    return;
                }
                credentials = CreateSecurityCredentials();
                _network.SuspendCommunications();
            }

            this.StatusBarViewModel.SetCommunicationsTextAndIgnoreUpdates(statusText);

            using (Obtanix.ToolKit.Wizard.WizardUI wizardUI = new Wizard.WizardUI(procedureTitle, procedureImage)) {
                using (IDisposable thisAction = settingsAction(wizardUI, Synchronizer)) {
                    wizardUI.ShowDialog(new WpfUtility.WindowWrapper(MainWindow));
                }
            }

            if (_network != null) {
                _toolController.SecurityCredentials = credentials;
                _network.RestoreCommunications();
                if (_network.Sessions.Length == 0) {
                    _network_Disconnected(_network);
                }
            }

            this.StatusBarViewModel.RestoreCommunicationsUpdateListening();
        }

        private void CreatePageView() {
            if (_pageView != null) {
                DestroyPageView();
            }
            _pageView = new Obtanix.ToolKit.OnlinePageView(_toolDocument.CurrentOnlineView, this);
            this.PageHistoryViewModel.PageHistory = _pageView.NavigationHistory;
            if (_toolDocument.CurrentOnlineView != null)
                this.PageHistoryViewModel.Pages = _toolDocument.CurrentOnlineView.Pages;
            _toolDocument.InitializePageView(_pageView);
            _toolDocument.SharingUpdated += new System.Action(_pageView.ReloadPage);
            LicenseProvider.LicenseAuthorizationChanged += new Action(_pageView.ReloadPage);
            _workspacePanel.Controls.Add(_pageView);
        }

        private void GoToDesignMode() {
            try {
                _userInteraction.Wait();
                if (!this.SettingsManagerService.CloseSettingsEditors(false)) {
                    Designing = false;
                    return;
                }

                HideAllHistory();
                _workspacePanel.Controls.Clear();
                Obtanix.ToolKit.Tool.Page defaultPage = null;
                if (_pageView != null) {
                    defaultPage = _pageView.CurrentPage;
                    SavePageViewState();
                    DestroyPageView();
                }
                if (_toolDocument.CurrentOnlineView != null) {
                    LoadDesignEnvironment(defaultPage);
                    SetDesignerHandlesKeyboardInput(true);
                } else {
                    _toolDocument.CurrentOnlineView = _toolDocument.OnlineViews[0];
                }

                _toolDesignViewController = new Obtanix.ToolKit.Design.ToolDesignViewController(MainWindow, this, this, _toolDocument);

                ShowDesignToolsWindow();
                this.SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = 0;
            } finally {
                _userInteraction.StopWaiting();
            }
        }
        
        private void DestroyDesignMode() {
            if (IsDesignEnvironmentLoaded) {
                if (_pageView != null) {
                    SavePageViewState();
                    DestroyPageView();
                }
                _designEnvironment.Unload();
                _toolDocument.ServiceProvider = null;
                if (_toolDesignViewController != null) {
                    _toolDesignViewController.Dispose();
                    _toolDesignViewController = null;
                }
            }
            HideAllHistory();
            _workspacePanel.Controls.Clear();
            _trendLogParameterDocumentUserRegistry.ClearListeners();
        }

        private Obtanix.Sid.ISidDocumentProvider SidDocumentProvider {
            get {
                return (Obtanix.Sid.ISidDocumentProvider)GetService(typeof(Obtanix.Sid.ISidDocumentProvider));
            }
        }

        private void SavePageViewState() {
            _pageView.Save();
            _pageView.Clear();
        }

        private void LoadDesignEnvironment(Obtanix.ToolKit.Tool.Page defaultPage) {
            if (IsDesignEnvironmentLoaded) {
                return;
            }
            _designEnvironment.Load(new UIService(new Obtanix.ToolKit.WpfUtility.WindowWrapper(MainWindow), UserInteraction));
            _workspacePanel.Controls.Add(_designEnvironment.DesignSurface);
            _designEnvironment.DesignSurface.Dock = System.Windows.Forms.DockStyle.Fill;

            _toolDocument.IncludeHomePageInOnlineViews();
            _pageView = _designEnvironment.GetRootComponent() as Obtanix.ToolKit.OnlinePageView;
            _pageView.View = _toolDocument.CurrentOnlineView;
            _pageView.NetworkProvider = this;
            this.PageHistoryViewModel.PageHistory = _pageView.NavigationHistory;
            this.PageHistoryViewModel.Pages = _toolDocument.CurrentOnlineView.Pages;
            _toolDocument.SharingUpdated += new System.Action(_pageView.ReloadPage);
            LicenseProvider.LicenseAuthorizationChanged += new Action(_pageView.ReloadPage);
            _toolDocument.InitializePageView(_pageView);
            _designEnvironment.AddService(typeof(IPagesService), this);
            _designEnvironment.AddService(typeof(Obtanix.DataAccess.INetworkProvider), this);
            _designEnvironment.AddService(typeof(Obtanix.ToolKit.Settings.ISettingsPagesService), _toolDocument);
            _designEnvironment.AddService(typeof(Obtanix.ToolKit.Licensing.ILicenseProvider), LicenseProvider);

            if (defaultPage != null) {
                GoToPage(defaultPage);
            }

            Obtanix.ToolKit.ApplicationProperties.Singleton.SidFileDirectoriesChanged += new System.Action<System.Collections.Generic.List<string>>(SidFileDirectoriesChanged);
            _sidDocumentAssigner.AssignSidDocuments(MainWindow, _userInteraction, _toolDocument);
        }

        private void SetMainWindowTitle(string filename) {
            this.MainWindowTitle = string.Empty;
            if (!string.IsNullOrEmpty(filename)) {
                this.MainWindowTitle = System.IO.Path.GetFileName(filename) + " - ";
            }

            this.MainWindowTitle = this.MainWindowTitle + "Obtanix " + ToolKitApplication.ProductName;
        }

        public bool IsToolOpen() {
            return this.ToolDocument != null;
        }

        public void PromptForLanguageSelection() {
            if (!Localize.LocalizationProvider.ResourceLocalesAvailable || ApplicationProperties.Singleton.UserPromptedToSetCurrentCulture) {
                return;
            }

            LanguageSelectionView dialog = new Obtanix.ToolKit.LanguageSelectionView();
            LanguageSelectionViewModel viewModel = new LanguageSelectionViewModel();
            dialog.DataContext = viewModel;
            dialog.Owner = MainWindow;

            bool? userResult = dialog.ShowDialog();
            if (userResult.HasValue && userResult.Value) {
                viewModel.AssignSelectedLanguage();
            }

            ApplicationProperties.Singleton.UserPromptedToSetCurrentCulture = true;
        }

        public void SaveTool() {
            Save();
        }

        public bool CanSaveTool() {
            return ToolOpen && !(_serviceContainer.GetService(typeof(Obtanix.Sid.ISidDocumentProvider)) is Tool.SealedToolDocument);
        }

        public void SaveToolAs() {
            SaveAs();
        }
        
        private System.Windows.MessageBoxResult Save() {
            if (_toolDocument.FileName == null || _toolDocument.FileName.EndsWith(".wprj")) {
                return SaveAs();
            } else if (SaveToolDocument(_toolDocument.FileName)) {
                return System.Windows.MessageBoxResult.OK;
        }
            return System.Windows.MessageBoxResult.Cancel;
        }

        private System.Windows.MessageBoxResult SaveAs() {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Tools (*.wtool)|*.wtool";
            dialog.Title = "Save";
            if (_toolDocument.FileName != null) {
                if (_toolDocument.FileName.EndsWith(".wprj")) {
                    dialog.FileName = _toolDocument.FileName.Replace(".wprj", ".wtool");
                } else {
                    dialog.FileName = _toolDocument.FileName;
                }
            } else {
                dialog.InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory;
            }
            if (dialog.ShowDialog() == false) {
                return System.Windows.MessageBoxResult.Cancel;
            }

            if (!SaveToolDocument(dialog.FileName)) {
                return System.Windows.MessageBoxResult.Cancel;
            }
            SetMainWindowTitle(dialog.FileName);
            UpdateToolsMruMenu(dialog.FileName);
            return System.Windows.MessageBoxResult.OK;
        }

        public void CreateSealedTool() {
            if (_toolDocument == null) {
                return;
            }
            if (EnsureToolSaved("create a sealed tool") == System.Windows.MessageBoxResult.Cancel) {
                return;
            }

            UserInteraction.Wait();
            try {
                ToolDeploymentUIController.Create(new WpfUtility.WindowWrapper(MainWindow), _toolDocument, this);
            }  finally {
                UserInteraction.StopWaiting();
            }
        }

        private bool SaveToolDocument(string fileName) {
            if (WarnReadOnlyFile(fileName)) {
                return false;
            }

            System.IO.Stream fileStream = null;
            try {
                _userInteraction.Wait();
                BackupFile(fileName);
                fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                if (_pageView != null) {
                    _pageView.SaveAll();
                }

                SettingsManagerService.SaveDesignedEditors();

                _toolDocument.SaveTo(fileName, fileStream);
            } catch (Exception ex) {
                System.Windows.MessageBox.Show(MainWindow, "Error saving the file '" + System.IO.Path.GetFileName(fileName) + "':\n\n" + ex.Message, ToolKitApplication.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                try {
                    System.IO.File.Delete(fileName);
                } catch { }
                return false;
            } finally {
                _userInteraction.StopWaiting();
                if (fileStream != null) {
                    fileStream.Close();
                }
            }
            return true;
        }

        private bool WarnReadOnlyFile(string filePath) {
            if (System.IO.File.Exists(filePath) && (System.IO.File.GetAttributes(filePath) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
                System.Windows.MessageBox.Show(MainWindow, "Cannot save the file '" + System.IO.Path.GetFileName(filePath) + "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.", ToolKitApplication.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return true;
            } else {
                return false;
            }
        }

        private void BackupFile(string fileName) {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            if (fileInfo.Exists) {
                fileInfo.CopyTo(fileName + ".backup", true);
            }
        }

        public void GoToPage(Obtanix.ToolKit.Tool.Page page) {
            if (_pageView != null) {
                _pageView.GoToPage(page);
                _pageView.Focus();
            }
            if (_pageCollectionEnumerator != null) {
                _pageCollectionEnumerator.Current = page;
            }
            if (this.PageChanged != null) {
                this.PageChanged(page);
            }
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        public Obtanix.ToolKit.Tool.PageCollection PageCollection {
            get {
                if (_toolDocument == null || _toolDocument.CurrentOnlineView == null) {
                    return null;
                }
                return _toolDocument.CurrentOnlineView.Pages;
            }
        }

        public void GotoPreviousPage() {
            this.PagesViewModel.GotoPreviousPage();
        }

        public bool CanGotoPreviousPage() {
            return this.PagesViewModel.CanGotoPreviousPage();
        }


        public void GotoNextPage() {
            this.PagesViewModel.GotoNextPage();
        }

        public bool CanGotoNextPage() {
            return this.PagesViewModel.CanGotoNextPage();
        }

        public void InsertPageBefore() {
            this.PagesViewModel.InsertPageBefore();
        }

        public bool CanInsertPageBefore() {
            return this.PagesViewModel.CanInsertPageBefore();
        }

        public void InsertPageAfter() {
            this.PagesViewModel.InsertPageAfter();
        }

        public bool CanInsertPageAfter() {
            return this.PagesViewModel.CanInsertPageAfter();
        }

        public void DeletePage() {
            this.PagesViewModel.DeletePage();
        }

        public bool CanDeletePage() {
            return this.PagesViewModel.CanDeletePage();
        }

        public void PageNavigateBackward() {
            this.PageHistoryViewModel.BackwardNavigationRequested();
        }

        public bool CanPageNavigateBackward() {
            return this.PageHistoryViewModel.CanNavigateBackwards;
        }

        public void PageNavigateForward() {
            this.PageHistoryViewModel.ForwardNavigationRequested();
        }

        public bool CanPageNavigateForward() {
            return this.PageHistoryViewModel.CanNavigateForwards;
        }

        private bool PromptAndDisconnect() {
            if (this.Network == null) {
                return true;
            }
            if (!_saveValuesViewModel.PromptToSaveValuesAndContinue()) {
                return false;
            }

            Network.Disconnect();
            return true;
        }
        
        private void _network_ConnectFailed(string deviceId) {
            Dispatcher.BeginInvoke(new Action(()=> {
                                System.Windows.MessageBox.Show(MainWindow, string.Format("Failed to connect to {0}. View the Diagnostics Log for more information.", deviceId), ToolKitApplication.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            }));
        }

        private void _network_Disposed(Obtanix.DataAccess.INetwork network) {
            Network = null;
            NotifyNetworkChanged();
            GoToDisconnectedState();
            _saveValuesViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SaveValuesViewModelPropertyChanged);
            _saveValuesViewModel.Dispose();
            _saveValuesViewModel = null;
        }

        private void _network_Disconnected(Obtanix.DataAccess.INetwork network) {
            this.GoToDisconnectedState();
            Network.SessionCreated -= new System.Action<Obtanix.DataAccess.ISession>(this.SessionCreated);
            Network.Disposed -= new System.Action<Obtanix.DataAccess.INetwork>(this._network_Disposed);
            Network.Disconnected -= new System.Action<Obtanix.DataAccess.INetwork>(this._network_Disconnected);
            Network = null;
            NetworkSelectionViewModel.NetworkSelectionEnabled = true;
        }

        private void GoToDisconnectedState() {
            IsConnected = false;
            CanConfigureConnection = true;
            CanConfigureCommunications = false;
            if (!Designing && _toolDocument != null && _toolDocument.OnlineViews.Count > 1 && _toolDocument.CurrentOnlineView != null) {
                _lastVisiblePage = _pageView.CurrentPage;
                _toolDocument.CurrentOnlineView = null;
            }
        }
	
        private void SessionCreated(Obtanix.DataAccess.ISession session) {
            session.Connected += new Obtanix.DataAccess.SessionConnectedDelegate(SessionConnected);
            session.Disposed += new System.Action<Obtanix.DataAccess.ISession>(SessionDisposed);
        }

        private void SessionConnected(Obtanix.DataAccess.ISession session, bool isReconnecting) {
            IsConnected = true;
            CanConfigureConnection = Network.CanConnect;
            if (IsDesignEnvironmentLoaded && _toolDocument.CurrentOnlineView != null) {
                return;
            }

            bool viewHasBeenSelected = false;
            if (ApplicationProperties.Singleton.AlwaysPromptForViews) {
                viewHasBeenSelected = _toolController.SelectView();
            } else if (Network.IsSingleDeviceNetwork || _toolDocument.OnlineViewCount == 1) {
                viewHasBeenSelected = _toolController.SelectView(session.SidDocument.Specification);
            } else if (Network.ConnectedDeviceCount == 1 && _toolDocument.CurrentOnlineView == null) {
                viewHasBeenSelected = _toolController.SelectView();
            }

            if (!viewHasBeenSelected) {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    PromptAndDisconnect();
                }));
            }
        }

        private void SessionDisposed(Obtanix.DataAccess.ISession session) {
            session.Connected -= new Obtanix.DataAccess.SessionConnectedDelegate(SessionConnected);
            session.Disposed -= new System.Action<Obtanix.DataAccess.ISession>(SessionDisposed);
        }

        private void InitializeNetworkOnConnection() {
            Network.SessionCreated += new System.Action<Obtanix.DataAccess.ISession>(SessionCreated);
            Network.Disposed += new System.Action<Obtanix.DataAccess.INetwork>(_network_Disposed);
            Network.Disconnected += new System.Action<Obtanix.DataAccess.INetwork>(_network_Disconnected);
            IsConnected = true;
            NotifyNetworkChanged();
            NetworkSelectionViewModel.NetworkSelectionEnabled = false;
        }

        private void MakeInitialConnection(Obtanix.DataAccess.INetwork network) {
            Network = network;
            if (Network == null) {
                return;
            }

            this.InitializeNetworkOnConnection();
            this.ConfiguringCommunications = true;
            Network.Connect(true, new Action<string>(_network_ConnectFailed));
            if (Network.IsSingleDeviceNetwork || !Network.CanConnect) {
                this.CanConfigureConnection = false;
            }

            _saveValuesViewModel = new Obtanix.ToolKit.SaveValues.SaveValuesViewModel(Network, this.BindingCache, MainWindow, this.UserInteraction, this.Synchronizer);
            _saveValuesViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SaveValuesViewModelPropertyChanged);
        }

        private void SaveValuesViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("CanSaveValues")) {
                SignalPropertyChanged("CanSaveValues");
            }
	    }

        public void SharedSerialHostActivationComplete() {
            this.Dispatcher.BeginInvoke(new System.Action(delegate
            {
                _sharedSerialHostActivated = true;
                this._startPanel.AllowSettingsCreationFromDevice(true);
                if (NetworkSelectionViewModel == null) {
                    this.NetworkSelectionViewModel = new Obtanix.ToolKit.Communications.NetworkSelectionViewModel(Networks, false);
                }
                Networks.RefreshSerialPorts(Synchronizer, ToolKitApplication.Singleton.SharedSerialClient);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                SignalPropertyChanged("CanConfigureConnection");
                if (!string.IsNullOrEmpty(_startupFileName) && _userInteraction != null) {
                    this.OpenFileOnStartup();
                }
            }));
        }

        private void DestroyPageView() {
            _toolDocument.SharingUpdated -= new Action(_pageView.ReloadPage);
            this.LicenseProvider.LicenseAuthorizationChanged -= new Action(_pageView.ReloadPage);
            _pageView.Dispose();
            _pageView = null;
        }

        public Obtanix.ToolKit.Licensing.ILicenseProvider LicenseProvider {
            get {
                return (Obtanix.ToolKit.Licensing.ILicenseProvider)GetService(typeof(Obtanix.ToolKit.Licensing.ILicenseProvider));
            }
        }

        private void SidFileDirectoriesChanged(System.Collections.Generic.List<string> directories) {
            if (_toolDocument == null) {
                return;
            }

            _sidDocumentAssigner.AssignSidDocuments(MainWindow, _userInteraction, _toolDocument);
        }

        public bool AlwaysConnectToLastSelectedNetwork {
            get { return ApplicationProperties.Singleton.UseDefaultPort; }
            set { ApplicationProperties.Singleton.UseDefaultPort = value; }
        }

        public void DeviceConnectionRequested(object network) {
            this.ConfiguringConnection = false;
            ApplicationProperties.Singleton.UseDefaultPort = AlwaysConnectToLastSelectedNetwork;
            if (network != null) {
                ApplicationProperties.Singleton.DefaultComPort = network.ToString();
            }
            if (Network != null && network != Network) {
                System.Windows.MessageBox.Show(MainWindow, "Connection can be made with only one network at a time.", ToolKitApplication.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            this.CanConfigureCommunications = true;
            if (Network == null) {
                MakeInitialConnection((DataAccess.INetwork)network);
            } else {
                Network.Connect(true, new Action<string>(_network_ConnectFailed));
            }
        }

        public bool CanConnect() {
            return true;
        }

        private void _networkUI_CommunicationStatusChanged(bool allSessionsConnectedAndBound) {
            if (Network == null || Network.Sessions.Length == 0) {
                return;
            }

            this.ConfiguringCommunications = !allSessionsConnectedAndBound;
        }

        private void _networkUI_SessionDisconnectRequested(Obtanix.DataAccess.ISession[] sessions) {
            if (Network != null) {
                Network.Disconnect(sessions);
            }
        }

        public void SaveSettingsFromDevice() {
            RunSettingsSaveAction("Saving Settings", "Save Settings from Device to File", ToolKit.Properties.Resources.ReadFromDevice_48x48);
        }

        public bool CanSaveSettingsFromDevice() {
            return _sharedSerialHostActivated;
        }

        private void StartPanelOpenToolRequested(string filename) {
            if (filename == null) {
                OpenTool();
            } else {
                this.OpenToolDocument(filename);
            }
	    }

        private void StartPanelCreateToolRequested() {
            this.NewTool();
	    }

        private void CurrentOnlineViewChanged(Obtanix.ToolKit.Tool.IView newView) {
            if (_toolController != null) {
                _toolController.Refresh(_toolDocument.CurrentOnlineView);
            }
            if (newView == null) {
                this.PageHistoryViewModel.PageHistory = null;
                this.PageHistoryViewModel.Pages = null;
                ShowToolHomePage();
                SignalPropertyChanged("ViewSelected");
            } else {
                if (Network != null && Network.ConnectedDeviceCount > 0) {
                    _toolController.SelectDevice(Network.Sessions, Network);
                }

                if (_pageCollectionEnumerator != null && _pageCollectionEnumerator.Current != null) {
                    _lastVisiblePage = _pageCollectionEnumerator.Current;
                }
                _pageCollectionEnumerator = newView.Pages.GetEnumerator();
                _pageCollectionEnumerator.MoveNext();
                if (Designing) {
                    LoadDesignEnvironment(_pageCollectionEnumerator.Current);
                    Obtanix.ToolKit.IHistoryItem[] history = _pageView.NavigationHistory.EntireHistory;
                    _pageView.View = _toolDocument.CurrentOnlineView;
                    foreach (Obtanix.ToolKit.IHistoryItem item in history) {
                        _pageView.NavigationHistory.Add(item);
                    }
                    SetDesignerHandlesKeyboardInput(true);
                } else {
                    _pageView.View = _toolDocument.CurrentOnlineView;
                    this.PageHistoryViewModel.PageHistory = _pageView.NavigationHistory;
                    this.PageHistoryViewModel.Pages = newView.Pages;
                }
                _toolDocument.InitializePageView(_pageView);

                if (_pageCollectionEnumerator.Current is Obtanix.ToolKit.Tool.ToolHomePage) {
                    _pageCollectionEnumerator.MoveNext();
                }

                SignalPropertyChanged("ViewSelected");

                Obtanix.ToolKit.Tool.Page defaultPage = (_lastVisiblePage != null && !(_lastVisiblePage is Obtanix.ToolKit.Tool.ToolHomePage) && newView.Pages.Contains(_lastVisiblePage)) ? _lastVisiblePage : _pageCollectionEnumerator.Current;
                _pageCollectionEnumerator.Current = defaultPage;
                GoToPage(defaultPage);
            }
        }

        private Obtanix.Sid.ISidDocument SelectSidSpecificationDocument(string msg) {
            Obtanix.ToolKit.SidSelection.SidSpecSelectorView dialog = new Obtanix.ToolKit.SidSelection.SidSpecSelectorView();
            dialog.Owner = MainWindow;
            Obtanix.ToolKit.SidSelection.SidSpecSelectorViewModel viewModel = new Obtanix.ToolKit.SidSelection.SidSpecSelectorViewModel(this._serviceContainer, dialog);
            dialog.DataContext = viewModel;
            viewModel.Message = msg;
            bool? dr = dialog.ShowDialog();
            if (dr == false) {
                return null;
            }
            return viewModel.SidDocument;
        }

        public Obtanix.ToolKit.DesignToolsForm GetDesignToolsForm() {
            return _designEnvironment.GetDesignToolsForm();
        }
        
        public Obtanix.ToolKit.DesignToolsFormController GetDesignToolsFormController() {
            return _designEnvironment.GetDesignToolsFormController();
        }

        public Obtanix.ToolKit.DesignToolsForm CreateDesignToolsForm() {
            return _designEnvironment.CreateDesignToolsForm(this, _pageView);
        }

        public void ShowDesignToolsWindow() {
            _designEnvironment.ShowDesignToolsWindow(this, _pageView);
        }

        public bool CanCutCopy() {
            return _designEnvironment.CanCutCopy(_pageView);
        }

        public bool CanPaste() {
            return _designEnvironment.CanPaste();
        }

        public bool CanDelete() {
            return _designEnvironment.CanDelete(_pageView);
        }

        public bool CanBringToFront() {
            return _designEnvironment.CanBringToFront(_pageView);
        }

        public bool CanSendToBack() {
            return _designEnvironment.CanSendToBack(_pageView);
        }

        public void Cut() {
            _designEnvironment.Cut();
        }

        public void Copy() {
            _designEnvironment.Copy();
        }

        public void Paste() {
            _designEnvironment.Paste();
        }

        public void Delete() {
            _designEnvironment.Delete();
        }
        
        public void BringToFront() {
            _designEnvironment.BringToFront();
        }

        public void SendToBack() {
            _designEnvironment.SendToBack();
        }

        public object GetService(Type serviceType) {
            if (serviceType == typeof(Obtanix.ToolKit.Tool.Trending.ITrendService)) {
                if (_trendView == null) {
                    _trendView = new TrendForm(_trendLogParameterDocumentUserRegistry, _dataLogProvider);
                    _trendView.Closed += new System.EventHandler(TrendViewClosed);
                }
                _trendView.Show();
                return _trendView;
            } else if (serviceType == typeof(Obtanix.ToolKit.IWriteConstraintChangeService)) {
                return this.StatusBarViewModel;
            } else if (serviceType == typeof(Obtanix.ToolKit.IPagesService) || serviceType == typeof(Obtanix.ToolKit.IToolDocumentProvider) || serviceType == typeof(Obtanix.DataAccess.INetworkProvider)) {
                return this;
            } else if (serviceType == typeof(Obtanix.ToolKit.Settings.ISettingsPagesService)) {
                return _toolDocument;
            } else if (serviceType == typeof(Obtanix.ToolKit.Tool.Trending.DataLogging.DataLogProvider)) {
                return _dataLogProvider;
            } else if (this._designEnvironment != null) {
                object service = _designEnvironment.GetService(serviceType);
                if (service != null) {
                    return service;
                }
            }
            return _serviceContainer.GetService(serviceType);
        }

        private void TrendViewClosed(object sender, EventArgs e) {
            _trendView = null;
        }

        private void LicenseAuthorizationChanged() {
            _startPanel.SetLinkLabelsVisibility(LicenseProvider.IsDeveloperLicenseAuthorized);
        }

        private System.Windows.MessageBoxResult EnsureToolSaved(string action) {
            if (!_toolDocument.HasChanged) {
                return System.Windows.MessageBoxResult.OK;
            }
            System.Windows.MessageBoxResult answer = System.Windows.MessageBox.Show(MainWindow, "You must save your tool before you can " + action + ".\n\nWould you like to save it now?", ToolKitApplication.ProductName, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand);
            if (answer != System.Windows.MessageBoxResult.No) {
                return Save();
            }
            return System.Windows.MessageBoxResult.Cancel;
        }

        private void LocalizationProvider_CurrentCultureChanged(System.Globalization.CultureInfo obj)  {
            if (_toolDocument == null) {
                return;
            }
            _pageView.ReloadPage();
        }

        private void SetDesignerHandlesKeyboardInput(bool handleKeyboardInput) {
            if (handleKeyboardInput) {
                if (!MainWindow.InputBindings.Contains(_deleteInputBinding)) {
                    MainWindow.InputBindings.Add(_deleteInputBinding);
                }

                if (!MainWindow.CommandBindings.Contains(_deleteCommandBinding)) {
                    MainWindow.CommandBindings.Add(_deleteCommandBinding);
                }

                if (!MainWindow.InputBindings.Contains(_cutInputBinding)) {
                    MainWindow.InputBindings.Add(_cutInputBinding);
                }

                if (!MainWindow.CommandBindings.Contains(_cutCommandBinding)) {
                    MainWindow.CommandBindings.Add(_cutCommandBinding);
                }

                if (!MainWindow.InputBindings.Contains(_copyInputBinding)) {
                    MainWindow.InputBindings.Add(_copyInputBinding);
                }

                if (!MainWindow.CommandBindings.Contains(_copyCommandBinding)) {
                    MainWindow.CommandBindings.Add(_copyCommandBinding);
                }

                if (!MainWindow.InputBindings.Contains(_pasteInputBinding)) {
                    MainWindow.InputBindings.Add(_pasteInputBinding);
                }

                if (!MainWindow.CommandBindings.Contains(_pasteCommandBinding)) {
		            MainWindow.CommandBindings.Add(_pasteCommandBinding);
	            }
            } else {
                MainWindow.InputBindings.Remove(_deleteInputBinding);
                MainWindow.CommandBindings.Remove(_deleteCommandBinding);
                MainWindow.InputBindings.Remove(_cutInputBinding);
                MainWindow.CommandBindings.Remove(_cutCommandBinding);
                MainWindow.InputBindings.Remove(_copyInputBinding);
                MainWindow.CommandBindings.Remove(_copyCommandBinding);
                MainWindow.InputBindings.Remove(_pasteInputBinding);
                MainWindow.CommandBindings.Remove(_pasteCommandBinding);
            }
        }
    }
}
