// Helpers of the chart and page component tests (the main window's trend service and data logging,
// the device stand-in with the charts' SID): not product code.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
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
    /// The main window as App is for trending: it owns the data log provider of the tool and opens
    /// the trend window (through its own registry) for ITrendService.
    /// </summary>
    internal class ChartsWindow : MainWindowStandIn, IServiceProvider
    {
        private readonly ParameterDocumentUserRegistry _trendRegistry;

        public ChartsWindow(ToolDocument tool)
            : base(tool)
        {
            _trendRegistry = new ParameterDocumentUserRegistry(this);
            DataLogProvider = new DataLogProvider(tool, tool, this, state => LoggingState = state);
        }

        public DataLogProvider DataLogProvider { get; }

        public DataLog.LoggingState LoggingState { get; private set; }

        public TrendForm TrendForm { get; private set; }

        public new object GetService(Type serviceType)
        {
            if (serviceType == typeof(ITrendService))
            {
                if (TrendForm == null)
                {
                    TrendForm = new TrendForm(_trendRegistry, DataLogProvider);
                    TrendForm.Closed += (sender, e) => TrendForm = null;
                }
                TrendForm.Show();
                return TrendForm;
            }
            return serviceType == typeof(DataLogProvider) ? DataLogProvider : base.GetService(serviceType);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TrendForm?.Close();
                DataLogProvider.Dispose();
                _trendRegistry.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The XCP device stand-in on a loopback port with the charts' SID (Data/Charts.sid): speed
    /// 1500 and flow 900 rpm, limit 1000 rpm, mode Auto, two events in the alarm list.
    /// </summary>
    internal class ChartsDevice : IDisposable
    {
        private readonly XcpTcpServer _server;

        public ChartsDevice()
        {
            Device = new XcpDevice(new byte[4096], 0, "CHARTS-1.0", "CHARTS", false, 8, false);
            Poke(256, 0x05, 0xDC, 0x03, 0x84, 2, 0, 0x03, 0xE8);
            Poke(768, 0, 0, 0, 7, 0x01, 0x2C, 0, 0, 0, 9, 0, 5);
            Poke(896, 0, 0, 0, 1, 0, 2);
            _server = new XcpTcpServer(Device);
            _server.Start(0);
            Sid = OpenSid("Charts.sid");
        }

        public XcpDevice Device { get; }

        public SidDocument Sid { get; }

        public void Poke(int address, params byte[] bytes) => Array.Copy(bytes, 0, Device.Memory, address, bytes.Length);

        public ParameterDescriptor Descriptor(string name) => (ParameterDescriptor)Sid.ParameterDescriptors[new ParameterName(name)];

        public TcpNetwork Network(WindowSync sync) => TcpNetwork(new global::Obtanix.Xcp.Tcp.ApplicationProtocolFactory(sync), _server.Port, sync);

        /// <summary>
        /// Saves the tool and opens it again, as the program does between sessions.
        /// </summary>
        public static ToolDocument SaveAndOpen(ToolDocument tool, string directory)
        {
            string file = Path.Combine(directory, "Charts.wtool");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                tool.SaveTo(file, stream);
            }
            tool.Dispose();
            return ToolDocument.Open(file, "Charts");
        }

        public void Dispose()
        {
            _server.Stop();
            Sid.Dispose();
        }
    }
    /// <summary>
    /// A tool with one page component, saved and opened again, shown in the main window stand-in
    /// and connected to the device stand-in (a fresh device for each test).
    /// </summary>
    public abstract class ChartsFixture
    {
        internal WindowSync Sync;
        internal ChartsDevice Device;
        internal TcpNetwork Network;
        internal string Directory;
        internal ToolDocument Tool;
        internal ChartsWindow Window;

        [SetUp]
        public void StartDevice()
        {
            Sync = new WindowSync();
            Device = new ChartsDevice();
            Directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            System.IO.Directory.CreateDirectory(Directory);
            Tool = new ToolDocument(Device.Sid);
        }

        [TearDown]
        public void StopDevice()
        {
            Window?.Dispose();
            Network?.Dispose();
            Tool?.Dispose();
            Device.Dispose();
            System.IO.Directory.Delete(Directory, true);
        }

        internal ToolParameterName Name(string name) => new ToolParameterName(Tool.CurrentOnlineView.DeviceApplications[0].Name, new ParameterName(name));

        internal Page FirstPage => Tool.CurrentOnlineView.Pages.GetNextPage(Tool.ToolHomePage);

        /// <summary>
        /// The node on the first page, the tool saved and opened again and shown; returns the
        /// node's control (or that of its first child), connected to the device unless told not.
        /// </summary>
        internal T Show<T>(Node node, bool connect = true) where T : Control
        {
            FirstPage.AddChild(node);
            Tool = ChartsDevice.SaveAndOpen(Tool, Directory);
            Window = new ChartsWindow(Tool);
            Page page = FirstPage;
            Window.GoToPage(page);
            if (connect)
            {
                Connect();
            }
            Node shown = page.Children.Single();
            return Window.Control<T>(shown) ?? Window.Control<T>(shown.Children.First());
        }

        internal void Connect()
        {
            Network = Device.Network(Sync);
            Window.Network = Network;
            RunMode.Connect(Network, Device.Sid, Tool, Sync);
        }
    }
}
