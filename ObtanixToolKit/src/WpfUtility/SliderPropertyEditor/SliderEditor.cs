/*
 * A property-grid editor that drops down a TrackBar from 0 to 100 under a double property carrying
 * a RangeAttribute. It maps bar positions linearly onto the range's minimum to maximum. The label
 * under the bar first shows the value as ProportionToPercentConverter formats it, then the bar
 * position followed by "%". Without an editor service, a RangeAttribute or a double value, the
 * value is returned unchanged.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Tool.Parameters;

namespace Obtanix.ToolKit.WpfUtility.SliderPropertyEditor
{
    /// <summary>
    /// Edits a double property in the property grid with a slider dropping down under it. The
    /// slider spans the property's RangeAttribute in hundredths; a value past the range is kept
    /// until the slider is moved.
    /// </summary>
    public class SliderEditor : UITypeEditor
    {
        private const int Steps = 100;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = provider == null ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            var range = context == null || context.PropertyDescriptor == null ? null : context.PropertyDescriptor.Attributes[typeof(RangeAttribute)] as RangeAttribute;
            if (editorService == null || range == null || !(value is double))
            {
                return value;
            }
            double minimum = Convert.ToDouble(range.Minimum, CultureInfo.InvariantCulture);
            double maximum = Convert.ToDouble(range.Maximum, CultureInfo.InvariantCulture);
            var percent = new ProportionToPercentConverter(range);
            var trackBar = new TrackBar { Minimum = 0, Maximum = Steps, TickFrequency = Steps / 10, Width = 200 };
            // Range 0 to 2 with value 0.5 gives (0.5 - 0) * 100 / 2 = 25. Values outside the range
            // clamp to position 0 or 100.
            trackBar.Value = (int)Math.Round(Math.Max(0, Math.Min(Steps, ((double)value - minimum) * Steps / (maximum - minimum))));
            var label = new Label { Dock = DockStyle.Bottom, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            label.Text = (string)percent.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
            // Opening and closing the drop-down without moving the bar returns the original value,
            // even one outside the range.
            bool moved = false;
            trackBar.ValueChanged += delegate
            {
                moved = true;
                label.Text = trackBar.Value + "%";
            };
            using (var panel = new Panel { Width = 200, Height = trackBar.Height + label.Height })
            {
                trackBar.Dock = DockStyle.Top;
                panel.Controls.Add(label);
                panel.Controls.Add(trackBar);
                // DropDownControl blocks until the drop-down closes, so the panel is disposed only
                // afterwards.
                editorService.DropDownControl(panel);
            }
            // Position 25 over range 0 to 2 gives 0 + 25 * 2 / 100 = 0.5. A value can only land on
            // one of 101 evenly spaced points.
            return moved ? minimum + trackBar.Value * (maximum - minimum) / Steps : value;
        }
    }
}
