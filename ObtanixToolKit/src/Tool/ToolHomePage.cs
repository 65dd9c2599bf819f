using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// The home page of a tool.
	/// </summary>
	[Serializable]
	public class ToolHomePage : Page, IDisposable
	{
		/// <summary>
		/// Error message to user if they try to change the name
		/// </summary>
		public const string RenameError = "You cannot change the name of the home page.";

		/// <summary>
		/// The name given to the home page when one is created.
		/// </summary>
		public const string DefaultHomePageName = "Home";

		private ToolPropertiesPanelDescriptor _toolPropertiesDescriptor;
		private ToolProperties _toolProperties;

		#region Constructors

		/// <summary>
		/// With this constructor both tool-properties fields stay null.
		/// </summary>
		public ToolHomePage()
			: base(DefaultHomePageName)
		{
		}

		public ToolHomePage(ToolProperties toolProperties)
			: base(DefaultHomePageName)
		{
			_toolPropertiesDescriptor = new ToolPropertiesPanelDescriptor(toolProperties);
			_toolProperties = toolProperties;
			// Subscribes before the first add/remove. AddRemoveToolPropertiesPanelFromChildren
			// reads _toolProperties, so it must be set first.
			_toolProperties.PropertyChanged += this.ToolPropertiesPropertyChanged;
			AddRemoveToolPropertiesPanelFromChildren();
		}

		/// <summary>
		/// Unsubscribing drops the reference the tool properties hold to this page.
		/// </summary>
		public override void Dispose()
		{
			if (_toolProperties != null)
			{
				_toolProperties.PropertyChanged -= this.ToolPropertiesPropertyChanged;
				_toolProperties = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Returns an object holding the data needed to serialize this object
		/// </summary>
		/// <param name="info">The information storage object</param>
		/// <param name="context">Context for serialization (currently unused)</param>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// _toolProperties is not written. After loading it stays null until the ToolProperties
			// setter runs.
			info.AddValue("_toolPropertiesDescriptor", _toolPropertiesDescriptor);
		}

		/// <summary>
		/// This constructor is called by the runtime to deserialize the object
		/// </summary>
		/// <param name="info">The information storage object</param>
		/// <param name="context">Context for deserialization</param>
		protected ToolHomePage(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_toolPropertiesDescriptor = (ToolPropertiesPanelDescriptor)info.GetValue("_toolPropertiesDescriptor", typeof(ToolPropertiesPanelDescriptor));
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Sets the tool properties shown on the home page and subscribes to their changes.
		/// </summary>
		public ToolProperties ToolProperties
		{
			set
			{
				// Update the property descriptor
				if (_toolPropertiesDescriptor == null)
					_toolPropertiesDescriptor = new ToolPropertiesPanelDescriptor(value);
				else
					_toolPropertiesDescriptor.ToolProperties = value;

				// Subscribe to the new object's property changed event
				_toolProperties = value;
				_toolProperties.PropertyChanged += this.ToolPropertiesPropertyChanged;

				AddRemoveToolPropertiesPanelFromChildren();
			}
		}

		#endregion Properties

		#region Private Methods

		private void ToolPropertiesPropertyChanged(string property)
		{
			// Only this property changes whether the panel is a child.
			if (property.Equals("ShowPropertiesOnHomePage"))
			{
				AddRemoveToolPropertiesPanelFromChildren();
			}
		}

		private void AddRemoveToolPropertiesPanelFromChildren()
		{
			if (_toolProperties.ShowPropertiesOnHomePage == false)
			{
				// Explicitly remove the tool properties panel descriptor
				RemoveChild(_toolPropertiesDescriptor);

				// Subscribers receive null here, because no panel control instance is held.
				NotifyControlRemoved(null);
			}
			else if (!Children.Contains(_toolPropertiesDescriptor))
			{
				// Add the tool properties panel descriptor if it has not already been added.
				AddChild(_toolPropertiesDescriptor);

				// Construct the tool properties panel explicitly and notify that it has been added.
				NotifyControlAdded(_toolPropertiesDescriptor.CreateControl(true, null));
			}
		}
		#endregion Private Methods

		#region Overrides

		public override bool CanParent(string typeName)
		{
			// These must be full type names. Both the control and descriptor names are listed for
			// labels and images, but only the control name for the properties panel.
			return typeName.Equals("Obtanix.ToolKit.Tool.ToolLabel") ||
				   typeName.Equals("Obtanix.ToolKit.Tool.ToolLabelDescriptor") ||
				   typeName.Equals("Obtanix.ToolKit.Tool.StaticImage") ||
				   typeName.Equals("Obtanix.ToolKit.Tool.StaticImageDescriptor") ||
				   typeName.Equals("Obtanix.ToolKit.Tool.ToolPropertiesPanel");
		}

		public override bool AllowShare(Control control)
		{
			return control is ToolLabel || control is StaticImage || control is ToolPropertiesPanel;
		}

		/// <summary>
		/// The home page is fixed: it cannot be deleted or moved.
		/// </summary>
		public override bool CanBeDeleted
		{
			get { return false; }
		}

		public override bool CanBeMoved
		{
			get { return false; }
		}

		public override void RemoveControl(Control control)
		{
			// Removing the tool properties panel turns off its display on the home page
			if (control is ToolPropertiesPanel && Children.Contains(control.Tag as Node))
			{
				// Clears the flag before the base removal, so the stored setting matches what the
				// page shows.
				_toolProperties.ShowPropertiesOnHomePage = false;
			}
			
			base.RemoveControl(control);
		}
		#endregion Overrides
	}
}
