/*
 * Hosts a BarCollectionEditorPanel for a chart's Bars collection, which the chart constructor
 * passes in. Also holds a key filter that lets a text box accept only text matching a pattern.
 */
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    public class BarPropertiesForm : Form
    {
        const string OUT_OF_MEMORY_ERROR_MESSAGE =
            "There is not enough available memory to make the requested change.";

        /// <summary>
        /// The pattern is anchored: an optional positive sign of the current culture followed by
        /// zero to ten digits, so an empty box also matches.
        /// </summary>
        static readonly string PositiveIntegerPattern = "^" + Regex.Escape(System.Globalization.NumberFormatInfo.CurrentInfo.PositiveSign) + "?\\d{0,10}$";

        private BarChart _barChart;
        private BarCollectionEditorPanel _barCollectionEditorPanel;
        private IContainer components;

        public BarPropertiesForm()
        {
            InitializeComponent();
        }

        public BarPropertiesForm(BarChart barChart)
            : this()
        {
            _barChart = barChart;
            _barCollectionEditorPanel.Bars = _barChart.Bars;
        }

        private void PositiveIntegerTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            LimitTextBoxKeys((TextBox)sender, PositiveIntegerPattern, e);
        }

        private void LimitTextBoxKeys(TextBox textBox, string pattern, KeyPressEventArgs e)
        {
            // Enter and Escape are always consumed. Enter moves to the next control and back to
            // this box with its text selected, and Escape undoes the last edit.
            e.Handled = true;
            switch (e.KeyChar)
            {
                case (char)(int)Keys.Enter:
                    SelectNextControl(textBox, true, false, true, true);
                    textBox.Focus();
                    textBox.SelectAll();
                    return;
                case (char)(int)Keys.Escape:
                    textBox.Undo();
                    return;
            }
            // Builds the text the key would produce by replacing the selection. With 123 fully
            // selected, typing 4 gives 4 and passes; with ten digits and the caret at the end,
            // another digit fails and is dropped. Backspace always passes.
            string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            text = text.Insert(textBox.SelectionStart, e.KeyChar.ToString());
            e.Handled = (!Regex.IsMatch(text, pattern)) && (e.KeyChar != (char)(int)Keys.Back);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _barCollectionEditorPanel = new BarCollectionEditorPanel();
            SuspendLayout();
            //
            // _barCollectionEditorPanel
            //
            _barCollectionEditorPanel.Location = new Point(12, 12);
            _barCollectionEditorPanel.Name = "_barCollectionEditorPanel";
            _barCollectionEditorPanel.Size = new Size(558, 280);
            _barCollectionEditorPanel.TabIndex = 41;
            //
            // BarPropertiesForm
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(579, 308);
            Controls.Add(_barCollectionEditorPanel);
            Name = "BarPropertiesForm";
            Text = "BarPropertiesForm";
            ResumeLayout(false);
        }
    }
}
