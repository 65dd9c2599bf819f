/*
 * Designer for the buffered editing panel. Initialize rebuilds the panel's child list: it drops
 * hidden controls, registers editable ones in the container and adds them through the panel's
 * AddControl, and adds non-editable ones to Controls only. It also hooks BehaviorService drag
 * events so that the shared DragDropComponentsService holds the components being dragged.
 * OnDragDrop reads that list. When any dragged item is an IParameterGroupRow, it creates a
 * ParameterGroup at the drop point and copies or moves the items into it. The _dragging flag is
 * set by drag enter and cleared by leave, drop and AddControl, and CanParent accepts rows only
 * while it is set.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Collections;
using System.Drawing;
using System.Windows.Forms.Design.Behavior;

namespace Obtanix.ToolKit.Tool.BufferedEditingPanel
{
    class BufferedEditingPanelDesigner : ShareableParentControlDesigner
    {
        /// <summary>
        /// Drag KeyState bit for the Ctrl key. Both constants are compared with ==, so a KeyState
        /// that has any other bit set matches neither the copy case nor the move case, and that
        /// item is skipped.
        /// </summary>
        private const int CtrlKeyState = 8;
        private const int NoKeyState = 0;
        private DesignerActionListCollection _actionLists;

        private DragDropComponentsService _dragDropComponentsService;
        /// <summary>
        /// True from OnDragEnter until the drop, the leave or AddControl. CanParent reads it.
        /// </summary>
        private bool _dragging;

        public BufferedEditingPanelDesigner()
            : base()
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            var bufferedEditingPanel = Control as BufferedEditingPanel;
            bufferedEditingPanel.Initializing = true;

            // get pristine list of controls from host
            var controls = new Control[bufferedEditingPanel.Controls.Count];
            // The controls are copied to an array first because Clear and the re-adding below
            // change the collection that would otherwise be enumerated.
            bufferedEditingPanel.Controls.CopyTo(controls, 0);

            // clear out all controls
            bufferedEditingPanel.Controls.Clear();

            // iterate controls from host and add them to the panel
            foreach (var control in controls)
            {
                // don't add hidden controls
                if (!bufferedEditingPanel.HiddenControls.Contains(control))
                {
                    if (!bufferedEditingPanel.NonEditableControls.Contains(control))
                    {
                        // An editable control is registered in the panel's container before the
                        // panel's own AddControl places it.
                        bufferedEditingPanel.Container.Add(control);

                        // add the control to the panel
                        bufferedEditingPanel.AddControl(control);
                    }
                    else
                    {
                        // Add to Control.Controls, but not Container
                        bufferedEditingPanel.Controls.Add(control);
                    }
                }
            }

            bufferedEditingPanel.Initializing = false;

            var behaviorService = (BehaviorService)GetService(typeof(BehaviorService));
            if (behaviorService != null)
            {
                behaviorService.BeginDrag += BehaviorServiceBeginDrag;
                behaviorService.EndDrag += BehaviorServiceEndDrag;
                // This service is fetched only when a BehaviorService exists, yet the drag
                // handlers and OnDragDrop dereference it without a check.
                _dragDropComponentsService = (DragDropComponentsService)GetService(typeof(DragDropComponentsService));
            }
        }

        private void BehaviorServiceEndDrag(object sender, BehaviorDragDropEventArgs e)
        {
            // The shared list is cleared when the behavior service reports the end of a drag.
            _dragDropComponentsService.DragComponents = null;
        }

        public void BehaviorServiceBeginDrag(object sender, BehaviorDragDropEventArgs e)
        {
            _dragDropComponentsService.DragComponents = e.DragComponents;
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // Keep only these properties, in this order, in the property grid
            string[] preferredOrder = 
            {
                "Location",
                "Size",
                "Height",
                "Width",
                "Top",
                "Left",
                "Name"
                , "Title"
            };

            PropertyDescriptor[] propArray = new PropertyDescriptor[preferredOrder.Length];
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                // The descriptors are read out before Clear, which would otherwise discard them. A
                // name that the dictionary lacks yields a null entry.
                propArray[i] = (PropertyDescriptor)properties[preferredOrder[i]];
            }

            properties.Clear();

            for (int i = 0; i < preferredOrder.Length; i++)
            {
                properties[preferredOrder[i]] = propArray[i];
            }

            // The base implementation sees only the trimmed set. For example, Dock is gone and
            // Title comes eighth.
            base.PostFilterProperties(properties);
        }

        protected override IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
        {
            // A toolkit toolbox item is told which designer it is being created in before the base
            // implementation creates its components.
            if (tool is ToolKitToolboxItem)
            {
                ((ToolKitToolboxItem)tool).ControlDesigner = this;
            }
            return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
        }

        protected override void OnMouseDragBegin(int x, int y)
        {
            BufferedEditingPanel bufferedEditingPanel = this.Control as BufferedEditingPanel;
            // While the panel is in an invalid state, base is never called, so no drag or tool
            // creation starts.
            if(bufferedEditingPanel != null && bufferedEditingPanel.IsInvalidState == true)
            {
                return; // Throw away the drag because we are disabled
            }

            IToolboxService toolSvc = (IToolboxService)GetService(typeof(IToolboxService));
            ToolboxItem tool = null;
            if (toolSvc != null)
            {
                tool = toolSvc.GetSelectedToolboxItem();
            }

            // The `is` test already rejects null. This gives tools created by dragging the same
            // designer hand-off that CreateToolCore gives.
            if (tool != null && tool is ToolKitToolboxItem)
            {
                ((ToolKitToolboxItem)tool).ControlDesigner = this;
            }
            base.OnMouseDragBegin(x, y);
        }

        protected override void OnDragDrop(DragEventArgs de)
        {
            _dragging = false;

            // The first IParameterGroupRow found sends the whole drop to AddRows, once, and skips
            // the base drop handling.
            if(_dragDropComponentsService.DragComponents != null)
            {
                foreach (Component component in _dragDropComponentsService.DragComponents)
                {
                    if (component is IParameterGroupRow)
                    {
                        AddRows(de);
                        return;
                    }
                }
            }

            base.OnDragDrop(de);
        }

        private void AddRows(DragEventArgs de)
        {
            var host = (IDesignerHost)GetService(typeof(IDesignerHost));
            // Drop coordinates arrive in screen space and are converted to the panel's client
            // space, so the group lands under the cursor.
            var mousePoint = Control.PointToClient(new Point(de.X, de.Y));
            var parameterGroup = new ParameterGroupDescriptor().CreateControl(true, null) as ParameterGroup;
            host.Container.Add(parameterGroup);
            parameterGroup.Location = mousePoint; 
            // AddControl also selects the new group and ends the drag state.
            AddControl(parameterGroup);

            // Add selected control(s)
            foreach (Control control in _dragDropComponentsService.DragComponents)
            {
                // if Ctrl pressed during drop = copy
                if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move) &&
                    de.KeyState == CtrlKeyState)
                {
                    var componentSerializationService = (ComponentSerializationService)GetService(typeof(ComponentSerializationService));
                    var serializationStore = componentSerializationService.CreateStore();
                    // Serializing into a store and then deserializing from it yields new component
                    // instances, so the original stays where it was.
                    componentSerializationService.Serialize(serializationStore, control);

                    // Close the storage
                    serializationStore.Close();
                    // Deserialize with the same service
                    var controls = componentSerializationService.Deserialize(serializationStore);
                    foreach (Control serializedControl in controls)
                    {
                        // Each copy is registered in the panel's container before being placed in
                        // the group.
                        Control.Container.Add(serializedControl);
                        parameterGroup.AddControl(serializedControl);
                    }
                }
                // if no modifier pressed = move
                else if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move) &&
                         de.KeyState == NoKeyState)
                {
                    (control.Container).Remove(control);
                    (control.Parent.Controls).Remove(control);
                    parameterGroup.Container.Add(control);
                    parameterGroup.AddControl(control);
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

        private void AddControl(Control control)
        {
            // Adding a control ends any drag in progress, so CanParent turns rows away again.
            _dragging = false;

            // add control to design container
            Control.Container.Add(control);

            // add control to the panel
            Control.Controls.Add(control);

            // select the newly added control in design view
            var selectionService = (ISelectionService)GetService(typeof(ISelectionService));
            // The new control becomes the only selection in the design view.
            selectionService.SetSelectedComponents(new IComponent[] { control });
        }

        public override bool CanParent(Control control)
        {
            // Throw away the drag because we are disabled
            BufferedEditingPanel bufferedEditingPanel = this.Control as BufferedEditingPanel;
            if(bufferedEditingPanel != null && bufferedEditingPanel.IsInvalidState == true)
            {
                return false; 
            }

            // A parameter group row is accepted only during a drag onto this panel. Outside a
            // drag, any attempt to parent it here is refused.
            if(control is IParameterGroupRow && _dragging == false)
            {
                return false;
            }

            return base.CanParent(control);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The action list collection is built once, on first access, and reused after
                // that.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new BufferedEditingPanelActionList(Component));
                }
                return _actionLists;
            }
        }
    }
}
