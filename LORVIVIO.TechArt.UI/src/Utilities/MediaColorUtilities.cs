using System;
using System.Windows.Media;

namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Contains utility methods relating to the <see cref="Color"/> class.
    /// </summary>
    public static class MediaColorUtilities
    {
        /// <summary>
        /// Determines if xRGB are almost equal to yRGB sum difference value
        /// </summary>
        public static bool AlmostEqual(Color x, Color y, int sumDifference = 5)
        {
            // This uses the Manhattan distance over R, G and B, and alpha is ignored. For example,
            // (10,10,10) against (12,11,12) gives 2+1+2=5, which is equal with the default.
            return System.Math.Abs(x.R - y.R) + System.Math.Abs(x.G - y.G) + System.Math.Abs(x.B - y.B) <= sumDifference;
        }

        /// <summary>
        /// Converts the specified hue value to an rgb color value
        /// </summary>
        public static Color HueToColor(double hue)
        {
            double r = 0, g = 0, b = 0;
            // The hue is expected in 0 to 1 and is split into six 60° sectors. For example, hue
            // 0.25 gives i=1 and hue*6=1.5, so f=0.5.
            double i = System.Math.Floor(hue * 6);
            double f = 1 - (hue * 6 - i);
            // q simplifies to the fractional part hue*6-i, and f is 1-q. q rises through a sector
            // and f falls.
            double q = 1 - (1 - (hue * 6 - i));

            // The modulo makes hue 1.0 (i=6) wrap to red, as if it were 0. A negative hue gives a
            // negative remainder, matches no case, and returns black.
            switch ((int)i % 6)
            {
                case 0:
                    r = 1;
                    g = q;
                    b = 0;
                    break;

                case 1:
                    r = f;
                    g = 1;
                    b = 0;
                    break;

                case 2:
                    r = 0;
                    g = 1;
                    b = q;
                    break;

                case 3:
                    r = 0;
                    g = f;
                    b = 1;
                    break;

                case 4:
                    r = q;
                    g = 0;
                    b = 1;
                    break;

                case 5:
                    r = 1;
                    g = 0;
                    b = f;
                    break;
            }

            // The cast truncates, so 0.5 becomes 127, not 128.
            return Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Interpolate between two values
        /// </summary>
        /// <param name="color1">The first color to interpolate</param>
        /// <param name="color2">The second color to interpolate</param>
        /// <param name="interpolation">The interpolation value ( 0.0 - 1.0 )</param>
        /// <returns></returns>
        public static Color Interpolate(Color color1, Color color2, float interpolation)
        {
            // The blend is done in linear scRGB, not sRGB bytes, so the midpoint looks different
            // from a byte-wise blend. Alpha is always set to fully opaque.
            float red = color1.ScR + (color2.ScR - color1.ScR) * interpolation;
            float green = color1.ScG + (color2.ScG - color1.ScG) * interpolation;
            float blue = color1.ScB + (color2.ScB - color1.ScB) * interpolation;

            return Color.FromScRgb(1.0f, red, green, blue);
        }

        /// <summary>
        /// Interpolate between two values
        /// </summary>
        /// <param name="color1">The first color to interpolate</param>
        /// <param name="color2">The second color to interpolate</param>
        /// <param name="interpolation">The interpolation value ( 0.0 - 1.0 )</param>
        /// <returns></returns>
        public static Color InterpolateArgb(Color color1, Color color2, float interpolation)
        {
            // The byte casts truncate. For example, blending A 0 to 255 at 0.5 gives 127. An
            // interpolation outside 0 to 1 is not clamped.
            byte alpha = (byte)((color1.A) + (color2.A - color1.A) * interpolation);
            byte red = (byte)((color1.R) + (color2.R - color1.R) * interpolation);
            byte green = (byte)((color1.G) + (color2.G - color1.G) * interpolation);
            byte blue = (byte)((color1.B) + (color2.B - color1.B) * interpolation);

            return Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Gets a color instance from a string with values separated with either a space or a comma
        /// </summary>
        public static Color NewFromString(string s)
        {
            if (s == null)
            {
                return new Color();
            }

            // Spaces and commas each split, so "1, 2, 3" gives an empty element, and byte.Parse
            // throws on it. Values over 255 also throw.
            byte[] components = Array.ConvertAll(s.Split(' ', ','), byte.Parse);
            // Any count other than three, including a fourth alpha value, gives the default
            // transparent black.
            if (components.Length == 3)
            {
                return Color.FromRgb(components[0], components[1], components[2]);
            }

            return new Color();
        }

        /// <summary>
        /// Returns a random colour
        /// </summary>
        public static Color RandomColor()
        {
            // A new Random is made on every call. Calls made close together can therefore return
            // the same colour.
            Random random = new Random();

            byte r = (byte)random.Next(256);
            byte g = (byte)random.Next(256);
            byte b = (byte)random.Next(256);

            return Color.FromRgb(r, g, b);
        }
    }
}
