/*
 * Maps a DateTime range onto an integer track bar and shows the time of the current position as
 * text below it. Minimum and Maximum set a ticks-per-step scale factor. The GetScaledValue and
 * GetScaledTimeSpan overloads convert positions and step sizes between the two scales. Whenever
 * the track value changes, the handler raises Scroll with the old and new times, redraws the time
 * label and updates the arrow buttons. Holding an arrow button steps by SmallChange once and then
 * repeats on a timer. The scale factor stays zero until Minimum or Maximum changes, and until then
 * every conversion yields zero steps or Minimum.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Obtanix.ToolKit.Tool.Trending
{
    public class HistoricalTrackBar : UserControl
    {
        #region Events

        public event TrackBarEventHandler Scroll;

        #endregion

        const int ThumbPadding = 6;
        DateTime _minimum = DateTime.MinValue;
        DateTime _maximum = DateTime.MaxValue;
        /// <summary>
        /// The last track value seen by the ValueChanged handler, used as the old value in the next
        /// Scroll event.
        /// </summary>
        int _currentTrackBarValue;
        double _scaleFactor;
        bool _isMouseDown;
        bool _isBackButtonPressed;
        /// <summary>
        /// The area covered by the last drawn label, painted over with the background colour before
        /// the next label is drawn.
        /// </summary>
        Rectangle _previousTimeDrawingBounds;
        /// <summary>
        /// The label time, which is the time at the thumb minus half of LargeChange.
        /// </summary>
        DateTime _timeAtCenterPoint;
        Rectangle _timeIndicatorRegion;
        private System.Windows.Forms.Button _backButton;
        private System.Windows.Forms.Button _forwardButton;
        private System.Windows.Forms.Timer _buttonTimer;
        private IContainer components;
        private ExTrackBar _trackBar;

        public HistoricalTrackBar()
        {
            InitializeComponent();

            _timeIndicatorRegion = new Rectangle(Left, _trackBar.Bottom, Width, Height - _trackBar.Height);
        }

        public DateTime Minimum
        {
            get { return _minimum; }
            set
            {
                // The track position is kept, so changing the range changes the time the thumb
                // stands for; the label time is recomputed from that position.
                if (value != _minimum) 
                {
                    _minimum = value;
                    CalculateScaleFactor();
                 	SetTimeIndicatorTime(GetScaledValue(_trackBar.Value));
                    Invalidate(_timeIndicatorRegion);
                }
            }
        }

        public DateTime Maximum
        {
            get { return _maximum; }
            set
            {
                if (value != _maximum) 
                {
                    _maximum = value;
                    CalculateScaleFactor();
                 	SetTimeIndicatorTime(GetScaledValue(_trackBar.Value));
                    Invalidate(_timeIndicatorRegion);
                } 
            }
        }

        public TimeSpan LargeChange
        {
            get { return GetScaledTimeSpan(_trackBar.LargeChange); }
            set
            {
                if (value.TotalMilliseconds > 0)
                {
                    try
                    {
                        // For example, with the track's 0 to 2147483647 range covering one hour, a
                        // step is about 16.8 ticks. One day then needs about 51.5 billion steps,
                        // which overflows int, so LargeChange becomes the full range.
                        _trackBar.LargeChange = (GetScaledValue(value));
                    }
                    catch (OverflowException)
                    {
                        _trackBar.LargeChange = _trackBar.Maximum - _trackBar.Minimum;
                    }

                    SetTimeIndicatorTime(GetScaledValue(_trackBar.Value));
                    Invalidate(_timeIndicatorRegion);
                }
            }
        }

        public TimeSpan SmallChange
        {
            get { return GetScaledTimeSpan(_trackBar.SmallChange); }
            set
            {
                if (value.TotalMilliseconds > 0)
                {
                    try
                    {
                        _trackBar.SmallChange = GetScaledValue(value);
                    }
                    catch (OverflowException)
                    {
                        _trackBar.SmallChange = _trackBar.Maximum - _trackBar.Minimum;
                    }
                }
            }
        }

        public DateTime Value
        {
            get { return GetScaledValue(_trackBar.Value); }
            // Converts the time to the number of track steps from Minimum.
            set { _trackBar.Value = GetScaledValue(value); }
        }

        void CalculateScaleFactor()
        {
            // Ticks per track step. For example, a one-day range of 864 billion ticks over the
            // track's 0 to 2147483647 range gives about 402.3 ticks per step.
            _scaleFactor = (double)(_maximum - _minimum).Ticks / (_trackBar.Maximum - _trackBar.Minimum);
        }

        int GetScaledValue(TimeSpan value)
        {
            if (_scaleFactor == 0)
            {
                return 0;
            }

            return checked((int)(value.Ticks / _scaleFactor));
        }

        TimeSpan GetScaledTimeSpan(int value)
        {
            return TimeSpan.FromTicks((long)(value * _scaleFactor));
        }

        int GetScaledValue(DateTime value)
        {
            if (_scaleFactor == 0)
            {
                return 0;
            }

            return (int)((value - _minimum).Ticks / _scaleFactor);
        }

        DateTime GetScaledValue(int value)
        {
            // The result is clamped to DateTime.MaxValue because adding past it would throw.
            TimeSpan scaledValue = TimeSpan.FromTicks((long)(value * _scaleFactor));

            if (_minimum.Ticks + scaledValue.Ticks > DateTime.MaxValue.Ticks)
            {
                return DateTime.MaxValue;
            }

            return _minimum + scaledValue;
        }

        void ScrollSmall()
        {
            if (_isBackButtonPressed)
            {
                // Going back clamps at Minimum; going forward uses checked addition, so an int
                // overflow falls back to Maximum.
                _trackBar.Value = Math.Max(_trackBar.Minimum, _trackBar.Value - _trackBar.SmallChange);
            }
            else
            {
                try
                {
                    _trackBar.Value = checked(_trackBar.Value + _trackBar.SmallChange);
                }
                catch(OverflowException)
                {
                    _trackBar.Value = _trackBar.Maximum;
                    // Called directly so Scroll, the label and the buttons are also updated on
                    // this path.
                    _trackBar_ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        void SetTimeIndicatorTime(DateTime value)
        {
            try
            {
                // Subtracting below DateTime.MinValue throws; the exception is caught and the
                // previous label time is kept.
                _timeAtCenterPoint = value - new TimeSpan(LargeChange.Ticks / 2);
            }
            catch(ArgumentOutOfRangeException)
            {
            }
        }

        void DrawTimeIndicator(Graphics graphics)
        {
            string time;

            // The label shows a date when LargeChange is at least one day, and a time of day
            // otherwise.
            if (LargeChange.Days > 0)
            {
                time = _timeAtCenterPoint.ToString("d-MMM-yyyy");
            }
            else
            {
                time = _timeAtCenterPoint.ToString("h:mm:ss tt");
            }

            Size timeMeasurment = graphics.MeasureString(time, Font).ToSize();
            // Track steps per pixel of thumb travel, where travel is the track width less padding
            // on both sides. For example, width 444 gives 432 pixels and 4,971,026 steps per
            // pixel, so a value of 1073741823 lands at pixel 216.
            int mapping = (_trackBar.Maximum - _trackBar.Minimum) / (_trackBar.Width - (2 * ThumbPadding));
            int unSnappedPosition = _trackBar.Value / mapping;
            // Centres the label under the thumb, clamped between the track's left edge and its
            // right edge minus the label width.
            int centeredPosition = Math.Min(_trackBar.Right - timeMeasurment.Width, Math.Max(_trackBar.Left, unSnappedPosition + ThumbPadding - (timeMeasurment.Width / 2) + _trackBar.Left));
            int snappedPosition = _trackBar.Bottom + _trackBar.Margin.Bottom;
            Point snappedPoint = new Point(centeredPosition, snappedPosition);

            graphics.FillRectangle(SystemBrushes.Control, _previousTimeDrawingBounds);
            _previousTimeDrawingBounds = new Rectangle(snappedPoint, timeMeasurment);
            graphics.DrawString(time, Font, SystemBrushes.ControlText, snappedPoint);
        }
        
        #region event handlers

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawTimeIndicator(e.Graphics);
            base.OnPaint(e);
        }

        void SetButtonsEnable()
        {
            // Each button is disabled at its own end of the track.
            _backButton.Enabled = !(_trackBar.Value == _trackBar.Minimum);
            _forwardButton.Enabled = !(_trackBar.Value == _trackBar.Maximum);

            // Stops auto-repeat once the held button's direction reaches its end.
            if (!_backButton.Enabled && _isBackButtonPressed)
            {
                ResetMouseDownState();
            }

            if (!_forwardButton.Enabled && !_isBackButtonPressed)
            {
                ResetMouseDownState();
            }
        }

        void ResetMouseDownState()
        {
            _isMouseDown = false;
            _buttonTimer.Enabled = false;
        }

        void _trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (_trackBar.Value > _trackBar.Maximum)
            {
                return;
            }

            DateTime newValue = GetScaledValue(_trackBar.Value);

            if (Scroll != null)
            {
                // Raised before _currentTrackBarValue is updated, so OldValue is the previous
                // position.
                Scroll(this, new TrackBarScrollEventArgs(GetScaledValue(_currentTrackBarValue), newValue));
            }

            _currentTrackBarValue = _trackBar.Value;
            SetTimeIndicatorTime(newValue);
            // Draws right away on a temporary Graphics instead of waiting for the next paint.
            using (Graphics graphics = CreateGraphics())
            {
                DrawTimeIndicator(graphics);
            }
            SetButtonsEnable();
        }

        void Button_MouseDown(object sender, MouseEventArgs e)
        {
            _isBackButtonPressed = sender == _backButton;
            _isMouseDown = true;
            ScrollSmall();
            // The first repeat waits 500 ms, after which the tick handler shortens the interval to
            // 200 ms; only the left mouse button starts repeating.
            _buttonTimer.Interval = 500;
            _buttonTimer.Enabled = (e.Button == MouseButtons.Left);
        }

        void Button_MouseUp(object sender, MouseEventArgs e)
        {
            ResetMouseDownState();
        }

        void Button_MouseMove(object sender, MouseEventArgs e)
        {
            // Repeating pauses while the pointer is outside the held button and resumes when it
            // returns, as long as the mouse is still down.
            _buttonTimer.Enabled = _isMouseDown && ((Button)sender).ClientRectangle.Contains(((Button)sender).PointToClient(MousePosition));
        }

        void _buttonTimer_Tick(object sender, EventArgs e)
        {
            if (!_buttonTimer.Enabled)
            {
                return;
            }

            ScrollSmall();
            _buttonTimer.Interval = 200;
        }

        #endregion

        #region component designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._backButton = new System.Windows.Forms.Button();
            this._forwardButton = new System.Windows.Forms.Button();
            this._trackBar = new Obtanix.ToolKit.Tool.Trending.ExTrackBar();
            this._buttonTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // _backButton
            // 
            this._backButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._backButton.FlatAppearance.MouseDownBackColor = SystemColors.GradientActiveCaption;
            this._backButton.FlatAppearance.MouseOverBackColor = SystemColors.GradientInactiveCaption;
            this._backButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._backButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._backButton.Image = global::Obtanix.ToolKit.Properties.Resources.NavigateLeft;
            this._backButton.Location = new System.Drawing.Point(0, 2);
            this._backButton.Name = "_backButton";
            this._backButton.Size = new System.Drawing.Size(16, 22);
            this._backButton.TabIndex = 1;
            this._backButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this._backButton.UseVisualStyleBackColor = false;
            this._backButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Button_MouseMove);
            this._backButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button_MouseDown);
            this._backButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button_MouseUp);
            // 
            // _forwardButton
            // 
            this._forwardButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._forwardButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._forwardButton.FlatAppearance.MouseDownBackColor = SystemColors.GradientActiveCaption;
            this._forwardButton.FlatAppearance.MouseOverBackColor = SystemColors.GradientInactiveCaption;
            this._forwardButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._forwardButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._forwardButton.Image = global::Obtanix.ToolKit.Properties.Resources.NavigateRight;
            this._forwardButton.Location = new System.Drawing.Point(452, 2);
            this._forwardButton.Name = "_forwardButton";
            this._forwardButton.Size = new System.Drawing.Size(16, 22);
            this._forwardButton.TabIndex = 3;
            this._forwardButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this._forwardButton.UseVisualStyleBackColor = true;
            this._forwardButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Button_MouseMove);
            this._forwardButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button_MouseDown);
            this._forwardButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button_MouseUp);
            // 
            // _trackBar
            // 
            this._trackBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._trackBar.AutoSize = false;
            this._trackBar.LargeChange = 100;
            this._trackBar.Location = new System.Drawing.Point(12, 0);
            this._trackBar.Maximum = 2147483647;
            this._trackBar.Name = "_trackBar";
            this._trackBar.Size = new System.Drawing.Size(444, 25);
            this._trackBar.SmallChange = 10;
            this._trackBar.TabIndex = 2;
            this._trackBar.TickFrequency = 0;
            this._trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackBar.ValueChanged += new System.EventHandler(this._trackBar_ValueChanged);
            // 
            // _buttonTimer
            // 
            this._buttonTimer.Interval = 200;
            this._buttonTimer.Tick += new System.EventHandler(this._buttonTimer_Tick);
            // 
            // HistoricalTrackBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._backButton);
            this.Controls.Add(this._forwardButton);
            this.Controls.Add(this._trackBar);
            this.Name = "HistoricalTrackBar";
            this.Size = new System.Drawing.Size(468, 44);
            ((System.ComponentModel.ISupportInitialize)(this._trackBar)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
