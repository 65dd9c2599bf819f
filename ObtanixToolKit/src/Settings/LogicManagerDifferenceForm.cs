using System;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.LogicManager;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Form that displays both LogicsManger configs with differences highlighted.
    /// </summary>
    public class LogicManagerDifferenceForm : Form
    {
        private const int BUFFER = 5;
        private System.ComponentModel.Container _components;
        /// <summary>
        /// One read-only child form for each of the two compared configurations.
        /// </summary>
        private LogicManagerForm[] _logicManagerForms = new LogicManagerForm[2];

        /// <summary>
        /// Constructor to a Logics Manager Differences Form with the given parameters and fileNames.
        /// </summary>
        /// <param name="logicManagerParameters">The Logic Manager Parameter to compare.</param>
        /// <param name="fileNames">The file names of the settings file.</param>
        public LogicManagerDifferenceForm(ILogicManagerParameter[] logicManagerParameters, string[] fileNames)
        {
            InitializeComponent();
            this.Icon = Resources.ToolkitDocIcon;

            // Creates one child per parameter. fileNames must be at least as long as
            // logicManagerParameters. Children have no control box and are read-only, so they
            // cannot be closed or edited on their own.
            for (int i = 0; i < logicManagerParameters.Length; i++)
            {
                LogicManagerForm form = new LogicManagerForm(logicManagerParameters[i], null);
                form.MdiParent = this;
                form.Text = fileNames[i] + " - " + logicManagerParameters[i].Name;
                form.ControlBox = false;
                form.ReadOnly = true;
                _logicManagerForms[i] = form;
                form.Show();
            }
            // Runs after the forms are created because it highlights through _logicManagerForms.
            HighlightDifferences(logicManagerParameters);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LogicManagerDifferenceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.IsMdiContainer = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogicManagerDifferenceForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LogicsManager Differences";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Highlights the differences bettween the LogicManagerParameter passed in
        /// and the LogicManagerForm's LogicManagerParameter in this dialog.
        /// </summary>
        /// <param name="logicManagerParameters">The Logic Manager Parameter to compare.</param>
        private void HighlightDifferences(ILogicManagerParameter[] logicManagerParameters)
        {
            if (_logicManagerForms.Length != 2)
            {
                return;
            }
            // Each side highlights against the other side's parameter, so both panes show the
            // differences.
            _logicManagerForms[0].HighlightDifferences(logicManagerParameters[1]);
            _logicManagerForms[1].HighlightDifferences(logicManagerParameters[0]);
        }

        /// <summary>
        /// Triggered on the load of this form, will resize and draw the
        /// LogicManagerForm's correctly.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // A child that is taller than wide is tiled side by side; otherwise the children are
            // stacked. Example: two 300x400 children give a client size of 605x405, tiled
            // vertically.
            if (MdiChildren.Length > 0)
            {
                // set the width and layout properly
                if (MdiChildren[0].Height >= MdiChildren[0].Width)
                {
                    int width = BUFFER;
                    foreach (Form form in MdiChildren)
                    {
                        width += form.Width;
                    }
                    ClientSize = new System.Drawing.Size(width, MdiChildren[0].Height + BUFFER);
                    LayoutMdi(MdiLayout.TileVertical);
                }
                // set the height and layout properly
                else
                {
                    int height = BUFFER;
                    foreach (Form form in MdiChildren)
                    {
                        height += form.Height;
                    }
                    ClientSize = new System.Drawing.Size(MdiChildren[0].Width + BUFFER, height);
                    LayoutMdi(MdiLayout.TileHorizontal);
                }
            }
            // Clamps an oversized result to the screen's working area.
            if (Bounds.Height > SystemInformation.WorkingArea.Height ||
                Bounds.Width > SystemInformation.WorkingArea.Width)
            {
                // set the size to the working area
                Bounds = SystemInformation.WorkingArea;
            }

            // Called after sizing, so Load handlers see the final bounds.
            base.OnLoad(e);
        }
    }
}
