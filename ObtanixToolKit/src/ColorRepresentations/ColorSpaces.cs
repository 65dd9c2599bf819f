/*
 * Plain colour values: CIEXYZ and CIELab are mutable structs with public fields, HSL is a class
 * with properties, and none of them converts to another. The only computation is the CIEDE2000
 * difference on CIELab, which works in degrees throughout and uses Hue and Radians for its angle
 * steps. The static readonly fields D65 and Empty are the only shared values.
 */
using System;

namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// A colour in the CIE 1931 XYZ space, the step between RGB and CIELab.
    /// </summary>
    public struct CIEXYZ
    {
        /// <summary>
        /// The D65 reference white (daylight), with Y = 1.
        /// </summary>
        public static readonly CIEXYZ D65 = new CIEXYZ(0.9505, 1.0, 1.0890);

        public CIEXYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// A colour in the CIE L*a*b* space, where distances follow what the eye tells apart.
    /// </summary>
    public struct CIELab
    {
        /// <summary>
        /// The default struct value, so L, A and B are all 0: black with no chroma.
        /// </summary>
        public static readonly CIELab Empty = new CIELab();

        public double L;
        public double A;
        public double B;

        /// <summary>
        /// The CIEDE2000 colour difference of two colours (about 1 is the smallest difference an eye
        /// sees; 100 separates black and white).
        /// </summary>
        public static double GetDistanceBetweenCie2000(CIELab lab1, CIELab lab2)
        {
            double c1 = Math.Sqrt(lab1.A * lab1.A + lab1.B * lab1.B);
            double c2 = Math.Sqrt(lab2.A * lab2.A + lab2.B * lab2.B);
            double cMean = (c1 + c2) / 2;
            double cMean7 = Math.Pow(cMean, 7);
            // G stretches the a axis for low-chroma colours. At mean chroma 0 it is 0.5, so a is
            // scaled by 1.5; as the mean chroma grows far past 25, G falls toward 0 and a is left
            // almost as it is.
            double g = 0.5 * (1 - Math.Sqrt(cMean7 / (cMean7 + Math.Pow(25, 7))));

            double a1 = (1 + g) * lab1.A;
            double a2 = (1 + g) * lab2.A;
            double c1p = Math.Sqrt(a1 * a1 + lab1.B * lab1.B);
            double c2p = Math.Sqrt(a2 * a2 + lab2.B * lab2.B);
            double h1p = Hue(a1, lab1.B);
            double h2p = Hue(a2, lab2.B);

            double dL = lab2.L - lab1.L;
            double dC = c2p - c1p;
            double dh = 0;
            // A zero chroma has no defined hue, so the hue difference stays 0 when either colour
            // is grey. Otherwise it is wrapped into -180..180: for example h1p 350 and h2p 10 give
            // -340, which becomes 20.
            if (c1p * c2p != 0)
            {
                dh = h2p - h1p;
                if (dh > 180)
                {
                    dh -= 360;
                }
                else if (dh < -180)
                {
                    dh += 360;
                }
            }
            double dH = 2 * Math.Sqrt(c1p * c2p) * Math.Sin(Radians(dh / 2));

            double lMean = (lab1.L + lab2.L) / 2;
            double cpMean = (c1p + c2p) / 2;
            // For a grey colour the mean hue is the plain sum, which is the other colour's hue
            // because the grey one's hue is 0. Otherwise the mean takes the short way round the
            // circle: 350 and 10 differ by 340 and sum to 360, which is not below 360, so the mean
            // is (360 - 360) / 2 = 0.
            double hpMean = h1p + h2p;
            if (c1p * c2p != 0)
            {
                hpMean = Math.Abs(h1p - h2p) > 180 ? (h1p + h2p + (h1p + h2p < 360 ? 360 : -360)) / 2 : (h1p + h2p) / 2;
            }

            double t = 1 - 0.17 * Math.Cos(Radians(hpMean - 30)) + 0.24 * Math.Cos(Radians(2 * hpMean))
                + 0.32 * Math.Cos(Radians(3 * hpMean + 6)) - 0.20 * Math.Cos(Radians(4 * hpMean - 63));
            double dTheta = 30 * Math.Exp(-Math.Pow((hpMean - 275) / 25, 2));
            double cpMean7 = Math.Pow(cpMean, 7);
            double rc = 2 * Math.Sqrt(cpMean7 / (cpMean7 + Math.Pow(25, 7)));
            double lMean50 = (lMean - 50) * (lMean - 50);
            double sl = 1 + 0.015 * lMean50 / Math.Sqrt(20 + lMean50);
            double sc = 1 + 0.045 * cpMean;
            double sh = 1 + 0.015 * cpMean * t;
            // Rotation term that couples the chroma and hue differences; dTheta peaks at 30 for a
            // mean hue of 275 and fades away from it.
            double rt = -Math.Sin(Radians(2 * dTheta)) * rc;

            double termL = dL / sl;
            double termC = dC / sc;
            double termH = dH / sh;
            return Math.Sqrt(termL * termL + termC * termC + termH * termH + rt * termC * termH);
        }

        private static double Hue(double a, double b)
        {
            // Grey (a and b both 0) gets hue 0. Every other hue comes from Atan2 in -180..180 and
            // is shifted into 0..360, so -90 becomes 270.
            if (a == 0 && b == 0)
            {
                return 0;
            }
            double hue = Math.Atan2(b, a) * 180 / Math.PI;
            return hue < 0 ? hue + 360 : hue;
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }

    /// <summary>
    /// A colour as hue (0-360), saturation and luminance (0-1).
    /// </summary>
    public class HSL
    {
        public HSL(double hue, double saturation, double luminance)
        {
            Hue = hue;
            Saturation = saturation;
            Luminance = luminance;
        }

        public double Hue { get; set; }

        public double Saturation { get; set; }

        public double Luminance { get; set; }
    }
}
