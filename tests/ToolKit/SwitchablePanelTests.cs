/*
 * Builds a switchable panel from the enumerated Pump.Mode parameter, gives three of its panels one
 * label each and points Manual at the Off panel, then shows it and follows the device's value. The
 * panel on view is read as the joined text of the view's ToolLabel children, so each check waits
 * until that text names the expected panel.
 */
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
    public class SwitchablePanelTests : ChartsFixture
    {
        [Test]
        public void ASwitchablePanelShowsThePanelChosenByItsParameter()
        {
            var descriptor = new SwitchablePanelViewDescriptor(Name("Pump.Mode"), Device.Descriptor("Pump.Mode")) { UpdateContinuously = true };
            Dictionary<string, SwitchablePanel> mapping = descriptor.PanelMapping;
            Assert.AreEqual(new[] { "Off", "Manual", "Auto", "Else" }, mapping.Keys);
            mapping["Auto"].AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Automatic") });
            mapping["Off"].AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Stopped") });
            mapping["Else"].AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Unknown") });
            // Manual now refers to the same panel object as Off, so the value for Manual later
            // shows "Stopped" without a label of its own.
            mapping["Manual"] = mapping["Off"];
            // The edited dictionary is assigned back through the property before the view is
            // created from the descriptor.
            descriptor.PanelMapping = mapping;
            SwitchablePanelView view = Show<SwitchablePanelView>(descriptor, false);
            Func<string> shown = () => string.Join(",", view.Controls.OfType<ToolLabel>().Select(label => label.Text));
            // Before Connect there is no value from the device yet, so the Else panel is the one
            // shown.
            Assert.AreEqual("Unknown", shown(), "the default panel until the device answers");

            Connect();
            Sync.WaitFor(() => shown() == "Automatic", "the panel of Auto");

            // The pokes below show 0, 2 and 1 selecting Off, Auto and Manual, while 7 matches no
            // name and falls to Else.
            Device.Poke(260, 0);
            Sync.WaitFor(() => shown() == "Stopped", "the panel of Off");
            Device.Poke(260, 2);
            Sync.WaitFor(() => shown() == "Automatic", "the panel of Auto again");
            Device.Poke(260, 1);
            Sync.WaitFor(() => shown() == "Stopped", "the panel Manual is mapped to");
            Device.Poke(260, 7);
            Sync.WaitFor(() => shown() == "Unknown", "the Else panel for a value of no name");
        }
    }
}
