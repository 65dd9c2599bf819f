/*
 * A user control that shows a one-dimensional array parameter as a single-row ArrayGrid under a
 * label reading "identifier (units)". Most designer properties pass through to the grid or to the
 * shared _toolParameterName and raise their matching changed event. ParametersAvailable looks up
 * the array parameter by name, binds the grid and subscribes to value updates unless reading is
 * restricted. ParametersUnavailable undoes all of this, and Dispose calls it. OnLayout keeps the
 * width at or above GetMinimumTableWidth and pins the height, using _size as the last accepted
 * size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Utility;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Settings;
using System.Drawing.Design;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Displays a 1 dimensional array of parameters using the GridWidget, with a label above.
	///     This component uses the component model properties on every GridCell.
	/// </summary>
    [Designer(typeof(Array1DDesigner))]
	public class Array1D : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, ILookupTableControl, IFormatable, IDeviceAssociate
	{
		/// <summary>
		/// Horizontal space left beside the grid. OnLayout sizes the grid and label to the control
		/// width minus this, and GetMinimumTableWidth adds it to its result.
		/// </summary>
		const int ARRAY_PADDING = 4;
		/// <summary>
		/// Holds the device and parameter names. DeviceName and ParameterName read and write it,
		/// and ParametersAvailable uses its parameter name for the lookup.
		/// </summary>
		private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);

		public event EventHandler ParameterNameChanged;
		public event EventHandler DeviceNameChanged;
		public event EventHandler IdentifierChanged;
		public event EventHandler ElementsChanged;
		public event EventHandler UpdateContinuouslyChanged;
		public event EventHandler NumberFormatChanged;
		public event EventHandler HighlightColorChanged;

		#region members
		private System.ComponentModel.Container components = null;
		private ArrayGrid _arrayGrid;
		private OrientableLabel _label;
		private LocalizedString _labelText;
		private LocalizedString _units;
		private LocalizedString _displayedUnits;
		/// <summary>
		/// Last size the control accepted. OnLayout compares the current bounds with it to detect
		/// outside resizes and falls back to it when a resize is refused.
		/// </summary>
		private Size _size;
		/// <summary>
		/// Set by ParametersAvailable and cleared by ParametersUnavailable, or by UpdateToParameter
		/// when the parameter is missing or hidden; every method that uses it returns early while
		/// it is null.
		/// </summary>
		private IArrayParameter _arrayParam;
		#endregion members

		#region Initialization
		public Array1D()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run after InitializeComponent so that _size captures the designer size of 415
			// by 57.
			InitializeProperties();
		}

		/// <summary>
		/// Builds the control from a descriptor: units, display name, escaped name, and the element
		/// count from the array descriptor's size. Read-only parameters are set to update
		/// continuously. The cast throws InvalidCastException if the data type descriptor is not an
		/// IArrayDescriptor.
		/// </summary>
		public Array1D(ParameterDescriptor descriptor) :
            this()
		{
			UnitsText = new LocalizedString(descriptor.Units);
			Identifier = new LocalizedString(descriptor.Name.DisplayName);
            _toolParameterName = new ToolParameterName(descriptor.Name.EscapedName);
            Elements = ((IArrayDescriptor)descriptor.DataTypeDescriptor).Size;
			UpdateContinuously = descriptor.IsReadOnly;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( !IsDisposed )
			{
				if( disposing )
				{
					// Unbinding first removes the ArrayChanged handler from the parameter and
					// releases the grid's binding before the child components are disposed.
					ParametersUnavailable(NullParameterPollingGroup.Singleton);
					if(components != null)
					{
						components.Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this._arrayGrid = new Obtanix.ToolKit.Tool.ArrayGrid();
			this._label = new Obtanix.ToolKit.Tool.OrientableLabel();
			this.SuspendLayout();
			// 
			// _arrayGrid
			// 
			this._arrayGrid.BackColor = System.Drawing.SystemColors.Window;
			this._arrayGrid.Columns = 6;
			this._arrayGrid.DeviceName = null;
			this._arrayGrid.Enabled = false;
			this._arrayGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
			this._arrayGrid.Location = new System.Drawing.Point(1, 32);
			this._arrayGrid.Name = "_arrayGrid";
			this._arrayGrid.ReadOnly = false;
			this._arrayGrid.Rows = 1;
			this._arrayGrid.Size = new System.Drawing.Size(412, 23);
			this._arrayGrid.TabIndex = 1;
			this._arrayGrid.UpdateContinuously = false;
			// 
			// _label
			// 
			this._label.Location = new System.Drawing.Point(1, 1);
			this._label.Name = "_label";
			this._label.Size = new System.Drawing.Size(412, 28);
			this._label.TabIndex = 7;
			this._label.Text = "Label";
			this._label.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this._label.UseMnemonic = false;
			// 
			// Array1D
			// 
			this.Controls.Add(this._label);
			this.Controls.Add(this._arrayGrid);
			this.Name = "Array1D";
			this.Size = new System.Drawing.Size(415, 57);
			this.ResumeLayout(false);

		}
		#endregion Initialization 

		#region public properies
        [Description("The name of the device that provides the parameter.")]
        [DisplayName("Device")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        [Category("Data")]
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                    DeviceNameChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The name of the Parameter returned by the driver
        /// </summary>
        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Description("The name of the parameter associated with this component. " +
            "The name is hiearchical and the parts of the name are separated with a period ('.').  " +
            "Periods within a name are represented with two periods ('..'). " +
            "Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get => _toolParameterName.ParameterName;
            set
            {
                _toolParameterName.ParameterName = value;
                // Clears the grid's binding. The grid only gets a name again when
                // ParametersAvailable binds through UpdateToParameter.
                _arrayGrid.ParameterName = ParameterName.NullParameterName;

                if (ParameterNameChanged != null)
                    ParameterNameChanged(this, new EventArgs());
            }
        }

        [Category("Appearance")]
		public LocalizedString Identifier
		{
			get
			{
				return _labelText;
			}
			set
			{
				_labelText = value;
				// The label combines the identifier with the displayed units, so "Pressure" with
				// "kPa" shows "Pressure (kPa)". The displayed units may be ones supplied by the
				// parameter rather than UnitsText.
				_label.Text = String.Format("{0} ({1})", value, _displayedUnits);
				this.Invalidate();

				if (IdentifierChanged != null)
					IdentifierChanged(this, new EventArgs());
			}
		}

		[Category("Appearance")]
		public LocalizedString UnitsText
		{
			get
			{
				return _units;
			}
			set
			{
				_units = value;
				// _units keeps the configured value, while the displayed units can later be
				// replaced by the parameter's own units in UpdateToParameter and restored in
				// ParametersUnavailable.
				SetDisplayedUnits(value);
			}
		}

		private void SetDisplayedUnits(LocalizedString units)
		{
			_displayedUnits = units;
			_label.Text = String.Format("{0} ({1})", _labelText, _displayedUnits);
			this.Invalidate();
		}

		[Browsable(false)]
		public int Elements
		{
			get => _arrayGrid.Columns;
            set
			{
                //update the size and location of the array's components
				this.SuspendLayout();
				// Grid width before the column change. The difference is added to the control
				// width: a grid growing from 412 to 480 in a control 415 wide gives a width of
				// 483.
				int arrayDelta = _arrayGrid.Width;
				_arrayGrid.Columns = value;
				_label.Width = _arrayGrid.Width;

				// Writing _size before Width means the OnLayout pass triggered by the resize finds
				// the two widths equal and does not resize the grid and label again.
				_size.Width = Width + (_arrayGrid.Width - arrayDelta);	//update the size without triggering UpdateLayout
				Width = _size.Width;
				this.ResumeLayout(false);

				if (ElementsChanged != null)
					ElementsChanged(this, new EventArgs());
			}
		}


		[Category("Behavior")]
		public bool UpdateContinuously
		{
			get => _arrayGrid.UpdateContinuously;
            set
			{
				_arrayGrid.UpdateContinuously = value;

				if (UpdateContinuouslyChanged != null)
					UpdateContinuouslyChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Returns the NumberFormat object that defines the NumberFormats to use for each grid cell.
		/// </summary>
		[Category("Appearance")]
		public NumberFormat NumberFormat
		{
			get => _arrayGrid.NumberFormat;
            set
			{
				_arrayGrid.NumberFormat = value;
				
				if (NumberFormatChanged != null)
					NumberFormatChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Returns the HighlightColor object that defines the Highlight Color.
		/// </summary>
		[Category("Appearance")]
		public SerializableColor HighlightColor
		{
			get => _arrayGrid.HighlightColor;
            set
			{
				_arrayGrid.HighlightColor = value;
				
				if (HighlightColorChanged != null)
					HighlightColorChanged(this, new EventArgs());
			}
		}

		public bool ReadOnly
		{
			get => _arrayGrid.ReadOnly;
            set
			{
				_arrayGrid.ReadOnly = value;
			}
		}

		#endregion public properies


		#region public methods
		/// <summary>
		/// Colours yellow the cells whose indexes differ from otherParam. It does nothing while no
		/// parameter is bound.
		/// </summary>
		public void HighlightDifferences(IArrayParameter otherParam)
		{
			if (_arrayParam == null)
			{
				return;
			}
			int[] differences = _arrayParam.GetDifferenceIndexes(otherParam);
			_arrayGrid.HighlightColor = new SerializableColor(Color.Yellow);
			_arrayGrid.HighlightCells = GetDifferenceCells(differences);
		}

		private ArrayGrid.CellReference[] GetDifferenceCells(int[] indexes)
		{
			var cells = new List<ArrayGrid.CellReference>();
			foreach (int i in indexes)
			{
				// The grid has one row, so each differing element index becomes a column in row 0.
				cells.Add(new ArrayGrid.CellReference(0, i));
			}
			return cells.ToArray();
		}

		public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
		{
			// UpdateToParameter may discard this result again if the parameter is null or hidden.
			_arrayParam = paramDocument.GetArrayParameter(_toolParameterName.ParameterName);
            UpdateToParameter(paramDocument, pollingGroup);
            _arrayGrid.ParametersAvailable(paramDocument, pollingGroup);
		}

		public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
		{
			_arrayGrid.ParametersUnavailable(pollingGroup);
			// Puts back the configured units in place of any units taken from the parameter.
			SetDisplayedUnits(_units);
			_label.Enabled = false;

			if (_arrayParam != null)
			{
				if (_arrayParam != null)
				{
					_arrayParam.ValueUpdated -= ArrayChanged;
				}
				_arrayParam = null;
			}
		}

		public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
		{
            UpdateToParameterSecurity(pollingGroup);
			_arrayGrid.SecurityLevelChanged(pollingGroup);
		}

		public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
		}

		public void Unregister(ParameterDocumentUserRegistry registrationService)
		{
			registrationService.UnregisterParameterDocumentUser(this);
		}
		#endregion public methods


		#region parameter binding
		private void UpdateToParameter(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
		{
			// A missing or hidden parameter leaves the control unbound: the grid is not renamed
			// and the label is not enabled here.
			if (_arrayParam == null || _arrayParam.IsHidden || !ParameterIsCompatible)
			{
				_arrayParam = null;
				return;
			}

			// The parameter's units are used only when they are non-empty and differ from the
			// configured default text. For example, configured "kPa" and parameter "psi" makes the
			// label show psi.
			if (!String.IsNullOrEmpty(_arrayParam.Units) && !_arrayParam.Units.Equals(_units?.DefaultText))
			{
				SetDisplayedUnits(new LocalizedString(_arrayParam.Units));
			}
			_arrayGrid.ParameterName = _arrayParam.Name;

			_label.Enabled = true;
			UpdateToParameterSecurity(pollingGroup);
        }

        /// <summary>
        /// A read-restricted parameter loses the ArrayChanged subscription and any highlights;
        /// otherwise the handler is attached. Removing a handler that is not attached has no effect
        /// in C#.
        /// </summary>
        private void UpdateToParameterSecurity(IParameterPollingGroup pollingGroup)
        {
            if (_arrayParam == null)
                return;

            if (_arrayParam.IsReadRestricted)
            {
                _arrayParam.ValueUpdated -= ArrayChanged;
                _arrayGrid.HighlightCells = null;
            }
            else
            {
                _arrayParam.ValueUpdated += ArrayChanged;
            }
        }

		private bool ParameterIsCompatible => true;

        private void ArrayChanged(IUpdateValue parameter)
		{
			if (_arrayParam == null) return;
			if (!_arrayParam.IsValued) return;
		}
		#endregion parameter binding


        public int GetMinimumTableWidth()
        {
            // Each element needs 18 pixels plus the 3D border width, and the minimum table fits
            // two elements plus padding. With a border of 2 this gives 20 * 2 + 4 = 44.
            int arrayElementHorizontalMinimum = 18 + SystemInformation.Border3DSize.Width;

            return arrayElementHorizontalMinimum * 2 + ARRAY_PADDING;
        }

        private void InitializeProperties()
        {
            _size = this.Size;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Only changes to Bounds are handled; other layout passes leave the children alone.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                if (this.Width != _size.Width)
                {
                    // An accepted width is applied to both the grid and the label and becomes the
                    // new remembered width.
                    if (this.Width >= GetMinimumTableWidth())
                    {
                        //update the size and location of the array's components
                        int newWidth = this.Width - ARRAY_PADDING;
                        _arrayGrid.Width = newWidth;
                        _label.Width = newWidth;

                        _size.Width = this.Width;
                    }
                    else
                    {
                        this.SuspendLayout();
                        // A width below the minimum is reverted to the last accepted width. The
                        // layout pass that follows sees matching widths and stops.
                        this.Width = _size.Width; //OnLayout gets called again with our size change
                        this.ResumeLayout(false);
                    }
                }
                if (this.Height != _size.Height)
                {
                    this.SuspendLayout();
                    // The height is never changed from outside; it is always reset to the
                    // remembered height.
                    this.Height = _size.Height;  //OnLayout gets called again with our size change
                    this.ResumeLayout(false);
                }
            }
        }

        #region IServiceProvider Members

        /// <summary>
        /// Service requests go to the parent when the parent is an IServiceProvider; otherwise the
        /// result is null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            var parent = Parent as IServiceProvider;
            if (parent == null)
                return null;

            return parent.GetService(serviceType);
        }
        #endregion
    }
}
