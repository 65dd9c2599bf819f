using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using Obtanix.ToolKit.Design;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// Represents a color which can be serialized. Has the Web-safe color definition support as well as
    /// an ARGB value.
    /// </summary>
    [TypeConverter(typeof(SerializableColorConverter)), Editor(typeof(SerializableColorEditor), typeof(UITypeEditor)), Serializable]
    public class SerializableColor : ISerializable, IDeserializationCallback
    {
        private readonly KnownColor _knownColor;
        private uint _argbColor = 0xFFFFFFFF;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class.
        /// </summary>
        public SerializableColor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class.
        /// </summary>
        /// <param name="argbColor">Color represented by ARGB value.</param>
        public SerializableColor(uint argbColor)
        {
            _argbColor = argbColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class.
        /// </summary>
        /// <param name="otherColor">A SerializableColor to create a copy of.</param>
        public SerializableColor(SerializableColor otherColor): this(otherColor._argbColor)
        {
            _knownColor = otherColor._knownColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class.
        /// </summary>
        /// <param name="alpha">Alpha component.</param>
        /// <param name="red">Red component value.</param>
        /// <param name="green">Green component value.</param>
        /// <param name="blue">Blue component value.</param>
        public SerializableColor(byte alpha, byte red, byte green, byte blue)
        {
            _argbColor = CalculateArgbValue(alpha, red, green, blue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class.
        /// </summary>
        /// <param name="color">The WPF color.</param>
        public SerializableColor(System.Windows.Media.Color color) : this(color.A, color.R, color.G, color.B)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class.
        /// </summary>
        /// <param name="color">The WinForms color.</param>
        public SerializableColor(System.Drawing.Color color) : this(color.A, color.R, color.G, color.B)
        {
            // ToKnownColor returns 0 for colors not created from a known color, so only named
            // colors keep their name.
            _knownColor = color.ToKnownColor();
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Implementation of the serializable interface, constructor used for deserializing.
        /// </summary>
        /// <param name="info">The serialization info class containing the deserialized properties.</param>
        /// <param name="context">The streaming context for deserializing.</param>
        public SerializableColor(SerializationInfo info, StreamingContext context)
        {
            // The null if missing variation is used here because of older versions of this class not serializing
            // the _knownColor field and so not breaking deserialize of old archives. This is a temporary workaround.
            _argbColor = info.GetUInt32("_argbColor");
            // Archives without this key leave _knownColor at zero, so the color is treated as a
            // plain ARGB value.
            if (info.Exists("_knownColor"))
            {
                _knownColor = (KnownColor)info.GetValue("_knownColor", typeof(KnownColor));
            }
        }

        /// <summary>
        /// Implementation of the serializable interface, called when serializing. Adds the
        /// serialized member variables into the serializing info class.
        /// </summary>
        /// <param name="info">The serialization info class to place the serialized data in to.</param>
        /// <param name="context">The streaming context for serializing.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the names read in the deserialization constructor.
            info.AddValue("_argbColor", _argbColor);
            info.AddValue("_knownColor", _knownColor);
        }

        /// <summary>
        /// Called when a deserialization event has occurred, such as all objects being deserialized.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        public void OnDeserialization(object @sender)
        {
            try
            {
                // Zero means no known color was recorded. For a known color the ARGB value is
                // rebuilt from the name, so system colors take their current value. Any failure
                // keeps the stored ARGB value.
                if (_knownColor != 0)
                {
                    Color color = Color.FromKnownColor(_knownColor);
                    _argbColor = CalculateArgbValue(color.A, color.R, color.G, color.B);
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Gets a SerializableColor from a KnownColor.
        /// </summary>
        /// <param name="knownColor">Colour that is known.</param>
        /// <returns>New Serializable Colour.</returns>
        public static SerializableColor FromKnownColor(KnownColor knownColor)
        {
            Color color = Color.FromKnownColor(knownColor);
            return new SerializableColor(color);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableColor"/> class by calculating
        /// an RGB representation for an HSL color input.
        /// </summary>
        /// <param name="alpha">Opacity valid from 0-255.</param>
        /// <param name="hue">HSL Hue of color. Valid from 0-360.</param>
        /// <param name="saturation">HSL Saturation Of color. Value belongs to [0,1].</param>
        /// <param name="lightness">HSL Lightness of color. Valid from [0-1].</param>
        public SerializableColor(byte alpha, double hue, double saturation, double lightness)
        {
            // Zero saturation gives a gray with all three channels at lightness * 255. For example
            // 0.5 gives 127.5, formatted as "127.50", and Convert.ToByte rounds ties to even,
            // giving 128. A product above 255.5 or below -0.5 makes Convert.ToByte throw
            // OverflowException.
            if (saturation == 0)
            {
                _argbColor = CalculateArgbValue(alpha, Convert.ToByte(double.Parse(String.Format("{0:0.00}", lightness * 255))),
                    Convert.ToByte(double.Parse(String.Format("{0:0.00}", lightness * 255))),
                    Convert.ToByte(double.Parse(String.Format("{0:0.00}", lightness * 255))));
            }
            else
            {
                // a is the upper and b the lower bound of the channel ramp. For example lightness
                // 0.5 and saturation 1 give a = 1 and b = 0.
                double a = lightness < 0.5 ? lightness * (1 + saturation) : ((lightness + saturation) - (lightness * saturation));
                double b = (2 * lightness) - a;
                // Hue is scaled to [0,1]; red is offset by +1/3 and blue by -1/3. Since hk lies in
                // [0,1], a single wrap brings each value back into [0,1].
                double hk = hue / 360;
                double[] tc = new double[3];
                tc[0] = hk + 0.3333333333333333;
                tc[1] = hk;
                tc[2] = hk - 0.3333333333333333;

                for (int i = 0; i < 3; i++)
                {
                    if (tc[i] < 0)
                    {
                        tc[i]++;
                    }

                    if (tc[i] > 1)
                    {
                        tc[i]--;
                    }

                    // Piecewise ramp: rising below 1/6, flat at a up to 1/2, falling up to 2/3,
                    // then b. For hue 0, saturation 1 and lightness 0.5, tc is [1/3, 0, 2/3] and
                    // maps to (1, 0, 0), which is pure red.
                    if ((6 * tc[i]) < 1)
                    {
                        tc[i] = b + ((a - b) * 6 * tc[i]);
                    }
                    else
                    {
                        if ((2 * tc[i]) < 1)
                        {
                            tc[i] = a;
                        }
                        else
                        {
                            if ((3 * tc[i]) < 2)
                            {
                                tc[i] = b + ((a - b) * (0.6666666666666666 - tc[i]) * 6);
                            }
                            else
                            {
                                tc[i] = b;
                            }
                        }
                    }
                }

                // Each channel is scaled to 0-255, rounded to two decimals through the string,
                // then rounded to the nearest byte with ties to even.
                this._argbColor = CalculateArgbValue(alpha, Convert.ToByte(double.Parse(String.Format("{0:0.00}", tc[0] * 255))),
                    Convert.ToByte(double.Parse(String.Format("{0:0.00}", tc[1] * 255))),
                    Convert.ToByte(double.Parse(String.Format("{0:0.00}", tc[2] * 255))));
            }
        }

        /// <summary>
        /// Gets alpha component value.
        /// </summary>
        public byte A
        {
            get
            {
                return (byte)((_argbColor >> 24) & 0xFF);
            }
        }

        /// <summary>
        /// Gets red component value.
        /// </summary>
        public byte R
        {
            get
            {
                return (byte)((_argbColor >> 16) & 0xFF);
            }
        }

        /// <summary>
        /// Gets green component value.
        /// </summary>
        public byte G
        {
            get
            {
                return (byte)((_argbColor >> 8) & 0xFF);
            }
        }

        /// <summary>
        /// Gets blue component value.
        /// </summary>
        public byte B
        {
            get
            {
                return (byte)(_argbColor & 0xFF);
            }
        }

        /// <summary>
        /// Gets ARGB color value.
        /// </summary>
        public uint ArgbValue
        {
            get { return _argbColor; }
        }

        /// <summary>
        /// Gets a value if this is an opaque color. (Alpha = 0xFF)
        /// </summary>
        public bool IsOpaque
        {
            get
            {
                return A == 0xFF;
            }
        }

        /// <summary>
        /// Gets a WPF presentation framework color representation.
        /// </summary>
        public System.Windows.Media.Color WpfColor
        {
            get
            {
                return System.Windows.Media.Color.FromArgb(A, R, G, B);
            }
        }

        /// <summary>
        /// Gets a Drawing color representation.
        /// </summary>
        public System.Drawing.Color DrawingColor
        {
            get
            {
                // Resolving by name keeps the Name and IsKnownColor of a known color.
                if (_knownColor != 0)
                {
                    return Color.FromKnownColor(_knownColor);
                }

                return Color.FromArgb(A, R, G, B);
            }
        }

        /// <summary>
        /// Gets a serializable color as a transparent color.
        /// </summary>
        public static SerializableColor Transparent
        {
            get
            {
                return new SerializableColor(0u);
            }
        }

        /// <summary>
        /// Gets a serializable color as a light variation of the current color.
        /// </summary>
        public SerializableColor LightVariant
        {
            get
            {
                HSL hsl = RGBtoHSL(this.R, this.G, this.B);

                // Black has luminance 0, and tripling would keep it black, so it gets a fixed
                // lightness instead. With hue and saturation 0 this gives gray 85 (0.333 * 255 =
                // 84.915).
                if (this.R == 0 && this.G == 0 && this.B == 0)
                {
                    hsl.Luminance = 0.333;
                }
                else
                {
                    // Luminance is tripled and capped at 1, e.g. 0.2 becomes 0.6.
                    hsl.Luminance = Math.Min(hsl.Luminance * 3.0, 1.0);
                }

                return new SerializableColor(this.A, hsl.Hue, hsl.Saturation, hsl.Luminance);
            }
        }

        /// <summary>
        /// Gets a serializable color as a dark variation of the current color.
        /// </summary>
        public SerializableColor DarkVariant
        {
            get
            {
                HSL hsl = RGBtoHSL(this.R, this.G, this.B);
                // Luminance is cut to a third, e.g. 0.6 becomes 0.1998.
                hsl.Luminance = hsl.Luminance * 0.333;
                return new SerializableColor(this.A, hsl.Hue, hsl.Saturation, hsl.Luminance);
            }
        }

        /// <summary>
        /// Multiplies the R, G, and B fields of color by the specified factor.
        /// </summary>
        /// <param name="multiplier">float factor to multiply RGB values by.</param>
        /// <returns>WPF Color.</returns>
        public System.Windows.Media.Color MultiplyRgb(float multiplier)
        {
            // Color.Multiply scales alpha as well, so the original alpha is put back.
            System.Windows.Media.Color returnValue = System.Windows.Media.Color.Multiply(this.WpfColor, multiplier);
            returnValue.A = this.A;

            // Scaling black would leave it black, so a gray of 255 * multiplier is used instead,
            // e.g. 0.5 gives 127 because the cast truncates.
            if (this.R == 0 && this.G == 0 && this.B == 0)
            {
                byte value = (byte)(255 * multiplier);
                returnValue = System.Windows.Media.Color.FromArgb(this.A, value, value, value);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a string that represents current object.
        /// </summary>
        /// <returns>String representation of object.</returns>
        public override string ToString()
        {
            // ARGB zero prints "Transparent" even when a known color is recorded. Hex output is
            // not padded, e.g. 0x00FF0000 prints "#FF0000".
            if (0 == _argbColor)
            {
                return "Transparent";
            }

            if (_knownColor != 0)
            {
                return _knownColor.ToString();
            }

            return "#" + this._argbColor.ToString("X");
        }

        /// <summary>
        /// Override.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>Boolean, true if objects are the same.</returns>
        public override bool Equals(object obj)
        {
            SerializableColor other = obj as SerializableColor;

            // Null check #1.
            if (other == null)
            {
                return false;
            }

            // A named color and an ARGB-only color with the same value compare unequal, because
            // _knownColor differs.
            if (this._argbColor != other._argbColor)
            {
                return false;
            }

            if (_knownColor != other._knownColor)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Override: Serves as a hash function for a particular type, suitable for use in hashing 
        /// algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return _argbColor.GetHashCode() ^ _knownColor.GetHashCode();
        }

        /// <summary>
        /// Calculate Argb value using following fornula: (red * 2 ^ 16) + (green * 2 ^ 8) + (blue) + (alpha * 2 ^ 24).
        /// </summary>
        /// <param name="alpha">Alpha value 0-255.</param>
        /// <param name="red">Red value 0-255.</param>
        /// <param name="green">Green value 0-255.</param>
        /// <param name="blue">Blue value 0-255.</param>
        /// <returns>Argb value.</returns>
        private uint CalculateArgbValue(byte alpha, byte red, byte green, byte blue)
        {
            // Packs the components as 0xAARRGGBB, e.g. (255, 0x12, 0x34, 0x56) gives 0xFF123456.
            return (uint)((((red << 16) | (green << 8) | blue) | (alpha << 24)) & 0xFFFFFFFF);
        }

        /// <summary>
        /// Creates random web safe color with a specific ratio of likeliness to the other used colors.
        /// </summary>
        /// <param name="usedColors">Colors that already being used and are possibly near the new color.</param>
        /// <param name="accuracy">Accuracy.</param>
        /// <param name="backgroundColor">Background color of the image containing the random color.</param>
        /// <returns>Random web safe color that achieved reasonable accuracy.</returns>
        public static SerializableColor GetRandomColor(List<ColorRatio> usedColors, int accuracy, SerializableColor backgroundColor)
        {
            // Distances are CIEDE2000 values divided by 100, so 1.00 demands a distance of 100,
            // further scaled by each used color's KeepAwayRatio.
            double minimumDistance = 1.00;

            Random rand = new Random();
            int count = 0;
            System.Drawing.Color backColor = backgroundColor.DrawingColor;
            double hue;
            double saturation;
            double lightness;
            SerializableColor newColor;

            do
            {
                hue = rand.NextDouble() * 360;
                // Square root skews values toward 1 (0.25 becomes 0.5); squaring skews them toward
                // 0 (0.5 becomes 0.25).
                if (backColor.GetBrightness() > 0.75)
                {
                    saturation = Math.Sqrt(rand.NextDouble());
                    lightness = Math.Sqrt(rand.NextDouble());
                }
                else if (backColor.GetBrightness() < 0.25)
                {
                    saturation = Math.Pow(rand.NextDouble(), 2);
                    lightness = Math.Pow(rand.NextDouble(), 2);
                }
                else
                {
                    saturation = rand.NextDouble();
                    lightness = rand.NextDouble();
                }

                newColor = new SerializableColor(255, hue, saturation, lightness);

                // An empty usedColors list accepts the first candidate.
                if (IsFarEnoughFromExistingColor(newColor, usedColors, minimumDistance))
                {
                    return newColor;
                }

                ++count;
                // After accuracy + 1 rejected candidates the threshold drops by 0.002. About 496
                // drops take it below 0.01, which ends the search. An accuracy of zero or less
                // relaxes after every candidate.
                if (count > accuracy)
                {
                    count = 0;
                    minimumDistance -= 0.002;
                    if (minimumDistance < 0.01)
                    {
                        break;
                    }
                }
            }
            while (true);

            // Reached only after giving up, so this last candidate may still be closer than
            // wanted.
            return newColor;
        }

        /// <summary>
        /// Checks to see if the input color is distinguishable from the current color list.
        /// </summary>
        /// <param name="color">Serializable Color to check.</param>
        /// <param name="usedColors">Union of the colors that are currently being used.</param>
        /// <param name="distanceMin">Minimum color distance. &lt; 1.0 close colors and &gt; 1.0 far colors.</param>
        /// <returns>Boolean: True if the color is far enough way according to the distance minimum.</returns>
        private static bool IsFarEnoughFromExistingColor(SerializableColor color, List<ColorRatio> usedColors, double distanceMin)
        {
            CIELab inputLabColor = RGBtoLab(color);
            foreach (ColorRatio itemInList in usedColors)
            {
                // A larger KeepAwayRatio demands more distance. A zero ratio gives Infinity or
                // NaN, neither compares below the minimum, so that entry never rejects a
                // candidate.
                double distance = CIELab.GetDistanceBetweenCie2000(inputLabColor, RGBtoLab(itemInList.Color)) / 100;
                if (distance / itemInList.KeepAwayRatio < distanceMin)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Operator: To convert RGB color to CIELAB color.
        /// </summary>
        /// <param name="color">Color to convert.</param>
        /// <returns>CIELab color.</returns>
        private static CIELab RGBtoLab(SerializableColor color)
        {
            CIEXYZ xyz = RGBtoXYZ(color.R, color.G, color.B);
            CIELab lab = CIELab.Empty;
            // Lab is computed relative to the D65 white point, so L runs from 0 for black to about
            // 100 for white.
            lab.L = 116 * Fxyz(xyz.Y / CIEXYZ.D65.Y) - 16;
            lab.A = 500 * (Fxyz(xyz.X / CIEXYZ.D65.X) - Fxyz(xyz.Y / CIEXYZ.D65.Y));
            lab.B = 200 * (Fxyz(xyz.Y / CIEXYZ.D65.Y) - Fxyz(xyz.Z / CIEXYZ.D65.Z));
            return lab;
        }

        /// <summary>
        /// CIELab sub-function.
        /// </summary>
        /// <param name="t">Parameter to sub-function.</param>
        /// <returns>Functions on t.</returns>
        private static double Fxyz(double t)
        {
            // Cube root above the CIE threshold, with a linear segment below it for very dark
            // values.
            return ((t > 0.008856) ? Math.Pow(t, (1.0 / 3.0)) : (7.787 * t + 16.0 / 116.0));
        }

        /// <summary>
        /// CIEXYZ conversion.
        /// </summary>
        /// <param name="red">Red Component.</param>
        /// <param name="green">Green Component.</param>
        /// <param name="blue">Blue Component.</param>
        /// <returns>Returns a CIEXYZ class.</returns>
        private static CIEXYZ RGBtoXYZ(int red, int green, int blue)
        { // R, G and B input range = 0 ÷ 255
            // Convert from Integer to 0 - 1 range
            double rNormalized = red / 255.0;
            double gNormalized = green / 255.0;
            double bNormalized = blue / 255.0;

            // Gamma correction
            double rGamma = (rNormalized > 0.04045) ? Math.Pow((rNormalized + 0.055) / 1.055, 2.4) : rNormalized / 12.92;
            double gGamma = (gNormalized > 0.04045) ? Math.Pow((gNormalized + 0.055) / 1.055, 2.4) : gNormalized / 12.92;
            double bGamma = (bNormalized > 0.04045) ? Math.Pow((bNormalized + 0.055) / 1.055, 2.4) : bNormalized / 12.92;

            // Convert from RGB to XYZ using these constants as a basis.
            return new CIEXYZ(
                rGamma * 0.4124564 + gGamma * 0.3575761 + bGamma * 0.1804375,
                rGamma * 0.2126729 + gGamma * 0.7151522 + bGamma * 0.0721750,
                rGamma * 0.0193339 + gGamma * 0.1191920 + bGamma * 0.9503041);
        }

        /// <summary>
        /// Performs a hsl color conversion based on the red, blue and green components.
        /// </summary>
        /// <param name="red">Red Component.</param>
        /// <param name="green">Green Component.</param>
        /// <param name="blue">Blue Component.</param>
        /// <returns>Returns a class representing the HSL color.</returns>
        private static HSL RGBtoHSL(int red, int green, int blue)
        {
            double hue = 0;
            double saturation = 0;
            double luminance = 0;
            double rPrime = red / 255.0;
            double gPrime = green / 255.0;
            double bPrime = blue / 255.0;

            // s = saturation.
            // l = luminance.
            // h = hue.
            // C = chroma.
            // Max = rPrime, gPrime or bPrime which ever is greatest of the three.
            // Min = rPrime, gPrime or bPrime which ever is least of the three.
            double max = Math.Max(rPrime, Math.Max(gPrime, bPrime));
            double min = Math.Min(rPrime, Math.Min(gPrime, bPrime));

            // For a gray the hue is undefined and set to 0.
            if (max == min)
            {
                hue = 0;
            }
            else if (max == rPrime && gPrime >= bPrime)
            {
                // Red is the maximum here and green is not below blue, so the hue lies in [0,60].
                hue = (60 * (gPrime - bPrime)) / (max - min);
            }
            else if (max == rPrime && gPrime < bPrime)
            {
                // A negative green-minus-blue difference is shifted by 360 to keep hue in [0,360).
                hue = ((60 * (gPrime - bPrime)) / (max - min)) + 360;
            }
            else if (max == gPrime)
            {
                hue = ((60 * (bPrime - rPrime)) / (max - min)) + 120;
            }
            else if (max == bPrime)
            {
                hue = ((60 * (rPrime - gPrime)) / (max - min)) + 240;
            }

            // For example (255, 0, 0) has max 1 and min 0, giving luminance 0.5, saturation 1 and
            // hue 0.
            luminance = (max + min) / 2;

            if (luminance == 0 || max == min)
            {
                saturation = 0;
            }
            else if (0 < luminance && luminance <= 0.5)
            {
                saturation = (max - min) / (max + min);
            }
            else if (luminance > 0.5)
            {
                saturation = (max - min) / (2 - (max + min));
            }

            // Values are rounded to two decimals through formatting and parsing in the current
            // culture, e.g. a hue of 210.5882 becomes 210.59.
            return new HSL(
                double.Parse(String.Format("{0:0.##}", hue)),
                double.Parse(String.Format("{0:0.##}", saturation)),
                double.Parse(String.Format("{0:0.##}", luminance)));
        }
    }
}
