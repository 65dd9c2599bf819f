/*
 * Drives trending through the window: a text row sends Pump.Speed to the trend window, and a trend
 * chart on a page logs it to a .wlog file and reads it back. Log is the shared run: start logging
 * at 1500 rpm, change the device value, wait for 2000 rpm, stop. Data log files go to the
 * fixture's Directory during each test, and the program-wide setting is put back afterwards.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;
using static Obtanix.Tests.ToolKit.RunMode;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// Trending against the XCP device stand-in: the trend window a row sends its parameter to,
    /// and a trend chart on a page logging to a .wlog file.
    /// </summary>
    public class TrendTests : ChartsFixture
    {
        private string _dataLogDirectory;

        [SetUp]
        public void SetDataLogDirectory()
        {
            // ApplicationProperties is a singleton, so the previous directory is kept for TearDown
            // to restore.
            _dataLogDirectory = ApplicationProperties.Singleton.DataLogFileDirectory;
            ApplicationProperties.Singleton.DataLogFileDirectory = Directory;
        }

        [TearDown]
        public void RestoreDataLogDirectory()
        {
            ApplicationProperties.Singleton.DataLogFileDirectory = _dataLogDirectory;
        }

        /// <summary>
        /// NaN points are dropped; they mark breaks in the line, such as the one a stop leaves.
        /// </summary>
        private static float[] Values(Plot plot) => plot.Points.Select(point => point.Y).Where(value => !float.IsNaN(value)).ToArray();

        private void Log(TrendChart chart, Plot plot)
        {
            // Waits until the plot's parameter log is enabled and the start/stop button can be
            // used; the same button starts logging here and stops it at the end.
            Sync.WaitFor(() => plot.State == ParameterValueLog.ParameterValueLogState.Enabled && Field<Button>(chart, "_startStopButton").Enabled, "the plot's parameter");
            Field<Button>(chart, "_startStopButton").PerformClick();
            Sync.WaitFor(() => Values(plot).Contains(1500f), "1500 rpm logged");
            // After this poke the plot is expected to reach 2000 rpm.
            Device.Poke(256, 0x07, 0xD0);
            Sync.WaitFor(() => Values(plot).Contains(2000f), "2000 rpm logged");
            Field<Button>(chart, "_startStopButton").PerformClick();
            Assert.IsFalse(chart.TrendingEnabled);
        }

        [Test]
        public void AddToTrendFromARowOpensTheTrendWindowWithThatParameterAndPlotsIt()
        {
            var group = new ParameterGroupDescriptor { Title = new LocalizedString("Pump") };
            group.AddChild(new TextRowDescriptor(Name("Pump.Speed"), Device.Descriptor("Pump.Speed")));
            TextRow row = Show<TextRow>(group);
            // The row shows 1500 once the device has answered, before the parameter is sent to the
            // trend.
            Sync.WaitFor(() => Field<SpinEditTextBox>(row, "_spinEditTextBox").Text == "1500", "the row's value");

            Field<MenuItem>(row, "_addToTrendMenuItem").PerformClick();

            Assert.IsNotNull(Window.TrendForm, "the trend window");
            Assert.IsTrue(Window.TrendForm.Visible);
            Plot plot = Window.TrendForm.TrendChart.Plots.Single();
            Assert.AreEqual("Pump.Speed", plot.ToolParameterName.ParameterName.DisplayName);
            Assert.AreEqual("rpm", plot.Units.ToString());
            // The scale spans the parameter's limits, 0 to 3000 rpm.
            Assert.AreEqual(new[] { 0f, 3000f }, new[] { plot.ScaleLow, plot.ScaleHigh }, "the parameter's limits");
            Log(Window.TrendForm.TrendChart, plot);

            // Sent again, the parameter is not plotted twice.
            Field<MenuItem>(row, "_addToTrendMenuItem").PerformClick();
            Assert.AreEqual(1, Window.TrendForm.TrendChart.Plots.Count);
        }

        [Test]
        public void TheTrendWindowExportsTheWindowAskedForAndNotTheSamplesAfterIt()
        {
            var group = new ParameterGroupDescriptor { Title = new LocalizedString("Pump") };
            group.AddChild(new TextRowDescriptor(Name("Pump.Speed"), Device.Descriptor("Pump.Speed")));
            TextRow row = Show<TextRow>(group);
            Sync.WaitFor(() => Field<SpinEditTextBox>(row, "_spinEditTextBox").Text == "1500", "the row's value");
            Field<MenuItem>(row, "_addToTrendMenuItem").PerformClick();
            TrendChart chart = Window.TrendForm.TrendChart;
            Log(chart, chart.Plots.Single());

            // A window that ends before the log begins takes only the first sample after its end
            // (1500 rpm), as a trend line does, and not the 2000 rpm logged later.
            DataLog dataLog = Field<DataLog>(chart, "_dataLog");
            string html;
            using (var stream = new MemoryStream())
            {
                // The window starts one second before the log's original start and has zero
                // length.
                dataLog.WriteHTMLPlotData(stream, dataLog.OriginalStartTime - TimeSpan.FromSeconds(1), TimeSpan.Zero);
                html = Encoding.UTF8.GetString(stream.ToArray());
            }
            StringAssert.Contains(">1500<", html);
            StringAssert.DoesNotContain(">2000<", html);
        }

        [Test]
        public void ATrendChartLogsToAFileThatIsReadBackAlsoAfterAnUncleanCloseAndExportsItsTable()
        {
            TrendChart chart = Show<TrendChart>(new TrendChartDescriptor(Name("Pump.Speed"), Device.Descriptor("Pump.Speed"), null, Tool.CurrentOnlineView.DeviceApplications));
            Plot plot = chart.Plots.Single();
            // Naming the file opens run.wlog and its .recovery file in Directory, but nothing is
            // logged until the start button is clicked.
            chart.DataLogFileName = "run";
            Assert.AreEqual(DataLog.LoggingState.NotLogging, Window.LoggingState);
            string file = Path.Combine(Directory, "run.wlog");
            Assert.IsTrue(File.Exists(file) && File.Exists(file + ".recovery"));

            Log(chart, plot);
            float[] logged = Values(plot);
            // Distinct keeps first-seen order, so 1500 comes before 2000.
            Assert.AreEqual(new[] { 1500f, 2000f }, logged.Distinct());

            // A copy of the files as they are on disk while logging: the program ended without
            // closing them, so the file has no block index (a crash).
            string crashed = Path.Combine(Directory, "crashed.wlog");
            // The files are copied with cp while the chart still holds them open.
            Process.Start("cp", $"\"{file}\" \"{crashed}\"").WaitForExit();
            Process.Start("cp", $"\"{file}.recovery\" \"{crashed}.recovery\"").WaitForExit();
            // The eight bytes at offset 10 read as zero in the copy, where the closed file holds
            // its block index.
            Assert.AreEqual(0L, BitConverter.ToInt64(File.ReadAllBytes(crashed), 10), "no block index in the copy");

            // Closed (logging in memory), then opened again: the plot shows what the file holds.
            chart.DataLogFileName = string.Empty;
            // The plot is emptied so that what it shows after reopening comes from the file alone.
            plot.Clear();
            chart.DataLogFileName = "run";
            Assert.AreEqual(logged, Values(plot), "read back");
            Assert.IsTrue(float.IsNaN(plot.Points.Last().Y), "the stop ends the line");

            DataLog dataLog = Field<DataLog>(chart, "_dataLog");
            string html;
            using (var stream = new MemoryStream())
            {
                // The whole log is exported, from its original start over its current span.
                dataLog.WriteHTMLPlotData(stream, dataLog.OriginalStartTime, dataLog.CurrentTimeSpan);
                html = Encoding.UTF8.GetString(stream.ToArray());
            }
            StringAssert.Contains("Time started:", html);
            StringAssert.Contains(">Pump.Speed<", html);
            StringAssert.Contains(">rpm<", html);
            StringAssert.Contains(">1500<", html);
            StringAssert.Contains(">2000<", html);

            // The copy is recovered through its recovery file.
            plot.Clear();
            // The copy has no block index, so its samples come back through crashed.wlog.recovery.
            chart.DataLogFileName = "crashed";
            Assert.AreEqual(logged, Values(plot), "recovered");
            // Closing the recovered file writes its block index, which the last check reads.
            chart.DataLogFileName = string.Empty;
            Assert.AreNotEqual(0L, BitConverter.ToInt64(File.ReadAllBytes(crashed), 10), "the block index rebuilt");
        }
    }
}
