namespace Obtanix.ToolKit.Tool.BarChart
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using ColorRepresentations;
    using DataAccess;
    using Localize;

    public partial class BarChart : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider
    {
        private ChartView _chartView;
        private System.Windows.Forms.Label lbTitle;

        #region Component Designer generated code
        private void InitializeComponent()
        {
            lbTitle = new System.Windows.Forms.Label();
            _chartView = new Obtanix.ToolKit.Tool.BarChart.ChartView();
            SuspendLayout();
            // 
            // lbTitle
            // 
            lbTitle.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbTitle.AutoSize = true;
            lbTitle.Location = new System.Drawing.Point(177, 19);
            lbTitle.Name = "lbTitle";
            lbTitle.Size = new System.Drawing.Size(35, 13);
            lbTitle.TabIndex = 22;
            lbTitle.Text = "label1";
            // 
            // _chartView
            // 
            _chartView.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            _chartView.BackColor = System.Drawing.Color.Black;
            _chartView.BorderStyle = BorderStyle.Fixed3D;
            _chartView.DisplayBarValue = false;
            _chartView.HighValue = 0;
            _chartView.Location = new System.Drawing.Point(42, 45);
            _chartView.LowValue = 0;
            _chartView.MajorGrid = 0;
            _chartView.Name = "_chartView";
            _chartView.Orientation = Obtanix.ToolKit.Tool.BarChart.ChartOrientation.Vertical;
            _chartView.Size = new System.Drawing.Size(340, 246);
            _chartView.TabIndex = 21;
            // 
            // BarChart
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(lbTitle);
            Controls.Add(_chartView);
            Name = "BarChart";
            Size = new System.Drawing.Size(396, 315);
            Paint += new PaintEventHandler(BarGraph_Paint);
            MouseHover += new System.EventHandler(BarChart_MouseHover);
            MouseMove += new MouseEventHandler(BarChart_MouseMove);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region Events
        /// <summary>
        /// BarChart.Bars property changed event handler.
        /// </summary>
        public event EventHandler BarsChanged;

        /// <summary>
        /// BarChart.ChartTitle property changed event handler.
        /// </summary>
        public event EventHandler ChartTitleChanged;

        /// <summary>
        /// BarChart.DisplayChartValues property changed event handler.
        /// </summary>
        public event EventHandler DisplayChartValuesChanged;

        /// <summary>
        /// BarChart.Orientation property changed event handler.
        /// </summary>
        public event EventHandler OrientationChanged;

        /// <summary>
        /// BarChart.GridAxisTitle property changed event handler.
        /// </summary>
        public event EventHandler GridAxisTitleChanged;

        /// <summary>
        /// BarChart.ParameterNameAxisTitle property changed event handler.
        /// </summary>
        public event EventHandler ParameterNameAxisTitleChanged;

        /// <summary>
        /// BarChart.Thresholds property changed event handler.
        /// </summary>
        public event EventHandler ThresholdsChanged;

        /// <summary>
        /// BarChart.ReferenceLines property changed event handler.
        /// </summary>
        public event EventHandler ReferenceLinesChanged;

        /// <summary>
        /// BarChart.HighValue property changed event handler.
        /// </summary>
        public event EventHandler HighValueChanged;

        /// <summary>
        /// BarChart.LowValue property changed event handler.
        /// </summary>
        public event EventHandler LowValueChanged;

        /// <summary>
        /// BarChart.BarColor property changed event handler.
        /// </summary>
        public event EventHandler BarColorChanged;

        /// <summary>
        /// BarChart.NumberFormat property changed event handler.
        /// </summary>
        public event EventHandler NumberFormatChanged;

        /// <summary>
        /// BarChart.MajorGrid property changed event handler.
        /// </summary>
        public event EventHandler MajorGridChanged;

        /// <summary>
        /// BarChart.MinorGrid property changed event handler.
        /// </summary>
        public event EventHandler MinorGridChanged;
        #endregion
    }
}
