using System;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides a static class that allows <see cref="System.Windows.Media.Brush"/>es to be changed
    /// to a representation that in grey scale.
    /// </summary>
    public static class GreyScaleConverter
    {
        #region Fields

        /// <summary>
        /// The weight constant for the blue channel.
        /// </summary>
        private const float BlueChannelWeight = 0.0004296875f;

        /// <summary>
        /// The weight constant for the green channel.
        /// </summary>
        private const float GreenChannelWeight = 0.0023046874f;

        /// <summary>
        /// The weight constant for the red channel.
        /// </summary>
        private const float RedChannelWeight = 0.001171875f;
        #endregion

        #region Methods

        /// <summary>
        /// Converts the specified brush into a brush that represents its grey scale value with
        /// a default color.
        /// </summary>
        /// <param name="brush">
        /// The brush to convert.
        /// </param>
        /// <returns>
        /// The grey scale version of the specified brush.
        /// </returns>
        public static Brush Convert(Brush brush)
        {
            // The default bias is white at alpha 127, so the grey keeps its full brightness range
            // and its alpha is scaled by about 0.498.
            Color bias = Color.FromArgb(127, 255, 255, 255);
            return Convert(brush, bias);
        }

        /// <summary>
        /// Converts the specified brush into a brush that represents its grey scale value using
        /// the specified bias color.
        /// </summary>
        /// <param name="brush">
        /// The brush to convert.
        /// </param>
        /// <param name="bias">
        /// The color we want our grey scale brush based on.
        /// </param>
        /// <returns>
        /// The grey scale version of the specified brush.
        /// </returns>
        public static Brush Convert(Brush brush, Color bias)
        {
            SolidColorBrush solid = brush as SolidColorBrush;
            if (solid != null)
            {
                Color col = solid.Color;
                // The three weights sum to about 0.0039, so white gives a pixel value of about
                // 0.996. Multiplied by a bias channel of 255, that is about 254.
                float blue = col.B * BlueChannelWeight;
                float green = col.G * GreenChannelWeight;
                float red = col.R * RedChannelWeight;
                float pixel = blue + green + red;

                float alphaMultiplier = (float)bias.A / 255f;
                // The source alpha is scaled by the bias alpha, not replaced by it; the bias RGB
                // tints the grey.
                Color resultant = new Color { B = (byte)(pixel * bias.B), G = (byte)(pixel * bias.G), R = (byte)(pixel * bias.R), A = (byte)(alphaMultiplier * col.A) };
                return new SolidColorBrush(resultant);
            }

            // Only SolidColorBrush is handled; any other brush type, including gradients, throws
            // here.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the specified byte array, representing a set of color pixels, to half color
        /// byte array.
        /// </summary>
        /// <param name="pixels">
        /// The byte representation of the source image.
        /// </param>
        /// <param name="bias">
        /// The color we want our grey scale brush based on.
        /// </param>
        public static void Convert(byte[] pixels, Color bias)
        {
            float alpha = (float)bias.A / 255f;
            // Only whole 4-byte pixels are converted. Trailing bytes past the last full group are
            // left unchanged, and an empty array is left as it is.
            for (int i = 0; (i + 4) <= pixels.Length; i += 4)
            {
                ConvertPixel(pixels, i, alpha, bias);
            }
        }

        /// <summary>
        /// Converts the pixel at the specified start index into a grey scale representation
        /// of the original pixel.
        /// </summary>
        /// <param name="pixels">
        /// The byte representation of the source image.
        /// </param>
        /// <param name="index">
        /// The index to the first byte making up the pixel we want to convert. This is the blue
        /// channel value while the green and red channel follows any alpha channel value is the
        /// forth byte.
        /// </param>
        /// <param name="opacity">
        /// The value from 0 to 1 used to determine the opacity of the resultant image.
        /// </param>
        /// <param name="bias">
        /// The colour to bias the grey scale brightness value with.
        /// </param>
        private static void ConvertPixel(byte[] pixels, int index, float opacity, Color bias)
        {
            // Bytes are read in blue, green, red, alpha order within each pixel.
            float blueValue = pixels[index + 0] * BlueChannelWeight;
            float greenValue = pixels[index + 1] * GreenChannelWeight;
            float redValue = pixels[index + 2] * RedChannelWeight;
            float quitteBrightPixel = blueValue + greenValue + redValue;

            pixels[index + 0] = (byte)(quitteBrightPixel * bias.B);
            pixels[index + 1] = (byte)(quitteBrightPixel * bias.G);
            pixels[index + 2] = (byte)(quitteBrightPixel * bias.R);
            // Alpha is scaled by the opacity, and the colour channels are not premultiplied by it.
            pixels[index + 3] = (byte)(opacity * pixels[index + 3]);
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
