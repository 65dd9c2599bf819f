/*
 * Draws logged parameter values as up to 16 colored plots over a time window that ends at
 * _newestTimeInView, either as a scrolling strip chart or as an oscilloscope sweep with a wiper
 * line. X coordinates are milliseconds since _baseTime, which UpdateViewTimes sets to the newest
 * time minus the time span. OnPaint moves the newest time to the log's last update unless the view
 * is frozen, then draws the grid and maps each plot through scale and translate transforms.
 * Scrolling, freezing, span changes and new log data all rebase the window and push it to each
 * plot through SynchronizeWithDataLog. SetDataLog must run before AddPlot, Frozen, ScrollTo or
 * Export, which use _dataLog without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.Trending
{
    internal class PlotView : Panel
    {
        #region Constants
        private const int WiperWidth = 2;
        /// <summary>
        /// Also used as the DefaultValue string of TimeSpan; parsed as hours:minutes:seconds, so 20
        /// seconds.
        /// </summary>
        public const string DefaultTimespanString = "0:0:20";
        public const int SampleRateMin = 10;
		public const int SampleRateMax = 250;
		private const float GridLineWidth = 1f;
		/// <summary>
		/// Ten divisions give nine interior grid lines; the edges are not drawn.
		/// </summary>
		private const float TimeDivisionsCount = 10f;
		private const float YDivisionCount = 10f;
		/// <summary>
		/// Equal to the number of entries in _penColors, so each plot AddPlot accepts can get its
		/// own color.
		/// </summary>
		private const int MaxParameterCount = 16;
        #endregion

        #region Data Members
        #region Constants
        public static readonly TimeSpan DefaultTimespan = TimeSpan.Parse(DefaultTimespanString);
		public static readonly TimeSpan TimeSpanMin = TimeSpan.FromSeconds(1);
		public static readonly TimeSpan BasicTimeSpanMax = TimeSpan.FromDays(12);
		public static readonly TimeSpan AdvancedTimeSpanMax = TimeSpan.FromDays(50 * 365);
		#endregion
		private readonly Color _wiperColor = Color.Gray;
		private readonly Color _backgroundColor = Color.Black;
		private readonly Color[] _penColors = new Color[] { 
			Color.Red, Color.Green, Color.Blue, Color.Yellow,
			Color.Magenta, Color.Orange, Color.Cyan, Color.Lime,
			Color.Pink, Color.LightSkyBlue, Color.DarkMagenta, Color.Maroon, 
			Color.DarkGoldenrod, Color.Navy, Color.White, Color.DarkCyan };
		private readonly PlotCollection _plots = new PlotCollection();
		/// <summary>
		/// Left edge of the current oscilloscope sweep, in milliseconds after _baseTime; it only
		/// moves forward in whole time spans.
		/// </summary>
		private double _leftEdgeTimeOscilloscope;
		/// <summary>
		/// Recomputed on every paint; e.g. a 400-pixel width and a 20 s span give 0.02 pixels per
		/// millisecond.
		/// </summary>
		private float _pixelPerTimeUnit;
		private System.ComponentModel.Container _components;
        private TimeSpan _timeSpan = DefaultTimespan;
        private DataLog _dataLog;
        /// <summary>
        /// Stays at MaxValue until SetDataLog or a scroll sets a real time.
        /// </summary>
        private DateTime _newestTimeInView = DateTime.MaxValue;
        private DateTime _baseTime;
        private bool _frozen;
        #endregion
		
		#region Constructor, Dispose

		public PlotView()
		{
			InitializeComponent();
            BackColor = _backgroundColor;
			BorderStyle = BorderStyle.Fixed3D;
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			// The view listens to its own collection, so any plot added or removed by any route
			// gets its repaint hook and log cleanup.
			_plots.ListChanged += _plots_ListChanged;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if(disposing)
				{
					_plots.ListChanged -= _plots_ListChanged;
					foreach (Plot plot in _plots)
					{
						plot.PlotChanged -= PlotChanged;
					}

					if (_components != null)
					{
						_components.Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_components = new System.ComponentModel.Container();
		}
		#endregion
		
		#region Properties

		public PlotCollection Plots
		{
			get { return _plots; }
			// Does not replace the collection; value is passed to _plots.Add and then every plot
			// is resynchronized.
			set
			{
				_plots.Add(value);
				SynchronizeWithDataLog();
			}
		}
		
		[DefaultValue(DefaultTimespanString)]
		public TimeSpan TimeSpan
		{
			get { return _timeSpan; }
			set
			{
				if(value == _timeSpan) { return; }
				_timeSpan = value;
				// Without a data log only the span is stored; the base time is rebuilt once
				// DataLogDataChanged runs.
				if (_dataLog != null)
				{
					UpdateViewTimes();
					SynchronizeWithDataLog();
				}
				Invalidate();
			}
		}

		public PlottingStyle PlottingStyle { get; set; }

		[DefaultValue(false)]
		public bool Frozen
		{
			get { return _frozen; }
			set
			{
				if(value == _frozen) { return; }
				_frozen = value;
				// The window jumps to the log's latest time before the plots unfreeze, so Unfreeze
				// receives the new base time.
				if(!_frozen)
				{
					_newestTimeInView = _dataLog.LastUpdateTime;
                    UpdateViewTimes();
				}
                foreach(var plot in _plots)
                {
                    if(_frozen)
                    {
                        plot.Freeze();
                    }
                    else
                    {
                        plot.Unfreeze(_dataLog, _baseTime, _timeSpan);
                    }
                }
			}
		}

		public event PlotCollection.PlotListChangedEventHandler PlotListChanged
		{
			add { _plots.ListChanged += value; }
			remove { _plots.ListChanged -= value; }
		}

        public void SetDataLog(DataLog dataLog)
	    {
		    // dataLog must not be null, because DataLogDataChanged reads HasData at once.
		    _dataLog = dataLog; 
            DataLogDataChanged();
	    }

	    public ParameterName ParameterName {
            get { return null; }
        }

        internal DateTime LatestTimeInView { get { return _newestTimeInView; } }
		#endregion

		#region Methods

		public static void AssertIsValidSampleRate(int value)
		{
			if (value < SampleRateMin || value > SampleRateMax)
			{
				throw new ArgumentException("'" + value + "' is outside of the valid range.  Sample rate must be between " + SampleRateMin + " and " + SampleRateMax + ".");
			}
		}

		public static void AssertIsValidTimeSpan(TimeSpan value)
		{
			// Checked against BasicTimeSpanMax, so anything over 12 days throws.
			if (value < TimeSpanMin || value > BasicTimeSpanMax)
			{
				throw new ArgumentException("'" + value + "' is outside of the valid range.  Time span must be between " + TimeSpanMin + " and " + BasicTimeSpanMax + ".");
			}
		}

        public void Clear()
        {
            // Zero is moved forward to the current sweep by UpdateOscilloscopeLeftEdgeTime at the
            // next paint.
            _leftEdgeTimeOscilloscope = 0;
            foreach (var plot in _plots)
            {
                plot.Clear();
            }
        }

		private void PaintGrid(Graphics g)
		{
			using (Pen grayLine = new Pen(Color.Gray, GridLineWidth))
			{
				grayLine.DashStyle = DashStyle.Dot;
				float timeDivisionWidth = ClientSize.Width / TimeDivisionsCount;
				for (int i = 1; i < TimeDivisionsCount; i++)
				{
					g.DrawLine(grayLine, i * timeDivisionWidth, ClientRectangle.Top, i * timeDivisionWidth, ClientRectangle.Bottom);
				}

				float yDivisionWidth = ClientSize.Height / YDivisionCount;
				for (int i = 1; i < YDivisionCount; i++)
				{
					g.DrawLine(grayLine, ClientRectangle.Left, i * yDivisionWidth, ClientRectangle.Right, i * yDivisionWidth);
				}
			}
		}

		private void PaintStripChart(Graphics g)
		{
			foreach (var plot in _plots)
			{
                try
				{
					plot.UpdateAutoScale();
					// Translate is prepended and scale appended, so a point (t, v) lands at x = (t
					// - OldestTime) * pixels per ms and y = (ScaleHigh - v) * Height / (ScaleHigh
					// - ScaleLow). With height 200 and scale 0 to 10, v = 10 is at the top and v =
					// 0 at y 200.
					g.ScaleTransform(_pixelPerTimeUnit, -ClientSize.Height / (plot.ScaleHigh - plot.ScaleLow), MatrixOrder.Append);
					g.TranslateTransform(-OldestTime, -plot.ScaleHigh, MatrixOrder.Prepend);
					plot.Paint(g, _dataLog);
				}
                catch (Exception exception)
                {
                    // A failing plot is only traced; the transform is still reset below, so the
                    // next plot starts from identity.
                    System.Diagnostics.Trace.WriteLine("Error painting strip chart plot: " + plot.Label + " " + exception);
                }
				g.ResetTransform();
			}
		}

		private void PaintOscilloscope(Graphics g)
		{
            UpdateOscilloscopeLeftEdgeTime();
			foreach (Plot plot in _plots)
			{
				plot.UpdateAutoScale();
				g.ScaleTransform(_pixelPerTimeUnit, -ClientSize.Height / (plot.ScaleHigh - plot.ScaleLow), MatrixOrder.Append);
				g.TranslateTransform((float)(-_leftEdgeTimeOscilloscope), -plot.ScaleHigh, MatrixOrder.Prepend);

				// First pass draws the current sweep, with data at _leftEdgeTimeOscilloscope at x
				// 0.
				plot.Paint(g, _dataLog);

				// The added span shifts the previous sweep's data onto the same pixels, and the
				// clip limits it to times from 99% of a span before the newest time. Example: span
				// 20000 ms, 400 pixels, left edge 40000, newest 45000: the wiper is at x 100 and
				// old data starts at x 104.
				g.TranslateTransform((float)_timeSpan.TotalMilliseconds, 0, MatrixOrder.Prepend);
				RectangleF clip = g.ClipBounds;
                float oldClipX = clip.X;
				clip.X = (float) ((_newestTimeInView - _baseTime).TotalMilliseconds - _timeSpan.TotalMilliseconds * 0.99);
                g.SetClip(clip);

				plot.Paint(g, _dataLog);
                clip.X = oldClipX;
                g.SetClip(clip);
				g.ResetTransform();
			}
			PaintWiper(g);
		}

        private void UpdateOscilloscopeLeftEdgeTime()
        {
            var start = OldestTime;
            if (_leftEdgeTimeOscilloscope <= start)
            {
                // Advances by whole spans; with the left edge at 0, oldest time 25000 and span
                // 20000, Math.Ceiling gives 2 and the edge becomes 40000. An edge equal to the
                // oldest time stays put.
                _leftEdgeTimeOscilloscope += _timeSpan.TotalMilliseconds * Math.Ceiling((start - _leftEdgeTimeOscilloscope) / _timeSpan.TotalMilliseconds);
            }
        }

        private void PaintWiper(Graphics g)
		{
			// Called after the plot loop reset the transform, so the wiper sits at (newest - left
			// edge) * pixels per ms.
			g.TranslateTransform((float)(-_leftEdgeTimeOscilloscope), 0, MatrixOrder.Prepend);
			g.ScaleTransform(_pixelPerTimeUnit, 1, MatrixOrder.Append);

			using(Pen wiper = new Pen(_wiperColor, WiperWidth))
			{
				// Cancels the horizontal time scale on the pen, keeping the line WiperWidth pixels
				// wide.
				wiper.ScaleTransform(1 / _pixelPerTimeUnit, 1);
				g.DrawLine(wiper, (float) (_newestTimeInView - _baseTime).TotalMilliseconds, ClientRectangle.Top, (float) (_newestTimeInView - _baseTime).TotalMilliseconds, ClientRectangle.Bottom);
			}
		}

		public void UpdateDynamicDisplay()
		{
			Invalidate();
		}

        public Plot AddPlot(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {
	        // Returns null both when 16 plots exist and when the parameter is already plotted; the
	        // caller cannot tell these apart.
	        if(_plots.Count >= MaxParameterCount)
	        {
		        return null;
	        }
			
			foreach (Plot plot in _plots)
			{
				if (plot.ToolParameterName.Equals(toolParameterName))
				{
					return null;
				}
			}
			// Adding to _plots raises ListChanged, whose handler hooks PlotChanged for the new
			// plot.
			Plot newPlot = new Plot(GetNextColor(), _dataLog.AddParameterValueLog(toolParameterName, label, units, paramDescriptor, enumeration), _baseTime, _timeSpan);
			_plots.Add(newPlot);
			return newPlot;
        }

        public void RemovePlot (Plot plot)
        {
            // Removal raises ItemDeleted, which also removes the plot's value log from the data
            // log.
            _plots.Remove(plot);
        }

		private void _plots_ListChanged(object sender, PlotListChangedEventArgs e)
		{
			if(e.ListChangedType == ListChangedType.ItemDeleted)
			{
				_dataLog.Remove(e.OldPlot.ParameterValueLog);
				e.OldPlot.PlotChanged -= PlotChanged;
			}
			if(e.ListChangedType == ListChangedType.ItemAdded)
			{
				e.NewPlot.PlotChanged += PlotChanged;
			}
		}

		private void PlotChanged(Plot changedPlot)
		{
			Invalidate();
		}

		private SerializableColor GetNextColor()
		{
			// Takes the first palette color no plot uses, and red when all 16 are taken.
			foreach (var unusedColor in _penColors)
			{
				var pointIsUsed = false;
				var newColor = new SerializableColor(unusedColor);
				foreach (var plot in _plots)
				{
					if (plot.Color.Equals(newColor))
					{
						pointIsUsed = true;
						break;
					}
				}
				if (!pointIsUsed)
				{
					return newColor;
				}
			}

			return new SerializableColor(_penColors[0]);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);

            // Live updating happens here: the newest time follows the log while _baseTime stays,
            // so OldestTime keeps growing.
            if (!Frozen && _dataLog != null && _dataLog.HasData)
            {
                _newestTimeInView = _dataLog.LastUpdateTime;
            }
			PaintGrid(pe.Graphics);

            _pixelPerTimeUnit = (float)(ClientSize.Width / _timeSpan.TotalMilliseconds);
			pe.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			if (PlottingStyle == PlottingStyle.Oscilloscope)
			{
				PaintOscilloscope(pe.Graphics);
			}
			else
			{
				PaintStripChart(pe.Graphics);
			}
		}

		public void Export()
		{
			SaveFileDialog fileDialog = new SaveFileDialog();
			FileStream fileStream = null;
			try
			{
				fileDialog.Filter = "Web Page (*.htm)|*.htm";
				// Cancelling returns before the cursor changes; the finally block still disposes
				// the dialog.
				if (fileDialog.ShowDialog() == DialogResult.Cancel)
				{
					return;
				}

				Cursor = Cursors.WaitCursor;
				fileStream = new FileStream(fileDialog.FileName, FileMode.Create);
                // Exports exactly the visible window, from newest minus span to newest.
                _dataLog.WriteHTMLPlotData(fileStream, _newestTimeInView - _timeSpan, _timeSpan);
			}
			catch (OutOfMemoryException)
			{
				MessageBox.Show(this, "Not enough memory to complete the operation. Narrow the timespan and try again.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			catch (Exception exception)
			{
				MessageBox.Show(this, "Error exporting to file.\n\n" + exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			finally
			{
				Cursor = Cursors.Default;
				fileDialog.Dispose();

				if (fileStream != null)
				{
					fileStream.Close();
					fileStream = null;
				}
			}

		}

		private float OldestTime
		{
            // Zero right after UpdateViewTimes, and grows by the milliseconds the newest time has
            // since advanced.
            get { return (float) (_newestTimeInView - _baseTime - _timeSpan).TotalMilliseconds; }
		}

		private void UpdateViewTimes()
		{
            try
            {
                _baseTime = _newestTimeInView - _timeSpan;
            }
            catch(ArgumentOutOfRangeException)
            {
                // Subtracting the span can fall below DateTime.MinValue; the base time is then
                // clamped there.
                _baseTime = DateTime.MinValue;
            }
		    _leftEdgeTimeOscilloscope = 0;
		}

		/// <summary>
		/// Returns a valid time that differs from the proposed time as little as possible.
		/// </summary>
		private DateTime GetValidTargetTime(DateTime proposedTargetTime)
		{
			DateTime targetTime = proposedTargetTime;
			if (proposedTargetTime < _newestTimeInView)
			{
				// Scrolling back is limited so the window starts no earlier than the log's
				// original start; a log shorter than one span pins the target to its last update.
				// E.g. start 10:00:00, span 20 s, proposed 10:00:05 gives 10:00:20.
				if (targetTime < _dataLog.OriginalStartTime + _timeSpan)
				{
					if (_dataLog.CurrentTimeSpan < _timeSpan)
					{
						targetTime = _dataLog.LastUpdateTime;
					}
					else
					{
						targetTime = _dataLog.OriginalStartTime + _timeSpan;
					}
				}
			}
			else if ((proposedTargetTime > _newestTimeInView) && (targetTime > _dataLog.LastUpdateTime))
			{
				targetTime = _dataLog.LastUpdateTime;
			}
			return targetTime;
		}

		public void ScrollTo(DateTime targetTime)
		{
            if(!_dataLog.HasData) { return; }
			targetTime = GetValidTargetTime(targetTime);

			if (_newestTimeInView == targetTime) { return; }

			// Scrolling freezes the view and every plot before the window moves, so live updates
			// in OnPaint stop.
			Frozen = true;
			_newestTimeInView = targetTime;
            UpdateViewTimes();
			SynchronizeWithDataLog();
			// Refresh paints at once, unlike the Invalidate used elsewhere.
			Refresh();
		}

		public void ScrollBy(TimeSpan scrollAmount)
		{
            try
            {
                ScrollTo(_newestTimeInView + scrollAmount);
            }
            catch(OverflowException)
            {
                // On OverflowException the view falls back to the log's last update time.
                ScrollTo(_dataLog.LastUpdateTime);
            }
		}

        public void DataLogDataChanged()
        {
            // An empty log anchors the window at the current clock time.
            _newestTimeInView = _dataLog.HasData ? _dataLog.LastUpdateTime : DateTime.Now;
            UpdateViewTimes();
            SynchronizeWithDataLog();
            Invalidate();
        }

		private void SynchronizeWithDataLog()
		{
			foreach (var plot in _plots)
			{
				plot.Synchronize(_dataLog, _baseTime, _timeSpan);
			}
		}
		#endregion
	}
}
