using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// A tool page that holds tool controls.
	/// </summary>
	[Serializable]
	public class Page : Node, ISerializable, ISearchable, IContainerControlDescriptor, ILocalizable
	{
		public event Action<Page> NameChanged;
		private Point _scrollPosition = Point.Empty;
		/// <summary>
		/// Constructor.
		/// </summary>
		public Page(string name)
			: base()
		{
			// Every new page gets its own Guid, and Equals compares Guids, so two pages built with
			// the same name are never equal.
			_name = new LocalizedString(name);
			_guid = Guid.NewGuid();
		}

		/// <summary>
		/// Copy constructor. Makes deep copies of the contained controls only when requested.
		/// </summary>
		private Page(Page page, bool isDeepCopy) : base()
		{
			// Copies also get a fresh Guid. Because Equals compares Guids, a copy is never equal
			// to its source.
			_name = new LocalizedString(page._name);
			_guid = Guid.NewGuid();
			// Copy the controls
			foreach (IControlDescriptor control in page.Children)
			{
				// Without a deep copy, the same child node instances are added to both pages, so
				// the copy shares its controls with the source.
				AddChild((isDeepCopy) ? control.DeepCopy() as Node : control as Node);
			}
		}

		/// <summary>
		/// Copies a page and all of its controls.
		/// </summary>
		/// <returns></returns>
		public Page DeepCopy()
		{
			return new Page(this, true);
		}

		/// <summary>
		/// Copies a page and none of its controls.
		/// </summary>
		/// <returns></returns>
		public Node ShallowCopy(Control control)
		{
			// The control argument is not used. This overload is the form RemoveShare calls
			// through IContainerControlDescriptor.
			return ShallowCopy();
		}

		/// <summary>
		/// Copies a page and none of its controls.
		/// </summary>
		/// <returns></returns>
		public Page ShallowCopy()
		{
			return new Page(this, false);
		}

		/// <summary>
		/// Returns an object holding the data needed to serialize this object
		/// </summary>
		/// <param name="info">The information storage object</param>
		/// <param name="context">Context for serialization (currently unused)</param>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the name and Guid are written here. ScrollPosition is not written, so it
			// returns as Point.Empty after a round trip.
			base.GetObjectData(info, context);
			// The keys "_name" and "_guid" must match the names read in the deserialization
			// constructor.
			info.AddValue("_name", _name);
			info.AddValue("_guid", _guid);
		}

		/// <summary>
		/// This constructor is called by the runtime to deserialize the object
		/// </summary>
		/// <param name="info">The information storage object</param>
		/// <param name="context">Context for deserialization</param>
		protected Page(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
            // A null context, or a context of another type, is read as the current format.
            DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;

            // Versions above 30 store the name as a LocalizedString. Versions 30 and below store a
            // plain string, for example "Main", which is wrapped here.
            if (documentSerializationContext == null || documentSerializationContext.Version > 30)
            {
                _name = (LocalizedString)info.GetValue("_name", typeof(LocalizedString));
            }
            else
            {
                _name = new LocalizedString(info.GetString("_name"));
            }

            // Versions 19 and below stored no Guid. Loading the same old file twice therefore
            // gives two different Guids.
            if (documentSerializationContext == null || documentSerializationContext.Version > 19)
            {
                _guid = (Guid)info.GetValue("_guid", typeof(Guid));
            }
            else
            {
                _guid = Guid.NewGuid();
            }

            // Documents before version 29 kept the controls in a "_controls" list. They are held
            // here until FixupOnDeserializationFinished. With a null context this step is skipped.
            if (documentSerializationContext != null && documentSerializationContext.Version < 29)
            {
                _deserializedControls = (ArrayList)info.GetValue("_controls", typeof(ArrayList));
            }
        }
		
        /// <summary>
        /// Fixes up this initialized object after deserialization occurs on all objects.
        /// </summary>
        public void FixupOnDeserializationFinished()
        {
            // Children are added only after the whole graph is deserialized, because the list
            // items may not be complete while the constructor runs. Clearing the list makes any
            // later call do nothing.
            if (_deserializedControls != null)
            {
                foreach (Node node in _deserializedControls)
                {
                    AddChild(node);
                }
                
                _deserializedControls = null;
            }
        }
        
		/// <summary>
		/// Used to notify when a tool control has been added to this page.
		/// </summary>
		public event Action<Control> ControlAdded;

		/// <summary>
		/// Used to notify when a tool control has been removed from this page.
		/// </summary>
		public event Action<Control> ControlRemoved;


		/// <summary>
		/// Gets or sets the page name
		/// </summary>
		public LocalizedString Name
		{
            get { return _name; }
			set
			{
				// Assigning an equal name raises no events.
				if (!_name.Equals(value))
				{
					_name = value;

					// Change subscribers are notified before NameChanged subscribers.
					NotifyChanged();

					// Notify page name change subscribers
					if (NameChanged != null)
						NameChanged(this);
				}
			}
		}

		public Guid Guid
		{
			get { return _guid; }
		}
		
		/// <summary>
		/// Get the contents of the page in the form of an array
		/// </summary>
		/// <param name="serviceProvider">Service provider used to create the controls</param>
		/// <returns></returns>
		public Control[] GetContents(bool isInDesignMode, IServiceProvider serviceProvider)
		{
			// Each call creates new controls, one per child, in the same order as Children.
			Control[] controlArray = new Control[Children.Count];

			// Create each control using its visitor class
			int i = 0;
			foreach (IControlDescriptor control in Children)
			{
				controlArray[i] = control.CreateControl(isInDesignMode, serviceProvider);
				i++;
			}

			return controlArray;
		}

		/// <summary>
		/// Checks to see if the page has any controls
		/// </summary>
		/// <returns>True if there are no controls on the page, False otherwise</returns>
		public bool IsEmpty
		{
			get { return Children.Count == 0; }
		}

		/// <summary>
		/// Add a control to this page
		/// </summary>
		/// <param name="control">Control to add</param>
		public void AddControl(Control control)
		{
			// A control whose node is already a child is ignored and raises no ControlAdded.
			if (!Children.Contains(control.Tag as Node))
			{
				AddChild(control.Tag as Node);

				NotifyControlAdded(control);
			}
		}

		/// <summary>
		/// The base page accepts every type name. ToolHomePage narrows this list.
		/// </summary>
		public virtual bool CanParent(string typeName)
		{
			return true;
		}

		/// <summary>
		/// Call to notify the ControlAdded subscriber.
		/// </summary>
		/// <param name="control">Control that has been added</param>
		protected void NotifyControlAdded(Control control)
		{
			if (ControlAdded != null)
				ControlAdded(control);
		}

		/// <summary>
		/// Remove a control from this page
		/// </summary>
		/// <param name="control">Control to remove</param>
		public virtual void RemoveControl(Control control)
		{
			// Removing a control that is not on this page does nothing and raises no event.
			if (Children.Contains(control.Tag as Node))
			{
				RemoveChild(control.Tag as Node);

				NotifyControlRemoved(control);
			}
		}

		/// <summary>
		/// Call to notify the ControlRemoved subscriber.
		/// </summary>
		/// <param name="control">Control that has been removed</param>
		protected void NotifyControlRemoved(Control control)
		{
			if (ControlRemoved != null)
				ControlRemoved(control);
		}

		/// <summary>
		/// Add a control to this page
		/// </summary>
		/// <param name="control">Control to add</param>
		public void AddShare(Control control)
		{
			// Same as AddControl, but it never raises ControlAdded.
			if (!Children.Contains(control.Tag as Node))
			{
				AddChild(control.Tag as Node);
			}
		}

        /// <summary>
        /// Remove a control from this page
        /// </summary>
        /// <param name="control">Control to remove</param>
        public void RemoveShare(Control control)
        {
            if (Children.Contains(control.Tag as Node))
            {
                // The shared node is swapped for a copy. This page keeps an independent node, and
                // other pages keep the original. No ControlRemoved event is raised.
                Node replacement;
                IContainerControlDescriptor container = control.Tag as IContainerControlDescriptor;
                if (container != null)
                {
                    // Containers get a shallow copy, other descriptors a deep copy.
                    replacement = container.ShallowCopy(control);
                    ReplaceChild(container as Node, replacement);
                }
                else
                {
                    IControlDescriptor descriptor = control.Tag as IControlDescriptor;
                    replacement = descriptor.DeepCopy(control) as Node;
                    ReplaceChild(descriptor as Node, replacement);
                }
            }
		}

		/// <summary>
		/// Returns the name
		/// </summary>
		public string DisplayName
		{
            get { return Name.ToString(); }
		}

		public Point ScrollPosition
		{
			get { return _scrollPosition; }
			set { _scrollPosition = value; }
		}

		/// <summary>
		/// Returns the name displayed in all notebook tabs that contain this notebook page
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            return _name.ToString();
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		///  Checks whether the control can be shared (true) or if it can only be moved (false)
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public virtual bool AllowShare(Control control)
		{
			// Parameter group rows are not designed to be shared.
			return !(control is IParameterGroupRow);
		}

		/// <summary>
		/// Walks up the parent chain to the nearest PageView. Returns null if the top is reached
		/// without one.
		/// </summary>
		private PageView GetPageView(Control control)
		{
			if (control.Parent == null)
			{
				return null;
			}
			else if (control.Parent is PageView)
			{
				return control.Parent as PageView;
			}

			return GetPageView(control.Parent);
		}

		public virtual bool CanBeDeleted
		{
			get { return true; }
		}

		public virtual bool CanBeMoved
		{
			get { return true; }
		}

		private LocalizedString _name;
		private Guid _guid;
		private ArrayList _deserializedControls; // Temporary space that is only used for copying and serializing.

		/// <summary>
		/// Only IExportable children are exported, each under a name rooted at the page name, using
		/// the current culture.
		/// </summary>
		public void Export(IParameterDocument paramDoc, IExportFormatter formatter)
		{
			List<IControlDescriptor> exportableControls = new List<IControlDescriptor>();
			foreach (IControlDescriptor control in Children)
			{
				if (control is IExportable)
					exportableControls.Add(control);
			}

			// Make sure the controls are organized from top left to bottom right
			exportableControls.Sort(new ControlDescriptorLocationComparer());

			ParameterName pageParamName;
			foreach (IExportable exportable in exportableControls)
			{
				// A new name for each control, so each export starts from just the page name.
				pageParamName = new ParameterName();
				pageParamName.AddSubordinate(_name.ToString());
				exportable.Export(paramDoc, pageParamName, formatter, System.Globalization.CultureInfo.CurrentCulture);
			}
		}

		/// <summary>
		/// Returns true if both pages have the same name and equal, in the same order, contained controls.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public override bool Equals(object other)
		{
			Page otherPage = other as Page;

			if (otherPage == null)
			{
				return false;
			}

			// Controls are compared in order, and scroll position counts too.
			return Guid.Equals(otherPage.Guid) &&
				Name.Equals(otherPage.Name) &&
				ControlsEquals(otherPage) &&
				ScrollPosition.Equals(otherPage.ScrollPosition);
		}

		/// <summary>
		/// Returns true if both pages have the same number of contained controls and both controls are the same in order.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		private bool ControlsEquals(Page other)
		{
            return ChildrenEqual(other);
		}

		/// <summary>
		/// We often want to change a node's location in the tool tree, but 
		/// we want to keep the same node as our child.  This setting indicates 
		/// whether or not that is the case.
		/// </summary>
		public override bool ChildrenCanBeMoved
		{
            get { return true; }
		}

		public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
		{
			List<SearchResultItem> list = new List<SearchResultItem>();

			foreach (Node node in Children)
			{
                if (node is ISearchable)
                {
                    List<SearchResultItem> childList = ((ISearchable)node).SearchText(searchExpression, options, parameterDocument);
                    list.AddRange(childList);
                }
			}

			return list;
		}

        #region ILocalizable Members

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Page name
            indices.Add(Name.LocalizationIndex);
        }

        /// <summary>
        /// This goes through the Name setter, so NotifyChanged and NameChanged fire whenever the
        /// index changes the value.
        /// </summary>
        public void AssignLocalizationIndices()
        {
			// Page name
			Name = new LocalizedString(_name.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _name.DefaultText));
        }

        /// <summary>
        /// Also goes through the Name setter, so the events fire here as well.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            // Page name
            Name = new LocalizedString(_name.DefaultText);
        }

        #endregion ILocalizable Members

		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderPage(Name, Guid, IsShared);
		}
	}
}
