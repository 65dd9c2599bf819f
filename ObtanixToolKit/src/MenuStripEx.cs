using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The menu strip counterpart of <see cref="ToolStripEx"/>: with ClickThrough set, a click into
    /// an inactive window both activates it and reaches the menu.
    /// </summary>
    public class MenuStripEx : MenuStrip
    {
        private bool _clickThrough = true;

        public bool ClickThrough
        {
            get { return _clickThrough; }
            set { _clickThrough = value; }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // WM_MOUSEACTIVATE answered with MA_ACTIVATEANDEAT becomes MA_ACTIVATE.
            if (_clickThrough && m.Msg == 0x21 && (int)m.Result == 2)
                m.Result = (IntPtr)1;
        }
    }
}
