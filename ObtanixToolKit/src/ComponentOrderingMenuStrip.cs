/*
 * Builds a menu strip with one Edit menu whose drop-down holds a separator, then Bring To Front
 * and Send To Back. It exposes those two items so owners can attach their own click handlers. The
 * constructor calls InitializeComponent, which creates the items, fills the drop-down and adds
 * Edit to the strip between SuspendLayout and ResumeLayout. Edit uses MergeAction.MatchOnly, so
 * when this strip is merged into another, its children go into the target's matching Edit menu
 * instead of adding a second one.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Utility;

namespace Obtanix.ToolKit
{
    /// <include file="ComponentOrderingMenuStrip.docs.xml" path='docs/members[@name="class"]/ComponentOrderingMenuStrip/*'/>
    public class ComponentOrderingMenuStrip : MenuStripEx
    {
        #region Declarations

        #region Menu Controls
        private ToolStripMenuItem _editToolStripMenuItem;
        private ToolStripMenuItem _bringToFrontToolStripMenuItem;
        private ToolStripMenuItem _sendToBackToolStripMenuItem;
        /// <summary>
        /// Placed first in the drop-down, so merged items stay divided from the target Edit menu's
        /// own entries.
        /// </summary>
        private ToolStripSeparator toolStripSeparator1;
        #endregion

        #endregion Declarations

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._editToolStripMenuItem = new ToolStripMenuItem();
            this._bringToFrontToolStripMenuItem = new ToolStripMenuItem();
            this._sendToBackToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.SuspendLayout();
            // 
            // _editToolStripMenuItem
            // 
            this._editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.toolStripSeparator1,
            this._bringToFrontToolStripMenuItem,
            this._sendToBackToolStripMenuItem});
            this._editToolStripMenuItem.MergeAction = MergeAction.MatchOnly;
            this._editToolStripMenuItem.Name = "_editToolStripMenuItem";
            this._editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this._editToolStripMenuItem.Text = "&Edit";
            // 
            // _bringToFrontToolStripMenuItem
            // 
            this._bringToFrontToolStripMenuItem.Image = Properties.Resources.BringToFront;
            this._bringToFrontToolStripMenuItem.Name = "_bringToFrontToolStripMenuItem";
            this._bringToFrontToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this._bringToFrontToolStripMenuItem.Text = "Bring To Front";
            // 
            // _sendToBackToolStripMenuItem
            // 
            this._sendToBackToolStripMenuItem.Image = Properties.Resources.SendToBack;
            this._sendToBackToolStripMenuItem.Name = "_sendToBackToolStripMenuItem";
            this._sendToBackToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this._sendToBackToolStripMenuItem.Text = "Send To Back";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 6);
            // 
            // ComponentOrderingMenuStrip
            // 
            this.Items.AddRange(new ToolStripItem[] {
            this._editToolStripMenuItem});
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a new <see cref="ComponentOrderingMenuStrip"/>.
        /// </summary>
        public ComponentOrderingMenuStrip()
        {
            this.InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Gets the bring to front menu item.
        /// </summary>
        public ToolStripMenuItem BringToFrontMenuItem
        {
            get
            {
                // Assigned by InitializeComponent in the constructor, so it is set for every
                // constructed strip.
                return this._bringToFrontToolStripMenuItem;
            }
        }

        /// <summary>
        /// Gets the send to back menu item.
        /// </summary>
        public ToolStripMenuItem SendToBackMenuItem
        {
            get
            {
                return this._sendToBackToolStripMenuItem;
            }
        }
    }
}
