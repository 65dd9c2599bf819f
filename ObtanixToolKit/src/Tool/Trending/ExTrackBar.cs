using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// The track bar of HistoricalTrackBar: a click on the channel puts the thumb where it was
    /// clicked (a plain track bar only pages by LargeChange), mapping pixels to values the way the
    /// time label under it does, with ThumbPadding pixels left out at each end.
    /// </summary>
    public class ExTrackBar : TrackBar
    {
        private const int ThumbPadding = 6;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && Orientation == Orientation.Horizontal && Width > 2 * ThumbPadding)
            {
                double proportion = Math.Min(1, Math.Max(0, (double)(e.X - ThumbPadding) / (Width - 2 * ThumbPadding)));
                Value = Minimum + (int)Math.Round(proportion * ((long)Maximum - Minimum));
            }
            base.OnMouseDown(e);
        }
    }
}
