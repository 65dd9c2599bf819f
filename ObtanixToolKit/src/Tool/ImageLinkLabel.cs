using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// An image-based hyperlink control.
    /// </summary>
    public class ImageLinkLabel : LinkLabel
    {
        /// <summary>
        /// True only while the pointer is inside and OnMouseEnter swapped HoverUnderline for
        /// AlwaysUnderline. OnMouseLeave restores HoverUnderline only when this flag is set, so
        /// other link styles are never touched.
        /// </summary>
        private bool _isLinkHovered;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageLinkLabel"/> class.
        /// </summary>
        public ImageLinkLabel()
        {
            // The Cursor override below hides the property from the property grid, so this hand
            // cursor is the value designers see.
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Gets or sets the <see cref="T:Cursor"/> that represents the mouse pointer when it is placed over the link label.
        /// </summary>
        /// <returns>The <see cref="T:Cursor"/> placed when the mouse is over the link label.</returns>
        [System.ComponentModel.Browsable(false)]
        public override Cursor Cursor
        {
            get { return base.Cursor; }
            set { base.Cursor = value; }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseHover"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Pressed links show ActiveLinkColor. On release, LinkColor is overwritten with
            // VisitedLinkColor and keeps that color after the first click.
            LinkColor = ActiveLinkColor;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            LinkColor = VisitedLinkColor;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseEnter"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            if (LinkBehavior == LinkBehavior.HoverUnderline)
            {
                // Only HoverUnderline is swapped. AlwaysUnderline, NeverUnderline and
                // SystemDefault are left as they are.
                LinkBehavior = LinkBehavior.AlwaysUnderline;
                _isLinkHovered = true;
            }
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseLeave"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (_isLinkHovered)
            {
                LinkBehavior = LinkBehavior.HoverUnderline;
                _isLinkHovered = false;
            }
            base.OnMouseLeave(e);
        }
    }
}
