using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The trend window: a strip chart of the parameters sent to it from the rows and gauges
    /// ("Add to trend", ITrendService). Its data log takes the parameters through the registry
    /// given, and stops (closing its file) when the window closes.
    /// </summary>
    internal class TrendForm : Form, ITrendService
    {
        private const int LegendHeight = 107;

        private readonly DataLog _dataLog = new DataLog();
        private readonly TrendChart _trendChart;

        public TrendForm(ParameterDocumentUserRegistry parameterDocumentUserRegistry, DataLogProvider dataLogProvider)
        {
            Text = "Trend";
            ClientSize = new Size(640, 480);
            ShowInTaskbar = false;
            if (dataLogProvider != null)
            {
                dataLogProvider.Activate(_dataLog, parameterDocumentUserRegistry);
            }
            else
            {
                // Without a tool there are no other logs whose file this one could take.
                _dataLog.IsFileNameChangeAllowed = (dataLog, fileName) => true;
                _dataLog.Activate(parameterDocumentUserRegistry, parameterDocumentUserRegistry.NetworkProvider);
            }
            _trendChart = new TrendChart(_dataLog, new Rectangle(Point.Empty, ClientSize), PlotView.DefaultTimespan, LegendHeight, PlottingStyle.StripChart, new PlotCollection())
            {
                Dock = DockStyle.Fill
            };
            Controls.Add(_trendChart);
        }

        internal TrendChart TrendChart
        {
            get { return _trendChart; }
        }

        public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration localizedEnumeration)
        {
            _trendChart.Add(toolParameterName, descriptor, label, units, localizedEnumeration);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _dataLog.Deactivate();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataLog.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
