/*
 * A chart series that keeps two lists in step: the observable DataPoints collection that views
 * edit, and the node's children. Any change to the collection is reconciled in DataPointsChanged,
 * which removes, attaches, registers and reorders children, then raises ValueChanged. Settings are
 * serialized by key, and the collection is rebuilt from the children in OnDeserialization. The
 * registry and polling provider passed to Register are kept, so points added later register too.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// One line of an X-Y chart: its data points (its children, in order) and how it is drawn. A
    /// change of a point's value raises ValueChanged; a change of a setting, PropertyChanged. The
    /// series registers its points with the parameter registry, so points naming a parameter follow
    /// its value.
    /// </summary>
    [Serializable]
    public class DataSeries : Node, ISerializable, INotifyPropertyChanged, IDeserializationCallback, IParameterDocumentUserRegistryUser
    {
        private string _name;
        private SerializableColor _color = new SerializableColor(System.Drawing.Color.RoyalBlue);
        private double _lineThickness = 2;
        private double _dataPointSize = 4;
        private bool _showDataPoints = true;
        private bool _isClosed;

        /// <summary>
        /// Not serialized: the collection is rebuilt from the children, and the registry links are
        /// restored by a new Register call.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<DataPoint> _dataPoints;
        [NonSerialized]
        private ParameterDocumentUserRegistry _registry;
        [NonSerialized]
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

        public event Action ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public DataSeries(string name, IServiceProvider serviceProvider)
        {
            _name = name;
            ServiceProvider = serviceProvider;
            InitializeDataPoints();
        }

        /// <summary>
        /// A copy with the same settings and copies of the points, not registered.
        /// </summary>
        public DataSeries(DataSeries other)
            : this(other._name, other.ServiceProvider)
        {
            // Adding the copies below goes through DataPointsChanged, which attaches them as
            // children. No registry is stored yet, so none of them is registered.
            _color = other._color;
            _lineThickness = other._lineThickness;
            _dataPointSize = other._dataPointSize;
            _showDataPoints = other._showDataPoints;
            _isClosed = other._isClosed;
            foreach (DataPoint dataPoint in other.DataPoints)
            {
                _dataPoints.Add(new DataPoint(dataPoint));
            }
        }

        protected DataSeries(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The collection is not built here; OnDeserialization builds it from the children once
            // deserialization is complete.
            _name = info.GetString("_name");
            _color = (SerializableColor)info.GetValue("_color", typeof(SerializableColor));
            _lineThickness = info.GetDouble("_lineThickness");
            _dataPointSize = info.GetDouble("_dataPointSize");
            _showDataPoints = info.GetBoolean("_showDataPoints");
            _isClosed = info.GetBoolean("_isClosed");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The keys must match the ones the deserialization constructor reads back.
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_color", _color);
            info.AddValue("_lineThickness", _lineThickness);
            info.AddValue("_dataPointSize", _dataPointSize);
            info.AddValue("_showDataPoints", _showDataPoints);
            info.AddValue("_isClosed", _isClosed);
        }

        /// <summary>
        /// The points are the children read back with the series.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            InitializeDataPoints();
        }

        private void InitializeDataPoints()
        {
            // Points are taken from the existing children in child order. The handler is hooked
            // only afterwards, so building the collection raises no change.
            _dataPoints = new ObservableCollection<DataPoint>(Children.OfType<DataPoint>());
            foreach (DataPoint dataPoint in _dataPoints)
            {
                Attach(dataPoint);
            }
            _dataPoints.CollectionChanged += DataPointsChanged;
        }

        #region Properties

        [Category("Appearance"), Description("The name of the data series.")]
        public string Name
        {
            get { return _name; }
            set { _name = value; SignalPropertyChanged("Name"); }
        }

        [Category("Appearance"), Description("The color of the line and its data points.")]
        public SerializableColor Color
        {
            get { return _color; }
            set { _color = value; SignalPropertyChanged("Color"); }
        }

        [Category("Appearance"), DisplayName("Line Thickness"), Description("The thickness of the lines between the data points.")]
        public double LineThickness
        {
            get { return _lineThickness; }
            set { _lineThickness = value; SignalPropertyChanged("LineThickness"); }
        }

        [Category("Appearance"), DisplayName("Data Point Size"), Description("The size of the data points.")]
        public double DataPointSize
        {
            get { return _dataPointSize; }
            set { _dataPointSize = value; SignalPropertyChanged("DataPointSize"); }
        }

        [Category("Appearance"), DisplayName("Show Data Points"), Description("Whether the data points are marked.")]
        public bool ShowDataPoints
        {
            get { return _showDataPoints; }
            set { _showDataPoints = value; SignalPropertyChanged("ShowDataPoints"); }
        }

        [Category("Appearance"), DisplayName("Closed"), Description("Whether the last data point is joined to the first.")]
        public bool IsClosed
        {
            get { return _isClosed; }
            set { _isClosed = value; SignalPropertyChanged("IsClosed"); }
        }

        /// <summary>
        /// The points in drawing order; adding or removing one adds or removes the child.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<DataPoint> DataPoints
        {
            get { return _dataPoints; }
        }

        /// <summary>
        /// A series can be drawn when it has points and each has both its values.
        /// </summary>
        [Browsable(false)]
        public bool IsValued
        {
            // An empty series is never valued.
            get { return _dataPoints.Count > 0 && _dataPoints.All(dataPoint => dataPoint.IsValued); }
        }

        /// <summary>
        /// The points take the provider with which they turn a parameter name into a value.
        /// </summary>
        public override IServiceProvider ServiceProvider
        {
            get { return base.ServiceProvider; }
            set
            {
                base.ServiceProvider = value;
                // In the constructor this setter runs before the collection exists, hence the null
                // check. After that, every point follows the new provider.
                if (_dataPoints != null)
                {
                    foreach (DataPoint dataPoint in _dataPoints)
                    {
                        dataPoint.ServiceProvider = value;
                    }
                }
            }
        }

        #endregion

        private void DataPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Children no longer in the collection have been removed, so each is unhooked and
            // unregistered before the child goes. For example, removing B from A, B, C leaves B
            // only among the children, so B is dropped here.
            foreach (DataPoint dataPoint in Children.OfType<DataPoint>().Except(_dataPoints).ToList())
            {
                dataPoint.ValueChanged -= SignalValueChanged;
                if (_registry != null)
                {
                    dataPoint.Unregister(_registry);
                }
                RemoveChild(dataPoint);
            }
            // Points that are in the collection but not among the children have been added. They
            // join the registry only if the series is registered now.
            foreach (DataPoint dataPoint in _dataPoints.Except(Children.OfType<DataPoint>()).ToList())
            {
                Attach(dataPoint);
                if (_registry != null)
                {
                    dataPoint.Register(_registry, _pollingGroupProvider);
                }
            }
            // The children follow the order of the points.
            for (int i = 0; i < _dataPoints.Count; i++)
            {
                // Each point's child is moved to the point's index. After moving C to the front of
                // the collection, C goes to child index 0, and the loop then checks the rest in
                // turn.
                if (Children.IndexOf(_dataPoints[i]) != i)
                {
                    MoveChild(_dataPoints[i], i);
                }
            }
            // Any change to the point list changes the plotted line, so ValueChanged is raised
            // along with the node's change notice.
            SignalValueChanged();
            NotifyChanged();
        }

        private void Attach(DataPoint dataPoint)
        {
            // Each point gets the series' provider, and its value changes are forwarded as the
            // series' ValueChanged.
            dataPoint.ServiceProvider = ServiceProvider;
            dataPoint.ValueChanged += SignalValueChanged;
            AddChild(dataPoint);
        }

        private void SignalValueChanged()
        {
            ValueChanged?.Invoke();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Setting changes also mark the node as changed.
            NotifyChanged();
        }

        #region IParameterDocumentUserRegistryUser

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Kept so that points added after registration register with the same registry and
            // provider.
            _registry = registrationService;
            _pollingGroupProvider = pollingGroupProvider;
            foreach (DataPoint dataPoint in _dataPoints)
            {
                dataPoint.Register(registrationService, pollingGroupProvider);
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // The stored registry is used, not the argument; calling this when the series is not
            // registered does nothing.
            if (_registry == null)
            {
                return;
            }
            foreach (DataPoint dataPoint in _dataPoints)
            {
                dataPoint.Unregister(_registry);
            }
            _registry = null;
            _pollingGroupProvider = null;
        }

        #endregion

        public override string ToString()
        {
            return _name;
        }
    }
}
