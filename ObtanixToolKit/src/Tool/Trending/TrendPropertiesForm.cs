using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// "Trend Properties" dialog of the oscilloscope trend chart: its time span and sample rate,
    /// set on OK once both are valid, and its plots (edited at once, through Plots...).
    /// </summary>
    internal class TrendPropertiesForm : Form
    {
        private readonly OldTrendChart _trendChart;
        private readonly TextBox _timeSpanTextBox = new TextBox();
        private readonly NumericUpDown _sampleRateUpDown = new NumericUpDown();
        private readonly Button _plotsButton = new Button();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public TrendPropertiesForm(OldTrendChart trendChart)
        {
            _trendChart = trendChart;
            Text = "Trend Properties";
            ClientSize = new Size(300, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var timeSpanLabel = new Label { AutoSize = true, Location = new Point(12, 15), Text = "Time span:" };
            _timeSpanTextBox.Location = new Point(120, 12);
            _timeSpanTextBox.Size = new Size(168, 20);
            _timeSpanTextBox.Name = "_timeSpanTextBox";
            // Written with the same invariant converter that OkButtonClicked parses with, so the
            // text round-trips in any culture; 90 seconds shows as 00:01:30.
            _timeSpanTextBox.Text = new TimeSpanConverter().ConvertToInvariantString(trendChart.TimeSpan);

            var sampleRateLabel = new Label { AutoSize = true, Location = new Point(12, 43), Text = "Sample rate (ms):" };
            _sampleRateUpDown.Location = new Point(120, 40);
            _sampleRateUpDown.Size = new Size(80, 20);
            _sampleRateUpDown.Name = "_sampleRateUpDown";
            _sampleRateUpDown.Minimum = PlotView.SampleRateMin;
            _sampleRateUpDown.Maximum = PlotView.SampleRateMax;
            // NumericUpDown throws if Value is set outside Minimum..Maximum, so a stored rate out
            // of range is clamped first. Pressing OK then saves the clamped rate.
            _sampleRateUpDown.Value = Math.Min(PlotView.SampleRateMax, Math.Max(PlotView.SampleRateMin, trendChart.SampleRate));

            _plotsButton.Location = new Point(12, 72);
            _plotsButton.Size = new Size(75, 23);
            _plotsButton.Text = "&Plots...";
            _plotsButton.Click += PlotsButtonClicked;

            _okButton.Location = new Point(132, 107);
            _okButton.Size = new Size(75, 23);
            _okButton.Text = "OK";
            _okButton.Click += OkButtonClicked;

            // Only Cancel closes the dialog by itself. OK has no DialogResult, so invalid input
            // keeps the dialog open.
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new Point(213, 107);
            _cancelButton.Size = new Size(75, 23);
            _cancelButton.Text = "Cancel";

            Controls.AddRange(new Control[] { timeSpanLabel, _timeSpanTextBox, sampleRateLabel, _sampleRateUpDown, _plotsButton, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
        }

        private void PlotsButtonClicked(object sender, EventArgs e)
        {
            using (var form = new PlotCollectionEditorForm())
            {
                // Plots are edited in the chart's own collection, so Cancel on this dialog does
                // not undo them.
                form.EditPlots(null, null, _trendChart.Plots);
            }
        }

        private void OkButtonClicked(object sender, EventArgs e)
        {
            // The time span is parsed and checked before anything is assigned, so a rejected time
            // span leaves the chart unchanged. The filter also takes exceptions that wrap a
            // FormatException, the form in which a type converter may report a parse failure.
            try
            {
                TimeSpan timeSpan = (TimeSpan)new TimeSpanConverter().ConvertFromInvariantString(_timeSpanTextBox.Text);
                PlotView.AssertIsValidTimeSpan(timeSpan);
                _trendChart.TimeSpan = timeSpan;
                _trendChart.SampleRate = (int)_sampleRateUpDown.Value;
                DialogResult = DialogResult.OK;
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception.InnerException is FormatException)
            {
                // DialogResult stays unset, so the dialog stays open for the user to correct the
                // entry.
                MessageBox.Show(this, exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
