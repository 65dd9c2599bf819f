/*
 * Draws design-time adornments on a control. After the base adornments, it outlines the client
 * area with a dashed border in a shade set against the back color. It then draws a sharing image
 * in the top-left corner when the host's ISharingService reports the control as shared.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool
{
    internal class ShareableControlDesigner : AccessibleControlDesigner
    {
        #region AccessibleControlDesigner implementation

        protected override void OnPaintAdornments(System.Windows.Forms.PaintEventArgs pe)
        {
            base.OnPaintAdornments(pe);

            DrawBorder(pe.Graphics);
            DrawSharingIndicator(pe.Graphics);
        }

        #endregion

        protected virtual void DrawBorder(System.Drawing.Graphics graphics)
        {
            if (Control != null && Control.Visible)
            {
                System.Drawing.Pen pen = BorderPen;
                System.Drawing.Rectangle tempRect = Control.ClientRectangle;
                // DrawRectangle covers width plus one pixels, so shrinking the rectangle by one
                // keeps the right and bottom edges inside the client area.
                tempRect.Width -= 1;
                tempRect.Height -= 1;
                graphics.DrawRectangle(pen, tempRect);
                pen.Dispose();
            }
        }

        /// <summary>
        /// Each read returns a new pen that the caller must dispose; the pen is lighter than the
        /// back color when its brightness is below 0.5 and darker otherwise.
        /// </summary>
        protected System.Drawing.Pen BorderPen
        {
            get
            {
                return new System.Drawing.Pen((Control.BackColor.GetBrightness() < 0.5)
                                       ? ControlPaint.Light(Control.BackColor)
                                       : ControlPaint.Dark(Control.BackColor))
                {DashStyle = DashStyle.Dash};
            }
        }

        protected virtual System.Drawing.Point SharingIndicatorPoint
        {
            get
            {
                // Shifted one pixel right and down so the image sits inside the border line.
                System.Drawing.Point point = Control.ClientRectangle.Location;
                ++point.X;
                ++point.Y;
                return point;
            }
        }

        private void DrawSharingIndicator(System.Drawing.Graphics graphics)
        {
            if (Control != null && Control.Visible)
            {
                ISharingService sharingService = GetService(typeof(ISharingService)) as ISharingService;

                // Without a sharing service from the design host, no indicator is drawn.
                if (sharingService == null)
                    return;

                if (sharingService.IsShared(Control))
                    // draw special indicator
                    graphics.DrawImageUnscaled(Resources.Sharing, SharingIndicatorPoint);
            }
        }
    }
}
