using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A view owns its page collection and tracks the device applications and device names it
    /// shows; it listens to name additions and removals to keep the applications in step, and
    /// reports edits through NotifyChanged.
    /// </summary>
    [Serializable]
    public class OnlineView : Node, ISerializable, IView, IDisposable, IDeviceApplicationsProvider, ILocalizable, IDeserializationCallback
    {
        #region Construction/Dispose/Clone

        private PageCollection _pages;
        private DeviceNamesList _deviceNames;
        private LocalizedString _name;
        private DataLogProvider _dataLogProvider;

        public OnlineView(string name, DesignedDeviceApplication deviceApplication, DeviceNamesList deviceNames, ToolHomePage toolHomePage)
            : this(name, new DeviceApplications(deviceApplication), deviceNames, toolHomePage)
        {
        }

        private DeviceApplications _deviceApplications = new DeviceApplications();

        /// <summary>
        /// Create an online view
        /// </summary>
        /// <param name="name">name of the view</param>
        /// <param name="deviceApplications"> the applications available in this online view</param>
        /// <param name="deviceNames">the name repository</param>
        /// <param name="toolHomePage">the tool home page instance, typically the same instance for all Online Views in a given tool</param>
        public OnlineView(string name, DeviceApplications deviceApplications, DeviceNamesList deviceNames, ToolHomePage toolHomePage)
        {
            _deviceApplications = deviceApplications;

            _name = new LocalizedString(name);
            _deviceNames = deviceNames;

            //create the base page for this online view
            _pages = new PageCollection(this);
            // The home page is always at index 0 and the first ordinary page at index 1, so code
            // that walks the pages can rely on at least two entries after this constructor.
            _pages.InsertPageAt(0, toolHomePage);
            //always create the first page
            _pages.InsertNewPageAt(1);

            // Handlers are attached to both the applications and the names list, so Dispose must
            // detach the same three handlers or the view stays reachable from the shared names
            // list.
            RegisterChangeEventHandlers();
        }

        /// <summary>
        /// Used for cloning an online view, does not create any pages
        /// </summary>
        /// <param name="name"></param>
        /// <param name="deviceApplications"></param>
        /// <param name="deviceNames"></param>
        /// <param name="pages"></param>
        public OnlineView(string name, DeviceApplications deviceApplications, DeviceNamesList deviceNames, PageCollection pages)
        {
            _deviceApplications = deviceApplications;
            _deviceNames = deviceNames;
            _name = new LocalizedString(name);

            // The supplied collection is used as given and no home page is inserted, so the caller
            // decides what pages the view starts with.
            _pages = pages;

            RegisterChangeEventHandlers();
        }

        public OnlineView ShallowCopy(string copyName)
        {
            //copy all the device applications
            DeviceApplications deviceApplications = new DeviceApplications();
            foreach (DesignedDeviceApplication design in this._deviceApplications)
            {
                deviceApplications.Add(design.ShallowCopy());
            }

            // The source's page collection is passed only to satisfy the constructor; it is
            // replaced below by a new collection owned by the copy, so the two views never share
            // one collection object.
            OnlineView shallowCopy = new OnlineView(copyName, deviceApplications, _deviceNames, _pages);
            PageCollection pageCopyCollection = new PageCollection(shallowCopy);

            //copy the pages
            foreach (Page page in this._pages)
            {
                // Pages are added by reference, not copied, so both views list the same page
                // objects, in the way a shared page is.
                pageCopyCollection.AddPage(page);
            }
            shallowCopy._pages = pageCopyCollection;

            //associate the copy with the same data log provider.
            shallowCopy.DataLogProvider = _dataLogProvider;

            return shallowCopy;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
   
            info.AddValue("_deviceApplications", _deviceApplications);
            info.AddValue("_deviceNames", _deviceNames);
            info.AddValue("_name", _name);
            info.AddValue("_pages", _pages);
        }

        /// <summary>
        /// Streams whose document version is 30 or lower hold the name as a plain string and no
        /// device names list, so _deviceNames stays null for them until FixDeviceNames is called.
        /// </summary>
        public OnlineView(SerializationInfo info, StreamingContext context) : base(info,context)
        {
            // A null context, as with a plain formatter, is read as the current format.
            DocumentSerializationContext documentSerializationContext = (DocumentSerializationContext)context.Context;
            _deviceApplications = (DeviceApplications)info.GetValue("_deviceApplications", typeof(DeviceApplications));
            if ((documentSerializationContext == null) || (documentSerializationContext.Version > 30))
            {
                _deviceNames = (DeviceNamesList)info.GetValue("_deviceNames", typeof(DeviceNamesList));
                _name = (LocalizedString)info.GetValue("_name", typeof(LocalizedString));
            }
            else
            {
                _name = new LocalizedString(info.GetString("_name"));
            }
            _pages = (PageCollection)info.GetValue("_pages", typeof(PageCollection));
        }

        /// <summary>
        /// Swaps in the tool's names list, moving the add and remove handlers to it, then re-checks
        /// every device reference in the graph against the current applications.
        /// </summary>
        public void FixDeviceNames(DeviceNamesList deviceNames)
        {
            if (_deviceNames != null)
            {
                _deviceNames.DeviceNameAdded -= new DeviceNamesList.DeviceNameAddedDelegate(_deviceNames_DeviceNameAdded);
                _deviceNames.DeviceNameRemoved -= new System.Action<DeviceName>(_deviceNames_DeviceNameRemoved);
            }
            _deviceNames = deviceNames;
            _deviceNames.DeviceNameAdded += new DeviceNamesList.DeviceNameAddedDelegate(_deviceNames_DeviceNameAdded);
            _deviceNames.DeviceNameRemoved += new System.Action<DeviceName>(_deviceNames_DeviceNameRemoved);

            SetContext(this);
        }

        public void FixupOnDeserializationFinished()
        {
            _pages.FixupOnDeserializationFinished(this);
        }

        /// <summary>
        /// Event handlers are not serialized, so they are attached again here once the object graph
        /// is complete.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            RegisterChangeEventHandlers();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_pages != null)
            {
                _pages.Dispose();
                _pages = null;
            }

            // These unsubscriptions assume _deviceNames is not null; after loading an old stream
            // that holds only if FixDeviceNames has been called.
            _deviceApplications.ToolDeviceRenamed -= ToolDeviceNameChanged;
            _deviceNames.DeviceNameAdded -= new DeviceNamesList.DeviceNameAddedDelegate(_deviceNames_DeviceNameAdded);
            _deviceNames.DeviceNameRemoved -= new System.Action<DeviceName>(_deviceNames_DeviceNameRemoved);
        }

        private void _deviceNames_DeviceNameRemoved(DeviceName deviceName)
        {
            // A name with no matching application is ignored, so a removal is not reported as a
            // change.
            DesignedDeviceApplication design = _deviceApplications[deviceName];
            if (design == null)
            {
                return;
            }
            _deviceApplications.Remove(design);
            this.NotifyChanged();
        }

        private void _deviceNames_DeviceNameAdded(DeviceName deviceName, ISidDocument sidDocument)
        {
            _deviceApplications.Add(new DesignedDeviceApplication(deviceName, sidDocument));
            this.NotifyChanged();
        }

        /// <summary>
        /// Dispose clears _pages, so a null collection is what marks the view as disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _pages == null;
            }
        }

        #endregion Construction/Dispose/Clone

        #region Public Properties

        public LocalizedString Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyChanged();
            }
        }

        public PageCollection Pages
        {
            get
            {
                return _pages;
            }
        }

        public int DeviceCount
        {
            get { return _deviceApplications.Count; }
        }
        
        public DeviceApplications DeviceApplications
        {
            get 
            {
                return _deviceApplications; 
            }
        }

        internal DataLogProvider DataLogProvider
        {
            get
            {
                return _dataLogProvider;
            }
            set
            {
                _dataLogProvider = value;
                // Pushes the new provider to every trend chart node now in the graph; charts added
                // later get it from NotifyChildAdded.
                this.ForEachNodeInGraph<ITrendChartDescriptor>(node => { node.SetDataLogProvider(_dataLogProvider); });
            }
        }

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Set the SidDocument for a device application in this view
        /// </summary>
        /// <param name="designedDeviceApplication"></param>
        /// <param name="sidDoc"></param>
        public void SetDeviceSidDocument(DesignedDeviceApplication designedDeviceApplication, ISidDocument sidDoc)
        {
            // A change is reported when a document was already attached, or when the new document
            // describes a different application; first attaching a matching document is not
            // treated as an edit.
            if ((designedDeviceApplication.SidDocument != null) || (designedDeviceApplication.SidDescription.ApplicationDescription.Equals(sidDoc.ApplicationDescription) == false))
            {
                this.NotifyChanged();
            }
            designedDeviceApplication.SidDocument = sidDoc;
            // Listeners are told in every case, even when the view was not marked changed.
            NotifySpecificationChangedListeners(this);
        }
        
        public DesignedDeviceApplication GetDeviceApplication(DeviceName deviceName)
        {
            return _deviceApplications[deviceName];
        }

        public DeviceName GetDeviceName(string name)
        {
            return _deviceNames.GetName(name);
        }

        /// <summary>
        /// Add a page that is a share of another page. 
        /// </summary>
        /// <param name="page"></param>
        public void AddShare(Page page)
        {
            _pages.AddPage(page);
        }

        /// <summary>
        /// Remove a page that is a share of another page.
        /// </summary>
        /// <param name="page"></param>
        public void RemoveShare(Page page)
        {
            //this page is either the master share, or doesn't exist in this online view.
            if (_pages.Contains(page) == false)
            {
                return; 
            }
            //it's the master share, save it somewhere else in the tool, create a copy to be the new master, and delete the master
            Page copy = page.ShallowCopy();
            // The copy takes the original's index before the original is deleted, so page order is
            // kept and the master moves elsewhere in the tool.
            _pages.InsertPageAt(_pages.GetIndexOf(page), copy);
            _pages.DeletePage(page);
        }
        #endregion Public methods

        #region Private methods

        private void RegisterChangeEventHandlers()
        {
            _deviceApplications.ToolDeviceRenamed += ToolDeviceNameChanged;
            if (_deviceNames != null)
            {
                _deviceNames.DeviceNameAdded += new DeviceNamesList.DeviceNameAddedDelegate(_deviceNames_DeviceNameAdded);
                _deviceNames.DeviceNameRemoved += new System.Action<DeviceName>(_deviceNames_DeviceNameRemoved);
            }
        }

        private void ToolDeviceNameChanged(DesignedDeviceApplication toolDevice, string oldName)
        {
            NotifyChanged();
        }
        
        /// <summary>
        /// When the specification changes, find each SID specification listener node and tell them that it changed
        /// </summary>
        /// <param name="node"></param>
        private void NotifySpecificationChangedListeners(Node node)
        {
            // Walks the whole graph depth first, so listeners at any depth are told, parents
            // before their children.
            foreach (Node child in node.Children)
            {
                ISpecificationChangeListener changeListener = child as ISpecificationChangeListener;
                if (changeListener != null)
                {
                    changeListener.SpecificationChanged(_deviceApplications);
                }
                NotifySpecificationChangedListeners(child);
            }
        }
        
        /// <summary>
        /// Sets up the enviroment when a new node is added. This would include
        /// the search for behaviour nodes for a control node that has just been
        /// added to the graph etc. etc.
        /// </summary>
        /// <param name="newChild"></param>
        public override void NotifyChildAdded(Node newChild)
        {
            base.NotifyChildAdded(newChild);

            // Re-checks device references in the new subtree so nodes pointing at unknown devices
            // are corrected before use.
            this.SetContext(newChild);

            //associate the data log provider
            if (newChild is ITrendChartDescriptor)
            {
                ITrendChartDescriptor descriptor = (ITrendChartDescriptor)newChild;
                descriptor.SetDataLogProvider(_dataLogProvider);
            }
        }
        
        /// <summary>
        /// When deserializing it is possible that some behaviour node has
        /// a reference to a device, that does not exist any more (for what ever
        /// reason. In this case deserialization has worked, but the names
        /// comtained in the node must be corrected. This is the method doing
        /// the job. This method will be called in a recursive fashion until
        /// the entire graph has been examined.
        /// 
        /// This method _only_ alters any device references contained in a node
        /// if it does not it has been deserialized to refer to one of the 
        /// available devices.
        /// </summary>
        private void SetContext(Node node)
        {
            // Children are corrected before the node itself, so the whole subtree is fixed bottom
            // up.
            foreach (Node child in node.Children)
            {
                this.SetContext(child);
            }

            IDeviceAssociate assoc = node as IDeviceAssociate;

            // if the node is not associated with a device then it doesn't
            // need to be corrected
            if ((assoc == null) || (_deviceApplications.ContainsDevice(assoc.DeviceName)))
            {
                return;
            }
            // if it is a single device application then default to that device's name
            if (_deviceApplications.Count == 1)
            {
                // With one application the reference falls back to it; with none or several it is
                // cleared, since there is no single device to choose.
                assoc.DeviceName = _deviceApplications[0].Name;
            }
            else
            {
                assoc.DeviceName = null;
            }
        }

        #endregion Private methods
        #region ILocalizable Members

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Name.LocalizationIndex);
            // The cast assumes the names list derives from List<DeviceName>; the cast throws if it
            // does not.
            foreach (DeviceName deviceName in (List<DeviceName>)_deviceNames)
            {
                deviceName.AddLocalizationIndicesTo(indices);
            }
        }

        public void AssignLocalizationIndices()
        {
            // Going through the Name setter also raises NotifyChanged.
            Name = new LocalizedString(Name.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Name.DefaultText));
            foreach (DeviceName deviceName in (List<DeviceName>)_deviceNames)
            {
                deviceName.AssignLocalizationIndices();
            }
        }

        public void ClearLocalizationIndices()
        {
            Name = new LocalizedString(Name.DefaultText);
            foreach (DeviceName deviceName in (List<DeviceName>)_deviceNames)
            {
                deviceName.ClearLocalizationIndices();
            }
        }
        #endregion

        #region IView Members

        public override void Specify(Obtanix.ToolKit.ToolGraph.IGraphRenderer formatter)
        {
            formatter.RenderOnlineView(Name, IsShared, DeviceApplications);
        }

        #endregion IView Members
     }
}
