/*
 * Persists a trend chart made of Plot child nodes plus a DataLog that holds the sample rate and
 * each plot's parameter value log. CreateControl registers that DataLog with a DataLogProvider,
 * hands it to an OldTrendChart and binds chart properties back to the descriptor. In design mode
 * the bindings also include Location and Size. The load constructor upgrades older formats: before
 * version 29 it rebuilds plots from flattened per-index entries, and before version 35 it rebuilds
 * the DataLog after deserialization finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending
{
	[Serializable]
    internal class OldTrendChartDescriptor : Node, IControlDescriptor, ITrendChartDescriptor, INotifyPropertyChanged
	{
		#region Private Properties
		private Rectangle _bounds = new Rectangle(0, 0, 625, 479);
		private TimeSpan _timeSpan = PlotView.DefaultTimespan;
		private DataLog _dataLog;
		private DataLogProvider _dataLogProvider;
		/// <summary>
		/// Keyed by the chart control. An entry is removed when that chart is disposed, when its
		/// binding moves to a clone, or when this descriptor is disposed.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
		#endregion Private Properties

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion Events

		#region Constructor
		private OldTrendChartDescriptor(OldTrendChartDescriptor other)
		{
			_bounds = other._bounds;
			_timeSpan = other._timeSpan;
			// The copy gets a fresh DataLog with the same sample rate. Each plot is cloned against
			// a new log added to that DataLog, so the copy and the source do not share logs.
			// _dataLogProvider is not copied, so CreateControl looks it up again.
			_dataLog = new DataLog {SampleRate = other.SampleRate};
			foreach (Plot plot in other.Plots)
			{
				var parameterValueLog = _dataLog.AddParameterValueLog(plot.ToolParameterName, plot.ParameterDescriptor, plot.Enumeration);
				var clone = new Plot(plot,parameterValueLog);
				AddChild(clone);
			}
		}

		public OldTrendChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
		{
			// Starts with one red plot for the given parameter, using DateTime.MaxValue and
			// TimeSpan.Zero.
			AddChild(new Plot(new SerializableColor(Color.Red), new ParameterValueLog(toolParameterName, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), new LocalizedString(parameterDescriptor.Units), parameterDescriptor, LocalizedEnumeration.NullLocalizedEnumeration), DateTime.MaxValue, TimeSpan.Zero));
			_dataLog = new DataLog();
		}

		//load constructor
		protected OldTrendChartDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;
			_bounds = (Rectangle) info.GetValue("Bounds", typeof (Rectangle));
			
			// Before version 29 the plots were stored as flat "Plots[i].Field" entries and are
			// turned back into child Plot nodes here. Before version 16 the count key was
			// "Plots.Length" instead of "Plots.Count".
			if((serializationContext != null) && (serializationContext.Version < 29))
			{ 
				int count;
				if (serializationContext.Version < 16)
				{
					count = info.GetInt32("Plots.Length");
				}
				else
				{
					count = info.GetInt32("Plots.Count");
				}

				for (int index = 0; index < count; index++)
				{
					ToolParameterName parameterName;
					// Older entries hold a bare ParameterName, which is wrapped in a
					// ToolParameterName whose first part is null.
					if (info.CanGetValue("Plots[" + index + "].ParameterName", typeof (ToolParameterName)))
					{
						parameterName = (ToolParameterName) info.GetValue("Plots[" + index + "].ParameterName", typeof (ToolParameterName));
					}
					else
					{
						parameterName = new ToolParameterName(null, (ParameterName) info.GetValue("Plots[" + index + "].ParameterName", typeof (ParameterName)));
					}

					var label = info.GetString("Plots[" + index + "].Label");
					var units = info.GetString("Plots[" + index + "].Units");
					var color = (Color) info.GetValue("Plots[" + index + "].Color", typeof (Color));
					var plot = new Plot(new SerializableColor((uint)color.ToArgb()), new ParameterValueLog(parameterName, new LocalizedString(label), new LocalizedString(units), null, LocalizedEnumeration.NullLocalizedEnumeration), DateTime.MaxValue, TimeSpan.Zero)
					{
						ShowSamples = info.GetBoolean("Plots[" + index + "].ShowSamples"),
						ScaleLow = info.GetSingle("Plots[" + index + "].ScaleLow"),
						ScaleHigh = info.GetSingle("Plots[" + index + "].ScaleHigh"),
						AutoScale = info.GetBoolean("Plots[" + index + "].AutoScale")
					};
					AddChild(plot);
				}
			}
			
			// From version 35 on (or with no context) the DataLog and TimeSpan are stored
			// directly. Earlier files stored the span as float seconds, so 60.0 becomes one
			// minute.
			if ((serializationContext == null) || (serializationContext.Version >= 35))
			{
				_dataLog = (DataLog) info.GetValue("_dataLog", typeof (DataLog));
				_timeSpan = (TimeSpan) info.GetValue("_timeSpan", typeof (TimeSpan));
			}
			else
			{
				_dataLog = new DataLog();
				
				_timeSpan = TimeSpan.FromSeconds(info.GetSingle("TimeSpan"));
				
				// serializationContext cannot be null here, because a null context takes the first
				// branch.
				serializationContext.DeserializationFinished += DeserializationFinished;
			}
		}

		private void DeserializationFinished(DocumentSerializationContext obj)
		{
			// Fills the empty DataLog with the log of every plot, so SampleRate and CreateControl
			// work with the plots' own logs.
			foreach (var plot in Plots)
			{
				_dataLog.Add(plot.ParameterValueLog);
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Bounds", _bounds);
			info.AddValue("_timeSpan", _timeSpan);
			info.AddValue("_dataLog",_dataLog);
		}

		public override void Dispose()
		{
			foreach (var pair in _bindings)
			{
				pair.Key.Disposed -= TrendChart_Disposed;
				pair.Value.Dispose();
			}
			_bindings.Clear();
			
			base.Dispose();
		}
		#endregion Constructor

		#region Public Properties
		public TimeSpan TimeSpan
		{
			get { return _timeSpan; }
			set
			{
				_timeSpan = value;
				SignalPropertyChanged("TimeSpan");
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

		public PlotCollection Plots
		{
			get
			{
				var collection = new PlotCollection();
				// Builds a new collection on each get, so changes to it do not reach the children
				// until it is assigned back. Every child must be a Plot or the cast throws.
				foreach (Plot node in Children)
				{
					collection.Add(node);
				}
				return collection;
			}
			set
			{
				// Sync step: plots not yet children are added, then children not in value are
				// removed. For children {A,B} and value {B,C}, C is added and A is removed.
				foreach (Plot plot in value)
				{
					if(!Children.Contains(plot))
					{
						AddChild(plot);
					}
				}
				// The copy of Children lets RemoveChild run without changing the list being
				// walked.
				var toRemove = new List<Node>(Children);
				foreach (Plot child in toRemove)
				{
					if (!value.Contains(child))
					{
						RemoveChild(child);
					}
				}
				SignalPropertyChanged("Plots");
			}
		}

		public int SampleRate
		{
			// Sample rate lives on the DataLog, not on this descriptor, so it is saved as part of
			// _dataLog.
			get { return _dataLog.SampleRate; }
			set
			{
				_dataLog.SampleRate = value;
				SignalPropertyChanged("SampleRate");
			}
		}
		#endregion Public Properties

		#region Public Methods
        public void SetDataLogProvider(DataLogProvider dataLogProvider)
        {
            _dataLogProvider = dataLogProvider;
        }
		#endregion Public Methods

		#region Private Methods
		private void SignalPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName) );
			}
			NotifyChanged();
		}
		#endregion Private Methods

		#region Interface IControlDescriptor
		public IControlDescriptor DeepCopy()
		{
			return new OldTrendChartDescriptor(this);
		}
		
		public IControlDescriptor DeepCopy(Control control)
		{
			var clone = new OldTrendChartDescriptor(this);
			if (_bindings.ContainsKey(control))
			{
				RemoveBindings(control as OldTrendChart);
				clone.AddBindings(control as OldTrendChart, true);
			}
			return clone;
		}

		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
		{
			var trendChart = new OldTrendChart {Tag = this, Bounds = _bounds};
			
			// A provider set through SetDataLogProvider takes priority. Otherwise serviceProvider
			// must supply one, or the next line fails on null.
			if (_dataLogProvider == null)
			{
				_dataLogProvider = (DataLogProvider)serviceProvider.GetService(typeof(DataLogProvider));
			}
			_dataLogProvider.AddAndActivateDataLog(_dataLog);
			trendChart.SetDataLog(_dataLog); 
			
			trendChart.Plots = Plots;
			trendChart.TimeSpan = _timeSpan;

			// Unlike ToolLabelDescriptor, charts are bound in both modes. isInDesignMode only
			// picks which properties are bound.
			AddBindings(trendChart, isInDesignMode);
			
			return trendChart;
		}

		private void AddBindings(OldTrendChart trendChart, bool isInDesignMode)
		{
			trendChart.Disposed += TrendChart_Disposed;
			if (isInDesignMode)
			{
				_bindings.Add(trendChart, new BindingCollection(this, trendChart, new[] { "Location", "Size", "TimeSpan", "SampleRate", "Plots" }));
			}
			else
			{
				// At runtime Location and Size are left out, so only the data settings stay
				// linked.
				_bindings.Add(trendChart, new BindingCollection(this, trendChart, new[] { "TimeSpan", "SampleRate", "Plots" }));
			}
		}

		private void RemoveBindings(OldTrendChart trendChart)
		{
			trendChart.Disposed -= TrendChart_Disposed;
			// The indexer throws if the chart has no binding. The Disposed handler is unhooked
			// first so it cannot fire for a chart that is already unbound.
			_bindings[trendChart].Dispose();
			_bindings.Remove(trendChart);
		}

		private void TrendChart_Disposed(object sender, EventArgs e)
		{
			RemoveBindings(sender as OldTrendChart);
		}
		#endregion

		#region Specify
		public override void Specify(IGraphRenderer formatter)
		{
			// Passes the sample rate and time span read through the properties, so the renderer
			// sees the DataLog's current rate.
			formatter.RenderTrendChart(SampleRate, TimeSpan, null , Location, Size, IsShared);
		}
		#endregion
	}
}
