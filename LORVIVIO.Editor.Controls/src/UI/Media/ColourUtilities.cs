using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides utility methods that help with the manipulation of various colour representations.
    /// </summary>
    public static class ColourUtilities
    {
        /// <summary>
        /// <para>
        /// Generates a collection of hsv colours that have an even distribution of the hue and
        /// full saturation and luminosity.
        /// </para>
        /// <para>
        /// The first colour will be close to red, and the remaining colours are distributed
        /// evenly counter clockwise around the colour wheel.
        /// </para>
        /// </summary>
        /// <param name="count">
        /// The number of colours to generate.
        /// </param>
        /// <returns>
        /// A collection of hsv colours that have an even distribution of the hue and
        /// full saturation and luminosity.
        /// </returns>
        public static IReadOnlyList<Color> GenerateHsvSpectrum(int count = 30)
        {
            // Zero, one and negative counts throw, because the last slot copies the first and
            // needs at least one other colour.
            if (count <= 1)
            {
                throw new ArgumentOutOfRangeException("count must be more than or equal to 2");
            }

            Color[] array = new Color[count];

            // All colours use full saturation and luminosity, we therefore only adjust hue of the
            // colour for each index.
            HsvColour colour = new HsvColour(0, 1, 1);

            // With the default count of 30, each step is 12 degrees. Indices 0 to 28 get hues 0 to
            // 336, and index 29 copies index 0.
            double hueUnit = 360.0 / count;
            // The loop stops one short so the last index can be filled with a copy of the first.
            for (int i = 0; i < (count - 1); i++)
            {
                colour.H = i * hueUnit;
                array[i] = colour.ToRgbaColour(255);
            }

            // Make the first and last index the same colour as the hue value is the same, this is
            // done so hue is continuous.
            array[count - 1] = array[0];

            return array;
        }

        /// <summary>
        /// Calculates the brightness of a Rgb colour using the luminosity value.
        /// </summary>
        /// <param name="colour">
        /// The rgb colour whose brightness should be calculated.
        /// </param>
        /// <returns>
        /// The value of the luminance in the range 0 to 255 with 0 representing dark and
        /// 255 representing bright.
        /// </returns>
        public static int GetBrightness(Color colour)
        {
            // The weights sum to 1.0, so the result stays within 0 to 255 before truncation. Pure
            // red gives sqrt(65025 * 0.241), about 125.18, so 125.
            return (int)Math.Sqrt(
                (colour.R * colour.R * 0.241) +
                (colour.G * colour.G * 0.691) +
                (colour.B * colour.B * 0.068));
        }

        /// <summary>
        /// Converts the specified Rgb colour to Hsv colour with its component parts split apart.
        /// </summary>
        /// <param name="r">
        /// The red component of the colour.
        /// </param>
        /// <param name="g">
        /// The green component of the colour.
        /// </param>
        /// <param name="b">
        /// The blue component of the colour.
        /// </param>
        /// <returns>
        /// The specified rgb colour in Hsv colour space.
        /// </returns>
        public static HsvColour HsvFromRgb(byte r, byte g, byte b)
        {
            HsvColour colour = new HsvColour();
            HsvFromRgb(r, g, b, ref colour);
            return colour;
        }

        /// <summary>
        /// Converts the specified Rgb colour to Hsv colour with its component parts split apart.
        /// </summary>
        /// <param name="r">
        /// The red component of the colour.
        /// </param>
        /// <param name="g">
        /// The green component of the colour.
        /// </param>
        /// <param name="b">
        /// The blue component of the colour.
        /// </param>
        /// <param name="hsvColour">
        /// The colour object to populate with the hsv specific components.
        /// </param>
        public static void HsvFromRgb(byte r, byte g, byte b, ref HsvColour hsvColour)
        {
            double hue = 0;

            double min = Math.Min(Math.Min(r, g), b);
            double max = Math.Max(Math.Max(r, g), b);
            double delta = max - min;

            double value;
            if (max == 0)
            {
                value = 0;
            }
            else
            {
                // This ratio, delta over max, is what ends up stored as S.
                value = delta / max;
            }

            // Greys and black have delta 0 and get hue 0, which also avoids dividing by a zero
            // delta.
            if (value == 0)
            {
                hue = 0;
            }
            else
            {
                // When channels tie for the maximum, red is checked first, then green, then blue.
                if (r == max)
                {
                    hue = (g - b) / delta;
                }
                else if (g == max)
                {
                    hue = 2 + ((b - r) / delta);
                }
                else if (b == max)
                {
                    hue = 4 + ((r - g) / delta);
                }

                hue *= 60;
                // A negative hue wraps into 0 to 360. For example, RGB (255, 0, 128) gives
                // (0-128)/255*60, about -30.1, which becomes about 329.9.
                if (hue < 0)
                {
                    hue += 360;
                }
            }

            hsvColour.H = hue;
            hsvColour.S = value;
            // V is scaled to 0 to 1, matching the range that RgbaFromHsv expects.
            hsvColour.V = max / 255;
        }

        /// <summary>
        /// Converts a HSV colour with its component parts split apart into a standard colour
        /// object.
        /// </summary>
        /// <param name="h">
        /// The hue component.
        /// </param>
        /// <param name="s">
        /// The saturation component.
        /// </param>
        /// <param name="v">
        /// The value (or luminance) component.
        /// </param>
        /// <param name="alpha">
        /// The alpha channel value.
        /// </param>
        /// <returns>
        /// The specified HSV colour in Rgb colour space.
        /// </returns>
        public static Color RgbaFromHsv(double h, double s, double v, byte alpha)
        {
            // The colour starts black with the requested alpha; the ref overload only overwrites
            // R, G and B.
            Color a = Color.FromArgb(alpha, 0, 0, 0);
            RgbaFromHsv(h, s, v, ref a);
            return a;
        }

        /// <summary>
        /// Converts a HSV colour with its component parts split apart into a standard colour
        /// object.
        /// </summary>
        /// <param name="h">
        /// The hue component.
        /// </param>
        /// <param name="s">
        /// The saturation component.
        /// </param>
        /// <param name="v">
        /// The value (or luminance) component.
        /// </param>
        /// <param name="colour">
        /// The colour object to populate with the rgb specific components.
        /// </param>
        public static void RgbaFromHsv(double h, double s, double v, ref Color colour)
        {
            // x is the middle component and m the offset added to every channel. Each sector below
            // places chroma + m, x + m and m onto R, G and B.
            double chroma = v * s;
            double hPrime = h / 60;
            double x = chroma * (1 - Math.Abs(hPrime % 2 - 1));
            double m = v - chroma;
            // Resetting first means a hue outside 0 to 360, or NaN, leaves the colour black with
            // its alpha kept.
            colour.R = colour.G = colour.B = 0;

            if (0 <= h && h < 60)
            {
                // Channels are truncated. For example, V 0.5 with S 0 gives m 0.5 and so 127 in
                // each channel.
                colour.R = (byte)((chroma + m) * 255);
                colour.G = (byte)((x + m) * 255);
                colour.B = (byte)(m * 255);
            }
            else if (60 <= h && h < 120)
            {
                colour.R = (byte)((x + m) * 255);
                colour.G = (byte)((chroma + m) * 255);
                colour.B = (byte)(m * 255);
            }
            else if (120 <= h && h < 180)
            {
                colour.R = (byte)(m * 255);
                colour.G = (byte)((chroma + m) * 255);
                colour.B = (byte)((x + m) * 255);
            }
            else if (180 <= h && h < 240)
            {
                colour.R = (byte)(m * 255);
                colour.G = (byte)((x + m) * 255);
                colour.B = (byte)((chroma + m) * 255);
            }
            else if (240 <= h && h < 300)
            {
                colour.R = (byte)((x + m) * 255);
                colour.G = (byte)(m * 255);
                colour.B = (byte)((chroma + m) * 255);
            }
            else if (300 <= h && h <= 360)
            {
                // The last range includes 360, so 360 gives the same colour as 0.
                colour.R = (byte)((chroma + m) * 255);
                colour.G = (byte)(m * 255);
                colour.B = (byte)((x + m) * 255);
            }
        }

        /// <summary>
        /// Converts the specified color into a grey scale representation by keeping its lightness
        /// and converting it's saturation and hue to 0.
        /// </summary>
        /// <param name="colour">
        /// The colour we want to convert to grey scale.
        /// </param>
        /// <returns>
        /// The grey scale representation of the colour preserving the alpha channel.
        /// </returns>
        public static Color RgbaToGreyscale(Color colour)
        {
            // The grey level is V, the brightest channel, not a weighted luminance; pure red (255,
            // 0, 0) becomes white (255, 255, 255).
            HsvColour converted = new HsvColour(0, 0, colour.ToHsvColour().V);
            return converted.ToRgbaColour(colour.A);
        }
    }
} // LORVIVIO.Editor.UI.Media
