/*
 * Shows an event status control for Pump.Alarms on a page and checks its list against the device.
 * The checks cover the columns, the two events with their SID texts, sorting by the time column in
 * both directions, and the enabling of the Acknowledge buttons. Acknowledge must write the
 * selected event and the command to device memory and then show the device's shorter list. Page
 * display, private field access, method calls, waiting and the device all come from ChartsFixture.
 */
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.ListView;
using static Obtanix.Tests.ToolKit.RunMode;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// The event status list on a page against the XCP device stand-in.
    /// </summary>
    public class EventStatusTests : ChartsFixture
    {
        /// <summary>
        /// Flattens each row to its sub-item texts joined by "|", for example "7|Overpressure|300",
        /// so whole rows compare as strings in display order.
        /// </summary>
        private static string[] Rows(ListView list) =>
            list.Items.Cast<ListViewItem>().Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();

        [Test]
        public void TheEventStatusListShowsTheDevicesEventsAndSendsItsCommands()
        {
            var alarms = (EventStatusDescriptor)Device.Sid.EventStatusDescriptors[new ParameterName("Pump.Alarms")];
            EventStatus control = Show<EventStatus>(new EventStatusControlDescriptor(Name("Pump.Alarms"), alarms));
            ViewColumnListView list = Field<ViewColumnListView>(control, "_listView");
            Assert.AreEqual(new[] { "Id", "Text", "Time" }, list.Columns.Select(column => column.Text));
            Assert.IsInstanceOf<ConstantStringViewColumn>(list.Columns[1], "the text is the SID's, by event");
            // The events arrive from the device after the control is shown, so the test waits for
            // both rows before reading them.
            Sync.WaitFor(() => list.Items.Count == 2, "the events");
            Assert.AreEqual(new[] { "7|Overpressure|300", "9|Dry run|5" }, Rows(list));

            // Sorted by time, then the other way round.
            Call(list, "OnColumnClick", new ColumnClickEventArgs(2));
            Assert.AreEqual(new[] { "9|Dry run|5", "7|Overpressure|300" }, Rows(list));
            // A second click on the same column reverses the order, which puts it back to the
            // first listing; the first click therefore sorted ascending, 5 before 300.
            Call(list, "OnColumnClick", new ColumnClickEventArgs(2));
            Assert.AreEqual(new[] { "7|Overpressure|300", "9|Dry run|5" }, Rows(list));

            // The command goes to the event selected; the device's new list is shown.
            Button[] buttons = Field<FlowLayoutPanel>(control, "_buttonPanel").Controls.Cast<Button>().ToArray();
            Button acknowledge = buttons.Single(button => button.Text == "Acknowledge");
            // Acknowledge acts on one event and stays disabled until a row is selected, while
            // Acknowledge All needs no selection.
            Assert.IsFalse(acknowledge.Enabled, "nothing selected");
            Assert.IsTrue(buttons.Single(button => button.Text == "Acknowledge All").Enabled);
            list.Items.Cast<ListViewItem>().Single(item => item.Text == "9").Selected = true;
            Assert.IsTrue(acknowledge.Enabled);
            // Device memory is set before the click, and after the command the list is expected to
            // shrink to event 7 alone.
            Device.Poke(768, 0, 0, 0, 7, 0x01, 0x2C);
            Device.Poke(896, 0, 0, 0, 2, 0, 1);
            acknowledge.PerformClick();
            Sync.WaitFor(() => list.Items.Count == 1, "the list after the command");
            // The command is checked in the device itself: the five bytes from offset 912 hold the
            // selected id 9 in four bytes, followed by the command byte.
            Assert.AreEqual(new byte[] { 0, 0, 0, 9, 1 }, Device.Device.Memory.Skip(912).Take(5).ToArray(), "event 9 selected, then the command");
            Assert.AreEqual(new[] { "7|Overpressure|300" }, Rows(list));
        }
    }
}
