using System;
using Obtanix.ToolKit.Tool.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A tool: its properties, its home page, the devices it is designed for (one name list shared
    /// by all views), its online views (pages of controls bound to the devices), its settings views
    /// (the designed settings editors, one per device) and its data logs.
    ///
    /// A tool file (.wtool) holds three objects written with binary serialization: the ToolVersion
    /// of the format, the ToolProperties (so they can be read without the rest, see
    /// GetToolProperties), and the document. The parts read the version from the
    /// DocumentSerializationContext passed in the StreamingContext; once the whole document is read
    /// the context's DeserializationFinished links every node to its parents, and the document joins
    /// the views to its device names.
    /// </summary>
    [Serializable]
    public class ToolDocument : ISerializable, IDisposable, ISharingService, IDataLogStore, ISettingsPagesService
    {
        /// <summary>
        /// The format version written; the parts read older versions as they were written.
        /// </summary>
        public const int CurrentVersion = 48;

        private const string DefaultViewName = "View";
        private const string DefaultDeviceName = "Device";

        /// <summary>
        /// The format version at the start of a tool file.
        /// </summary>
        [Serializable]
        public class ToolVersion : ISerializable
        {
            public ToolVersion(int version)
            {
                Version = version;
            }

            protected ToolVersion(SerializationInfo info, StreamingContext context)
            {
                Version = info.GetInt32("_version");
            }

            public int Version { get; private set; }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("_version", Version);
            }
        }

        private ToolProperties _toolProperties;
        private ToolHomePage _toolHomePage;
        private DeviceNamesList _deviceNames;
        private List<OnlineView> _onlineViews;
        private List<SettingsView> _settingsViews;
        private List<DataLog> _dataLogs;

        [NonSerialized] private string _fileName;
        [NonSerialized] private OnlineView _currentOnlineView;
        [NonSerialized] private bool _hasChanged;
        [NonSerialized] private bool _ignoreChanges;
        [NonSerialized] private IServiceProvider _serviceProvider;

        public event Action<IView> CurrentOnlineViewChanging;
        public event Action<IView> CurrentOnlineViewChanged;
        public event Action SharingUpdated;

        #region Construction

        /// <summary>
        /// A new tool for one device of the SID's application: one view with the home page and an
        /// empty first page, and a settings editor for the device.
        /// </summary>
        public ToolDocument(ISidDocument sidDocument)
        {
            _toolProperties = new ToolProperties(sidDocument.ApplicationDescription);
            _toolHomePage = new ToolHomePage(_toolProperties);
            _deviceNames = new DeviceNamesList();
            _onlineViews = new List<OnlineView>();
            _settingsViews = new List<SettingsView>();
            _dataLogs = new List<DataLog>();

            DeviceName deviceName = new DeviceName(NewName(DefaultDeviceName, name => _deviceNames.GetName(name) != null));
            _deviceNames.Add(deviceName);
            AddView(new OnlineView(DefaultViewName + "1", new DesignedDeviceApplication(deviceName, sidDocument), _deviceNames, _toolHomePage));
            AddSettingsView(new SettingsView(deviceName, sidDocument));

            _currentOnlineView = _onlineViews[0];
            _toolProperties.PropertyChanged += ToolPropertyChanged;
        }

        protected ToolDocument(SerializationInfo info, StreamingContext context)
        {
            _toolHomePage = (ToolHomePage)info.GetValue("_toolHomePage", typeof(ToolHomePage));
            _deviceNames = (DeviceNamesList)info.GetValue("_deviceNames", typeof(DeviceNamesList));
            _onlineViews = (List<OnlineView>)info.GetValue("_onlineViews", typeof(List<OnlineView>));
            _settingsViews = (List<SettingsView>)info.GetValue("_settingsViews", typeof(List<SettingsView>));
            _dataLogs = (List<DataLog>)info.GetValue("_dataLogs", typeof(List<DataLog>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_toolHomePage", _toolHomePage);
            info.AddValue("_deviceNames", _deviceNames);
            info.AddValue("_onlineViews", _onlineViews);
            info.AddValue("_settingsViews", _settingsViews);
            info.AddValue("_dataLogs", _dataLogs);
        }

        /// <summary>
        /// Once the whole graph is read: the properties go to the home page, every device
        /// application takes its name from the tool's list, and the views are joined to it.
        /// </summary>
        private void FinishLoading(ToolProperties toolProperties, string toolName)
        {
            _toolProperties = toolProperties ?? new ToolProperties(toolName);
            if (_deviceNames == null)
            {
                _deviceNames = new DeviceNamesList();
            }
            _toolHomePage.ToolProperties = _toolProperties;

            foreach (IView view in AllViews)
            {
                foreach (DesignedDeviceApplication deviceApplication in view.DeviceApplications)
                {
                    deviceApplication.FixDeviceName(_deviceNames);
                }
            }
            foreach (OnlineView view in _onlineViews)
            {
                view.FixDeviceNames(_deviceNames);
                view.FixupOnDeserializationFinished();
                view.ServiceProvider = new ViewServices(this, view);
                view.Changed += ViewChanged;
            }
            foreach (SettingsView view in _settingsViews)
            {
                view.FixupOnDeserializationFinished();
                view.ServiceProvider = new ViewServices(this, view);
                view.Changed += ViewChanged;
            }

            _currentOnlineView = _onlineViews.Count > 0 ? _onlineViews[0] : null;
            _toolProperties.ClearHasChanges();
            _toolProperties.PropertyChanged += ToolPropertyChanged;
            _hasChanged = false;
        }

        #endregion

        #region Files

        /// <summary>
        /// Opens a tool file; toolName names the tool when the file carries no properties.
        /// </summary>
        public static ToolDocument Open(string fileName, string toolName)
        {
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ToolDocument toolDocument = Open(stream, toolName);
                toolDocument.FileName = fileName;
                return toolDocument;
            }
        }

        public static ToolDocument Open(Stream stream, string toolName)
        {
            DocumentSerializationContext context = new DocumentSerializationContext(ReadVersion(stream));
            BinaryFormatter formatter = CreateFormatter(context);

            ToolProperties toolProperties = formatter.Deserialize(stream) as ToolProperties;
            ToolDocument toolDocument = (ToolDocument)formatter.Deserialize(stream);
            context.FinishDeserialization();
            toolDocument.FinishLoading(toolProperties, toolName);
            return toolDocument;
        }

        /// <summary>
        /// Reads only the properties at the start of a tool file.
        /// </summary>
        public static ToolProperties GetToolProperties(string toolName, Stream stream)
        {
            DocumentSerializationContext context = new DocumentSerializationContext(ReadVersion(stream));
            ToolProperties toolProperties = CreateFormatter(context).Deserialize(stream) as ToolProperties;
            return toolProperties ?? new ToolProperties(toolName);
        }

        /// <summary>
        /// Writes the tool to the stream; fileName becomes the tool's file name, and the tool counts
        /// as unchanged.
        /// </summary>
        public void SaveTo(string fileName, Stream stream)
        {
            DocumentSerializationContext context = new DocumentSerializationContext(CurrentVersion);
            BinaryFormatter formatter = CreateFormatter(context);
            formatter.Serialize(stream, new ToolVersion(CurrentVersion));
            formatter.Serialize(stream, _toolProperties);
            formatter.Serialize(stream, this);
            stream.Flush();

            FileName = fileName;
            _toolProperties.ClearHasChanges();
            _hasChanged = false;
        }

        private static int ReadVersion(Stream stream)
        {
            object version = new BinaryFormatter { Binder = new LegacySerializationBinder(CurrentVersion) }.Deserialize(stream);
            if (!(version is ToolVersion))
            {
                throw new SerializationException("The file is not a tool file.");
            }
            int number = ((ToolVersion)version).Version;
            if (number > CurrentVersion)
            {
                throw new SerializationException("The tool was saved by a newer version of the program (format " + number + ").");
            }
            return number;
        }

        private static BinaryFormatter CreateFormatter(DocumentSerializationContext context)
        {
            return new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File, context)) { Binder = new LegacySerializationBinder(context.Version) };
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public bool HasChanged
        {
            get { return _hasChanged || _toolProperties.HasChanges; }
        }

        #endregion

        #region Properties

        public ToolProperties ToolProperties
        {
            get { return _toolProperties; }
        }

        public LocalizedString ToolName
        {
            get { return _toolProperties.ToolName; }
        }

        public string HelpFileName
        {
            get { return _toolProperties.HelpFileName; }
        }

        public bool HideHomePage
        {
            get { return _toolProperties.HideHomePage; }
        }

        public ToolHomePage ToolHomePage
        {
            get { return _toolHomePage; }
        }

        public List<OnlineView> OnlineViews
        {
            get { return _onlineViews; }
        }

        public int OnlineViewCount
        {
            get { return _onlineViews.Count; }
        }

        public List<SettingsView> SettingsViews
        {
            get { return _settingsViews; }
        }

        /// <summary>
        /// The device applications of the view shown (of the first view while none is).
        /// </summary>
        public DeviceApplications DeviceApplications
        {
            get { return (_currentOnlineView ?? _onlineViews[0]).DeviceApplications; }
        }

        /// <summary>
        /// The view shown. Setting it raises CurrentOnlineViewChanging with the view left and then
        /// CurrentOnlineViewChanged with the new one.
        /// </summary>
        public OnlineView CurrentOnlineView
        {
            get { return _currentOnlineView; }
            set
            {
                if (_currentOnlineView == value)
                {
                    return;
                }
                CurrentOnlineViewChanging?.Invoke(_currentOnlineView);
                _currentOnlineView = value;
                CurrentOnlineViewChanged?.Invoke(_currentOnlineView);
            }
        }

        /// <summary>
        /// Services the views' pages and controls ask for and the views don't answer themselves.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set { _serviceProvider = value; }
        }

        private IEnumerable<IView> AllViews
        {
            get
            {
                foreach (OnlineView view in _onlineViews)
                {
                    yield return view;
                }
                foreach (SettingsView view in _settingsViews)
                {
                    yield return view;
                }
            }
        }

        #endregion

        #region Views

        /// <summary>
        /// A new view of all the tool's devices, with the home page and an empty first page.
        /// </summary>
        public OnlineView AddOnlineView()
        {
            DeviceApplications deviceApplications = new DeviceApplications();
            foreach (DesignedDeviceApplication deviceApplication in _onlineViews[0].DeviceApplications)
            {
                deviceApplications.Add(deviceApplication.ShallowCopy());
            }
            OnlineView view = new OnlineView(NewViewName(), deviceApplications, _deviceNames, _toolHomePage);
            AddView(view);
            return view;
        }

        /// <summary>
        /// A new view sharing the pages of another.
        /// </summary>
        public OnlineView AddOnlineView(OnlineView shareFrom)
        {
            OnlineView view = shareFrom.ShallowCopy(NewViewName());
            AddView(view);
            return view;
        }

        public void RemoveOnlineView(OnlineView view)
        {
            if (!_onlineViews.Remove(view))
            {
                return;
            }
            if (_currentOnlineView == view)
            {
                CurrentOnlineView = _onlineViews.Count > 0 ? _onlineViews[0] : null;
            }
            view.Changed -= ViewChanged;
            view.Dispose();
            _hasChanged = true;
        }

        public OnlineView GetOnlineView(LocalizedString name)
        {
            return _onlineViews.Find(view => view.Name.Equals(name));
        }

        /// <summary>
        /// The views that have a device of the SID specification.
        /// </summary>
        public List<OnlineView> GetMatchingViews(string specification)
        {
            return _onlineViews.FindAll(view => view.DeviceApplications.SpecificationSupported(specification));
        }

        /// <summary>
        /// A view may take any name no other view has.
        /// </summary>
        public bool AllowViewNameChange(OnlineView view, LocalizedString newName)
        {
            return !_onlineViews.Exists(other => other != view && other.Name.DefaultText == newName.DefaultText);
        }

        /// <summary>
        /// Run mode shows the home page only through ToolHomePage, and not at all while it is
        /// hidden: the views' page lists then leave it out.
        /// </summary>
        public void ExcludeHomePageFromOnlineViews()
        {
            if (!HideHomePage)
            {
                return;
            }
            WithoutChanges(() =>
            {
                foreach (OnlineView view in _onlineViews)
                {
                    if (view.Pages.Contains(_toolHomePage))
                    {
                        view.Pages.DeletePage(_toolHomePage);
                    }
                }
            });
        }

        /// <summary>
        /// Design mode edits the home page as the first page of every view.
        /// </summary>
        public void IncludeHomePageInOnlineViews()
        {
            WithoutChanges(() =>
            {
                foreach (OnlineView view in _onlineViews)
                {
                    if (!view.Pages.Contains(_toolHomePage))
                    {
                        view.Pages.InsertPageAt(0, _toolHomePage);
                    }
                }
            });
        }

        /// <summary>
        /// The page view shows the current view, and answers the services its pages ask for.
        /// </summary>
        public void InitializePageView(PageView pageView)
        {
            _serviceProvider = pageView;
            if (pageView != null && pageView.View != _currentOnlineView)
            {
                pageView.View = _currentOnlineView;
            }
        }

        /// <summary>
        /// Whether the tool has a settings editor with pages for the SID specification.
        /// </summary>
        public bool ContainsCompatibleSettingsEditor(string specification)
        {
            return _settingsViews.Exists(view => view.Specification == specification && !view.Pages.IsEmpty);
        }

        private void AddView(OnlineView view)
        {
            _onlineViews.Add(view);
            view.ServiceProvider = new ViewServices(this, view);
            view.Changed += ViewChanged;
            _hasChanged = true;
        }

        private void AddSettingsView(SettingsView view)
        {
            _settingsViews.Add(view);
            view.ServiceProvider = new ViewServices(this, view);
            view.Changed += ViewChanged;
            _hasChanged = true;
        }

        private string NewViewName()
        {
            return NewName(DefaultViewName, name => _onlineViews.Exists(view => view.Name.DefaultText == name));
        }

        #endregion

        #region Devices

        /// <summary>
        /// Adds a device of the SID's application to every view, with a settings editor of its own.
        /// </summary>
        public DeviceName AddDevice(ISidDocument sidDocument)
        {
            DeviceName deviceName = new DeviceName(NewName(DefaultDeviceName, name => _deviceNames.GetName(name) != null));
            _deviceNames.AddDevice(deviceName, sidDocument);
            AddSettingsView(new SettingsView(deviceName, sidDocument));
            return deviceName;
        }

        /// <summary>
        /// Removes the device from every view, with its settings editor.
        /// </summary>
        public void RemoveDevice(DeviceName deviceName)
        {
            if (deviceName == null)
            {
                return;
            }
            _deviceNames.RemoveDevice(deviceName);
            foreach (SettingsView view in _settingsViews.FindAll(view => view.DeviceApplications.ContainsDevice(deviceName)))
            {
                _settingsViews.Remove(view);
                view.Changed -= ViewChanged;
                view.Dispose();
            }
            _hasChanged = true;
        }

        /// <summary>
        /// The tool's device of that name, or null.
        /// </summary>
        public DeviceName GetDeviceName(string name)
        {
            return _deviceNames.GetName(name);
        }

        #endregion

        #region Changes

        private void ViewChanged()
        {
            if (!_ignoreChanges)
            {
                _hasChanged = true;
            }
        }

        private void ToolPropertyChanged(string propertyName)
        {
            _hasChanged = true;
        }

        private void WithoutChanges(Action action)
        {
            bool ignoreChanges = _ignoreChanges;
            _ignoreChanges = true;
            try
            {
                action();
            }
            finally
            {
                _ignoreChanges = ignoreChanges;
            }
        }

        private static string NewName(string baseName, Predicate<string> isUsed)
        {
            int i = 1;
            while (isUsed(baseName + i))
            {
                i++;
            }
            return baseName + i;
        }

        #endregion

        #region ISharingService

        /// <summary>
        /// Lists every container on every page of every view, checked where it holds the control;
        /// the containers that can take the control can be checked.
        /// </summary>
        public void DisplaySharingContainers(Control control, ISharingUI shareUI)
        {
            Node node = control.Tag as Node;
            foreach (OnlineView view in _onlineViews)
            {
                shareUI.Add(view, view.Name.ToString(), null, null, false, false);
                foreach (Page page in view.Pages)
                {
                    AddContainer(page, page.DisplayName, view, control, node, shareUI);
                }
            }
        }

        private void AddContainer(IContainerControlDescriptor container, string name, object parent, Control control, Node node, ISharingUI shareUI)
        {
            Node containerNode = container as Node;
            shareUI.Add(container, name, parent, null, container.AllowShare(control) || containerNode.Children.Contains(node), containerNode.Children.Contains(node));
            foreach (Node child in containerNode.Children)
            {
                IContainerControlDescriptor childContainer = child as IContainerControlDescriptor;
                if (childContainer != null && child != node)
                {
                    AddContainer(childContainer, childContainer.DisplayName, container, control, node, shareUI);
                }
            }
        }

        /// <summary>
        /// Lists the views, checked where they hold the page.
        /// </summary>
        public void DisplaySharingViews(Page page, ISharingUI shareUI)
        {
            foreach (OnlineView view in _onlineViews)
            {
                shareUI.Add(view, view.Name.ToString(), null, null, true, view.Pages.Contains(page));
            }
        }

        /// <summary>
        /// Shares the control into the containers checked and unshares it from those unchecked.
        /// </summary>
        public void UpdateSharing(Control control, ISharingUI shareUI)
        {
            Node node = control.Tag as Node;
            foreach (object view in shareUI.GetRootChildren().Keys)
            {
                foreach (KeyValuePair<IContainerControlDescriptor, bool> container in shareUI.GetChildren(view))
                {
                    bool holds = ((Node)container.Key).Children.Contains(node);
                    if (container.Value && !holds)
                    {
                        container.Key.AddShare(control);
                    }
                    else if (!container.Value && holds)
                    {
                        container.Key.RemoveShare(control);
                    }
                }
            }
            SharingUpdated?.Invoke();
        }

        /// <summary>
        /// Shares the page into the views checked and unshares it from those unchecked.
        /// </summary>
        public void UpdateSharing(Page page, ISharingUI shareUI)
        {
            foreach (KeyValuePair<object, bool> entry in shareUI.GetRootChildren())
            {
                OnlineView view = (OnlineView)entry.Key;
                bool holds = view.Pages.Contains(page);
                if (entry.Value && !holds)
                {
                    view.AddShare(page);
                }
                else if (!entry.Value && holds)
                {
                    view.RemoveShare(page);
                }
            }
            SharingUpdated?.Invoke();
        }

        public bool IsShared(Control control)
        {
            Node node = control.Tag as Node;
            return node != null && node.IsShared;
        }

        public bool IsShared(Page page)
        {
            return page.IsShared;
        }

        #endregion

        #region IDataLogStore

        List<DataLog> IDataLogStore.DataLogs
        {
            get { return _dataLogs; }
        }

        /// <summary>
        /// A trend chart adds its log each time its page is shown; the tool holds it once.
        /// </summary>
        void IDataLogStore.Add(DataLog dataLog)
        {
            if (!_dataLogs.Contains(dataLog))
            {
                _dataLogs.Add(dataLog);
                _hasChanged = true;
            }
        }

        void IDataLogStore.Remove(DataLog dataLog)
        {
            _dataLogs.Remove(dataLog);
            _hasChanged = true;
        }

        /// <summary>
        /// Two data logs of a tool may not log to the same file.
        /// </summary>
        bool IDataLogStore.AllowDataLogFileNameChange(DataLog newFileNameDataLog, string fileName)
        {
            return string.IsNullOrEmpty(fileName) || !_dataLogs.Exists(dataLog => dataLog != newFileNameDataLog && string.Equals(dataLog.FileName, fileName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region ISettingsPagesService

        public PageCollection GetSettingsPages(Guid[] pageGuids)
        {
            // The pages are listed under a node of their own, which is a second parent to each.
            PageCollection pages = new PageCollection(new Node());
            foreach (Guid guid in pageGuids)
            {
                Page page = GetSettingsPage(guid);
                if (page != null)
                {
                    pages.AddPage(page);
                }
            }
            return pages;
        }

        public Page GetSettingsPage(Guid pageGuid)
        {
            foreach (SettingsView view in _settingsViews)
            {
                Page page = view.Pages.GetPage(pageGuid);
                if (page != null)
                {
                    return page;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Renders the tool's own properties; the views are rendered by the caller.
        /// </summary>
        public void Specify(IGraphRenderer renderer)
        {
            renderer.RenderToolDocument(_toolProperties.ToolName, _toolProperties.Version, _toolProperties.Description,
                _toolProperties.HelpFileName, _toolProperties.HideHomePage, _toolProperties.ShowPropertiesOnHomePage);
        }

        public void Dispose()
        {
            _toolProperties.PropertyChanged -= ToolPropertyChanged;
            foreach (IView view in new List<IView>(AllViews))
            {
                view.Dispose();
            }
            _onlineViews.Clear();
            _settingsViews.Clear();
            _toolHomePage.Dispose();
        }

        /// <summary>
        /// What a view's pages and controls ask for: the view itself, its device applications, the
        /// document's sharing and settings-page services; anything else is asked of the document's
        /// service provider.
        /// </summary>
        private class ViewServices : IServiceProvider
        {
            private readonly ToolDocument _document;
            private readonly IView _view;

            public ViewServices(ToolDocument document, IView view)
            {
                _document = document;
                _view = view;
            }

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(DeviceApplications))
                {
                    return _view.DeviceApplications;
                }
                if (serviceType == typeof(IView) || serviceType == typeof(IDeviceApplicationsProvider))
                {
                    return _view;
                }
                if (serviceType == typeof(ISharingService) || serviceType == typeof(ISettingsPagesService) || serviceType == typeof(ToolDocument))
                {
                    return _document;
                }
                return _document._serviceProvider != null ? _document._serviceProvider.GetService(serviceType) : null;
            }
        }
    }
}
