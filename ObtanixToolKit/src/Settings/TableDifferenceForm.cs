/*
 * Shows two read-only SettingsLookupTableEditor windows as MDI children of one form, one per
 * settings file, each titled with its file name. The public constructors build the editors from
 * either lookup table or array descriptors. The private constructor then loads each editor from
 * its own document, and afterwards each editor highlights the cells that differ from the other
 * document's value of the same item. On load the form sizes itself around the children, tiles them
 * and keeps itself within the screen's working area.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Two values of one lookup table or array, each from its own settings file, side by side
    /// and read-only, with the cells that differ highlighted (as LogicManagerDifferenceForm does
    /// for logic managers).
    /// </summary>
    public class TableDifferenceForm : Form
    {
        /// <summary>
        /// Margin in pixels, added once to the children's total width or height.
        /// </summary>
        private const int BUFFER = 5;
        private readonly SettingsLookupTableEditor[] _editors;

        public TableDifferenceForm(LookupTableDescriptor[] descriptors, string[] fileNames, IParameterDocument[] documents)
            : this(fileNames, documents, Array.ConvertAll(descriptors, d => new SettingsLookupTableEditor(d, ApplicationProperties.Singleton.DecimalPrecision)))
        {
            // Each editor compares against the other side. Editor 0 gets file 1's table, looked up
            // by descriptor 1's name, and editor 1 gets file 0's table. The descriptor and
            // document arrays must therefore hold at least two entries.
            _editors[0].HighlightDifferences(documents[1].GetTableParameter(descriptors[1].Name));
            _editors[1].HighlightDifferences(documents[0].GetTableParameter(descriptors[0].Name));
        }

        public TableDifferenceForm(ParameterDescriptor[] descriptors, string[] fileNames, IParameterDocument[] documents)
            : this(fileNames, documents, Array.ConvertAll(descriptors, d => new SettingsLookupTableEditor(d, ApplicationProperties.Singleton.DecimalPrecision)))
        {
            _editors[0].HighlightDifferences(documents[1].GetArrayParameter(descriptors[1].Name));
            _editors[1].HighlightDifferences(documents[0].GetArrayParameter(descriptors[0].Name));
        }

        private TableDifferenceForm(string[] fileNames, IParameterDocument[] documents, SettingsLookupTableEditor[] editors)
        {
            _editors = editors;
            IsMdiContainer = true;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Table Differences";
            Icon = Resources.ToolkitDocIcon;
            for (int i = 0; i < editors.Length; i++)
            {
                SettingsLookupTableEditor editor = editors[i];
                // Editor i is loaded from documents[i] and titled with fileNames[i], so the arrays
                // must line up by index.
                editor.ParametersAvailable(documents[i], NullParameterPollingGroup.Singleton);
                editor.MdiParent = this;
                editor.Text = fileNames[i];
                editor.ControlBox = false;
                editor.ReadOnly = true;
                editor.Show();
            }
        }

        /// <summary>
        /// The tables stand side by side when taller than wide, one above the other otherwise,
        /// within the screen.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (MdiChildren.Length > 0)
            {
                // Worked example: two children 300 wide and 400 tall are taller than wide, so they
                // stand side by side. The client area becomes 5 + 300 + 300 = 605 wide and 400 + 5
                // = 405 high, and the children are tiled vertically.
                bool sideBySide = MdiChildren[0].Height >= MdiChildren[0].Width;
                int total = BUFFER;
                foreach (Form form in MdiChildren)
                {
                    total += sideBySide ? form.Width : form.Height;
                }
                ClientSize = sideBySide ? new System.Drawing.Size(total, MdiChildren[0].Height + BUFFER)
                                        : new System.Drawing.Size(MdiChildren[0].Width + BUFFER, total);
                LayoutMdi(sideBySide ? MdiLayout.TileVertical : MdiLayout.TileHorizontal);
            }
            // If the result is larger than the working area in either direction, the form takes
            // the whole working area instead.
            if (Bounds.Height > SystemInformation.WorkingArea.Height || Bounds.Width > SystemInformation.WorkingArea.Width)
            {
                Bounds = SystemInformation.WorkingArea;
            }
            base.OnLoad(e);
        }
    }
}
