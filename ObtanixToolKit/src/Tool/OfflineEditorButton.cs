/*
 * A Windows Forms button that opens a modal offline settings editor over a chosen set of pages. It
 * is enabled only while a parameter document is held and at least one page is configured.
 * Designer-facing properties store the text, editor title, device, page list, default page,
 * colors, font size and image, and every setter raises its own change event after storing the
 * value. ParametersAvailable and ParametersUnavailable set and clear the parameter document, and
 * each recomputes enablement. On click, the button gets a settings pages service from its parent
 * control, shows the editor dialog over the fetched pages, and then clears the page collection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(OfflineEditorButtonDesigner))]
    public class OfflineEditorButton : Button, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {
        #region Local Variables
        private LocalizedString _buttonText;
        private LocalizedString _editorTitle;
        /// <summary>
        /// Null until PageGuids is first assigned. SetEnablement treats null the same as an empty
        /// list and disables the button.
        /// </summary>
        private Guid[] _pageGuids;
        /// <summary>
        /// Assigned by ParametersAvailable and reset to null by ParametersUnavailable. It is passed
        /// to the editor form on click, and the button is disabled while it is null.
        /// </summary>
        private IParameterDocument _parameterDocument = null;
        private DeviceName _deviceName;
        /// <summary>
        /// Whenever PageGuids changes, SetDefaultPageGuid moves this value back into the page list,
        /// or sets it to Guid.Empty when the list is empty.
        /// </summary>
        private Guid _defaultPageGuid;
        private bool _executeShutdownAndReset;
        private bool _executeSaveValues;
        private IContainer components;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the OfflineEditorButton class.
        /// </summary>
        public OfflineEditorButton()
            : base()
        {
            // Applies the initial text and alignment first. SetEnablement then runs while
            // _parameterDocument and _pageGuids are still null, so the button always starts
            // disabled.
            this.InitializeComponent();

            SetEnablement();
        }
        #endregion

        #region Events
        public event EventHandler ButtonTextChanged;
        public event EventHandler PageGuidsChanged;
        public event EventHandler DefaultPageGuidChanged;
        public event EventHandler EditorTitleChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler TextColorChanged;
        public event EventHandler ButtonColorChanged;
        public event EventHandler FontSizeChanged;
        public event EventHandler ImageChanged;
        public event EventHandler ExecuteSaveValuesChanged;
        public event EventHandler ExecuteShutdownAndResetChanged;
        #endregion

        #region Properties
        [Category("Appearance")]
        [Description("Text for the button.")]
        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                // Text-only and image-with-text layouts differ. An empty string centres the image,
                // and any other text puts the image at the left, before the text.
                if (string.IsNullOrEmpty(_buttonText.ToString()))
                {
                    this.ImageAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    this.ImageAlign = ContentAlignment.MiddleLeft;
                }
                // Text takes the string produced by ToString at assignment time, so the caption is
                // fixed until ButtonText is set again.
                this.Text = _buttonText.ToString();
                if (ButtonTextChanged != null)
                {
                    ButtonTextChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Title for the editor.")]
        public LocalizedString EditorTitle
        {
            get { return _editorTitle; }
            set
            {
                _editorTitle = value;
                if (EditorTitleChanged != null)
                {
                    EditorTitleChanged(this, new EventArgs());
                }
            }
        }


        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        [DisplayName("Device")]
        [Description("Device the editor will read/write values to/from.")]
        public DeviceName DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }


        [Category("Data")]
        [DisplayName("Pages")]
        [Description("Pages displayed in the editor.")]
        [TypeConverter(typeof(PageGuidsTypeConverter))]
        [Editor(typeof(PageGuidCollectionEditor), typeof(UITypeEditor))]
        public Guid[] PageGuids
        {
            get { return _pageGuids; }
            set
            {
                _pageGuids = value;
                // Enablement is recomputed before the default page is fixed up. SetDefaultPageGuid
                // may assign DefaultPageGuid, which raises DefaultPageGuidChanged before
                // PageGuidsChanged. For example, with pages {A, B} and default C, the default
                // becomes A and both events fire in that order.
                this.SetEnablement();

                // make sure the default page is still in list
                this.SetDefaultPageGuid();

                // notify listeners
                if (PageGuidsChanged != null)
                {
                    PageGuidsChanged(this, new EventArgs());
                }
            }
        }


        [Category("Data")]
        [DisplayName("Default Page")]
        [Description("The page that is initially displayed when the user opens the editor.")]
        [TypeConverter(typeof(PageGuidTypeConverter))]
        [Editor(typeof(PageGuidEditor), typeof(UITypeEditor))]
        public Guid DefaultPageGuid
        {
            get { return _defaultPageGuid; }
            set
            {
                // No check against the page list is made here. The value is reconciled only when
                // PageGuids is next assigned.
                _defaultPageGuid = value;

                // notify listeners
                if (DefaultPageGuidChanged != null)
                {
                    DefaultPageGuidChanged(this, new EventArgs());
                }
            }
        }


        [Category("Data")]
        [DisplayName("Execute Save Values")]
        [Description("Determines if the Save Values command will be called when loading the settings.")]
        public Boolean ExecuteSaveValues
        {
            get { return _executeSaveValues; }
            set
            {
                _executeSaveValues = value;
                if (ExecuteSaveValuesChanged != null)
                {
                    ExecuteSaveValuesChanged(this, new EventArgs());
                }
            }
        }


        [Category("Data")]
        [DisplayName("Execute Shutdown and Reset")]
        [Description("Determines if the Shutdown and Reset commands will be called when loading the settings.")]
        public Boolean ExecuteShutdownAndReset
        {
            get { return _executeShutdownAndReset; }
            set
            {
                _executeShutdownAndReset = value;
                if (ExecuteShutdownAndResetChanged != null)
                {
                    ExecuteShutdownAndResetChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button text.")]
        [SystemColorName(KnownColor.ControlText)]
        [DisplayName("Text Color")]
        public SerializableColor TextColor
        {
            // No separate field backs this property. Each get wraps the current ForeColor in a new
            // SerializableColor, and each set writes straight through to ForeColor.
            get { return new SerializableColor(this.ForeColor); }
            set
            {
                this.ForeColor = value.DrawingColor;
                if (TextColorChanged != null)
                {
                    TextColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button.")]
        [SystemColorName(KnownColor.Control)]
        [DisplayName("Button Color")]
        public SerializableColor ButtonColor
        {
            // Reads and writes BackColor directly, in the same way as TextColor.
            get { return new SerializableColor(this.BackColor); }
            set
            {
                this.BackColor = value.DrawingColor;
                if (ButtonColorChanged != null)
                {
                    ButtonColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        [DefaultValue(8.25f)]
        public float FontSize
        {
            get { return this.Font.Size; }
            set
            {
                // Builds a regular-style font of the current family at the given point size, so
                // the change event fires after the Font property has been replaced.
                this.Font = new Font(this.Font.FontFamily, value);
                if (FontSizeChanged != null)
                {
                    FontSizeChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("The image displayed on the button.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                base.Image = value;
                if (ImageChanged != null)
                {
                    ImageChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called when [click].
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            // Lets Click subscribers run before the modal dialog blocks.
            base.OnClick(e);

            // try to find a settings pages service
            ISettingsPagesService pageService = GetPagesService(Parent);
            // When Parent is null, is not an IServiceProvider, or offers no ISettingsPagesService,
            // the click does nothing beyond the base handling.
            if (pageService == null)
            {
                return;
            }

            // fetch the settings pages
            PageCollection settingsPages = pageService.GetSettingsPages(_pageGuids);
            try
            {
                using (OfflineEditorForm form = new OfflineEditorForm(settingsPages, pageService.GetSettingsPage(_defaultPageGuid),
                    _editorTitle, _parameterDocument, ExecuteShutdownAndReset, ExecuteSaveValues))
                {
                    // The stored window position is applied before the form is shown, so it opens
                    // there.
                    WindowPositioner.Singleton.SetWindowPosition(form, ApplicationProperties.DesignedSettingsWindowPosition);
                    
                    // Blocks until the editor closes, and the using block then disposes the form.
                    form.ShowDialog();
                }
            }
            finally
            {
                // Runs even if building or showing the form throws, so the fetched pages are
                // always cleared after a click that got this far.
                settingsPages.Clear();
            }
        }

        /// <summary>
        /// Sets the default page GUID.
        /// </summary>
        private void SetDefaultPageGuid()
        {
            // Keeps the current default if it appears anywhere in the list. For example, with
            // default B and pages {A, B}, the method returns without changing anything.
            foreach (Guid pageGuid in _pageGuids)
            {
                if (_defaultPageGuid.Equals(pageGuid))
                {
                    return;
                }
            }

            // Assigns through the property so that DefaultPageGuidChanged fires. With pages {X,
            // Y}, the default becomes X, and with no pages it becomes Guid.Empty.
            DefaultPageGuid = (_pageGuids.Length > 0) ? _pageGuids[0] : Guid.Empty;
        }


        /// <summary>
        /// Gets the page service.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        private ISettingsPagesService GetPagesService(object parent)
        {
            // Uses as-casts throughout: a parent that is not a provider, or a service of the wrong
            // type, yields null rather than an exception.
            IServiceProvider provider = parent as IServiceProvider;
            if (provider == null)
            {
                return null;
            }

            return provider.GetService(typeof(ISettingsPagesService)) as ISettingsPagesService;
        }

        /// <summary>
        /// Sets the enables property.
        /// </summary>
        private void SetEnablement()
        {
            // All three conditions must hold. For example, a document with an empty page array
            // still leaves the button disabled.
            Enabled = (_parameterDocument != null) && (_pageGuids != null) && (_pageGuids.Length > 0);
        }

        /// <summary>
        /// Called when [parameters available].
        /// </summary>
        /// <param name="paramDocument">The param document.</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // save the document
            _parameterDocument = paramDocument;

            // update the enablement
            SetEnablement();
        }

        /// <summary>
        /// Called when [parameters unavailable].
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // clear the document
            _parameterDocument = null;

            // update the enablement
            SetEnablement();
        }

        /// <summary>
        /// Called when [security level changed].
        /// </summary>
        /// <param name="pollingGroup">The polling group.</param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // no action
        }


        /// <summary>
        /// Registers the specified registry.
        /// </summary>
        /// <param name="registry">The registry.</param>
        /// <param name="pollingGroupProvider">The _polling group provider.</param>
        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Hands this instance and the polling group provider to the registry, which is
            // expected to call ParametersAvailable and ParametersUnavailable as the document comes
            // and goes.
            registry.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }


        /// <summary>
        /// Unregisters the specified registry.
        /// </summary>
        /// <param name="registry">The registry.</param>
        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            // Removes this instance from the registry it was registered with.
            registry.UnregisterParameterDocumentUser(this);
        }
        #endregion

        /// <summary>
        /// Sets the defaults in effect until the designer properties are applied: image left of
        /// centred text, with the caption "Offline Editor".
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ImageAlign = ContentAlignment.MiddleLeft;
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.Text = "Offline Editor";
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on the explicit Dispose path. During finalization
            // (disposing false), managed objects are left alone.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
