using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Extends ParentControlDesigner with sharing and a border.  Sharing allows related controls 
    /// to be moved and deleted together without having to group them.
    /// 
    /// Most containers that need these properties should use this class as the base class of their 
    /// designer.
    /// </summary>
    public class ShareableParentControlDesigner : ScrollableControlDesigner
    {
        private readonly Design.KeptDesignerProperties _keptProperties = new Design.KeptDesignerProperties();

        protected override void PreFilterProperties(System.Collections.IDictionary properties)
        {
            base.PreFilterProperties(properties);
            _keptProperties.Keep(properties);
        }

        protected override void PostFilterProperties(System.Collections.IDictionary properties)
        {
            _keptProperties.Restore(properties);
            base.PostFilterProperties(properties);
        }

        // Overwritten to display share and border graphics
        protected override void OnPaintAdornments(System.Windows.Forms.PaintEventArgs pe)
        {
            base.OnPaintAdornments(pe);

            // Drawn after the base adornments so the border and marker sit on top of them.
            DrawBorder(pe.Graphics);
            DrawSharingIndicator(pe.Graphics);
        }

        // Draws a border around the control in a given graphics surface translated to the top
        // left corner of the control.  This method is overwritten to draw additional information,
        // such as the parameter name, in the corner of the border.
        protected virtual void DrawBorder(Graphics graphics)
        {
            if (Control != null && Control.Visible == true)
            {
                Pen borderPen = BorderPen;
                Rectangle rectangle = Control.ClientRectangle;

                // The pixel at the top left of the rectangle is within our pen so lets chop off a few
                // pixels to make things a bit neater
                rectangle.Width -= 1;
                rectangle.Height -= 1;

                // Draw our border
                graphics.DrawRectangle(borderPen, rectangle);

                // BorderPen returns a new pen on every access, so the caller owns it and must
                // dispose it.
                borderPen.Dispose();
            }
        }

        // Returns a pen for drawing the border around the control.  Lighter than our background color 
        // for dark colors and darker than our background color for light colors
        protected Pen BorderPen
        {
            get
            {
                // Picks a contrasting shade from the brightness: below 0.5 counts as dark and gets
                // a lighter border.
                return new Pen((Control.BackColor.GetBrightness() < 0.5f) ?
                        ControlPaint.Light(Control.BackColor) : // Lighter than background color
                        ControlPaint.Dark(Control.BackColor), // Darker than background color
                    1)
                {
                    DashStyle = System.Drawing.Drawing2D.DashStyle.Dash
                };
            }
        }

        // Overlays a sharing indicator in the top-left corner
        private void DrawSharingIndicator(Graphics graphics)
        {
            if (Control != null && Control.Visible == true)
            {
                ISharingService sharingService = GetService(typeof(ISharingService)) as ISharingService;

                // Outside a host that offers sharing, no marker is drawn.
                if (sharingService == null)
                {
                    return;
                }

                if (sharingService.IsShared(Control))
                {
                    Point graphicLocation = Control.ClientRectangle.Location;
                    // Give it a bit of padding from the control edge
                    graphicLocation.X += 1;
                    graphicLocation.Y += 1;

                    //offset must be less than 7 pixels in order to cover the "Panel" text in panel design tab
                    graphics.DrawImageUnscaled(Properties.Resources.Sharing, graphicLocation); 
                }
            }
        }
    }
}
