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
    public class TrendTests
    {
        private WindowSync _sync;
        private ChartsDevice _device;
        private TcpNetwork _network;
        private string _directory;
        private string _dataLogDirectory;
        private ToolDocument _tool;
        private ChartsWindow _window;

        [SetUp]
        public void StartDevice()
        {
            _sync = new WindowSync();
            _device = new ChartsDevice();
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
            _dataLogDirectory = ApplicationProperties.Singleton.DataLogFileDirectory;
            ApplicationProperties.Singleton.DataLogFileDirectory = _directory;
        }

        [TearDown]
        public void StopDevice()
        {
            _window?.Dispose();
            _network?.Dispose();
            _tool?.Dispose();
            _device.Dispose();
            ApplicationProperties.Singleton.DataLogFileDirectory = _dataLogDirectory;
            Directory.Delete(_directory, true);
        }

        private ToolParameterName Name(string name) => new ToolParameterName(_tool.CurrentOnlineView.DeviceApplications[0].Name, new ParameterName(name));

        /// <summary>
        /// The tool with the node on its first page, saved and opened again, shown with the device
        /// connected; returns the node's control.
        /// </summary>
        private T Show<T>(Func<Node> node) where T : Control
        {
            _tool = new ToolDocument(_device.Sid);
            Page page = _tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage);
            page.AddChild(node());
            _tool = ChartsDevice.SaveAndOpen(_tool, _directory);
            _window = new ChartsWindow(_tool);
            page = _tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage);
            _window.GoToPage(page);
            _network = _device.Network(_sync);
            _window.Network = _network;
            Connect(_network, _device.Sid, _tool, _sync);
            Node shown = page.Children.Single();
            return _window.Control<T>(shown) ?? _window.Control<T>(shown.Children.First());
        }

        private static float[] Values(Plot plot) => plot.Points.Select(point => point.Y).Where(value => !float.IsNaN(value)).ToArray();

        private void Log(TrendChart chart, Plot plot)
        {
            _sync.WaitFor(() => plot.State == ParameterValueLog.ParameterValueLogState.Enabled && Field<Button>(chart, "_startStopButton").Enabled, "the plot's parameter");
            Field<Button>(chart, "_startStopButton").PerformClick();
            _sync.WaitFor(() => Values(plot).Contains(1500f), "1500 rpm logged");
            _device.Poke(256, 0x07, 0xD0);
            _sync.WaitFor(() => Values(plot).Contains(2000f), "2000 rpm logged");
            Field<Button>(chart, "_startStopButton").PerformClick();
            Assert.IsFalse(chart.TrendingEnabled);
        }

        [Test]
        public void AddToTrendFromARowOpensTheTrendWindowWithThatParameterAndPlotsIt()
        {
            TextRow row = Show<TextRow>(() =>
            {
                var group = new ParameterGroupDescriptor { Title = new LocalizedString("Pump") };
                group.AddChild(new TextRowDescriptor(Name("Pump.Speed"), _device.Descriptor("Pump.Speed")));
                return group;
            });
            _sync.WaitFor(() => Field<SpinEditTextBox>(row, "_spinEditTextBox").Text == "1500", "the row's value");

            Field<MenuItem>(row, "_addToTrendMenuItem").PerformClick();

            Assert.IsNotNull(_window.TrendForm, "the trend window");
            Assert.IsTrue(_window.TrendForm.Visible);
            Plot plot = _window.TrendForm.TrendChart.Plots.Single();
            Assert.AreEqual("Pump.Speed", plot.ToolParameterName.ParameterName.DisplayName);
            Assert.AreEqual("rpm", plot.Units.ToString());
            Assert.AreEqual(new[] { 0f, 3000f }, new[] { plot.ScaleLow, plot.ScaleHigh }, "the parameter's limits");
            Log(_window.TrendForm.TrendChart, plot);

            // Sent again, the parameter is not plotted twice.
            Field<MenuItem>(row, "_addToTrendMenuItem").PerformClick();
            Assert.AreEqual(1, _window.TrendForm.TrendChart.Plots.Count);
        }

        [Test]
        public void ATrendChartLogsToAFileThatIsReadBackAlsoAfterAnUncleanCloseAndExportsItsTable()
        {
            TrendChartDescriptor descriptor = null;
            TrendChart chart = Show<TrendChart>(() =>
            {
                descriptor = new TrendChartDescriptor(Name("Pump.Speed"), _device.Descriptor("Pump.Speed"), null, _tool.CurrentOnlineView.DeviceApplications);
                return descriptor;
            });
            Plot plot = chart.Plots.Single();
            chart.DataLogFileName = "run";
            Assert.AreEqual(DataLog.LoggingState.NotLogging, _window.LoggingState);
            string file = Path.Combine(_directory, "run.wlog");
            Assert.IsTrue(File.Exists(file) && File.Exists(file + ".recovery"));

            Log(chart, plot);
            float[] logged = Values(plot);
            Assert.AreEqual(new[] { 1500f, 2000f }, logged.Distinct());

            // A copy of the files as they are on disk while logging: the program ended without
            // closing them, so the file has no block index (a crash).
            string crashed = Path.Combine(_directory, "crashed.wlog");
            Process.Start("cp", $"\"{file}\" \"{crashed}\"").WaitForExit();
            Process.Start("cp", $"\"{file}.recovery\" \"{crashed}.recovery\"").WaitForExit();
            Assert.AreEqual(0L, BitConverter.ToInt64(File.ReadAllBytes(crashed), 10), "no block index in the copy");

            // Closed (logging in memory), then opened again: the plot shows what the file holds.
            chart.DataLogFileName = string.Empty;
            plot.Clear();
            chart.DataLogFileName = "run";
            Assert.AreEqual(logged, Values(plot), "read back");
            Assert.IsTrue(float.IsNaN(plot.Points.Last().Y), "the stop ends the line");

            DataLog dataLog = Field<DataLog>(chart, "_dataLog");
            string html;
            using (var stream = new MemoryStream())
            {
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
            chart.DataLogFileName = "crashed";
            Assert.AreEqual(logged, Values(plot), "recovered");
            chart.DataLogFileName = string.Empty;
            Assert.AreNotEqual(0L, BitConverter.ToInt64(File.ReadAllBytes(crashed), 10), "the block index rebuilt");
        }
    }
}
