using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Paints a progress bar over an image cell. Paint casts a non-null value to
    /// IProgressIndicator, so any other value throws InvalidCastException.
    /// </summary>
    public class DGVProgressBarCell : DataGridViewImageCell
    {
        // Cache an instance of the 1x1 empty image
        // This will fail to paint properly if we allow the base class to paint the default image
        // which in this case is Error.ico
        private static Image _emptyImage;

        // Static constructor to create the default 1x1 image
        static DGVProgressBarCell()
        {
            _emptyImage = new Bitmap( 1, 1, PixelFormat.Format32bppArgb);
        }

        public DGVProgressBarCell()
            : base()
        {
            // Height is derived from ProgressValue, treated as a percentage: 0 draws no bar.
            this.ValueType = typeof(int);
        }


        protected override object GetFormattedValue(object value,
                                                    int rowIndex, ref DataGridViewCellStyle cellStyle,
                                                    TypeConverter valueTypeConverter,
                                                    TypeConverter formattedValueTypeConverter,
                                                    DataGridViewDataErrorContexts context)
        {
            // Always return the default image
            return _emptyImage;
        }


        protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle clipBounds,
                                        System.Drawing.Rectangle cellBounds, int rowIndex,
                                        DataGridViewElementStates cellState, object value,
                                        object formattedValue, string errorText,
                                        DataGridViewCellStyle cellStyle,
                                        DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                        DataGridViewPaintParts paintParts)
        {
            // Remove the DataGridViewPaintParts.ContentForeground flag which instructs the cell to paint
            // the Error.ico image where the cell's value cannot be represented as an image.  Doing this
            // prevents the cell from painting the image.  

            // Paint the backgrounds and borders of our cell
            base.Paint(g, clipBounds, cellBounds, rowIndex, cellState,
                       value, formattedValue, errorText, cellStyle,
                       advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            // If we don't have a progress object then get out of here
            if (value == null)
                return;

            // Save the values of ProgressValue and ProgressString to variables.  Otherwise if another thread changes
            // the values while this thread is painting the cell then the amount and text will not match.
            int progressValue = ((IProgressIndicator)value).ProgressValue;
            string progressText = ((IProgressIndicator)value).ProgressString;

            // Calculate the percentage
            float percentage = (float)progressValue / 100.0f;

            // Declare our brushes
            Brush backBrush = new SolidBrush(cellStyle.BackColor);
            Brush foreBrush = new SolidBrush(cellStyle.ForeColor);
            // The gradient runs from Honeydew at the top to Lime at the bottom. ProgressValue 50
            // in a 200×20 cell gives a bar 95×15 at offset (2,2). Values above 100 draw a bar
            // wider than the cell.
            Brush progressBrush = new LinearGradientBrush(cellBounds, Color.Honeydew, Color.Lime, LinearGradientMode.Vertical);

            // Create a brush for the text in case the cell is selected 
            if ((cellState & DataGridViewElementStates.Selected) > 0 && percentage == 0.0f)
            {
                // Selection colors are used only when the cell is selected and progress is exactly
                // zero; with any progress the normal colors stay.
                backBrush = new SolidBrush(cellStyle.SelectionBackColor);
                foreBrush = new SolidBrush(cellStyle.SelectionForeColor);
            }

            //Paint the entire cell with the background color
            g.FillRectangle(backBrush, cellBounds.X, cellBounds.Y, cellBounds.Width - 1, cellBounds.Height - 1);

            // Paint the progress bar.  Add 2 to the X origin and subtract 5 from the width and height so that the
            // bar has margins on the top, bottom, left, and right.
            if (percentage > 0)
                g.FillRectangle(progressBrush, cellBounds.X + 2, cellBounds.Y + 2, Convert.ToInt32((percentage * cellBounds.Width) - 5), cellBounds.Height - 5);

            // Paint the text at 2 pixels right and 4 pixels down from the top left corner of the bar
            g.DrawString(progressText, cellStyle.Font, foreBrush, cellBounds.X + 2, cellBounds.Y + 4);

            // Release our brushes
            foreBrush.Dispose();
            backBrush.Dispose();
            progressBrush.Dispose();
        }
    }
}
