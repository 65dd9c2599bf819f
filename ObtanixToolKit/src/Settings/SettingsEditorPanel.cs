/*
 * Shows one editable row per parameter descriptor inside a single parameter group and links those
 * rows to a settings file through a listener registry. The constructor registers the group once
 * with a new registry and a polling-group provider that returns the null polling group. AddRows
 * builds the rows while the group is hidden, then tells the registry that the settings file's
 * parameters are available. Clear reverses this: it reports the parameters unavailable, drops the
 * listeners and disposes every row. Set Settings before calling AddRows or Clear, since both pass
 * it to the registry.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
	public partial class SettingsEditorPanel : ServiceProviderPanel
	{
		/// <summary>
		/// Pixels taken off the panel height when ClearParameterGroup resizes the emptied group.
		/// </summary>
		private static int _parameterGroupPadding = 5;
		private DataAccess.ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
		private DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;
		private DataAccess.ISettingsFile _settingsFile;
		private bool _displayFullParameterName;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SettingsEditorPanel()
		{
			InitializeComponent();

			// The group stretches with the panel's width, and ClearParameterGroup sets its height
			// explicitly.
			_parameterGroup.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);

			// Setup polling group provider delegate.
			_pollingGroupProviderDelegate = new DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate(GetPollingGroup);

			_parameterDocumentUserRegistry = new DataAccess.ParameterDocumentUserRegistry();
			// This registration happens only once, so the same registry and delegate serve every
			// later AddRows and Clear.
			_parameterGroup.Register(_parameterDocumentUserRegistry, _pollingGroupProviderDelegate);
		}

		/// <summary>
		/// Accessor for the settings file from which we fetch our values for writing.
		/// </summary>
		public DataAccess.ISettingsFile Settings
		{
			get { return _settingsFile; }
			set { _settingsFile = value; }
		}

		/// <summary>
		/// When false, each new row is labelled with only the last part of its parameter name.
		/// </summary>
		public bool DisplayFullParameterName
		{
			get { return _displayFullParameterName; }
			set { _displayFullParameterName = value; }
		}

		/// <summary>
		/// Sets a new NumberFormat into each parameter in the group.
		/// </summary>
		/// <param name="format">New NumberFormat to use for parameters.</param>
		public void SetNumberFormat(NumberFormat format)
		{
			// Rows that do not implement IFormatable keep their current format.
			foreach (Control control in _parameterGroup.Controls)
			{
				if (control is IFormatable)
				{
					((IFormatable)control).NumberFormat = format;
				}
			}
		}

		/// <summary>
		/// Retrieve a list of available parameters and add rows for them
		/// </summary>
		public void AddRows(ArrayList descriptors)
		{
			try
			{
				// The group stays hidden while rows are added, so they are not drawn one at a
				// time.
				_parameterGroup.Hide();
				
				// Create the controls and add them to the parameter group
				CreateRowsAndAdd(descriptors);
			}
			finally
			{
				// This runs even if creating a row throws, so the group is shown again and the
				// registry still learns about any rows already added.
				_parameterGroup.ResumeLayout(true);
				_parameterGroup.Show();

				// The rows exist before the registry announces the settings file's parameters.
				_parameterDocumentUserRegistry.ParametersAvailable(_settingsFile);

				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Clear the controls
		/// </summary>
		public void Clear()
		{
			ClearParameterGroup();
		}

		/// <summary>
		/// Sums the heights of all rows, so rows of 20, 20 and 40 give 80. An empty group gives 0.
		/// </summary>
		public int GetRowYCoordinate()
		{
			int yCoord = 0;

			foreach (Control control in _parameterGroup.Controls)
			{
				yCoord += control.Height;
			}

			return yCoord;
		}

		/// <summary>
		/// Polling group provider delegate.
		/// </summary>
		/// <returns>The assigned parameter polling group</returns>
		private DataAccess.IParameterPollingGroup GetPollingGroup()
		{
			// Always returns the shared null polling group.
			return DataAccess.NullParameterPollingGroup.Singleton;
		}

		/// <summary>
		/// Clear the parameter grid (for use when changing file selections).
		/// </summary>
		private void ClearParameterGroup()
		{
			_parameterGroup.Hide();
			// The registry is told and its listeners are cleared before the rows are removed and
			// disposed.
			_parameterDocumentUserRegistry.ParametersUnavailable(_settingsFile);
			_parameterDocumentUserRegistry.ClearListeners();

			// Removing index 0 until the collection is empty avoids changing Controls while
			// enumerating it. Each removed row is disposed here.
			while (_parameterGroup.Controls.Count > 0)
			{
				Control control = _parameterGroup.Controls[0];
				_parameterGroup.Controls.Remove(control);
				control.Dispose();
			}

			// A panel 300 high leaves the empty group 295 high.
			_parameterGroup.Height = Height - _parameterGroupPadding;
			_parameterGroup.ResumeLayout(true);
			_parameterGroup.Show();
		}

		private void CreateRowsAndAdd(ArrayList descriptors)
		{
			Control newControl = null;
			string[] names = null;

			foreach (IParameterDescriptor descriptor in descriptors)
			{
				// Reset on each pass, so a descriptor of an unsupported type adds no row instead
				// of re-adding the previous one.
				newControl = null;

				// Plain parameters get a row chosen by data type, lookup tables and logic managers
				// get their own rows, and any other descriptor is skipped.
				if (descriptor is ParameterDescriptor)
				{
					ParameterDescriptor paramDescriptor = (ParameterDescriptor)descriptor;

					// This is the default label; it is replaced further down when full names are
					// turned off.
					LocalizedString visibleName = ApplicationProperties.Singleton.DefaultParameterIdentifier(new DataAccess.ToolParameterName(null, paramDescriptor.Name));

					if (paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
					{
						newControl = new CheckBoxRow();
						((CheckBoxRow)newControl).ParameterName = paramDescriptor.Name;
						((CheckBoxRow)newControl).Identifier = visibleName;
						((CheckBoxRow)newControl).UpdateContinuously = false;
					}
					else if (paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
					{
						newControl = new EnumerationRow(paramDescriptor, visibleName, false, false);
						((EnumerationRow)newControl).UnitsText = new LocalizedString(paramDescriptor.Units);
					}
					else if (paramDescriptor.DataTypeDescriptor is StringDescriptor)
					{
						newControl = new StringRow();
						((StringRow)newControl).ParameterName = paramDescriptor.Name;
						((StringRow)newControl).Identifier = visibleName;
						((StringRow)newControl).UpdateContinuously = false;
						((StringRow)newControl).ReadOnly = false;

					}
					else if (paramDescriptor.DataTypeDescriptor is IntegerDescriptor || paramDescriptor.DataTypeDescriptor is FloatDescriptor || paramDescriptor.DataTypeDescriptor is FixedRealDescriptor)
					{
						newControl = new TextRow();
						((TextRow)newControl).ParameterName = paramDescriptor.Name;
						((TextRow)newControl).Identifier = visibleName;
						((TextRow)newControl).UnitsText = new LocalizedString(paramDescriptor.Units);
						((TextRow)newControl).UpdateContinuously = false;
						((TextRow)newControl).ReadOnly = false;
						((TextRow)newControl).NumberFormat = ApplicationProperties.Singleton.DecimalPrecision;
					}
					else if ((paramDescriptor.DataTypeDescriptor is WgTimeDescriptor) && (((WgTimeDescriptor)paramDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.WgFullPacked))
					{
						// Only the full packed time type gets a date-time row. Other time types
						// match no branch and produce no row.
						newControl = new DateTimeRow();
						((DateTimeRow)newControl).ParameterName = paramDescriptor.Name;
						((DateTimeRow)newControl).Identifier = visibleName;
						((DateTimeRow)newControl).UpdateContinuously = false;
						((DateTimeRow)newControl).ReadOnly = false;
					}
					else if (paramDescriptor.DataTypeDescriptor is IArrayDescriptor)
					{
                        newControl = new Array1DRow(new DataAccess.ToolParameterName(null, descriptor.Name), (ParameterDescriptor)descriptor);
					}
				}
				else if (descriptor is LookupTableDescriptor)
				{
					newControl = new LookupTableRow(new DataAccess.ToolParameterName(null, descriptor.Name), (LookupTableDescriptor)descriptor);
				}
				else if (descriptor is LogicManagerDescriptor)
				{
					newControl = new LogicManagerRow(new DataAccess.ToolParameterName(null, descriptor.Name), (LogicManagerDescriptor)descriptor);
				}

				// Every created row is cast to IParameterGroupRow without a check, so each row
				// type must implement it.
				if (newControl != null)
				{
					// A name made of the parts A, B and Limit is labelled Limit.
					if (!_displayFullParameterName)
					{
						// Get the array of names
						names = descriptor.Name.AsArray;
						((IParameterGroupRow)newControl).Identifier = new LocalizedString(names[names.Length - 1]);
					}
					
					// Add the row to the parameter group
					_parameterGroup.AddControl(newControl);
				}
			}
		}
	}
}
