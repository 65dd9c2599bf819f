/*
 * Shows a BarCollectionEditorPanel in a modal dialog with a single Close button. EditBars gives
 * the collection to the panel and blocks in ShowDialog, so every change is made directly on the
 * collection passed in and nothing is copied back afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// "Charted Parameters" dialog of a bar chart: the bars, edited in place, until Close.
    /// </summary>
    public class BarCollectionEditorForm : Form
    {
        private readonly BarCollectionEditorPanel _barCollectionEditorPanel = new BarCollectionEditorPanel();
        private readonly Button _closeButton = new Button();

        public BarCollectionEditorForm()
        {
            Text = "Charted Parameters";
            ClientSize = new Size(582, 336);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _barCollectionEditorPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _barCollectionEditorPanel.Location = new Point(12, 12);
            _barCollectionEditorPanel.Name = "_barCollectionEditorPanel";

            _closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // A button with a DialogResult closes a modal form when it is clicked, so this button
            // needs no Click handler.
            _closeButton.DialogResult = DialogResult.Cancel;
            _closeButton.Location = new Point(495, 303);
            _closeButton.Size = new Size(75, 23);
            _closeButton.Text = "&Close";

            Controls.Add(_barCollectionEditorPanel);
            Controls.Add(_closeButton);
            // Making Close the CancelButton means Escape also closes the dialog.
            CancelButton = _closeButton;
        }

        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                base.Site = value;
                // The panel gets the same site, and the panel passes it on to its property grid.
                _barCollectionEditorPanel.Site = value;
            }
        }

        /// <summary>
        /// Bars are set before ShowDialog, so the panel has already chosen its selection and button
        /// states when the dialog appears. The call returns only after the dialog closes. context
        /// and provider are not read here.
        /// </summary>
        public void EditBars(ITypeDescriptorContext context, IServiceProvider provider, BarCollection bars)
        {
            _barCollectionEditorPanel.Bars = bars;
            ShowDialog();
        }
    }
}
