/*
 * Describes a designer control that shows one of several panels, chosen by the value of a single
 * device parameter, and keeps that description in step with the parameter's specification. The
 * panels are this node's children. A string-keyed mapping links each enumeration element name, or
 * the True and False strings for boolean parameters, plus an Else key to a panel, and the Else
 * panel starts as the default. Changing the parameter or the specification rebuilds the mapping
 * through SetParameterDescriptor, UpdatePanelMapping and AddPanelContent, reusing the panels whose
 * keys survive. Views created in design mode are tied to the descriptor through per-control
 * BindingCollections that are removed when the view is disposed, and export and search walk the
 * panels' children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

using System.Drawing;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

using ComponentModel = System.ComponentModel;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    [Serializable]
    internal class SwitchablePanelViewDescriptor:
        Node, IControlDescriptor, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, IContainerControlDescriptor, ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Key of the fallback panel, used whenever the parameter's value matches no other key.
        /// </summary>
        private const string ElseString = "Else";

        /// <summary>
        /// Default placement of a new view: at the origin, 254 by 150.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 254, 150);
        private bool _updateContinuously;
        /// <summary>
        /// Maps a value string to the panel shown for it; several keys may point to one panel,
        /// while the panels themselves live in Children.
        /// </summary>
        private Dictionary<string, SwitchablePanel> _panelMapping = new Dictionary<string, SwitchablePanel>();
        private SwitchablePanel _defaultPanel;

        private ToolParameterName _toolParameterName;
        private ParameterDescriptor _descriptor;

        #region Deep copy constructors
        /// <summary>
        /// Copies each panel with DeepCopy or ShallowCopy and adds the copies as children of the
        /// new descriptor. Every mapping entry and the default panel that pointed at an original
        /// panel is then redirected to its copy, so both follow the copied panels. The parameter
        /// descriptor is shared, while the tool parameter name is copied.
        /// </summary>
        private SwitchablePanelViewDescriptor(SwitchablePanelViewDescriptor descriptor, bool isDeepCopy)
        {
            _bounds = descriptor._bounds;
            _updateContinuously = descriptor._updateContinuously;
            // Starts as a copy of the source's entries; the loop below replaces their values panel
            // by panel.
            _panelMapping = new Dictionary<string, SwitchablePanel>(descriptor._panelMapping);

            _defaultPanel = descriptor._defaultPanel;

            foreach (SwitchablePanel panel in descriptor.Panels)
            {
                SwitchablePanel newPanel;
                if (isDeepCopy)
                    newPanel = panel.DeepCopy();
                else
                    newPanel = (SwitchablePanel)panel.ShallowCopy(null);

                AddChild(newPanel);

                foreach (KeyValuePair<string, SwitchablePanel> mapping in descriptor._panelMapping)
                {
                    if (mapping.Value == panel)
                    {
                        _panelMapping[mapping.Key] = newPanel;
                    }
                }

                if (_defaultPanel == panel)
                {
                    _defaultPanel = newPanel;
                }
            }

            _descriptor = descriptor._descriptor;

            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
        }
        #endregion Deep copy constructors

        /// <summary>
        /// Only boolean or enumerated integer parameters are accepted; InitializePanels throws
        /// ArgumentException for any other data type.
        /// </summary>
        public SwitchablePanelViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _descriptor = parameterDescriptor;
            _toolParameterName = toolParameterName;

            InitializePanels();
        }

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The tool parameter name is stored under the key _parameterName, a key that the
            // deserializing constructor also accepts holding a plain ParameterName.
            info.AddValue("Bounds", _bounds);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_panelMapping", _panelMapping);
            info.AddValue("_defaultPanel", _defaultPanel);
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_parameterName", _toolParameterName);
        }

        protected SwitchablePanelViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;

            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _updateContinuously = info.GetBoolean("_updateContinuously");

            // Documents below version 29 kept the panels in a separate _panels list. These panels
            // are made children only when the context's DeserializationFinished event fires,
            // because objects read during this constructor may not be fully populated yet.
            if (documentContext != null && documentContext.Version < 29)
            {
                List<SwitchablePanel> panels = (List<SwitchablePanel>)info.GetValue("_panels", typeof(List<SwitchablePanel>));
                documentContext.DeserializationFinished += new Action<DocumentSerializationContext>(ctx =>
                {
                    foreach (Node panel in panels)
                    {
                        AddChild(panel);
                    }
                });
            }

            _panelMapping = (Dictionary<string, SwitchablePanel>)info.GetValue("_panelMapping", typeof(Dictionary<string, SwitchablePanel>));
            _defaultPanel = (SwitchablePanel)info.GetValue("_defaultPanel", typeof(SwitchablePanel));
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            // When the stored value cannot be read as a ToolParameterName, it is read as a
            // ParameterName and wrapped with a null device name.
            if (info.CanGetValue("_parameterName", typeof(ToolParameterName)))
                _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            else
                _toolParameterName = new ToolParameterName(null, (ParameterName)info.GetValue("_parameterName", typeof(ParameterName)));
        }

        #endregion Serialization

        #region IDisposable Members

        // This class is referenced in IControlDescriptor as it implements the IDisposable.
        // Implementing dispose as part of the IControlDescriptor appears to be bad practice
        #pragma warning disable 169
        public override void Dispose()
        {
            // Each bound view loses its Disposed handler before its bindings are disposed, so
            // disposing the view later does not call RemoveBindings for an entry that has been
            // cleared.
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= SwitchablePanelView_Disposed;
                binding.Value.Dispose();
            }

            _bindings.Clear();

            base.Dispose();
        }
        #pragma warning restore 169

        #endregion

        private void InitializePanels()
        {
            // Builds the initial mapping: one panel per enumeration element name, or True and
            // False for boolean data types, followed by the Else panel, which becomes the default.
            // Every panel created is then added as a child. A repeated key makes Dictionary.Add
            // throw ArgumentException.
            if (_descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
            {
                foreach (EnumerationDescriptor.EnumerationElement element in
                    ((EnumeratedIntegerDescriptor)_descriptor.DataTypeDescriptor).Enumeration.Elements)
                {
                    _panelMapping.Add(element.Name, new SwitchablePanel(element.Name));
                }
            }
            else if (_descriptor.DataTypeDescriptor is BitFieldBooleanDescriptor ||
                     _descriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                _panelMapping.Add(bool.TrueString, new SwitchablePanel(bool.TrueString));
                _panelMapping.Add(bool.FalseString, new SwitchablePanel(bool.FalseString));
            }
            else
            {
                throw new ArgumentException("Invalid data type for SwitchablePanel");
            }

            SwitchablePanel elsePanel = new SwitchablePanel(ElseString);
            _panelMapping.Add(ElseString, elsePanel);
            _defaultPanel = elsePanel;

            foreach (SwitchablePanel panel in _panelMapping.Values)
            {
                AddChild(panel);
            }
        }

        #region IControlDescriptor Members

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                SignalPropertyChanged("UpdateContinuously");
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                _bounds.Location = value;
                SignalPropertyChanged("Location");
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                _bounds.Size = value;
                SignalPropertyChanged("Size");
            }
        }

        public List<SwitchablePanel> Panels
        {
            get
            {
                // Built fresh from Children on every call, so changing the returned list does not
                // change the panels; any child that is not a SwitchablePanel makes the cast throw.
                List<SwitchablePanel> panels = new List<SwitchablePanel>();
                foreach (Node node in Children)
                {
                    panels.Add((SwitchablePanel)node);
                }
                return panels;
            }
            set
            {
                // Adds the panels that are missing, then removes children that are absent from
                // value. The removal walks a copy of Children because RemoveChild changes it. The
                // mapping and the default panel are not touched here.
                foreach (SwitchablePanel panel in value)
                {
                    if (!Children.Contains(panel))
                    {
                        AddChild(panel);
                    }
                }

                List<Node> childrenCopy = new List<Node>(Children);
                foreach (SwitchablePanel panel in childrenCopy)
                {
                    if (!value.Contains(panel))
                    {
                        RemoveChild(panel);
                    }
                }
                SignalPropertyChanged("Panels");
            }
        }

        public Dictionary<string, SwitchablePanel> PanelMapping
        {
            // Both the getter and the setter copy the dictionary, so neither callers nor views
            // hold the internal one.
            get { return new Dictionary<string, SwitchablePanel>(_panelMapping); }
            set
            {
                _panelMapping = new Dictionary<string, SwitchablePanel>(value);
                SignalPropertyChanged("PanelMapping");
            }
        }

        public SwitchablePanel DefaultPanel
        {
            get { return _defaultPanel; }
            set
            {
                _defaultPanel = value;
                SignalPropertyChanged("DefaultPanel");
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // An unchanged name returns early, with no lookup and no notification.
                if (_toolParameterName.ParameterName.Equals(value))
                    return;

                ToolParameterName newName = new ToolParameterName(_toolParameterName.DeviceName, value);
                // Resolves the descriptor for the new name on the current device through the
                // DeviceApplications service. The name is stored only after the descriptor passes
                // the check and the mapping is rebuilt, so a rejected name leaves the old state in
                // place.
                DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                ParameterDescriptor descriptor = deviceApplications.ParameterDescriptor(newName);

                if (descriptor == null || !IsSupportedDataType(descriptor))
                    throw new ArgumentException("Invalid ParameterName");

                SetParameterDescriptor(descriptor);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged("ParameterName");
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Changes only the device part of the name; the descriptor and the mapping are not
                // re-resolved here.
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged("DeviceName");
            }
        }

       #endregion

        /// <summary>
        /// Looks only at the direct children of each panel, not at anything nested deeper.
        /// </summary>
        public bool Contains(Node node)
        {
            foreach (SwitchablePanel panel in Panels)
            {
                if (panel.Children.Contains(node))
                    return true;
            }
            return false;
        }

        #region Notifications

        private void SignalPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged for bound views first, then the node-level NotifyChanged.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            NotifyChanged();
        }

        #region IControlDescriptor Members

        public IControlDescriptor DeepCopy()
        {
            return new SwitchablePanelViewDescriptor(this, true);
        }

        /// <summary>
        /// When control is a view bound to this descriptor, its bindings move to the copy, so
        /// further edits in that view affect the copy instead of this descriptor.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            SwitchablePanelViewDescriptor copy = new SwitchablePanelViewDescriptor(this, true);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as SwitchablePanelView);
                copy.AddBindings(control as SwitchablePanelView);
            }

            return copy;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            // Panels and PanelMapping hand the view new collections that hold the same panel
            // objects as this descriptor.
            SwitchablePanelView view = new SwitchablePanelView(serviceProvider);

            view.Tag = this;
            view.Bounds = _bounds;
            view.UpdateContinuously = _updateContinuously;
            view.DefaultPanel = _defaultPanel;
            view.Panels = Panels;
            view.PanelMapping = PanelMapping;
            view.ParameterName = _toolParameterName.ParameterName;
            view.DeviceName = _toolParameterName.DeviceName;

            // Only design-mode views are bound to the properties listed in AddBindings.
            if (isInDesignMode)
                AddBindings(view);

            return view;
        }

        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        #endregion

        #endregion

        #region ISearchable Members

        #endregion

        #region IExportable Members

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // Nothing is exported when the parameter is missing, read-restricted or has no value.
            IBasicParameter swParam = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (swParam == null ||
                swParam.IsReadRestricted ||
                !swParam.IsValued)
            {
                return;
            }

            SwitchablePanel panelToExport = null;
            // The value is rendered with the export culture and used as a mapping key. For an
            // enumerated parameter, a value whose string equals an element name selects that
            // element's panel, and any other string falls back to the Else panel, which
            // InitializePanels and UpdatePanelMapping add.
            if (_panelMapping.ContainsKey(swParam.ValueAsString(null, cultureInfo)))
            {
                panelToExport = _panelMapping[swParam.ValueAsString(null, cultureInfo)];
            }
            else
            {
                panelToExport = _panelMapping[ElseString];
            }

            // Only the selected panel's exportable children are written, in the order
            // ControlDescriptorLocationComparer gives them by location rather than in child order.
            List<IControlDescriptor> exportableChildren = new List<IControlDescriptor>();
            foreach (IControlDescriptor child in panelToExport.Children)
            {
                if (child is IExportable)
                {
                    exportableChildren.Add(child);
                }
            }
            exportableChildren.Sort(new ControlDescriptorLocationComparer());


            foreach (IExportable exportableChild in exportableChildren)
            {
                exportableChild.Export(paramDoc, hierarchicalName, formatter, cultureInfo);
            }
        }

        #endregion

        #region Private Methods

        private void AddBindings(SwitchablePanelView switchablePanelView)
        {
            switchablePanelView.Disposed += SwitchablePanelView_Disposed;
            // Dictionary.Add throws if the view is already bound; the listed names are the
            // properties that SignalPropertyChanged reports.
            _bindings.Add(switchablePanelView, new BindingCollection(this, switchablePanelView, new[]
                    {
                        "Location", "Size", "UpdateContinuously", "Panels", "PanelMapping",
                        "DefaultPanel", "ParameterName", "DeviceName"
                    }));
        }

        private void RemoveBindings(SwitchablePanelView switchablePanelView)
        {
            switchablePanelView.Disposed -= SwitchablePanelView_Disposed;
            // Expects the view to be bound; for an unbound view the indexer throws
            // KeyNotFoundException.
            _bindings[switchablePanelView].Dispose();
            _bindings.Remove(switchablePanelView);
        }

        private void SwitchablePanelView_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as SwitchablePanelView);
        }

        #endregion

        public override bool ChildrenCanBeMoved
        {
            get { return true; }
        }

        #region Logic that is copied in every outer IControlDescriptors

        private void SetParameterDescriptor(ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;

            UpdatePanelMapping();
        }


        /// <summary>
        /// Notifies about the change of a property
        /// </summary>
        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-resolves the descriptor after a specification change. A missing descriptor leaves
        /// everything as it is, and an unchanged one skips rebuilding the mapping.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications)
        {
            ParameterDescriptor parameterDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);

            if (parameterDescriptor != null && !parameterDescriptor.Equals(_descriptor))
            {
                SetParameterDescriptor(parameterDescriptor);
            }
        }

        private bool IsSupportedDataType(ParameterDescriptor descriptor)
        {
            // The is checks also accept subclasses of these descriptor types.
            return (descriptor.DataTypeDescriptor is BooleanDescriptor) ||
                   (descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor);
        }

        /// <summary>
        /// Searches the panels for the search text
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> items = new List<SearchResultItem>();
            // Collects hits from every panel, not only from the one the current value shows, so
            // each hit is marked as possibly not visible.
            foreach (SwitchablePanel panel in Panels)
            {
                List<SearchResultItem> panelItems = panel.SearchText(searchExpression, options, parameterDocument);
                if (panelItems.Count > 0)
                {
                    foreach (SearchResultItem item in panelItems)
                    {
                        item.MayNotBeVisible = true;
                    }

                    items.AddRange(panelItems);
                }
            }

            return items;
        }

        /// <summary>
        /// Rebuilds the mapping for the current descriptor while keeping panel identity: an
        /// existing key keeps its panel, and a new key gets a new panel. For example, an
        /// enumeration that changes from A, B to B, C keeps the B and Else panels, creates a C
        /// panel and drops A from the mapping.
        /// </summary>
        private void UpdatePanelMapping()
        {
            Dictionary<string, SwitchablePanel> updatedPanelMapping = new Dictionary<string, SwitchablePanel>();
            List<SwitchablePanel> panelContentList = new List<SwitchablePanel>();

            if (_descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
            {
                foreach (EnumerationDescriptor.EnumerationElement element in
                    ((EnumeratedIntegerDescriptor)_descriptor.DataTypeDescriptor).Enumeration.Elements)
                {
                    AddPanelContent(element.Name, panelContentList, updatedPanelMapping);
                }
            }
            else if (_descriptor.DataTypeDescriptor is BitFieldBooleanDescriptor ||
                     _descriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                AddPanelContent(bool.TrueString, panelContentList, updatedPanelMapping);
                AddPanelContent(bool.FalseString, panelContentList, updatedPanelMapping);
            }
            SwitchablePanel elsePanel = AddPanelContent(ElseString, panelContentList, updatedPanelMapping);

            // The default panel survives only if it is still among the mapped panels; otherwise
            // the Else panel takes over.
            if (_defaultPanel == null || !panelContentList.Contains(_defaultPanel))
            {
                _defaultPanel = elsePanel;
            }

            // The setter copies the new mapping and signals PanelMapping. New panels are then made
            // children, and Panels and PanelMapping are signalled again.
            PanelMapping = updatedPanelMapping;
            foreach (SwitchablePanel switchablePanel in panelContentList)
            {
                if (!Children.Contains(switchablePanel))
                {
                    AddChild(switchablePanel);
                }
            }

            SignalPropertyChanged("Panels");
            SignalPropertyChanged("PanelMapping");
        }

        private SwitchablePanel AddPanelContent(string key, List<SwitchablePanel> panelContentList, Dictionary<string, SwitchablePanel> panelMapping)
        {
            
            // Looks in the existing mapping, not the one being built, so panels carry over from
            // before the rebuild. Add throws ArgumentException if a key repeats within one
            // rebuild, for example for an enumeration element named Else.
            SwitchablePanel panelToUse = _panelMapping.ContainsKey(key) ? _panelMapping[key] : new SwitchablePanel(key);
            
            if (!panelContentList.Contains(panelToUse))
            {
                panelContentList.Add(panelToUse);
            }

            panelMapping.Add(key, panelToUse);

            return panelToUse;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // DefaultPanel must be set here, because its Name is read.
            formatter.RenderSwitchablePanelView(_toolParameterName, PanelMapping, DefaultPanel.Name, ElseString, UpdateContinuously, Location, Size, IsShared);
        }

        public Node ShallowCopy(Control control)
        {
            // Works like DeepCopy, except that each panel is copied with ShallowCopy.
            return new SwitchablePanelViewDescriptor(this, false);
        }

        #endregion

        #region IContainerControlDescriptor members
        /// <summary>
        /// This container does not take part in sharing: AllowShare refuses every control, and
        /// AddShare and RemoveShare do nothing.
        /// </summary>
        public void AddShare(Control control)
        {
        }

        public void RemoveShare(Control control)
        {
        }

        public bool AllowShare(Control control)
        {
            return false;
        }
        #endregion

        public string DisplayName
        {
            get { return "Switchable Panel: " + ParameterName.DisplayName; }
        }
    }
}
