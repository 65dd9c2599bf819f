/*
 * Describes a parameter group in a tool layout: a localized title, bounds, a right-separator flag,
 * and child row descriptors kept as Node children. CreateControl builds a ParameterGroup control
 * from this state and tags the control with the descriptor. In design mode it also records the
 * control in _bindings, so that a row added to or removed from one control updates the children
 * and rebuilds the rows of every other bound control. Serialization stores title, flag, size and
 * location, and reading handles older document versions with a plain-string title or rows stored
 * as numbered entries. The class also supports search, ordered export, localization indices and
 * sharing rows with other containers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    #region class ParameterGroup
    [Serializable]
    internal class ParameterGroupDescriptor : Node, IControlDescriptor, IDisposable, INotifyPropertyChanged, ISerializable, IExportable, IContainerControlDescriptor, ISearchable, ILocalizable
    {
        #region data
        #region members
        private bool _showRightSeparator;
        /// <summary>
        /// Maps each design-mode ParameterGroup control built from this descriptor to its property
        /// bindings; keys are added by CreateControl in design mode or moved here from another
        /// descriptor by DeepCopy or ShallowCopy.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        /// <summary>
        /// Default bounds of 300 by 50 at the origin, kept only by the public constructor; the
        /// other constructors overwrite them.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 300, 50);
        private LocalizedString _title;
        #endregion members
        #region temporary fields
        /// <summary>
        /// Set by CreateControl and then passed to each child's CreateControl in
        /// GetOrderedControls; it is not serialized, so a deserialized descriptor has none until
        /// CreateControl runs.
        /// </summary>
        [NonSerialized] private IServiceProvider _serviceProvider;
        #endregion temporary fields
        #region INotifyPropertyChanged members
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged members
        #endregion data


        #region construction
        /// <summary>
        /// A copy gets the same bounds and flag and a new LocalizedString built from the title. A
        /// deep copy adds copies of the children, while a shallow copy adds the very same child
        /// nodes. Bindings are not copied.
        /// </summary>
        private ParameterGroupDescriptor(ParameterGroupDescriptor descriptor, bool isDeepCopy)
        {
            // copy bounds and title
            _bounds = descriptor._bounds;
            _title = new LocalizedString(descriptor._title);
            _showRightSeparator = descriptor._showRightSeparator;

            // copy rows
            foreach (IControlDescriptor child in descriptor.Children)
            {
                AddChild(isDeepCopy ? child.DeepCopy() as Node : child as Node);
            }
        }

        public ParameterGroupDescriptor()
        {
            _title = new LocalizedString("Add Title Here");
        }
        #endregion construction

        #region serialization and cloning
        /// <summary>
        /// The keys written here must match those read by the serialization constructor below, and
        /// the bounds are stored as separate Size and Location values.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_showRightSeparator", _showRightSeparator);
            info.AddValue("_title", _title);

            info.AddValue("Size", _bounds.Size);
            info.AddValue("Location", _bounds.Location);
        }

        protected ParameterGroupDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            var documentContext = context.Context as DocumentSerializationContext;

            // A missing document context or a version above 30 reads the title as a
            // LocalizedString; version 30 or lower stored it as a plain string, which is wrapped
            // here.
            if (documentContext == null || documentContext.Version > 30)
            {
                _title = (LocalizedString)info.GetValue("_title", typeof(LocalizedString));
            }
            else
            {
                _title = new LocalizedString(info.GetString("_title")); 
            }

            _showRightSeparator = info.GetBoolean("_showRightSeparator");

            _bounds.Size = (Size)info.GetValue("Size", typeof (Size));
            _bounds.Location = (Point)info.GetValue("Location", typeof (Point));
            
            // load from old version?
            if (documentContext != null && documentContext.Version < 29)
            {
                var rowCount = (int)info.GetValue("RowCount", typeof (int));

                var legacyRows = new List<IControlDescriptor>();
                for (var i = 0; i < rowCount; i++)
                {
                    var rowDescriptor = (IControlDescriptor)info.GetValue("Row" + i, typeof (IControlDescriptor));
                    legacyRows.Add(rowDescriptor);
                }

                // Adding the rows is deferred until the whole document has been deserialized,
                // because objects fetched with GetValue inside this constructor may not yet be
                // fully populated.
                documentContext.DeserializationFinished += ctx =>
                                                           {
                                                               foreach (Node rowDescriptor in legacyRows)
                                                               {
                                                                   AddChild(rowDescriptor);
                                                               }
                                                           };
            }
        }
        #endregion serialization and cloning

        #region implement IDisposable
        /// <summary>
        /// The dictionary is cleared only after the loop, because changing a Dictionary while
        /// enumerating it throws.
        /// </summary>
        public override void Dispose()
        {
            foreach (var binding in _bindings)
            {
                binding.Key.Disposed -= ParameterGroup_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();

            base.Dispose();
        }
        #endregion implement IDisposable

        #region properties
        /// <summary>
        /// Each setter raises PropertyChanged with a name that must match the list given to
        /// BindingCollection in AddBindings, so bound controls stay in step.
        /// </summary>
        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                _title = value;
                SignalPropertyChanged("Title");
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                _bounds.Location = value;
                SignalPropertyChanged("Location");

            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                _bounds.Size = value;
                SignalPropertyChanged("Size");
            }
        }

        public bool ShowRightSeparator
        {
            get { return _showRightSeparator; }
            set
            {
                _showRightSeparator = value;
                SignalPropertyChanged("ShowRightSeparator");
            }
        }
        #endregion properties

        #region methods

        /// <summary>
        /// Listeners are notified first, then NotifyChanged on the base Node is called for every
        /// property change.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            NotifyChanged();
        }

        #region IControlDescriptor members
        public IControlDescriptor DeepCopy()
        {
            return new ParameterGroupDescriptor(this, true);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its binding moves to the copy. From then on,
        /// edits made on that control change the copy and no longer this descriptor.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var group = new ParameterGroupDescriptor(this, true);

            // bindings?
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as ParameterGroup);
                group.AddBindings(control as ParameterGroup);
            }

            return group;
        }

        /// <summary>
        /// Works like DeepCopy(Control), but the copy shares this descriptor's child nodes instead
        /// of copying them.
        /// </summary>
        public Node ShallowCopy(Control control)
        {
            var group = new ParameterGroupDescriptor(this, false);

            // bindings?
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as ParameterGroup);
                group.AddBindings(control as ParameterGroup);
            }

            return group;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            var parameterGroup = new ParameterGroup();
            // Tag links the control back to this descriptor, which the row handlers and the share
            // methods use to find nodes from controls.
            parameterGroup.Tag = this;
            parameterGroup.Title = _title;
            parameterGroup.ShowRightSeparator = _showRightSeparator;

            parameterGroup.Bounds = _bounds;

            // add rows
            AddRows(parameterGroup, isInDesignMode);

            // setup a binding list
            if (isInDesignMode)
            {
                AddBindings(parameterGroup);
            }

            return parameterGroup;
        }
        #endregion IControlDescriptor members
        #region IExportable members
        /// <summary>
        /// Only IExportable children are exported, ordered by ControlDescriptorLocationComparer,
        /// each under a name that extends hierarchicalName with this group's title text.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            var exportableChildren = new List<IControlDescriptor>();
            foreach (IControlDescriptor child in Children)
            {
                if (child is IExportable)
                    exportableChildren.Add(child);
            }

            exportableChildren.Sort(new ControlDescriptorLocationComparer());

            foreach (var child in exportableChildren)
            {
                var exportableChild = (IExportable)child;
                exportableChild.Export(paramDoc, new ParameterName(hierarchicalName, Title.ToString()), formatter, cultureInfo);
            }
        }

        #endregion IExportable members
        #region private
        private void AddBindings(ParameterGroup parameterGroup)
        {
            parameterGroup.RowAdded += ParameterGroup_RowAdded;
            parameterGroup.RowRemoved += ParameterGroup_RowRemoved;
            parameterGroup.Disposed += ParameterGroup_Disposed;

            var bindings = new BindingCollection(this, parameterGroup, new [] { "Title", "Location", "Size", "ShowRightSeparator" });
            // Dictionary.Add throws if the same control is bound twice.
            _bindings.Add(parameterGroup, bindings);
        }

        private void RemoveBindings(ParameterGroup parameterGroup)
        {
            parameterGroup.RowAdded -= ParameterGroup_RowAdded;
            parameterGroup.RowRemoved -= ParameterGroup_RowRemoved;
            parameterGroup.Disposed -= ParameterGroup_Disposed;

            // The indexer throws KeyNotFoundException when the control was never bound.
            _bindings[parameterGroup].Dispose();

            _bindings.Remove(parameterGroup);
        }


        /// <summary>
        /// Rows whose Tag is not one of this descriptor's children are ignored. Otherwise every
        /// other bound control is cleared and rebuilt from the children, while the control that
        /// raised the event is skipped because it already shows the change.
        /// </summary>
        void ParameterGroup_RowRemoved(Control row, ParameterGroup group)
        {
            if (!Children.Contains(row.Tag as Node))
            {
                return; // not one of mine
            }

            // remove the row
            RemoveChild(row.Tag as Node);

            // update the other bindings
            foreach (ParameterGroup parameterGroup in _bindings.Keys)
            {
                if (group != parameterGroup)
                {
                    parameterGroup.Clear();

                    AddRows(parameterGroup, true);
                }
            }
        }

        void ParameterGroup_RowAdded(Control row, ParameterGroup group)
        {
            // A row already present is ignored, so a rebuild that raises RowAdded again does not
            // add a duplicate child.
            if (Children.Contains(row.Tag as Node))
            {
                return; // already there
            }

            // add the row
            AddChild(row.Tag as Node);

            // update the other bindings
            foreach (ParameterGroup parameterGroup in _bindings.Keys)
            {
                if (group != parameterGroup)
                {
                    parameterGroup.Clear();

                    AddRows(parameterGroup, true);
                }
            }
        }

        /// <summary>
        /// A bound control that is disposed drops its own binding, so _bindings never keeps dead
        /// controls.
        /// </summary>
        void ParameterGroup_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as ParameterGroup);
        }

        private void AddRows(ParameterGroup parameterGroup, bool isInDesignMode)
        {
            var childList = GetOrderedControls(isInDesignMode);

            foreach (var columnDescriptor in childList)
            {
                parameterGroup.AddControl(columnDescriptor);
            }
        }

        /// <summary>
        /// New controls are created for every child on each call and sorted by Top, so rows appear
        /// in vertical order; for example, tops 40 and 10 give the row at 10 first.
        /// </summary>
        private List<Control> GetOrderedControls(bool isInDesignMode)
        {
            var childList = new List<Control>();

            // add row controls to list
            foreach (IControlDescriptor columnDescriptor in Children)
            {
                childList.Add(columnDescriptor.CreateControl(isInDesignMode, _serviceProvider));
            }

            // sort by top location
            childList.Sort(CompareControlsByTop);

            return childList;
        }

        int CompareControlsByTop(Control x, Control y)
        {
            return x.Top.CompareTo(y.Top);
        }

        #endregion private

        #region IContainerControlDescriptor
        /// <summary>
        /// Adds the shared control's descriptor as a child; a control whose descriptor is already a
        /// child is ignored.
        /// </summary>
        public void AddShare(Control control)
        {
            if (Children.Contains(control.Tag as Node))
            {
                return; // already there
            }

            // add the share
            AddChild(control.Tag as Node);
        }

        /// <summary>
        /// Instead of removing the shared child, replaces it with a private copy. A container gets
        /// a shallow copy that still shares its own children, and any other descriptor gets a deep
        /// copy. The control is passed along so that its binding moves to the copy.
        /// </summary>
        public void RemoveShare(Control control)
        {
            if (!Children.Contains(control.Tag as Node))
            {
                return; // it's not one of mine
            }

            Node newChild;

            // is it a container?
            var cd = control.Tag as IContainerControlDescriptor;
            if (cd != null)
            {
                newChild = cd.ShallowCopy(control);
                ReplaceChild(cd as Node, newChild);
            }
            else
            {
                var descriptor = control.Tag as IControlDescriptor;
                newChild = descriptor.DeepCopy(control) as Node;
                ReplaceChild(descriptor as Node, newChild);
            }
        }

        /// <summary>
        /// Only IParameterGroupRow controls may be shared, and sharing is refused when the row
        /// already has one of this group's parents as a parent. For example, if this group sits
        /// under pane P and the row is already a child of P, the result is false.
        /// </summary>
        public bool AllowShare(Control control)
        {
            // first check to make sure the control is a parameter group row
            var parameterGroupRow = control as IParameterGroupRow;

            // if the control is not a parameter group row - no sharing
            if (parameterGroupRow == null)
            {
                return false;
            }

            // grab the control node
            var controlNode = control.Tag as Node;

            // walk the parents of the Parameter Group to see if this pane is already there
            // if so, we don't allow sharing
            foreach (Node parent in Parents)
            {
                if (controlNode.Parents.Contains(parent))
                {
                    return false; // pane or sub-panes is already sharing this parameter row
                }
            }

            // we get here, the parameter row can be shared
            return true;
        }

        #endregion // IContainerControlDescriptor

        #region ISearchable Members
        public string DisplayName
        {
            get { return _title.ToString(); }
        }

        /// <summary>
        /// searchExpression is used as a regular expression. A title match adds one item with a
        /// false flag, and then the results of ISearchable children are appended in child order.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var results = new List<SearchResultItem>();

            if (Title != null)
            {
                if (Regex.IsMatch(Title.ToString(), searchExpression, options))
                {
                    results.Add(new SearchResultItem(false, Title.ToString()));
                }
            }

            foreach (Node child in Children)
            {
                if (child is ISearchable)
                {
                    results.AddRange(((ISearchable)child).SearchText(searchExpression, options, parameterDocument));
                }
            }
            return results;
        }
        #endregion ISearchable Members

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only the title's localization index is collected, since the title is the group's
            // only localized text.
            indices.Add(Title.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Going through the Title setter means the new index raises PropertyChanged and
            // NotifyChanged.
            Title = new LocalizedString(_title.DefaultText,
                                        LocalizationProvider.GetLocalizationIndex(null, _title.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text but drops the localization index, again through the setter.
            Title = new LocalizedString(_title.DefaultText);
        }

        #region ToolGraph.INode members
        public override void Specify(IGraphRenderer formatter)
        {
            // IsShared comes from the base Node and lets the renderer show shared groups
            // differently.
            formatter.RenderParameterGroup(Title, ShowRightSeparator, Location, Size, IsShared);
        }
        #endregion ToolGraph.INode members

        #endregion methods
    }
    #endregion class ParameterGroup
}
