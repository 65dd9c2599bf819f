/*
 * Settings row for a one-dimensional array parameter whose Edit button opens a
 * SettingsLookupTableEditor as a modal dialog. The row passes the editor its number format and the
 * parameter document the base row received.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;
using System.Windows.Forms;
using System;

namespace Obtanix.ToolKit.Settings
{
    public class Array1DRow : CompositeTypeRow, IFormatable
    {        
        private NumberFormat _numberFomat;

        public Array1DRow(ToolParameterName toolParameterName, ParameterDescriptor descriptor)
            : base(toolParameterName, descriptor)
        {
            // The format starts from the application-wide decimal precision and can be replaced
            // through NumberFormat before the editor is launched.
            _numberFomat = ApplicationProperties.Singleton.DecimalPrecision;
        }

        public NumberFormat NumberFormat
        {
            get
            {
                return _numberFomat;
            }
            set
            {
                _numberFomat = value;
            }
        }

        protected override void OnLaunchButtonClick(object sender, EventArgs e)
        {         
            SettingsLookupTableEditor lookupTableEditor = new SettingsLookupTableEditor((ParameterDescriptor)_descriptor, _numberFomat);
            lookupTableEditor.ParametersAvailable(_paramDocument, NullParameterPollingGroup.Singleton);

            IWin32Window parent = ((IWin32WindowService)GetService(typeof(IWin32WindowService))).GetParentWindow();
            lookupTableEditor.ShowDialog(parent);
            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            lookupTableEditor.Dispose();
        }
    }
}
