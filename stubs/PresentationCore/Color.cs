// Stand-in for WPF's PresentationCore, which Mono does not have: not product code. The tests copy it
// beside the test assembly where they run on Mono, so that types whose members name WPF colours (the
// tool's serializable colours) load and serialize there. It holds only the colour type those
// members use, the brush and dash style types of Brush.cs, the Visibility of Visibility.cs and the
// property metadata of UIPropertyMetadata.cs.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    /// <summary>
    /// An sRGB colour with alpha.
    /// </summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// Each channel, alpha too, times the factor, clipped to 0-255.
        /// </summary>
        public static Color Multiply(Color color, float coefficient)
        {
            return FromArgb(Scale(color.A, coefficient), Scale(color.R, coefficient), Scale(color.G, coefficient), Scale(color.B, coefficient));
        }

        private static byte Scale(byte channel, float coefficient)
        {
            return (byte)Math.Max(0, Math.Min(255, channel * coefficient));
        }
    }
}
