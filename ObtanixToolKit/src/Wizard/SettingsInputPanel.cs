using System;
using System.Collections;
using System.Windows.Forms;
using Obtanix.Settings;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Provides an interface for which to input setting fields.
    /// Should allow input in a text box or a pick list (depending on the type of the setting.)
    /// </summary>
    public partial class SettingsInputPanel : UserControl, IServiceProvider, IWriteConstraintChangeService, IWin32WindowService
    {
        #region Constructor

        public SettingsInputPanel()
        {
            InitializeComponent();
            // Parameters are shown by their full names in this wizard panel.
            _settingsEditorPanel.DisplayFullParameterName = true;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Provides the message at the top of the panel.  Should tell the user what to do.
        /// </summary>
        public string Message
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Configures the settings editor panel (child control) to edit the given setting file with the given descriptors.
        /// </summary>
        public void EditSettings(SettingsFile settingsFile, ArrayList descriptors)
        {
            _settingsEditorPanel.Settings = settingsFile;
            // Rows are cleared first so that a repeated call replaces the earlier descriptors
            // instead of appending to them.
            _settingsEditorPanel.Clear();
            _settingsEditorPanel.AddRows(descriptors);
        }

        #endregion

        #region Implementation of IServiceProvider

        /// <summary>
        /// The panel supplies itself for both services it implements. Any other service type yields
        /// null.
        /// </summary>
        public object GetService(System.Type serviceType)
        {
            if (serviceType == typeof (IWriteConstraintChangeService))
                return this;
            else if (serviceType == typeof(IWin32WindowService))
                return this;
            else
                return null;
        }

        #endregion

        #region Implementation of IWriteConstraintChangeService

        /// <summary>
        /// The text appears in the status strip at the bottom of the panel.
        /// </summary>
        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            _writeConstraintStatusLabel.Text = displayableWriteConstraint;
        }

        #endregion

        #region Implementation of IWin32WindowService

        public IWin32Window GetParentWindow()
        {
            // This is null until the panel has been placed on a form.
            return ParentForm;
        }

        #endregion Implementation of IWin32WindowService
    }
}
