/*
 * Settings row for a lookup-table parameter that carries a number format and, when its launch
 * button is clicked, opens a modal lookup-table editor built from the row's descriptor, format and
 * parameter document.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public class LookupTableRow : CompositeTypeRow, IFormatable
    {
        #region Constructors

        public LookupTableRow(ToolParameterName toolParameterName, LookupTableDescriptor descriptor)
            : base(toolParameterName, descriptor)
        {            
            // Defaults to the application-wide decimal precision; the NumberFormat setter can
            // replace it before the editor is opened.
            _numberFomat = ApplicationProperties.Singleton.DecimalPrecision;
        }

        #endregion Constructors

        #region IFormatable Implementation

        private NumberFormat _numberFomat;

        public NumberFormat NumberFormat 
        {
            get { return _numberFomat; }
            set { _numberFomat = value; }
        }

        #endregion IFormatable Implementation

        protected override void OnLaunchButtonClick(object sender, EventArgs e)
        {
            SettingsLookupTableEditor lookupTableEditor = new SettingsLookupTableEditor((LookupTableDescriptor)_descriptor, _numberFomat);
            lookupTableEditor.ParametersAvailable(_paramDocument, NullParameterPollingGroup.Singleton);

            System.Windows.Forms.IWin32Window win32Window = ((IWin32WindowService)this.GetService(typeof(IWin32WindowService))).GetParentWindow();
            lookupTableEditor.ShowDialog(win32Window);
            // ShowDialog does not dispose the form when it closes, so it is disposed here.
            lookupTableEditor.Dispose();
        }
    }
}
