/*
 * Pairs a SerializableColor with a keep-away ratio that defaults to 1.0, and converts implicitly
 * to its color.
 */
namespace Obtanix.ToolKit.ColorRepresentations
{
    public class ColorRatio
    {
        public SerializableColor Color { set; get; }
        public double KeepAwayRatio { set; get; }
        
        public ColorRatio(SerializableColor color)
        {
            Color = color;
            KeepAwayRatio = 1.0;
        }

        public ColorRatio(SerializableColor color, double keepAwayRatio)
        {
            Color = color;
            KeepAwayRatio = keepAwayRatio;
        }
        
        // implicit cast
        public static implicit operator SerializableColor(ColorRatio coloRatio)
        {
          // A null ColorRatio throws NullReferenceException here.
          return coloRatio.Color;
        }
    }
}
