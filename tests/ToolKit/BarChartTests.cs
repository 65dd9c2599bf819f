using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using static Obtanix.Tests.ToolKit.RunMode;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// A bar chart on a page against the XCP device stand-in.
    /// </summary>
    public class BarChartTests : ChartsFixture
    {
        /// <summary>
        /// Each bar is labelled with its own parameter name, and its descriptor is taken from the
        /// device's SID.
        /// </summary>
        private Bar Bar(string name) => new Bar(Name(name), Device.Descriptor(name), null, name);

        /// <summary>
        /// Samples the middle of the bar's slot at a height given as a fraction from the bottom.
        /// For a 400 by 320 bitmap with 2 bars, the slot is 200 wide, bar 1 is sampled at x 300,
        /// and 0.45 gives y (int)(320 * 0.55) = 176.
        /// </summary>
        private static Color Pixel(Bitmap bitmap, int barIndex, int bars, float proportionOfHeight)
        {
            int slot = bitmap.Width / bars;
            return bitmap.GetPixel(barIndex * slot + slot / 2, (int)(bitmap.Height * (1 - proportionOfHeight)));
        }

        [Test]
        public void ABarChartShowsTheDeviceValuesInTheColoursOfTheirThresholds()
        {
            // Writes device memory before the chart connects; the wait below expects the limit to
            // be read as 800.
            Device.Poke(262, 0x03, 0x20);
            var descriptor = new BarChartDescriptor { HighValue = 3000, MajorGrid = 0, Size = new Size(400, 320) };
            descriptor.Bars = new BarCollection { Bar("Pump.Speed"), Bar("Pump.Flow") };
            descriptor.Thresholds = new ThresholdCollection
            {
                new Threshold("High", Threshold.ThresholdDisplayType.ThresholdLine) { ConstantValue = 1200, AboveColor = SerializableColor.FromKnownColor(KnownColor.Red) },
                new Threshold("Limit", Threshold.ThresholdDisplayType.ThresholdLine)
                {
                    Type = Threshold.ThresholdType.Parameter, ParameterName = new ParameterName("Pump.Limit"), DeviceName = Name("Pump.Limit").DeviceName,
                    AboveColor = SerializableColor.FromKnownColor(KnownColor.Orange)
                }
            };
            BarChart chart = Show<BarChart>(descriptor);
            // The second threshold takes its value from the device, so it is valued only after a
            // read.
            Threshold limit = chart.Thresholds[1];
            Sync.WaitFor(() => chart.Bars[0].Value == 1500 && chart.Bars[1].Value == 900 && limit.IsValued && limit.Value == 800, "the values");
            // The axis title comes from the bars' parameters.
            Assert.AreEqual("rpm", chart.GridAxisTitle.ToString());

            // Read by reflection, so only the drawing area is rendered and the sampled fractions
            // are of the bars' scale.
            Control view = Field<Control>(chart, "_chartView");
            using (var bitmap = new Bitmap(view.Width, view.Height))
            {
                view.DrawToBitmap(bitmap, new Rectangle(Point.Empty, view.Size));
                // 0.45 of 3000 is 1350, inside the 1500 bar and above 1200, so the pixel takes
                // that threshold's colour. 0.25 is 750, inside the 900 bar.
                Assert.AreEqual(Color.Red.ToArgb(), Pixel(bitmap, 0, 2, 0.45f).ToArgb(), "1500 rpm is above the threshold at 1200");
                Assert.AreEqual(Color.Orange.ToArgb(), Pixel(bitmap, 1, 2, 0.25f).ToArgb(), "900 rpm is above the limit of 800 read from the device");
                // 0.55 is 1650 and 0.35 is 1050, both past the bars' ends, so these pixels are the
                // background.
                Assert.AreEqual(Color.Black.ToArgb(), Pixel(bitmap, 0, 2, 0.55f).ToArgb(), "the bar ends at 1500 of 3000");
                Assert.AreEqual(Color.Black.ToArgb(), Pixel(bitmap, 1, 2, 0.35f).ToArgb(), "the bar ends at 900 of 3000");
            }

            // The limit follows the device: above 900, the flow's bar takes the bars' colour.
            Device.Poke(262, 0x03, 0xE8);
            // The limit is now 1000, so 900 is below both thresholds.
            Sync.WaitFor(() => limit.Value == 1000, "the new limit");
            Assert.AreEqual(SerializableColor.FromKnownColor(KnownColor.LightBlue), Call(view, "FindCurrentColor", 900f));
        }

        [Test]
        public void TheFirstBarAddedTakesItsParametersRangeEvenBelowTheChartsOldScale()
        {
            BarChart chart = Show<BarChart>(new BarChartDescriptor { HighValue = 6000, LowValue = 4000, Size = new Size(400, 320) });
            chart.Add(Name("Pump.Speed"), Device.Descriptor("Pump.Speed"), null);
            // The scale becomes the parameter's range of 0 to 3000 when the first bar is added,
            // even though the old 4000 to 6000 scale lies entirely above it.
            Assert.AreEqual(new[] { 0f, 3000f }, new[] { chart.LowValue, chart.HighValue });
            Sync.WaitFor(() => chart.Bars.Count == 1 && chart.Bars[0].Value == 1500, "the bar's value");
        }

        [Test]
        public void AHorizontalBarChartWithNoBarsIsDrawn()
        {
            // No network is connected, so there are no values. The test passes if drawing with no
            // bars does not throw.
            BarChart chart = Show<BarChart>(new BarChartDescriptor { Orientation = ChartOrientation.Horizontal, Size = new Size(400, 320) }, false);
            using (var bitmap = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(Point.Empty, chart.Size));
            }
        }

        [Test]
        public void TheBarChartsEditorsAddAndRemoveItsItems()
        {
            var bars = new BarCollection { Bar("Pump.Speed"), Bar("Pump.Flow") };
            using (var panel = new BarCollectionEditorPanel { Bars = bars })
            {
                // With Speed first in the collection, Remove leaves only Flow, and the collection
                // and the list stay in step.
                Field<Button>(panel, "_removeButton").PerformClick();
                Assert.AreEqual("Pump.Flow", bars.Cast<Bar>().Single().Label.ToString());
                Assert.AreEqual(1, ((ListBox)Field<BarListBox>(panel, "_barListBox")).Items.Count, "the list shows what is left");
            }

            var thresholds = new ThresholdCollection();
            using (var form = new ThresholdCollectionEditorForm(thresholds, Threshold.ThresholdDisplayType.ThresholdLine))
            {
                form.Show();
                // Calls the private click handlers by reflection. Each new line gets a numbered
                // default label.
                Call(form, "AddButtonClicked", form, EventArgs.Empty);
                Call(form, "AddButtonClicked", form, EventArgs.Empty);
                Assert.AreEqual(new[] { "Data Point 1", "Data Point 2" }, thresholds.Cast<Threshold>().Select(t => t.Label.ToString()));
                ListBox list = Field<ThresholdListBox>(form, "_thresholdListBox");
                Assert.AreEqual(2, list.Items.Count);
                Assert.AreSame(thresholds[1], list.SelectedItem, "the line added is selected");
                // Removal acts on the selected line, which the assert above shows is the one just
                // added.
                Call(form, "RemoveButtonClicked", form, EventArgs.Empty);
                Assert.AreEqual(1, thresholds.Count);
                Assert.AreEqual(1, list.Items.Count);
            }
        }
    }
}
