/*
 * Provides design-time behaviour for a switchable panel view. A parent-control designer limits the
 * properties shown, attaches toolbox items to itself and handles dropping parameter group rows,
 * while a smart-tag action list edits the view's panels. While a drag is in progress, BeginDrag
 * stores the dragged components in a shared DragDropComponentsService and EndDrag clears them.
 * OnDragDrop reads that store to decide whether to wrap dropped rows in a new parameter group. A
 * _dragging flag, set on drag enter and cleared on leave, drop or add, lets CanParent accept rows
 * only during a drag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design.Behavior;
using Obtanix.ToolKit.Tool.Sharing;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    internal class SwitchablePanelViewDesigner : ShareableParentControlDesigner
    {
        #region Constants

        /// <summary>
        /// Compared for exact equality with DragEventArgs.KeyState, where 8 is the Ctrl bit and 0
        /// means no key or button is held.
        /// </summary>
        private const int CtrlKeyState = 8;
        private const int NoKeyState = 0;

        #endregion

        #region Fields

        /// <summary>
        /// Built on the first read of ActionLists and reused after that.
        /// </summary>
        private DesignerActionListCollection _actionLists;
        /// <summary>
        /// Holds the components of the drag in progress, and null once EndDrag runs; it is fetched
        /// only when a BehaviorService is available.
        /// </summary>
        private DragDropComponentsService _dragDropComponentsService;
        /// <summary>
        /// True from drag enter until leave, drop or AddControl; CanParent reads it to admit rows.
        /// </summary>
        private bool _dragging;

        #endregion

        #region Constructors

        public SwitchablePanelViewDesigner()
        {
        }

        #endregion

        public override void Initialize(IComponent component)
        {
            // Runs first so the component is attached before any services are looked up through
            // this designer.
            base.Initialize(component);

            // Subscribe to the BehaviorService drag/drop events, to help us know when a drag start/ends
            BehaviorService behaviorService = (BehaviorService)GetService(typeof(BehaviorService));
            if (behaviorService != null)
            {
                behaviorService.BeginDrag +=new System.Windows.Forms.Design.Behavior.BehaviorDragDropEventHandler(BehaviorService_BeginDrag);
                behaviorService.EndDrag +=new System.Windows.Forms.Design.Behavior.BehaviorDragDropEventHandler(BehaviorService_EndDrag);

                _dragDropComponentsService = (DragDropComponentsService)GetService(typeof(DragDropComponentsService));
            }
        }

        private void BehaviorService_EndDrag(object sender, System.Windows.Forms.Design.Behavior.BehaviorDragDropEventArgs e)
        {
            _dragDropComponentsService.DragComponents = null;
        }

        public void BehaviorService_BeginDrag(object sender, System.Windows.Forms.Design.Behavior.BehaviorDragDropEventArgs e)
        {
            _dragDropComponentsService.DragComponents = e.DragComponents;
        }

        /// <summary>
        /// Rebuilds the dictionary so that only the listed properties remain for the view. The
        /// descriptors are collected before Clear, which would otherwise discard them.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] propertyNames = new string[] { "Location", "Size", "Height", "Width", "Top", "Left", "ActivePanel", "DefaultPanel",
                "ParameterName", "DeviceName", "UpdateContinuously", "PanelMapping", "Panels" };

            PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[propertyNames.Length];
            for (int i = 0; i < propertyNames.Length; i++)
            {
                propertyDescriptors[i] = (PropertyDescriptor)properties[propertyNames[i]];
            }

            properties.Clear();

            for (int i = 0; i < propertyNames.Length; i++)
            {
                properties[propertyNames[i]] = propertyDescriptors[i];
            }

            base.PostFilterProperties(properties);
        }

        protected override IComponent[] CreateToolCore(System.Drawing.Design.ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
        {
            // Points the toolbox item at this designer before base creates the component, so the
            // item can reach the parent designer.
            if (tool is ToolKitToolboxItem)
            {
                ((ToolKitToolboxItem)tool).ControlDesigner = this;
            }

            return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
        }

        /// <summary>
        /// Does the same for a tool dragged out from the toolbox: the selected item is linked to
        /// this designer before the base drag begins.
        /// </summary>
        protected override void OnMouseDragBegin(int x, int y)
        {
            System.Drawing.Design.IToolboxService toolboxService = (System.Drawing.Design.IToolboxService)GetService(typeof(System.Drawing.Design.IToolboxService));

            System.Drawing.Design.ToolboxItem selectedItem = null;
            // if we get a IToolboxService, get the selected item from the service
            if (toolboxService != null)
            {
                selectedItem = toolboxService.GetSelectedToolboxItem();
            }

            if (selectedItem != null)
            {
                if (selectedItem is ToolKitToolboxItem)
                {
                    ((ToolKitToolboxItem)selectedItem).ControlDesigner = this;
                }
            }

            base.OnMouseDragBegin(x, y);
        }

        /// <summary>
        /// If any dragged component is a parameter group row, AddRows handles the whole drop and
        /// base is skipped; otherwise the default drop runs.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs de)
        {
            _dragging = false;
            if (_dragDropComponentsService.DragComponents == null)
            {
                base.OnDragDrop(de);
            }
            else
            {
                foreach (System.ComponentModel.Component component in _dragDropComponentsService.DragComponents)
                {
                    if (component is IParameterGroupRow)
                    {
                        AddRows(de);
                        return;
                    }
                }

                base.OnDragDrop(de);
            }
        }

        private void AddRows(DragEventArgs de)
        {
            IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));

            // DragEventArgs X and Y are screen coordinates, so they are converted before being
            // used as the group's location.
            Point p = this.Control.PointToClient(new Point(de.X, de.Y));
            ParameterGroup newParamGroup = new ParameterGroupDescriptor().CreateControl(true, null) as ParameterGroup;
            // Added to the host container so the new group is sited in the design surface before
            // it is positioned and parented.
            host.Container.Add(newParamGroup);
            newParamGroup.Location = p;

            AddControl(newParamGroup);

            foreach (System.Windows.Forms.Control control in _dragDropComponentsService.DragComponents)
            {
                switch (de.AllowedEffect)
                {
                    // Rows change only when the drag allows both Move and Copy; any other effect
                    // set, or a key state other than the two cases, leaves the control where it
                    // was.
                    case DragDropEffects.Move | DragDropEffects.Copy:
                    {
                        switch (de.KeyState)
                        {
                            case CtrlKeyState: // ctrl key
                            {
                                // Ctrl copies: a serialize-then-deserialize round trip produces
                                // new instances, which are sited in this control's container and
                                // placed in the new group while the original stays put.
                                ComponentSerializationService componentSerializationService = (ComponentSerializationService)this.GetService(typeof(ComponentSerializationService));
                                SerializationStore serializationStore = componentSerializationService.CreateStore();
                                componentSerializationService.Serialize(serializationStore, control);
                                serializationStore.Close();
                                ICollection collection = componentSerializationService.Deserialize(serializationStore);
                                foreach (System.Windows.Forms.Control pastedControl in collection)
                                {
                                    this.Control.Container.Add(pastedControl);
                                    newParamGroup.AddControl(pastedControl);
                                }

                                break;
                            }
                            case NoKeyState: // no key
                            {
                                // move to another panel
                                control.Container.Remove(control);
                                control.Parent.Controls.Remove(control);
                                newParamGroup.Container.Add(control);
                                newParamGroup.AddControl(control);

                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        protected override void OnDragEnter(DragEventArgs de)
        {
            _dragging = true;
            base.OnDragEnter(de);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            _dragging = false;
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Sites the control, parents it to this view and makes it the only selected component;
        /// clearing _dragging here makes CanParent refuse rows again.
        /// </summary>
        private void AddControl(System.Windows.Forms.Control control)
        {
            _dragging = false;
            this.Control.Container.Add(control);
            this.Control.Controls.Add(control);

            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
            selectionService.SetSelectedComponents(new IComponent[] { control });
        }

        /// <summary>
        /// Rows are refused as direct children unless a drag is in progress, so pasting or creating
        /// a row outside a drag falls back to being rejected.
        /// </summary>
        public override bool CanParent(System.Windows.Forms.Control control)
        {
            if (control is IParameterGroupRow && !_dragging)
            {
                return false;
            }
                
            return base.CanParent(control);
        }

        /// <summary>
        /// The smart-tag panel is built from this one action list bound to the designed component.
        /// </summary>
        public override System.ComponentModel.Design.DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new SwitchablePanelActionList(Component));
                }
                return _actionLists;
            }
        }
    }

    /// <summary>
    /// Smart-tag action list that acts directly on the designed view; its properties forward to the
    /// view, and its methods open modal editors.
    /// </summary>
    internal class SwitchablePanelActionList : DesignerActionList, ISwitchablePanelService
    {
        #region Fields

        private SwitchablePanelView _switchablePanelView;

        #endregion

        #region Constructors

        public SwitchablePanelActionList(IComponent component)
            : base(component)
        {
            _switchablePanelView = component as SwitchablePanelView;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets the active panel.
        /// </summary>
        [Editor(typeof(SwitchablePanelEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public SwitchablePanel ActivePanel
        {
            get { return _switchablePanelView.ActivePanel; }
            set { _switchablePanelView.ActivePanel = value; }
        }

        [Editor(typeof(SwitchablePanelEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public SwitchablePanel DefaultPanel
        {
            get { return _switchablePanelView.DefaultPanel; }
            set { _switchablePanelView.DefaultPanel = value; }
        }

        /// <summary>
        /// The string names must match this class's public property and method names, because the
        /// items are bound by name; the panel shows them in the order they are added here.
        /// </summary>
        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection actionItems = new DesignerActionItemCollection();
            actionItems.Add(new DesignerActionPropertyItem("ActivePanel", "Active Panel"));
            actionItems.Add(new DesignerActionMethodItem(this, "EditPanels", "Panels..."));
            actionItems.Add(new DesignerActionMethodItem(this, "EditPanelMapping", "Parameter Value - Panel Mapping..."));
            actionItems.Add(new DesignerActionPropertyItem("DefaultPanel", "Default Panel"));
            actionItems.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
            return actionItems;
        }

        #endregion

        #region ISwitchablePanelService Members

        [Editor(typeof(SwitchablePanelsEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public List<SwitchablePanel> Panels
        {
            get { return _switchablePanelView.Panels; }
        }

        /// <summary>
        /// The view's panels are replaced only when the editor closes with OK; any other result
        /// discards the editor's changes.
        /// </summary>
        public void EditPanels()
        {
            using (SwitchablePanelsEditorPanel editorPanel = new SwitchablePanelsEditorPanel(_switchablePanelView))
            {
                if (editorPanel.ShowDialog() == DialogResult.OK)
                {
                    _switchablePanelView.Panels = editorPanel.Panels;
                }
            }
        }
        /// <summary>
        /// Like EditPanels, the mapping is written back only on OK.
        /// </summary>
        public void EditPanelMapping()
        {
            using (SwitchablePanelMappingEditorPanel editorPanel = new SwitchablePanelMappingEditorPanel(_switchablePanelView))
            {
                if (editorPanel.ShowDialog() == DialogResult.OK)
                {
                    _switchablePanelView.PanelMapping = editorPanel.PanelMapping;
                }
            }
        }

        public void ShareControl()
        {
            // The sharing service comes from the designer's services through an as cast, so it is
            // null when no ISharingService is registered.
            using (SharingSelectionDialog dialog = new SharingSelectionDialog(_switchablePanelView, GetService(typeof(ISharingService)) as ISharingService))
            {
                dialog.ShowDialog();
            }
        }

        #endregion
    }
}
