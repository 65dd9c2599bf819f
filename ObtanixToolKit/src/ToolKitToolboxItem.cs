/*
 * Describes a toolbox entry that, when dropped on a designer surface, creates controls from one or
 * more control descriptors. CreateComponentsCore adds each control to the host's container. It
 * also gathers row-type controls into a single ParameterGroup, but only when a ControlDesigner has
 * been set before the drop. That designer is cleared after every creation, so it must be set again
 * before the next one. The copy constructor deep-copies the control descriptors and shares the
 * provider, cursor and service provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class ToolKitToolboxItem : ToolboxItem
    {
        private ParentControlDesigner _controlDesigner;
        private IControlDescriptor[] _controlDescriptors;
        private readonly Dictionary<ToolParameterName, IParameterDescriptor> _parameterDescriptors;
        private readonly IServiceProvider _serviceProvider;
        private IDescriptorProvider _descriptorProvider;

        public ToolKitToolboxItem(IControlDescriptor controlDescriptor, System.Windows.Forms.Cursor cursor, IServiceProvider serviceProvider)
        {
            // The single-descriptor form stores the cursor but leaves parameter descriptors and
            // the descriptor provider null.
            _controlDescriptors = new []{controlDescriptor};
            _cursor = cursor;
            _serviceProvider = serviceProvider;
            SetTypeName();
        }

        public ToolKitToolboxItem(IControlDescriptor[] controlDescriptors, Dictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            _controlDescriptors = controlDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            SetTypeName();
        }

        public ToolKitToolboxItem(ToolKitToolboxItem other)
        {
            _controlDescriptors = new IControlDescriptor[other._controlDescriptors.Length];
            for (int index=0; index<_controlDescriptors.Length; index++)
            {
                // Each control descriptor is deep-copied so the copy's descriptors are separate
                // objects from the original's.
                _controlDescriptors[index] = other._controlDescriptors[index].DeepCopy();
            }
            if (other._parameterDescriptors != null)
            {
                // A new dictionary with the same keys and descriptor references, so adding or
                // removing entries does not affect the original.
                _parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>(other._parameterDescriptors);
            }
            _descriptorProvider = other._descriptorProvider;
            _cursor = other._cursor;
            _serviceProvider = other._serviceProvider;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// TypeName is set only for exactly one descriptor; with several, it keeps whatever value
        /// it already had.
        /// </summary>
        private void SetTypeName()
        {
            if (_controlDescriptors.Length == 1)
            {
                TypeName = _controlDescriptors[0].GetType().ToString();
            }
        }

        /// <summary>
        /// The designer of the panel that this toolbox item dropped into.
        /// </summary>
        public ParentControlDesigner ControlDesigner
        {
            get {return _controlDesigner;}
            set { _controlDesigner = value; }
        }

        private System.Windows.Forms.Cursor _cursor;
        public System.Windows.Forms.Cursor Cursor { get { return _cursor; } }

        public Dictionary<ToolParameterName, IParameterDescriptor> ParameterDescriptors { get { return _parameterDescriptors; } }

        public IDescriptorProvider DescriptorProvider { get { return _descriptorProvider; } }

        public bool ContainsOnlyRows
        {
            // Returns true for an empty descriptor array, since no descriptor fails the row test.
            get
            {
                foreach (IControlDescriptor controlDescriptor in _controlDescriptors)
                {
                    if (!IsRowDescriptor(controlDescriptor))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// For example, with descriptors [text row, non-row, LED row] and a designer set, the
        /// result is the group followed by the non-row control, and both row controls sit inside
        /// the group.
        /// </summary>
        protected override System.ComponentModel.IComponent[] CreateComponentsCore(IDesignerHost host)
        {
            ParameterGroup parameterGroupCurrent = null;

            List<System.ComponentModel.IComponent> components = new List<System.ComponentModel.IComponent>();
            foreach (IControlDescriptor controlDescriptor in _controlDescriptors)
            {
                bool isRowDescriptor = IsRowDescriptor(controlDescriptor);
                // The group is created lazily on the first row and then reused for every later
                // row, even when non-row descriptors come in between.
                if (isRowDescriptor && parameterGroupCurrent == null)
                {
                    parameterGroupCurrent = CreateGroup(host);
                    if (parameterGroupCurrent != null)
                    {
                        components.Add(parameterGroupCurrent);
                    }
                }
                System.Windows.Forms.Control control = controlDescriptor.CreateControl(true, _serviceProvider);
                // Every control goes into the host container, whether it ends up inside the group
                // or among the returned components.
                host.Container.Add(control);
                // When no group could be made, row controls are returned as separate top-level
                // components.
                if (isRowDescriptor && parameterGroupCurrent != null)
                {
                    parameterGroupCurrent.AddControl(control);
                }
                else
                {
                    components.Add(control);
                }
            }
            // Clearing the designer means a later call will not group rows unless ControlDesigner
            // is set again.
            _controlDesigner = null;
            return components.ToArray();
        }

        private bool IsRowDescriptor(IControlDescriptor controlDescriptor)
        {
            return controlDescriptor is TextRowDescriptor 
                || controlDescriptor is CheckBoxRowDescriptor 
                || controlDescriptor is EnumerationRowDescriptor 
                || controlDescriptor is LedRowDescriptor
                || controlDescriptor is StringRowDescriptor
                || controlDescriptor is DateTimeRowDescriptor;
        }

        /// <summary>
        /// Creates each control and adds it to the host, without grouping rows and without clearing
        /// ControlDesigner.
        /// </summary>
        public System.Windows.Forms.Control[] CreateControls(IDesignerHost host)
        {
            List<System.Windows.Forms.Control> controls = new List<System.Windows.Forms.Control>();
            foreach (IControlDescriptor controlDescriptor in _controlDescriptors)
            {
                System.Windows.Forms.Control control = controlDescriptor.CreateControl(true, _serviceProvider);
                host.Container.Add(control);
                controls.Add(control);
            }
            return controls.ToArray();
        }

        private ParameterGroup CreateGroup(IDesignerHost host)
        {
            // Returns null when there is no host or no designer, and the callers then leave rows
            // ungrouped.
            if (host != null && _controlDesigner != null && _controlDesigner != null)
            {
                ParameterGroupDescriptor paramGroupDescriptor = new ParameterGroupDescriptor();
                ParameterGroup parameterGroup = paramGroupDescriptor.CreateControl(true, _serviceProvider) as ParameterGroup;
                host.Container.Add(parameterGroup);
                return parameterGroup;
            }
            return null;
        }
    }
}
