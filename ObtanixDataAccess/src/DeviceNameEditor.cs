/*
 * Shows a drop-down list of distinct device application names and returns the one the user picks.
 * EditValue fills the list and waits in DropDownControl, while the selection handler stores the
 * pick in _value and closes the drop-down, so EditValue then returns it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.DataAccess
{
    public class DeviceNameEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        /// <summary>
        /// Starts as the incoming value, so closing the drop-down without a new selection returns
        /// it unchanged.
        /// </summary>
        private object _value;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider,
                                         object value)
        {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            var service = (IDeviceApplicationsProvider)provider.GetService(typeof(IDeviceApplicationsProvider));
            _value = value;

            if (_editorService != null)
            {
                var selectBox = new ListBox();
                foreach (DesignedDeviceApplication deviceApplication in service.DeviceApplications)
                {
                    // Duplicate names are skipped so each name appears once.
                    if (!selectBox.Items.Contains(deviceApplication.Name))
                    {
                        selectBox.Items.Add(deviceApplication.Name);
                        if ((null != value) && value.Equals(deviceApplication.Name))
                        {
                            selectBox.SelectedItem = deviceApplication.Name;
                        }
                    }
                }
                // Subscribed only after preselecting, so marking the current value does not close
                // the drop-down at once.
                selectBox.SelectedValueChanged += SelectedValueChanged;
                _editorService.DropDownControl(selectBox);
            }

            return _value;
        }

        private void SelectedValueChanged(object sender, System.EventArgs e)
        {
            _value = ((ListBox)sender).SelectedItem;
            _editorService.CloseDropDown();
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
    }
}
