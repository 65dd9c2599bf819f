/*
 * Describes a structure parameter as an ordered set of child control descriptors. CreateControl
 * builds a buffered editing panel holding one parameter group. It gets the IDesignerHost from the
 * service provider and creates the panel and group through their own descriptors. It then creates
 * each child control in array order, registers it with the designer container and adds it to the
 * group. Finally it sizes the panel to the group and titles it from the parameter name. DeepCopy()
 * copies each child descriptor recursively, so the copy and the original share no child
 * descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BufferedEditingPanel;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.Structure
{
    /// <include file="StructureControlDescriptor.docs.xml" path='docs/members[@name="class"]/StructureControlDescriptor/*'/>
    public class StructureControlDescriptor : IControlDescriptor, IDisposable
    {
        private readonly ToolParameterName _name;
        private readonly IControlDescriptor[] _controlDescriptors;

        public StructureControlDescriptor(ToolParameterName name, IControlDescriptor[] controlDescriptors)
        {
            _name = name;
            // The array is kept by reference, so later changes to the caller's array show up here.
            _controlDescriptors = controlDescriptors;
        }

        public void Dispose()
        {
        }

        #region IControlDescriptor Members

        public System.Drawing.Point Location
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            // The service provider must supply an IDesignerHost, because its Container receives
            // the group and every child control.
            var iDesignerHost = (IDesignerHost)serviceProvider.GetService(typeof(IDesignerHost));

            // Panel, group and children are all created with the design-mode flag true, whatever
            // isInDesignMode holds.
            var bufferedEditPanel = (BufferedEditingPanel.BufferedEditingPanel)new BufferedEditingPanelDescriptor().CreateControl(true, serviceProvider);

            var paramGroup = (ParameterGroup)new ParameterGroupDescriptor().CreateControl(true, serviceProvider);
            iDesignerHost.Container.Add(paramGroup);
            // The group's own title is left empty; the visible heading is the panel title set at
            // the end.
            paramGroup.Title = new LocalizedString(string.Empty);

            foreach (var controlDescriptor in _controlDescriptors)
            {
                // Each child control must implement IParameterGroupRow or the casts throw; its
                // Identifier is rebuilt from its default text.
                var control = controlDescriptor.CreateControl(true, serviceProvider);
                ((IParameterGroupRow)control).Identifier = new LocalizedString(((IParameterGroupRow)control).Identifier.DefaultText);

                // Registered with the designer container before joining the group.
                iDesignerHost.Container.Add(control);

                paramGroup.AddControl(control);
            }
            // Runs after every row is added, so the panel's size covers all rows.
            bufferedEditPanel.AddControlAndAutoSizeTo(paramGroup);

            bufferedEditPanel.Title = ApplicationProperties.Singleton.DefaultParameterIdentifier(_name);
            return bufferedEditPanel;
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            throw new NotImplementedException();
        }

        public IControlDescriptor DeepCopy()
        {
            var currentSubDescriptors = new List<IControlDescriptor>();
            foreach (var descriptor in _controlDescriptors)
            {
                // Each child is copied through its own DeepCopy, so nested structures are copied
                // at every level.
                currentSubDescriptors.Add(descriptor.DeepCopy());
            }
            return new StructureControlDescriptor(_name, currentSubDescriptors.ToArray());
        }
        #endregion
    }
}
