/*
 * A user control that shows the contents of one SwitchablePanel at a time and chooses the panel
 * from the string value of a boolean or enumerated-integer device parameter. When a parameter
 * document becomes available, the parameter is looked up by name and checked, then either polled
 * or read once. Each value update maps the value text through PanelMapping to a panel and makes
 * that panel active. Activating a panel disposes the current child controls and loads new ones
 * from the panel's GetContents. In design mode, controls added to or removed from the view are
 * copied into the active panel, and changes made to that panel from elsewhere cause a reload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
   /// <summary>
   /// Pairs an enumeration value string with a panel; both can be replaced after construction.
   /// </summary>
   internal class ValuePanelPairing
   {
      private string _enumeration;
      private SwitchablePanel _panel;

      public ValuePanelPairing(string enumeration, SwitchablePanel panel)
      {
         _enumeration = enumeration;
         _panel = panel;
      }

      public string Enumeration
      {
         get { return _enumeration; }
         set { _enumeration = value; }
      }

      public SwitchablePanel Panel
      {
         get { return _panel; }
         set { _panel = value; }
      }
   }

   [Designer(typeof(SwitchablePanelViewDesigner))]
   public class SwitchablePanelView : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ISwitchablePanelService, IServiceProvider, IControlCollectionService, IDeviceAssociate
   {
      /// <summary>
      /// Key of the mapping entry used when the parameter's value text has no entry of its own.
      /// </summary>
      private const string ElseString = "Else";

      // NOTE! Any properties which can affect the process of deserialization must be declared BEFORE the Controls property! 
      // [  This comment applies to the UserControl class, and any class that derives from UserControl. ]
      // http://msdn2.microsoft.com/en-us/library/ms171695.aspx
      private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
      /// <summary>
      /// Set only while a parameter document supplies a usable parameter; unavailability and error
      /// states clear it, and ValueUpdated ignores updates while it is null.
      /// </summary>
      private IBasicParameter _parameter;
      /// <summary>
      /// Panel whose single control is the tool label built in the constructor; ShowIconPanel
      /// activates it for the error, restricted and value-unavailable states.
      /// </summary>
      private SwitchablePanel _iconPanel = new SwitchablePanel("Icon Panel");
      private List<SwitchablePanel> _panels = new List<SwitchablePanel>();
      private SwitchablePanel _defaultPanel;
      /// <summary>
      /// Keys are parameter value strings exactly as ValueAsString returns them in the current
      /// culture.
      /// </summary>
      private Dictionary<string, SwitchablePanel> _panelMapping = new Dictionary<string, SwitchablePanel>();
      private SwitchablePanel _activePanel;
      /// <summary>
      /// True only inside Clear, so OnControlRemoved does not remove the disposed view copies from
      /// the active panel's stored contents.
      /// </summary>
      private bool _isClearing;
      /// <summary>
      /// Together with _contentLoading, this lets the ActivePanel setter rebuild the same panel
      /// whenever its content is not already loaded.
      /// </summary>
      private bool _contentLoaded;
      private bool _contentLoading;
      /// <summary>
      /// Holds the control this view is removing, so ControlRemovedFromPanel can tell the panel's
      /// echo of that removal apart from a change made elsewhere.
      /// </summary>
      private Control _controlBeingRemoved;
      private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
      private bool _updateContinuously = true;
      private ToolLabelDescriptor _toolLabelDescriptor;
      /// <summary>
      /// Starts as the null polling group provider and goes back to it on Unregister;
      /// InitializeControl passes it to child controls that are registered later.
      /// </summary>
      private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate = null;
      /// <summary>
      /// Passed only to SwitchablePanel.GetContents; GetService never consults it.
      /// </summary>
      private IServiceProvider _serviceProvider;
      private IContainer components;
      private ToolTip _toolTip;

      /// <summary>
      /// Builds the icon panel's only control, a 16×16 label at (119, 67), before any panel is
      /// shown.
      /// </summary>
      public SwitchablePanelView()
      {
         _pollingGroupProviderDelegate = GetNullParameterPollingGroup;

         InitializeComponent();

         _toolLabelDescriptor = new ToolLabelDescriptor();
         _toolLabelDescriptor.Size = new Size(16, 16);
         _toolLabelDescriptor.Location = new Point(119, 67);

         _iconPanel.AddControl(_toolLabelDescriptor.CreateControl(true, null));
      }

      public SwitchablePanelView(IServiceProvider serviceProvider)
         : this()
      {
         _serviceProvider = serviceProvider;
      }

      public event EventHandler PanelsChanged;
      public event EventHandler DefaultPanelChanged;
      public event EventHandler PanelMappingChanged;
      public event EventHandler UpdateContinuouslyChanged;
      public event EventHandler ParameterNameChanged;
      public event EventHandler DeviceNameChanged;
      
      [DisplayName("Device"), Description("The name of the device that provides the parameter."), Category("Data")]
      [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
      public DeviceName DeviceName
      {
         get
         {
            return _toolParameterName.DeviceName;
         }
         set
         {
            // DeviceName and ParameterName both write into the same ToolParameterName;
            // ParametersAvailable looks the parameter up by the name part only.
            _toolParameterName.DeviceName = value;
            if (DeviceNameChanged != null) DeviceNameChanged(this, new EventArgs());
         }
      }

      [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application."), Category("Data"), DisplayName("Parameter Name")]
      public ParameterName ParameterName
      {
         get
         {
            return _toolParameterName.ParameterName;
         }
         set
         {
            _toolParameterName.ParameterName = value;
            if (ParameterNameChanged != null) ParameterNameChanged(this, new EventArgs());
         }
      }
      
      [Description("The enumeration to panel mappings."), Category("Data")]
      [Editor(typeof(SwitchablePanelMappingEditor), typeof(UITypeEditor))]
      public Dictionary<string, SwitchablePanel> PanelMapping
      {
         get { return _panelMapping; }
         // Only assigning a new dictionary raises PanelMappingChanged; edits made in place to the
         // returned dictionary raise nothing.
         set
         {
            _panelMapping = value;
            if (PanelMappingChanged != null) PanelMappingChanged(this, new EventArgs());
         }
      }

      [Description("The list of panels."), Category("Data")]
      [Editor(typeof(SwitchablePanelsEditor), typeof(UITypeEditor))]
      public List<SwitchablePanel> Panels
      {
         get { return _panels; }

         // Keeps the default and active panels inside the new list: a missing default becomes the
         // first entry, and a missing active panel switches to the default, which may have just
         // changed. The designer action UI is then refreshed so that panel lists shown in the
         // designer match the new list.
         set
         {
            _panels = value;

            if (!_panels.Contains(_defaultPanel))
               DefaultPanel = _panels[0];
            if (!_panels.Contains(_activePanel))
               ActivePanel = _defaultPanel;

            DesignerActionUIService service = GetService(typeof(DesignerActionUIService)) as DesignerActionUIService;
            if (service != null)
               service.Refresh(this);

            if (PanelsChanged != null) PanelsChanged(this, new EventArgs());
         }
      }

      [Description("The panel that is currently active."), Category("Behavior")]
      [Editor(typeof(SwitchablePanelEditor), typeof(UITypeEditor))]
      public SwitchablePanel ActivePanel
      {
         get { return _activePanel; }
         set
         {
            // Assigning the same panel is skipped only when its content is loaded and loading is
            // not under way; OnParentChanged and ReloadPanel clear _contentLoaded to force a
            // rebuild of the same panel.
            if (value != _activePanel || (!_contentLoaded && !_contentLoading))
            {
               bool isSelected = false;
               ISelectionService selectionService = null;

               // Whether this view is the primary selection is read before Clear, because
               // DestroyDesigners empties the selection; the selection is restored afterwards.
               if (IsInDesignMode)
               {
                  selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                  if (selectionService != null)
                     isSelected = (selectionService.PrimarySelection == this);
               }

               // Clear unhooks the old panel's events and disposes the old child controls while
               // _activePanel still points to the old panel.
               Clear();
               _activePanel = value;

               if (_activePanel != null)
                  LoadContent();

               // Panel events are hooked only in design mode; Clear removes them again before the
               // next switch.
               if (IsInDesignMode)
               {
                  if (_activePanel != null)
                  {
                     _activePanel.ControlAdded += ControlAddedToPanel;
                     _activePanel.ControlRemoved += ControlRemovedFromPanel;
                  }

                  if (selectionService != null)
                  {
                     if (isSelected)
                        selectionService.SetSelectedComponents(new Control[] { this });
                  }
               }
            }
         }
      }

      [Description("The panel that will be displayed until the first connection."), Category("Behavior"), Editor(typeof(SwitchablePanelEditor), typeof(UITypeEditor))]
      public SwitchablePanel DefaultPanel
      {
         get { return _defaultPanel; }
         set
         {
            // Changing the default does not change the shown panel; it is used on load, after a
            // Panels change and when a parent is set.
            _defaultPanel = value;
            if (DefaultPanelChanged != null) DefaultPanelChanged(this, new EventArgs());
         }
      }

      [Description("If set to True, causes the parameter value to be updated at a predefined rate."), Category("Behavior")]
      public bool UpdateContinuously
      {
         get { return _updateContinuously; }
         set
         {
            // Read only in SecurityLevelChanged: true adds the parameter to the polling group,
            // false requests a single value update. Changing it does not re-subscribe an already
            // available parameter.
            _updateContinuously = value;
            if (UpdateContinuouslyChanged != null) UpdateContinuouslyChanged(this, new EventArgs());
         }
      }

      /// <summary>
      /// Runs only outside design mode. A missing or hidden parameter, or one that is neither
      /// boolean nor enumerated integer, shows error icon 0 with a tooltip. Otherwise
      /// SecurityLevelChanged sets up value delivery.
      /// </summary>
      public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
      {
         if (IsInDesignMode)
            return;

         _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
         if (_parameter == null || _parameter.IsHidden)
         {
            SetInErrorState("The parameter is not available from the device's application program.");
            return;
         }

         if (!ParameterIsCompatible)
         {
            SetInErrorState("The parameter is not compatible with this component.");
            return;
         }

         SecurityLevelChanged(pollingGroup);
      }

      /// <summary>
      /// Detaches the value handler and leaves the polling group before dropping the parameter; a
      /// second call does nothing because _parameter is then null.
      /// </summary>
      public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
      {
         if (_parameter != null)
         {
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
            _parameter = null;
         }
      }

      /// <summary>
      /// A read-restricted parameter switches to icon 1 and stops receiving values. Otherwise this
      /// view first leaves the polling group and then either rejoins it or asks for a single value,
      /// depending on UpdateContinuously.
      /// </summary>
      public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
      {
         if (_parameter == null || IsInDesignMode)
            return;

         if (_parameter.IsReadRestricted)
         {
            SetInRestrictedState(pollingGroup);
            return;
         }

         _parameter.RemoveFromPollingGroup(pollingGroup, this);
         _parameter.ValueUpdated += ValueUpdated;
         if (_updateContinuously)
            _parameter.AddToPollingGroup(pollingGroup, this);
         else
            _parameter.UpdateValue();
      }

      /// <summary>
      /// Stores the registry and provider so that controls added later are registered through
      /// InitializeControl, registers itself, and then forwards registration to its current
      /// document-user children.
      /// </summary>
      public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
      {
         _parameterDocumentUserRegistry = registrationService;
         _pollingGroupProviderDelegate = pollingGroupProvider;

         _parameterDocumentUserRegistry.RegisterParameterDocumentUser(this, _pollingGroupProviderDelegate);

         foreach (Control control in Controls)
         {
            IParameterDocumentUser parameterDocumentUser = control as IParameterDocumentUser;
            if (parameterDocumentUser != null)
               parameterDocumentUser.Register(_parameterDocumentUserRegistry, _pollingGroupProviderDelegate);
         }
      }

      /// <summary>
      /// Mirrors Register for itself and its current children, then restores the null polling group
      /// provider for controls added afterwards.
      /// </summary>
      public void Unregister(ParameterDocumentUserRegistry registrationService)
      {
         registrationService.UnregisterParameterDocumentUser(this);

         foreach (Control control in Controls)
         {
            IParameterDocumentUser parameterDocumentUser = control as IParameterDocumentUser;
            if (parameterDocumentUser != null)
               parameterDocumentUser.Unregister(registrationService);
         }

         _pollingGroupProviderDelegate = GetNullParameterPollingGroup;
      }
      
      /// <summary>
      /// Requires a non-null _parameter; ParametersAvailable checks for null before reading it.
      /// </summary>
      private bool ParameterIsCompatible
      {
         get 
         { 
            IDataTypeDescriptor dataTypeDescriptor = _parameter.Descriptor.DataTypeDescriptor; 
            return (dataTypeDescriptor is BooleanDescriptor) || (dataTypeDescriptor is EnumeratedIntegerDescriptor);
         }
      }

      /// <summary>
      /// Clear resets _contentLoaded, so reassigning the same panel gets past the ActivePanel guard
      /// and rebuilds the view from that panel's stored contents.
      /// </summary>
      private void ReloadPanel()
      {
         SwitchablePanel currentPanel = _activePanel;
         
         Clear();

         ActivePanel = currentPanel;
      }

      /// <summary>
      /// Designers are destroyed while the controls are still children. The controls are copied to
      /// an array before Controls.Clear so each one can still be disposed after removal, and layout
      /// stays suspended throughout.
      /// </summary>
      public void Clear()
      {
         _isClearing = true;

         DestroyDesigners();
         this.SuspendLayout();
         Control[] controls = new Control[Controls.Count];
         Controls.CopyTo(controls, 0);
         Controls.Clear();
         foreach (Control control in controls)
            control.Dispose();

         if (_activePanel != null)
         {
            _activePanel.ControlAdded -= ControlAddedToPanel;
            _activePanel.ControlRemoved -= ControlRemovedFromPanel;
         }

         _contentLoaded = false;
         this.ResumeLayout(false);

         _isClearing = false;
      }

      /// <summary>
      /// Services reach this view only through its parent, so design-mode detection and all
      /// designer services return nothing until the view is parented.
      /// </summary>
      public object GetService(Type serviceType)
      {
         IServiceProvider serviceProvider = Parent as IServiceProvider;
         if (serviceProvider == null)
            return null;
         return serviceProvider.GetService(serviceType);
      }

      /// <summary>
      /// Asks the panel for design-time copies when a designer host exists. _contentLoading stays
      /// true during the load so the ActivePanel guard does not skip assignments made while
      /// loading.
      /// </summary>
      private void LoadContent()
      {
         _contentLoading = true;
         IDesignerHost host = (GetService(typeof(IDesignerHost)) as IDesignerHost);

         this.SuspendLayout();

         Control[] controls = _activePanel.GetContents((host != null), _serviceProvider);
         foreach (Control control in controls)
            AddControl(host, control);

         _contentLoaded = true;
         _contentLoading = false;

         this.ResumeLayout();
      }

      /// <summary>
      /// The control joins the host container first so that it has a designer before it becomes a
      /// child; Show makes it visible even if the panel stored it hidden.
      /// </summary>
      private void AddControl(IDesignerHost host, Control control)
      {
         if (host != null)
            host.Container.Add(control);
         Controls.Add(control);
         control.Show();
      }

      /// <summary>
      /// Outside design mode there are no designers to remove.
      /// </summary>
      private void DestroyDesigners()
      {
         // Get the IDesignerHost interface
         IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
         if (host == null)
            return;

         DestroyDesigners(host, Controls);
      }

      /// <summary>
      /// Works depth first, so a child's designer is removed before its parent's. The selection is
      /// cleared first so that no removed component stays selected.
      /// </summary>
      private void DestroyDesigners(IDesignerHost host, Control.ControlCollection controls)
      {
         ClearSelection();

         for (int i = 0; i < controls.Count; i++)
         {
            // Get an individual control
            Control c = controls[i];
            // Recursively call this method if the control has any children
            if (c.Controls.Count > 0)
               DestroyDesigners(host, c.Controls);

            // Destroy the designer for the control.
            host.Container.Remove(c);
         }
      }

      private void ClearSelection()
      {
         ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
         if (selectionService != null)
            selectionService.SetSelectedComponents(null);
      }

      /// <summary>
      /// A ChildIndex layout comes from a z-order change; the child's new index is passed to the
      /// active panel for the node stored in the control's Tag, so the panel's stored order follows
      /// the view.
      /// </summary>
      protected override void OnLayout(LayoutEventArgs e)
      {
         if (e.AffectedProperty == "ChildIndex")
         {
            _activePanel.MoveChild(e.AffectedControl.Tag as ToolGraph.Node, Controls.GetChildIndex(e.AffectedControl));
         }

         base.OnLayout(e);
      }

      /// <summary>
      /// Each new child is registered with the parameter registry if one is set and recorded in the
      /// active panel.
      /// </summary>
      protected override void OnControlAdded(ControlEventArgs e)
      {
         base.OnControlAdded(e);

         InitializeControl(e.Control);

         if (_activePanel != null)
            _activePanel.AddControl(e.Control);
      }

      /// <summary>
      /// _controlBeingRemoved is set around the panel update so that the ControlRemoved the panel
      /// raises back does not trigger a reload. During Clear the panel is left alone, because only
      /// the view copies are being discarded.
      /// </summary>
      protected override void OnControlRemoved(ControlEventArgs e)
      {
         base.OnControlRemoved(e);

         _controlBeingRemoved = e.Control;

         if (e.Control is IParameterDocumentUserRegistryUser && _parameterDocumentUserRegistry != null)
            ((IParameterDocumentUserRegistryUser)e.Control).Unregister(_parameterDocumentUserRegistry);

         if (_activePanel != null && !_isClearing)
            _activePanel.RemoveControl(e.Control);

         _controlBeingRemoved = null;
      }

      /// <summary>
      /// A control added to the panel that is not already a child of this view means the panel
      /// changed elsewhere, so the view is rebuilt to show it.
      /// </summary>
      private void ControlAddedToPanel(Control control)
      {
         if (!Controls.Contains(control))
            ReloadPanel();
      }

      /// <summary>
      /// Any removal other than the one this view is performing causes a rebuild.
      /// </summary>
      private void ControlRemovedFromPanel(Control control)
      {
         if (_controlBeingRemoved == null || _controlBeingRemoved != control)
            ReloadPanel();
      }

      private void InitializeControl(Control control)
      {
         if (control is IParameterDocumentUserRegistryUser && _parameterDocumentUserRegistry != null)
            ((IParameterDocumentUserRegistryUser)control).Register(_parameterDocumentUserRegistry, _pollingGroupProviderDelegate);
      }
      
      private SwitchablePanel AddPanelContent(string key, List<SwitchablePanel> panelContentList, Dictionary<string, SwitchablePanel> panelMapping)
      {
         SwitchablePanel panel = _panelMapping.ContainsKey(key) ? 
            _panelMapping[key] : new SwitchablePanel(key);
         
         if (!panelContentList.Contains(panel))
            panelContentList.Add(panel);
         panelMapping.Add(key, panel);
         return panel;
      }

      /// <summary>
      /// Shows the default panel if no content has been loaded by the time the control loads.
      /// </summary>
      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);

         if (_activePanel == null || !_contentLoaded)
            ActivePanel = _defaultPanel;
      }

      /// <summary>
      /// Shows icon 1 with the security message, then unsubscribes so that no values arrive while
      /// reading is restricted.
      /// </summary>
      private void SetInRestrictedState(IParameterPollingGroup pollingGroup)
      {
         ShowIconPanel(1, "The current security level does not allow read access to this value.");
         _parameter.ValueUpdated -= ValueUpdated;
         _parameter.RemoveFromPollingGroup(pollingGroup, this);
      }

      /// <summary>
      /// Dropping the parameter makes ValueUpdated ignore any later update until a new document
      /// supplies one.
      /// </summary>
      private void SetInErrorState(string error)
      {
         _parameter = null;
         ShowIconPanel(0, error);
      }

      /// <summary>
      /// After the icon panel is activated, its label is the only child, Controls[0]. For the
      /// default 254×150 view and a 16×16 label, Left = (254 − 8) / 2 = 123 and Top = (150 − 8) / 2
      /// = 71; the bottom-right anchor keeps those distances when the view is resized.
      /// </summary>
      private void ShowIconPanel(int imageIndex, string toolTip)
      {
         ActivePanel = _iconPanel;

         ToolLabel toolLabel = Controls[0] as ToolLabel;
         toolLabel.Left = (Width - (toolLabel.Width / 2)) / 2;
         toolLabel.Top = (Height - (toolLabel.Height / 2)) / 2;
         toolLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
         toolLabel.ImageList = ComponentImageList.Singleton;
         toolLabel.ImageIndex = imageIndex;
         _toolTip.SetToolTip(toolLabel, toolTip);
      }

      /// <summary>
      /// True for any streaming context whose State is not exactly File, such as Clipboard or a
      /// combination of flags.
      /// </summary>
      private bool IsClipboardSerialization(System.Runtime.Serialization.StreamingContext context)
      {
         return context.State != System.Runtime.Serialization.StreamingContextStates.File;
      }

      /// <summary>
      /// A value with no value shows icon 0. Otherwise the value text selects the panel: a value
      /// reading "Open" picks PanelMapping["Open"] if that key exists, or the "Else" entry if it
      /// does not. A read-restricted parameter leaves the shown panel unchanged.
      /// </summary>
      private void ValueUpdated(IUpdateValue parameter)
      {
         if (_parameter == null)
            return;

         if (!_parameter.IsValued)
         {
            ShowIconPanel(0, "Value Unavailable");
            return;
         }

         if (!_parameter.IsReadRestricted)
         {
            string enumValue = _parameter.ValueAsString(null, System.Globalization.CultureInfo.CurrentCulture);
            if (_panelMapping.ContainsKey(enumValue))
               ActivePanel = _panelMapping[enumValue];
            else
               ActivePanel = _panelMapping[ElseString];
         }
      }

      /// <summary>
      /// Clearing _contentLoaded forces the same panel to rebuild, because the designer host and
      /// other services only become reachable through the new parent. Losing the parent does
      /// nothing.
      /// </summary>
      protected override void OnParentChanged(EventArgs e)
      {
         base.OnParentChanged(e);

         if (Parent != null)
         {
            _contentLoaded = false;
            ActivePanel = _activePanel;
         }
      }

      /// <summary>
      /// True only while a designer host can be reached through the parent.
      /// </summary>
      private bool IsInDesignMode
      {
         get { return GetService(typeof(IDesignerHost)) != null; }
      }

      /// <summary>
      /// Provider in use before Register and after Unregister.
      /// </summary>
      private IParameterPollingGroup GetNullParameterPollingGroup()
      {
         return NullParameterPollingGroup.Singleton;
      }

      /// <summary>
      /// Selects the next sibling of the primary selection and wraps around at the end: with three
      /// siblings, index 2 moves to 0 and index 0 moves to 1.
      /// </summary>
      public void SelectNextControl(ISelectionService selectionService)
      {
         Control control = selectionService.PrimarySelection as Control;
         int selectedContainedIndex = control.Parent.Controls.IndexOf(control);
         selectedContainedIndex = selectedContainedIndex == control.Parent.Controls.Count - 1 ? 0 : selectedContainedIndex + 1;

         List<Control> controlList = new List<Control>();
         controlList.Add(control.Parent.Controls[selectedContainedIndex]);
         selectionService.SetSelectedComponents(controlList);
      }

      public void BringToFront(Control selection)
      {
         selection.BringToFront();
      }

      public void SendToBack(Control selection)
      {
         selection.SendToBack();
      }

      /// <summary>
      /// Clears and disposes the shown controls and the label descriptor before releasing the
      /// container that owns the tooltip.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         Clear();
         _toolLabelDescriptor.Dispose();
         if (disposing && components != null)
            components.Dispose();
         base.Dispose(disposing);
      }

      /// <summary>
      /// The tooltip is created in the components container, so disposing that container also
      /// disposes the tooltip.
      /// </summary>
      private void InitializeComponent()
      {
         components = new System.ComponentModel.Container();
         _toolTip = new ToolTip(components);
         this.SuspendLayout();
         _toolTip.ShowAlways = true;
         this.AutoScaleMode = AutoScaleMode.Inherit;
         this.Name = "SwitchablePanelView";
         this.Size = new Size(254, 150);
         this.ResumeLayout(false);
      }
   }
}
