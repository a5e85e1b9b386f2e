/*
 * Recolours icon pixels and solid brushes for a themed background by working in hue, saturation
 * and lightness. Each pixel's hue and saturation are pulled toward the background's, in proportion
 * to how grey it is and how close its lightness is to a fixed reference lightness. Its lightness
 * is then remapped by a piecewise linear curve chosen by whether the background is dark or light.
 * Both entry points leave their input unchanged when the background is transparent, and alpha is
 * never altered.
 */
using System;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides the ability to change the colour theme of a set of instances.
    /// </summary>
    public static class ThemeConverter
    {
        #region Methods
        /// <summary>
        /// Transforms a source bitmap data to a dark theme bitmap.
        /// </summary>
        /// <param name="pixels">
        /// The BGR data of the source bitmap to be converted to the dark theme.
        /// </param>
        /// <param name="background">
        /// The background colour of the theme.
        /// </param>
        public static void Convert(byte[] pixels, in IconThemeBackground background)
        {
            if (background.IsTransparent)
            {
                return;
            }

            int index = 0;
            var backgroundHsl = HslColour.FromRGB(background.Red, background.Green, background.Blue);
            // Steps four bytes at a time as Bgra32; a trailing group shorter than four bytes is
            // left untouched, and the alpha byte at index + 3 is never written.
            while (index + 4 <= pixels.Length)
            {
                ConvertPixel(pixels, index, backgroundHsl);
                index += 4;
            }
        }

        /// <summary>
        /// Transforms the specified brush to a dark theme.
        /// </summary>
        /// <param name="brush">
        /// The brush to be transformed.
        /// </param>
        /// <param name="background">
        /// The background colour of the theme.
        /// </param>
        /// <returns>
        /// A <see cref="Brush"/> instance using the 'dark' theme.
        /// </returns>
        public static Brush Convert(Brush brush, in IconThemeBackground background)
        {
            if (background.IsTransparent)
            {
                return brush;
            }

            var backgroundHsl = HslColour.FromRGB(background.Red, background.Green, background.Blue);
            SolidColorBrush solidColour = brush as SolidColorBrush;
            if (solidColour != null)
            {
                // A three-byte blue, green, red array lets the pixel routine be reused, while the
                // brush's alpha is carried separately into CreateBrush.
                var bgr = new byte[] { solidColour.Color.B, solidColour.Color.G, solidColour.Color.R, };
                ConvertPixel(bgr, 0, backgroundHsl);
                return CreateBrush(solidColour.Color.A, bgr);
            }

            // Any brush type other than SolidColorBrush throws.
            throw new NotSupportedException();
        }

        private static void ConvertPixel(byte[] bgr, int index, in HslColour background)
        {
            var sourceHsl = HslColour.FromRGB(bgr[index + 2], bgr[index + 1], bgr[index]);

            // Create a hue, saturation and lightness (HSL) representation of
            // the current pixel color
            double h = sourceHsl.Hue;
            double s = sourceHsl.Saturation;
            double l = sourceHsl.Lightness;

            // Compute how close the pixel is to the reference (original) background
            double ldiff = System.Math.Abs(0.9647058823529412 - l);
            // weight is 1 only for a fully grey pixel exactly at the reference lightness and drops
            // to 0 once saturation or the lightness gap reaches 0.25; s = 0.1 and ldiff = 0.05
            // give 0.6 × 0.8 = 0.48.
            double weight = System.Math.Max(0, 1 - (s * 4)) * System.Math.Max(0, 1 - (ldiff * 4));

            // If the pixel is closer to its grayscale version than the original
            // background, it's likely sub-pixel antialiasing and needs to be preserved
            double antialiasWeight = System.Math.Max(0, 1 - (s * 4));

            // Hue follows antialiasWeight alone while saturation follows the combined weight, so a
            // grey pixel far from the reference lightness takes the background hue but keeps
            // saturation 0.
            double th = (h * (1 - antialiasWeight)) + (background.Hue * antialiasWeight);
            double ts = (s * (1 - weight)) + (background.Saturation * weight);
            double tl = TransformLuminosity(h, s, l, background.Lightness);

            // Convert back the HSL pixel to RGB and write the result
            HslColour targetHsl = HslColour.FromHSL(th, ts, tl);
            bgr[index] = targetHsl.Blue;
            bgr[index + 1] = targetHsl.Green;
            bgr[index + 2] = targetHsl.Red;
        }

        private static SolidColorBrush CreateBrush(byte alpha, byte[] bgr)
        {
            return new SolidColorBrush(Color.FromArgb(alpha, bgr[2], bgr[1], bgr[0]));
        }

        private static double TransformLuminosity(double h, double s, double l, double bl)
        {
            // Dark backgrounds invert lightness, so light icon areas turn dark and dark ones
            // light; backgrounds with lightness 0.5 or more use the plain scaling at the end.
            if (bl < 0.5)
            {
                // Maps lightness from the reference value up to 1 linearly onto bl down to 0,
                // since 0.03529411764705881 is 1 minus the reference: the reference becomes bl and
                // pure white becomes black.
                if (l >= 0.9647058823529412)
                {
                    return (bl * (l - 1)) / -0.03529411764705881;
                }

                // The hue thresholds below are in degrees.
                h *= 360;
                double cvrtf;
                // Below saturation 0.2 the outer Max with 1 forces cvrtf to 1; above 0.3 it is the
                // hue's distance from 37 degrees over 20, capped at 1; in between, the 0.1-wide
                // band blends the two.
                if (s < 0.2)
                {
                    cvrtf = System.Math.Max(System.Math.Min(1, System.Math.Abs(h - 37) / 20), 1);
                }
                else if (s > 0.3)
                {
                    cvrtf = System.Math.Max(System.Math.Min(1, System.Math.Abs(h - 37) / 20), 0);
                }
                else
                {
                    double cvrtff = 1 - ((s - 0.2) / 0.09999999999999998);
                    cvrtf = System.Math.Max(
                        System.Math.Min(1, System.Math.Abs(h - 37) / 20),
                        cvrtff);
                }

                double bl2 = (((bl - 1) * 0.66) / 0.9647058823529412) + 1;
                // nl is where lightness 0.66 lands: bl2 when cvrtf is 1 and 0.66 itself when cvrtf
                // is 0, so saturated hues near 37 degrees keep their mid-tones.
                double nl = (bl2 * cvrtf) + (0.66 * (1 - cvrtf));

                // Below 0.66 a line runs from 1 at l = 0 to nl at l = 0.66, so black turns white;
                // bl 0.2 and a grey l of 0.33 give bl2 ≈ 0.453 and a result of ≈ 0.726. Above it,
                // a second line joins nl at 0.66 to bl at the reference, with no jump between the
                // pieces.
                if (l < 0.66)
                {
                    return ((nl - 1) / 0.66 * l) + 1;
                }

                return ((nl - bl) / (-0.9647058823529412 + 0.66)) * (l - 0.9647058823529412) + bl;
            }

            // Light backgrounds scale lightness so that the reference lands on bl, and the last
            // line maps the reference up to 1 onto bl up to 1.
            if (l < 0.9647058823529412)
            {
                return (l * bl) / 0.9647058823529412;
            }

            return ((1 - bl) * (l - 1)) / 0.03529411764705881 + 1;
        }
        #endregion Methods

        #region Structs
        private readonly struct HslColour
        {
            #region Constructors
            private HslColour(double hue, double saturation, double lightness, byte red, byte green, byte blue)
            {
                this.Red = red;
                this.Green = green;
                this.Blue = blue;

                this.Hue = hue;
                // Negative hues from FromRGB are wrapped once: magenta 255,0,255 takes the red-max
                // branch with hue −1/6 and becomes 5/6.
                if (this.Hue < 0.0)
                {
                    this.Hue += 1.0;
                }

                if (this.Hue > 1.0)
                {
                    this.Hue -= 1.0;
                }

                this.Saturation = saturation;
                this.Lightness = lightness;
            }
            #endregion Constructors

            #region Properties
            public byte Blue { get; }

            public byte Green { get; }

            public double Hue { get; }

            public double Lightness { get; }

            public byte Red { get; }

            public double Saturation { get; }
            #endregion Properties

            #region Methods
            public static HslColour FromHSL(double hue, double saturation, double lightness)
            {
                if (saturation == 0)
                {
                    byte light = (byte)(lightness * 255);
                    return new HslColour(hue, saturation, lightness, light, light, light);
                }

                double temp1;
                double temp2;
                if (lightness < 0.5)
                {
                    temp1 = lightness * (1 + saturation);
                    temp2 = (2 * lightness) - temp1;
                }
                else
                {
                    temp1 = lightness + saturation - (lightness * saturation);
                    temp2 = (2 * lightness) - temp1;
                }

                byte r = (byte)(GetRGBComponent(temp1, temp2, hue + (1.0 / 3.0)) * 255);
                byte g = (byte)(GetRGBComponent(temp1, temp2, hue) * 255);
                byte b = (byte)(GetRGBComponent(temp1, temp2, hue - (1.0 / 3.0)) * 255);

                return new HslColour(hue, saturation, lightness, r, g, b);
            }

            public static HslColour FromRGB(byte red, byte green, byte blue)
            {
                byte min = System.Math.Min(System.Math.Min(red, green), blue);
                byte max = System.Math.Max(System.Math.Max(red, green), blue);
                int delta = max - min;
                // Lightness is (max + min) / 510, the mean of the extremes on a 0 to 1 scale; grey
                // colours return hue and saturation 0.
                double lightness = ((max + min) / 255.0) * 0.5;
                if (delta == 0)
                {
                    return new HslColour(0, 0, lightness, red, green, blue);
                }

                double temp = lightness < 0.5 ? max + min : 510 - max - min;
                // The channel spread is divided by max + min for dark colours or by 510 − max −
                // min for light ones; pure red 255,0,0 has lightness 0.5, so 255/255 gives
                // saturation 1.
                double saturation = delta / temp;
                double mulFactor = 1.0 / (6.0 * delta);
                if (red == max)
                {
                    return new HslColour((green - blue) * mulFactor, saturation, lightness, red, green, blue);
                }

                if (green == max)
                {
                    return new HslColour((1.0 / 3.0) + ((blue - red) * mulFactor), saturation, lightness, red, green, blue);
                }

                return new HslColour((2.0 / 3.0) + ((red - green) * mulFactor), saturation, lightness, red, green, blue);
            }

            private static double GetRGBComponent(double temp1, double temp2, double channelTemp)
            {
                // The hue offset is shifted back into [0, 1] before one of four segments is
                // picked: rising from temp2, flat at temp1, falling, then flat at temp2.
                if (channelTemp < 0.0)
                {
                    channelTemp += 1.0;
                }

                if (channelTemp > 1.0)
                {
                    channelTemp -= 1.0;
                }

                if (channelTemp < (1.0 / 6.0))
                {
                    return temp2 + ((temp1 - temp2) * 6.0 * channelTemp);
                }

                if (channelTemp < 0.5)
                {
                    return temp1;
                }

                double result = temp2;
                if (channelTemp < (2.0 / 3.0))
                {
                    result = temp2 + ((temp1 - temp2) * ((2.0 / 3.0) - channelTemp) * 6.0);
                }

                return result;
            }
            #endregion Methods
        }
        #endregion Structs
    }
}
