/*
 * Adapts the stock ColorEditor to SerializableColor. The edit style and the drop-down come from
 * ColorEditor, and the value is turned into a Color on the way in and wrapped in a new
 * SerializableColor on the way out.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Edits a SerializableColor in the property grid with the standard colour drop-down, and shows
    /// its swatch.
    /// </summary>
    public class SerializableColorEditor : UITypeEditor
    {
        private readonly ColorEditor _colorEditor = new ColorEditor();

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return _colorEditor.GetEditStyle(context);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            SerializableColor color = value as SerializableColor;
            // Anything other than a SerializableColor starts the drop-down at Color.Empty. If the
            // editor gives back no Color, the old value is kept unchanged.
            object edited = _colorEditor.EditValue(context, provider, color != null ? color.DrawingColor : Color.Empty);
            return edited is Color ? new SerializableColor((Color)edited) : value;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            SerializableColor color = e.Value as SerializableColor;
            // Values that are not a SerializableColor leave the swatch unpainted.
            if (color != null)
            {
                using (SolidBrush brush = new SolidBrush(color.DrawingColor))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
            }
        }
    }
}
