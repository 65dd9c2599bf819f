/*
 * Shows a titled panel whose controls edit values that are held in buffers until Apply writes them
 * to the devices or Cancel discards them. Register creates a BufferedEditingViewModel from the
 * registry's network provider and hands that model's registry to every child control that is a
 * registry user. Controls added later through AddControl are handed the same registry, and removed
 * controls are unregistered from it. Apply disables the content, starts the write and shows a
 * progress bar. The model's ParameterWritten events advance the bar, and WriteFinished hides it,
 * shows any failure message and enables the content again. Apply and Cancel are enabled only while
 * there is a model, the devices are available and changes are buffered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.BufferedEditing;
using Obtanix.ToolKit.Licensing;

namespace Obtanix.ToolKit.Tool.BufferedEditingPanel
{
    /// <summary>
    /// A titled panel whose controls (groups of rows) edit buffered values: what is entered is kept
    /// (BufferedEditingViewModel) until Apply writes all of it to the devices, one device after
    /// the other, or Cancel takes the devices' values again. While writing, a bar shows how far it
    /// has got and the panel takes no edits.
    /// </summary>
    [Designer(typeof(BufferedEditingPanelDesigner))]
    public class BufferedEditingPanel : Panel, IServiceProvider, IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// Height of the title strip at the top; content placed by AddControlAndAutoSizeTo starts
        /// at y = 20.
        /// </summary>
        private const int TitleHeight = 20;
        /// <summary>
        /// Height of the bottom strip: 4 px above the 23 px buttons and 4 px below them (4 + 23 + 4
        /// = 31).
        /// </summary>
        private const int ButtonsHeight = 31;

        private readonly Label _titleLabel = new Label();
        private readonly Button _applyButton = new Button();
        private readonly Button _cancelButton = new Button();
        private readonly ProgressBar _progressBar = new ProgressBar();
        private readonly Label _statusLabel = new Label();
        /// <summary>
        /// Never null: the Title setter replaces null with an empty string.
        /// </summary>
        private LocalizedString _title = new LocalizedString(string.Empty);
        private BufferedEditingViewModel _viewModel;
        /// <summary>
        /// Kept from Register so that controls added later through AddControl are registered with
        /// the same polling group provider.
        /// </summary>
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;
        /// <summary>
        /// Last availability reported by the view model; it starts false, so Apply and Cancel stay
        /// disabled until the model reports the devices available.
        /// </summary>
        private bool _devicesAvailable;

        public event EventHandler TitleChanged;

        /// <summary>
        /// A control was put in the panel (not while Initializing).
        /// </summary>
        public event Action<Control> ContentAdded;

        /// <summary>
        /// A control was taken out of the panel.
        /// </summary>
        public event Action<Control> ContentRemoved;

        public BufferedEditingPanel()
        {
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            // Width here is the default width, before Size is set below. The Left|Right anchor
            // keeps the label as wide as the panel when it is resized.
            _titleLabel.SetBounds(0, 0, Width, TitleHeight);
            _titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            SetButton(_applyButton, "Apply", ApplyButtonClicked);
            SetButton(_cancelButton, "Cancel", CancelButtonClicked);
            _progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _progressBar.Visible = false;
            _statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _statusLabel.AutoEllipsis = true;
            // These own controls pass through OnControlAdded, but IsContent filters them out, so
            // no ContentAdded is raised for them.
            Controls.AddRange(new Control[] { _titleLabel, _applyButton, _cancelButton, _progressBar, _statusLabel });
            Size = new Size(300, 200);
            // Places the buttons, bar and status label in the bottom strip for the 300×200 size.
            LayOutBottom();
            // There is no view model yet, so both buttons start disabled.
            SetButtonsEnabled();
        }

        /// <summary>
        /// Gives both buttons the same 75×23 size and a bottom-right anchor, so they follow the
        /// panel's corner when it is resized.
        /// </summary>
        private static void SetButton(Button button, string text, EventHandler click)
        {
            button.Text = text;
            button.Size = new Size(75, 23);
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button.Click += click;
        }

        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                // A null title becomes an empty one, so the getter never returns null and the
                // ToString call below is always made on an object.
                _title = value ?? new LocalizedString(string.Empty);
                _titleLabel.Text = _title.ToString();
                TitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set while the panel is being filled (by its descriptor or designer): the controls put in
        /// raise no ContentAdded.
        /// </summary>
        [Browsable(false)]
        public bool Initializing { get; set; }

        /// <summary>
        /// The panel's own controls, not shown while it is designed.
        /// </summary>
        [Browsable(false)]
        public IList<Control> HiddenControls
        {
            // A new array is built on each call; changing it does not change the panel.
            get { return new Control[] { _progressBar, _statusLabel }; }
        }

        /// <summary>
        /// The panel's own controls that are shown but not edited while it is designed.
        /// </summary>
        [Browsable(false)]
        public IList<Control> NonEditableControls
        {
            get { return new Control[] { _titleLabel, _applyButton, _cancelButton }; }
        }

        /// <summary>
        /// True while the buffered values are being written.
        /// </summary>
        [Browsable(false)]
        public bool IsInvalidState
        {
            // False when no view model exists, that is before Register or after Unregister.
            get { return _viewModel != null && _viewModel.IsInvalidState; }
        }

        /// <summary>
        /// A registry user is registered at once only if the panel is already registered. Otherwise
        /// Register registers it later along with the other children.
        /// </summary>
        public void AddControl(Control control)
        {
            Controls.Add(control);
            IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
            if (_viewModel != null && user != null)
            {
                user.Register(_viewModel.GetParameterDocumentUserRegistry(), _pollingGroupProvider);
            }
        }

        /// <summary>
        /// Puts the control under the title and sizes the panel to it.
        /// </summary>
        public void AddControlAndAutoSizeTo(Control control)
        {
            // Example: a 250×100 control gives the panel a size of max(250, 2·75+12 = 162) = 250
            // by 20 + 100 + 31 = 151, so both buttons always fit.
            control.Location = new Point(0, TitleHeight);
            AddControl(control);
            Size = new Size(Math.Max(control.Width, 2 * _applyButton.Width + 12), TitleHeight + control.Height + ButtonsHeight);
        }

        /// <summary>
        /// Content means any control other than the panel's own five.
        /// </summary>
        private bool IsContent(Control control)
        {
            return control != _titleLabel && control != _applyButton && control != _cancelButton && control != _progressBar && control != _statusLabel;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Initializing is set while the descriptor fills the panel. This stops ContentAdded
            // from reporting children the descriptor already has.
            if (IsContent(e.Control) && !Initializing)
            {
                ContentAdded?.Invoke(e.Control);
            }
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            // A removed control is taken out of the view model's registry so it no longer reads
            // the buffers.
            IParameterDocumentUserRegistryUser user = e.Control as IParameterDocumentUserRegistryUser;
            if (_viewModel != null && user != null)
            {
                user.Unregister(_viewModel.GetParameterDocumentUserRegistry());
            }
            // Nothing is reported while the panel is being disposed, so tearing it down does not
            // remove children from the descriptor.
            if (IsContent(e.Control) && !Initializing && !Disposing)
            {
                ContentRemoved?.Invoke(e.Control);
            }
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            LayOutBottom();
        }

        /// <summary>
        /// Example for a 300×200 client area: top = 200 − 31 + 4 = 173, Cancel at x = 221, Apply at
        /// x = 142, and the bar and status are 134 wide from x = 4. Math.Max keeps the widths from
        /// going negative on a narrow panel.
        /// </summary>
        private void LayOutBottom()
        {
            int top = ClientSize.Height - ButtonsHeight + 4;
            _cancelButton.Location = new Point(ClientSize.Width - _cancelButton.Width - 4, top);
            _applyButton.Location = new Point(_cancelButton.Left - _applyButton.Width - 4, top);
            _progressBar.SetBounds(4, top, Math.Max(0, _applyButton.Left - 8), 23);
            _statusLabel.SetBounds(4, top + 4, Math.Max(0, _applyButton.Left - 8), 18);
        }

        #region IParameterDocumentUserRegistryUser

        /// <summary>
        /// The controls of the panel take their parameters from the buffers of the devices of the
        /// registry's network, not from the devices.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _pollingGroupProvider = pollingGroupProvider;
            // The license provider comes from GetService, so it is looked up through the parent
            // first; the model receives null if no service is found.
            _viewModel = new BufferedEditingViewModel(registrationService.NetworkProvider, GetService(typeof(ILicenseProvider)) as ILicenseProvider);
            // The handler ignores the model it is passed and only refreshes the buttons.
            _viewModel.HasBufferedChangesChanged += viewModel => SetButtonsEnabled();
            _viewModel.DeviceAvailabilityChanged += DeviceAvailabilityChanged;
            _viewModel.ParameterWritten += ParameterWritten;
            _viewModel.WriteFinished += WriteFinished;
            // Each child that is a registry user is registered with the view model's registry, not
            // the registry passed in. This is why the children read the buffers instead of the
            // devices.
            foreach (Control control in Controls)
            {
                IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
                if (user != null)
                {
                    user.Register(_viewModel.GetParameterDocumentUserRegistry(), pollingGroupProvider);
                }
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Unregister without an earlier Register does nothing.
            if (_viewModel == null)
            {
                return;
            }
            // The children are unregistered from the model's registry before the model is disposed
            // and dropped.
            foreach (Control control in Controls)
            {
                IParameterDocumentUserRegistryUser user = control as IParameterDocumentUserRegistryUser;
                if (user != null)
                {
                    user.Unregister(_viewModel.GetParameterDocumentUserRegistry());
                }
            }
            _viewModel.Dispose();
            _viewModel = null;
            SetButtonsEnabled();
        }

        #endregion

        private void DeviceAvailabilityChanged(bool available)
        {
            _devicesAvailable = available;
            SetButtonsEnabled();
        }

        private void SetButtonsEnabled()
        {
            // The same rule applies to both buttons: there must be a model, the devices must be
            // available, and there must be buffered changes.
            bool changes = _viewModel != null && _devicesAvailable && _viewModel.HasBufferedChanges;
            _applyButton.Enabled = changes;
            _cancelButton.Enabled = changes;
        }

        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel == null || !_viewModel.HasBufferedChanges)
            {
                return;
            }
            // Hides the failure message of an earlier write.
            _statusLabel.Visible = false;
            // The model is put into the invalid state before the content is disabled and the write
            // starts, so IsInvalidState is already true during ApplyChanges.
            _viewModel.IsInvalidState = true;
            SetContentEnabled(false);
            _viewModel.ApplyChanges();
            // The bar is shown only if a write is still running after ApplyChanges returns.
            if (_viewModel != null && _viewModel.IsWriting)
            {
                // Math.Max keeps the maximum at least 1 when there are zero parameters to write.
                _progressBar.Maximum = Math.Max(1, _viewModel.TotalParametersToWrite);
                _progressBar.Value = 0;
                _progressBar.Visible = true;
            }
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            // Does nothing when the panel has no view model.
            _viewModel?.CancelChanges();
        }

        private void ParameterWritten(int written)
        {
            // Clamped to the bar's maximum. Example: with a maximum of 10, a count of 12 shows 10.
            _progressBar.Value = Math.Min(written, _progressBar.Maximum);
        }

        private void WriteFinished(bool succeeded, string message)
        {
            _progressBar.Visible = false;
            // On failure, the message takes the place of the bar in the bottom strip; on success
            // the label is cleared and hidden.
            _statusLabel.Text = succeeded ? string.Empty : message;
            _statusLabel.Visible = !succeeded;
            _viewModel.IsInvalidState = false;
            SetContentEnabled(true);
            SetButtonsEnabled();
        }

        /// <summary>
        /// Only content controls are touched; the own buttons are then set by the usual enabling
        /// rule.
        /// </summary>
        private void SetContentEnabled(bool enabled)
        {
            foreach (Control control in Controls)
            {
                if (IsContent(control))
                {
                    control.Enabled = enabled;
                }
            }
            SetButtonsEnabled();
        }

        /// <summary>
        /// Asks the parent first when it is a service provider, and otherwise the panel's own
        /// component lookup. Because the method hides rather than overrides the base method, a call
        /// made through a Component or Control reference uses the base lookup.
        /// </summary>
        public new object GetService(Type serviceType)
        {
            IServiceProvider provider = Parent as IServiceProvider;
            return provider != null ? provider.GetService(serviceType) : base.GetService(serviceType);
        }

        /// <summary>
        /// The view model is disposed before the base so that its resources are released along with
        /// the panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _viewModel != null)
            {
                _viewModel.Dispose();
                _viewModel = null;
            }
            base.Dispose(disposing);
        }
    }
}
