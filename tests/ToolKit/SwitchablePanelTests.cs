using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using static Obtanix.Tests.ToolKit.RunMode;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// A switchable panel on a page against the XCP device stand-in: the panel shown follows the
    /// value of its enumerated parameter.
    /// </summary>
    public class SwitchablePanelTests
    {
        private WindowSync _sync;
        private ChartsDevice _device;
        private TcpNetwork _network;
        private string _directory;
        private ToolDocument _tool;
        private ChartsWindow _window;

        [SetUp]
        public void StartDevice()
        {
            _sync = new WindowSync();
            _device = new ChartsDevice();
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
        }

        [TearDown]
        public void StopDevice()
        {
            _window?.Dispose();
            _network?.Dispose();
            _tool?.Dispose();
            _device.Dispose();
            Directory.Delete(_directory, true);
        }

        [Test]
        public void ASwitchablePanelShowsThePanelChosenByItsParameter()
        {
            _tool = new ToolDocument(_device.Sid);
            Page page = _tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage);
            var mode = new ToolParameterName(_tool.CurrentOnlineView.DeviceApplications[0].Name, new ParameterName("Pump.Mode"));
            var descriptor = new SwitchablePanelViewDescriptor(mode, _device.Descriptor("Pump.Mode")) { UpdateContinuously = true };
            Dictionary<string, SwitchablePanel> mapping = descriptor.PanelMapping;
            Assert.AreEqual(new[] { "Off", "Manual", "Auto", "Else" }, mapping.Keys);
            mapping["Auto"].AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Automatic") });
            mapping["Off"].AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Stopped") });
            mapping["Else"].AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Unknown") });
            mapping["Manual"] = mapping["Off"];
            descriptor.PanelMapping = mapping;
            page.AddChild(descriptor);
            _tool = ChartsDevice.SaveAndOpen(_tool, _directory);
            _window = new ChartsWindow(_tool);
            page = _tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage);
            _window.GoToPage(page);
            SwitchablePanelView view = _window.Control<SwitchablePanelView>(page.Children.Single());
            Func<string> shown = () => string.Join(",", view.Controls.OfType<ToolLabel>().Select(label => label.Text));
            Assert.AreEqual("Unknown", shown(), "the default panel until the device answers");

            _network = _device.Network(_sync);
            _window.Network = _network;
            Connect(_network, _device.Sid, _tool, _sync);
            _sync.WaitFor(() => shown() == "Automatic", "the panel of Auto");

            _device.Poke(260, 0);
            _sync.WaitFor(() => shown() == "Stopped", "the panel of Off");
            _device.Poke(260, 2);
            _sync.WaitFor(() => shown() == "Automatic", "the panel of Auto again");
            _device.Poke(260, 1);
            _sync.WaitFor(() => shown() == "Stopped", "the panel Manual is mapped to");
            _device.Poke(260, 7);
            _sync.WaitFor(() => shown() == "Unknown", "the Else panel for a value of no name");
        }
    }
}
