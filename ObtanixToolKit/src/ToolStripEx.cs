using System;

using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// This is an extended version of the standard ToolStrip, inheriting all its features.
    /// </summary>
    public class ToolStripEx : ToolStrip
    {
        public ToolStripEx()
        {
        }

        /// <summary>
        /// Set this to true to have the ToolStripEx control act on a click into
        /// its client area even when its window is not active
        /// </summary>
        public bool ClickThrough
        {
            get { return _clickThrough; }
            set { _clickThrough = value; }
        }

        protected override void WndProc(ref Message m)
        {
            // Runs first so the base reply to the activation message can be read and then
            // overridden.
            base.WndProc(ref m);

            // On activation by a mouse click, activate and also pass the click on
            if (_clickThrough && m.Msg == 0x21 && (int)m.Result == 2)
                m.Result = (IntPtr)1;
        }

        /// <summary>
        /// On by default, so clicks pass through unless a caller turns this off.
        /// </summary>
        private bool _clickThrough = true;
    }
}
