using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    /// <summary>
    /// The saved model of a logic manager on a page: its parameter, title, the texts of its delays
    /// (from the SID at first) and the names shown for its inputs' values.
    /// </summary>
    [Serializable]
    internal class LogicManagerControlDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, IParameterAssociate, ILocalizable
    {
        /// <summary>
        /// Default size of a newly placed logic manager, kept until the control is moved or resized
        /// in the designer.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 648, 246);
        private readonly ToolParameterName _toolParameterName;
        private LocalizedString _title;
        private LocalizedString _delayOnText;
        private LocalizedString _delayOffText;
        private LocalizedString _delayOnUnits;
        private LocalizedString _delayOffUnits;
        private LocalizedEnumeration[] _inputEnumerations;
        private bool _showRightSeparator;
        private bool _updateContinuously = true;
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds the descriptor from the SID. CreateControl reads the first three input
        /// enumerations, so the SID must supply at least three; any further ones are kept but never
        /// shown.
        /// </summary>
        public LogicManagerControlDescriptor(ToolParameterName toolParameterName, LogicManagerDescriptor descriptor)
        {
            _toolParameterName = toolParameterName;
            _title = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            _delayOnText = new LocalizedString(descriptor.DelayOnText);
            _delayOffText = new LocalizedString(descriptor.DelayOffText);
            // Both unit texts start from the same SID text and can only differ once edited.
            _delayOnUnits = new LocalizedString(descriptor.DelayUnits);
            _delayOffUnits = new LocalizedString(descriptor.DelayUnits);
            _inputEnumerations = Array.ConvertAll(descriptor.InputEnumerations, enumeration => LocalizedEnumeration.Get(null, enumeration));
        }

        /// <summary>
        /// Copy used by DeepCopy. Bindings are not copied, so the copy starts with no control
        /// tracking it. The enumeration array is new, but its elements are the same objects as in
        /// the source.
        /// </summary>
        private LogicManagerControlDescriptor(LogicManagerControlDescriptor other)
        {
            _bounds = other._bounds;
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _title = new LocalizedString(other._title);
            _delayOnText = new LocalizedString(other._delayOnText);
            _delayOffText = new LocalizedString(other._delayOffText);
            _delayOnUnits = new LocalizedString(other._delayOnUnits);
            _delayOffUnits = new LocalizedString(other._delayOffUnits);
            _inputEnumerations = (LocalizedEnumeration[])other._inputEnumerations.Clone();
            _showRightSeparator = other._showRightSeparator;
            _updateContinuously = other._updateContinuously;
        }

        /// <summary>
        /// Keys must match GetObjectData exactly, or saved pages stop loading. The parameter name
        /// is stored under "_parameterName", not the field's name.
        /// </summary>
        protected LogicManagerControlDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            _title = (LocalizedString)info.GetValue("_title", typeof(LocalizedString));
            _delayOnText = (LocalizedString)info.GetValue("_delayOnText", typeof(LocalizedString));
            _delayOffText = (LocalizedString)info.GetValue("_delayOffText", typeof(LocalizedString));
            _delayOnUnits = (LocalizedString)info.GetValue("_delayOnUnits", typeof(LocalizedString));
            _delayOffUnits = (LocalizedString)info.GetValue("_delayOffUnits", typeof(LocalizedString));
            _inputEnumerations = (LocalizedEnumeration[])info.GetValue("_inputEnumerations", typeof(LocalizedEnumeration[]));
            _showRightSeparator = info.GetBoolean("_showRightSeparator");
            _updateContinuously = info.GetBoolean("_updateContinuously");
        }

        /// <summary>
        /// Every key written here is read back by the serialization constructor, so add or rename
        /// keys in both places.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_title", _title);
            info.AddValue("_delayOnText", _delayOnText);
            info.AddValue("_delayOffText", _delayOffText);
            info.AddValue("_delayOnUnits", _delayOnUnits);
            info.AddValue("_delayOffUnits", _delayOffUnits);
            info.AddValue("_inputEnumerations", _inputEnumerations);
            info.AddValue("_showRightSeparator", _showRightSeparator);
            info.AddValue("_updateContinuously", _updateContinuously);
        }

        /// <summary>
        /// Unhooks Disposed before disposing each binding. A control disposed later then cannot
        /// call RemoveBindings on the emptied dictionary, which would throw a KeyNotFoundException.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= LogicManagerDisposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        #region Properties

        public Point Location
        {
            get { return _bounds.Location; }
            // This works only because _bounds is a field. If it were a property, this would change
            // a copy of the struct.
            set { _bounds.Location = value; SignalPropertyChanged("Location"); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; SignalPropertyChanged("Size"); }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // Changes the ToolParameterName in place. The copy constructor gives each copy its own
            // instance, so copies are not affected.
            set { _toolParameterName.ParameterName = value; SignalPropertyChanged("ParameterName"); }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; SignalPropertyChanged("DeviceName"); }
        }

        public LocalizedString Title
        {
            get { return _title; }
            set { _title = value; SignalPropertyChanged("Title"); }
        }

        public LocalizedString DelayOnText
        {
            get { return _delayOnText; }
            set { _delayOnText = value; SignalPropertyChanged("DelayOnText"); }
        }

        public LocalizedString DelayOffText
        {
            get { return _delayOffText; }
            set { _delayOffText = value; SignalPropertyChanged("DelayOffText"); }
        }

        public LocalizedString DelayOnUnits
        {
            get { return _delayOnUnits; }
            set { _delayOnUnits = value; SignalPropertyChanged("DelayOnUnits"); }
        }

        public LocalizedString DelayOffUnits
        {
            get { return _delayOffUnits; }
            set { _delayOffUnits = value; SignalPropertyChanged("DelayOffUnits"); }
        }

        public bool ShowRightSeparator
        {
            get { return _showRightSeparator; }
            set { _showRightSeparator = value; SignalPropertyChanged("ShowRightSeparator"); }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set { _updateContinuously = value; SignalPropertyChanged("UpdateContinuously"); }
        }

        #endregion

        /// <summary>
        /// Every property setter comes through here. It updates the bound controls first, then
        /// marks the node as changed.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            NotifyChanged();
        }

        #region IControlDescriptor

        public IControlDescriptor DeepCopy()
        {
            return new LogicManagerControlDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its bindings move to the copy, so later
        /// designer edits on that control change the copy. An unbound control just gets a plain
        /// copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var copy = new LogicManagerControlDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                // Removed before adding so the control keeps one Disposed handler and belongs to
                // one descriptor only.
                RemoveBindings((LogicManager)control);
                copy.AddBindings((LogicManager)control);
            }
            return copy;
        }

        /// <summary>
        /// Only design mode binds the control back to this descriptor. At run time, changes on the
        /// control are not written here.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            var logicManager = new LogicManager
            {
                Tag = this,
                Bounds = _bounds,
                Title = _title,
                DelayOnText = _delayOnText,
                DelayOffText = _delayOffText,
                DelayOnUnits = _delayOnUnits,
                DelayOffUnits = _delayOffUnits,
                Input1Enumeration = _inputEnumerations[0],
                Input2Enumeration = _inputEnumerations[1],
                Input3Enumeration = _inputEnumerations[2],
                ShowRightSeparator = _showRightSeparator,
                UpdateContinuously = _updateContinuously,
                ParameterName = _toolParameterName.ParameterName,
                DeviceName = _toolParameterName.DeviceName
            };
            if (isInDesignMode)
            {
                AddBindings(logicManager);
            }
            return logicManager;
        }

        /// <summary>
        /// Add throws if the control is already bound. The input enumerations are not among the
        /// bound properties.
        /// </summary>
        private void AddBindings(LogicManager logicManager)
        {
            logicManager.Disposed += LogicManagerDisposed;
            _bindings.Add(logicManager, new BindingCollection(this, logicManager, "Location", "Size", "Title", "DelayOnText", "DelayOffText",
                "DelayOnUnits", "DelayOffUnits", "ShowRightSeparator", "UpdateContinuously", "ParameterName", "DeviceName"));
        }

        private void RemoveBindings(LogicManager logicManager)
        {
            logicManager.Disposed -= LogicManagerDisposed;
            _bindings[logicManager].Dispose();
            _bindings.Remove(logicManager);
        }

        /// <summary>
        /// Drops the bindings of a disposed control so this descriptor no longer holds it.
        /// </summary>
        private void LogicManagerDisposed(object sender, EventArgs e)
        {
            RemoveBindings((LogicManager)sender);
        }

        #endregion

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            foreach (LocalizedString text in new[] { _title, _delayOnText, _delayOffText, _delayOnUnits, _delayOffUnits })
            {
                indices.Add(text.LocalizationIndex);
            }
            foreach (LocalizedEnumeration enumeration in _inputEnumerations)
            {
                enumeration.AddLocalizationIndicesTo(indices);
            }
        }

        /// <summary>
        /// Sets the values through the properties so each change is signalled. The index comes from
        /// the parameter name and the default text, so two texts with equal default text get the
        /// same index. Both unit texts, which start from one SID text, do so unless edited.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            string[] owner = _toolParameterName.ParameterName.AsArray;
            Title = Indexed(owner, _title);
            DelayOnText = Indexed(owner, _delayOnText);
            DelayOffText = Indexed(owner, _delayOffText);
            DelayOnUnits = Indexed(owner, _delayOnUnits);
            DelayOffUnits = Indexed(owner, _delayOffUnits);
            foreach (LocalizedEnumeration enumeration in _inputEnumerations)
            {
                enumeration.AssignLocalizationIndices();
            }
        }

        /// <summary>
        /// Keeps only the default texts and drops their localization indices.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            Title = new LocalizedString(_title.DefaultText);
            DelayOnText = new LocalizedString(_delayOnText.DefaultText);
            DelayOffText = new LocalizedString(_delayOffText.DefaultText);
            DelayOnUnits = new LocalizedString(_delayOnUnits.DefaultText);
            DelayOffUnits = new LocalizedString(_delayOffUnits.DefaultText);
            foreach (LocalizedEnumeration enumeration in _inputEnumerations)
            {
                enumeration.ClearLocalizationIndicies();
            }
        }

        private static LocalizedString Indexed(string[] owner, LocalizedString text)
        {
            return new LocalizedString(text.DefaultText, LocalizationProvider.GetLocalizationIndex(owner, text.DefaultText));
        }

        #endregion

        /// <summary>
        /// The off-delay pair is passed before the on-delay pair. The input enumerations are not
        /// rendered.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderLogicManager(_toolParameterName, _title, _delayOffText, _delayOffUnits, _delayOnText, _delayOnUnits, _showRightSeparator,
                _updateContinuously, Location, Size, IsShared);
        }
    }
}
