/*
 * Abstract settings row control that lays out a name label, a 16-pixel icon slot and an "Edit..."
 * button, and leaves the button's click handling to subclasses. Horizontal layout hangs on a
 * single value-column edge: the button's left side sits there, and the icon and label are placed
 * to its left. The row registers itself with a ParameterDocumentUserRegistry and keeps the
 * document handed to ParametersAvailable for subclasses to use. Service lookups are passed to the
 * parent control when the parent is itself a service provider.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Settings
{
    public abstract class CompositeTypeRow : UserControl, IParameterGroupRow, IServiceProvider, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {      
        private const int STANDART_HEIGHT = 30;

        protected IParameterDescriptor _descriptor;
        protected ToolParameterName _toolParameterName;
        private OrientableLabel _identifierLabel;
        private Label _iconLabel;
        /// <summary>
        /// X position where the launch button starts; every other child in the row is positioned
        /// relative to it.
        /// </summary>
        private int _valueComponentLeftEdge;
        private Button _launchButton;
        private IContainer _components;
        protected IParameterDocument _paramDocument;

        private List<RowResizeRequestListener> _rowResizeRequestListeners = new List<RowResizeRequestListener>();        
        
        protected CompositeTypeRow(ToolParameterName toolParameterName, IParameterDescriptor descriptor)
        {            
            InitializeComponent();                        
            _toolParameterName = toolParameterName;
            _descriptor = descriptor;
            _identifierLabel.Text = _descriptor.Name.DisplayName;            
            // Seeds the edge from the designer layout, so a row that is never assigned an edge
            // keeps the button at 256.
            _valueComponentLeftEdge = _launchButton.Left;
            this.ResizeRedraw = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }

                    _rowResizeRequestListeners.Clear();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._identifierLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._iconLabel = new System.Windows.Forms.Label();
            this._launchButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _identifierLabel
            // 
            this._identifierLabel.Location = new System.Drawing.Point(1, 1);
            this._identifierLabel.Name = "_identifierLabel";
            this._identifierLabel.Size = new System.Drawing.Size(216, 25);            
            this._identifierLabel.TabIndex = 13;
            this._identifierLabel.Text = "Label";
            this._identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._identifierLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoClip;
            this._identifierLabel.UseMnemonic = false;
            // 
            // _iconLabel
            // 
            this._iconLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._iconLabel.Location = new System.Drawing.Point(230, 5);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size(16, 16);
            this._iconLabel.TabIndex = 6;
            // 
            // _launchButton
            // 
            this._launchButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._launchButton.Location = new System.Drawing.Point(256, 5);
            this._launchButton.Name = "_launchButton";
            this._launchButton.Size = new System.Drawing.Size(90, 20);
            this._launchButton.TabIndex = 12;
            this._launchButton.Text = "Edit...";            
            this._launchButton.Click += new System.EventHandler(this.OnLaunchButtonClick);
            // 
            // CompositeTypeRow
            // 
            this.BackColor = System.Drawing.SystemColors.Control;                        
            this.Controls.Add(this._launchButton);
            this.Controls.Add(this._iconLabel);
            this.Controls.Add(this._identifierLabel);
            this.Name = "CompositeTypeRow";
            this.Size = new System.Drawing.Size(480, STANDART_HEIGHT);        
            this.ResumeLayout(false);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Layout waits until the handle exists, so an edge assigned before creation is applied
            // here.
            SetComponentsLayout();
        }                

        [Category("Appearance")]
        public LocalizedString Identifier
        {
            get
            {
                return new LocalizedString(_identifierLabel.Text);
            }
            set
            {
                _identifierLabel.Text = value.ToString();
            }
        }

        public bool UpdateContinuously
        {
            get
            {
                // Always reports false; values written to the setter are discarded.
                return false;
            }
            set
            {
                
            }
        }

        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
        }

        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                _toolParameterName.DeviceName = value;
            }
        }

        public int MinimumWidth
        {
            get
            {
                return GetMinimumWidth();
            }
        }

        public int PreferredWidth
        {
            get
            {
                // Sum of 15 px leading space, icon, 5 px gap, button and 5 px trailing space; with
                // designer sizes this is 15 + 16 + 5 + 90 + 5 = 131.
                return 15 + _iconLabel.Width + 5 + _launchButton.Width + 5;
            }
        }       

        public int ValueComponentLeftEdge
        {
            get
            {
                return _valueComponentLeftEdge;
            }
            set
            {
                _valueComponentLeftEdge = value;

                if (Created)
                {
                    SetComponentsLayout();
                }
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            get
            {
                // Puts the button 10 px from the right edge; for the designer width 480 and button
                // width 90 this gives 380.
                return this.Width - _launchButton.Width - 10;
            }
        }

        private int GetMinimumWidth()
        {
            int identifierMinWidth = 100;
            int EmptySpaceWidth = 15;

            // Reserves 100 px for the name plus 15 px of spacing; with designer sizes this is 100
            // + 15 + 16 + 90 = 221.
            return identifierMinWidth + EmptySpaceWidth + _iconLabel.Width + _launchButton.Width;
        }

        private void SetComponentsLayout()
        {
            this.SuspendLayout();
            // Example: edge 256 gives button left 256, icon left 256 - 5 - 16 = 235 and label
            // width 235 - 10 = 225, so the label always ends 10 px before the icon.
            _launchButton.Left = _valueComponentLeftEdge;
            _iconLabel.Left = _launchButton.Left - 5 - _iconLabel.Width;
            _identifierLabel.Width = _iconLabel.Left - 10;
            this.ResumeLayout();
        }

        private void CompositeTypeRow_Layout(object sender, LayoutEventArgs e)
        {
            if (Created && e.AffectedProperty == "Bounds")
            {
                SetComponentsLayout();
            }
        }

        public void AddRowResizeRequestListener(RowResizeRequestListener listener)
        {
            _rowResizeRequestListeners.Add(listener);
        }

        public void RemoveRowResizeRequestListener(RowResizeRequestListener listener)
        {
            _rowResizeRequestListeners.Remove(listener);
        }

        private void NotifyRowResizeRequestListeners()
        {
            foreach (RowResizeRequestListener listener in _rowResizeRequestListeners)
            {
                listener();
            }
        }

        public object GetService(Type serviceType)
        {
            // Returns null when the parent is missing or is not a service provider, so callers get
            // null rather than an exception from this method.
            IServiceProvider serviceProvider = Parent as IServiceProvider;

            if (serviceProvider == null) { return null; }

            return serviceProvider.GetService(serviceType);
        }

        private delegate void RowDelegate();


        protected abstract void OnLaunchButtonClick(object sender, EventArgs e);

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {  
          
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            
        }

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {            
            // Only the document is kept and the polling group argument is ignored;
            // ParametersUnavailable leaves the stored document in place.
            _paramDocument = paramDocument;
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Registers this row together with the caller's polling-group provider; Unregister
            // removes it from whichever registry is passed there.
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }


      
    }   
}
