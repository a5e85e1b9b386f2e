using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Drawing;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides common methods for altering images to represent theme colors instead.
    /// </summary>
    public static class ThemeHelper
    {
        /// <summary>
        /// The three weights sum to about 1/256, so a white pixel (255, 255, 255) gives an
        /// intensity of about 0.996, and each output channel comes out just under the bias channel.
        /// Green weighs most, then red, then blue.
        /// </summary>
        private const float BlueChannelWeight = 0.0004296875f;
        private const float GreenChannelWeight = 0.0023046874f;
        private const float RedChannelWeight = 0.001171875f;
        /// <summary>
        /// One table per background, enabled and bias combination. ConditionalWeakTable keeps no
        /// input bitmap alive, so entries go with their inputs.
        /// </summary>
        private static readonly ConcurrentDictionary<Key, ConditionalWeakTable<BitmapSource, BitmapSource>> _cache;
        /// <summary>
        /// A shared pixel buffer, taken with Interlocked.Exchange so that no two conversions use it
        /// at once. A caller that finds it taken allocates its own.
        /// </summary>
        private static byte[] _conversionBuffer;

        static ThemeHelper()
        {
            _cache = new ConcurrentDictionary<Key, ConditionalWeakTable<BitmapSource, BitmapSource>>();
        }

        /// <summary>
        /// Forces any cached image to be removed (allowing a fresh copy to be created when the themed
        /// application method is next invoked).
        /// </summary>
        public static void ClearCache()
        {
            // Themed bitmaps already handed out stay valid; only later requests build new ones.
            _cache.Clear();
        }

        internal static BitmapSource GetOrCreateThemedBitmapSource(ThemeBitmapArguments args)
        {
            Color bias = Colors.Transparent;
            // Bias only affects disabled images, so enabled images share one cache table per
            // background.
            if (args.Enabled == false)
            {
                bias = args.Bias;
            }

            // Try to retrieve the conditional weak table that holds the themed representation of all
            // the input bitmap sources for the specified theme
            var key = new Key(args.Background, args.Enabled, bias);
            var themedContainer = _cache.GetOrAdd(
                key,
                new ConditionalWeakTable<BitmapSource, BitmapSource>());

            // Check to see if the input bitmap has already been processed and exists as a themed
            // version
            BitmapSource themedSource = null;
            if (!themedContainer.TryGetValue(args.Input, out themedSource))
            {
                // It doesn't exist, there we must create a themed version and add it to the cache
                var created = CreateThemedBitmapSource(args);
                themedSource = themedContainer.GetValue(args.Input, _ => created);
            }

            return themedSource;
        }

        private static BitmapSource CreateThemedBitmapSource(ThemeBitmapArguments args)
        {
            if (args.Input == null)
            {
                return null;
            }

            BitmapSource result;
            var bitmapSource = args.Input;
            // The pixel loops assume four bytes per pixel in blue, green, red, alpha order.
            if (args.Input.Format != PixelFormats.Bgra32)
            {
                bitmapSource = new FormatConvertedBitmap(
                    args.Input,
                    PixelFormats.Bgra32,
                    null,
                    0);
            }

            int stride = bitmapSource.PixelWidth * 4;
            int pixelLength = bitmapSource.PixelWidth * bitmapSource.PixelHeight * 4;
            var pixels = Interlocked.Exchange(ref _conversionBuffer, null);
            // The buffer may be longer than this image, so the transforms stop at pixelLength.
            if (pixels == null || pixels.Length < pixelLength)
            {
                pixels = new byte[pixelLength];
            }

            try
            {
                bitmapSource.CopyPixels(pixels, stride, 0);
                ThemeTransform(pixels, pixelLength, stride, args.Background);
                if (args.Enabled == false)
                {
                    GrayscaleTransform(pixels, pixelLength, args.Bias);
                }

                var source = BitmapSource.Create(
                        bitmapSource.PixelWidth,
                        bitmapSource.PixelHeight,
                        bitmapSource.DpiX,
                        bitmapSource.DpiY,
                        PixelFormats.Bgra32,
                        bitmapSource.Palette,
                        pixels,
                        stride);
                // Frozen so that the cached bitmap can be used from any thread.
                source.Freeze();
                result = source;
            }
            finally
            {
                // The buffer is returned to the shared slot even if the conversion throws.
                Interlocked.Exchange(ref _conversionBuffer, pixels);
            }

            return result;
        }

        private static void GrayscaleTransform(byte[] pixels, int pixelLength, Color bias)
        {
            // Alpha 255 gives 255/256, so an opaque pixel ends at 254.
            float opacity = (float)bias.A / 256f;
            // Stops before a trailing partial pixel.
            for (int i = 0; i + 4 <= pixelLength; i += 4)
            {
                float blue = pixels[i + 0] * BlueChannelWeight;
                float green = pixels[i + 1] * GreenChannelWeight;
                float red = pixels[i + 2] * RedChannelWeight;
                float icon = blue + green + red;
                pixels[i + 0] = (byte)(icon * bias.B);
                pixels[i + 1] = (byte)(icon * bias.G);
                pixels[i + 2] = (byte)(icon * bias.R);
                pixels[i + 3] = (byte)(opacity * pixels[i + 3]);
            }
        }

        private static void ThemeTransform(byte[] pixels, int pixelLength, int stride, Color bkgd)
        {
            // When the last pixel of the first row holds exactly these bytes, only its alpha is
            // cleared, and the rest of the image is left untouched.
            if (pixels[stride - 4] == 0xff && pixels[stride - 3] == 0xff &&
                pixels[stride - 2] == 0x0 && pixels[stride - 1] == 0xff)
            {
                pixels[stride - 1] = 0x00;
                return;
            }

            HSLColor bkgdHSL = (HSLColor)new RGBColor(bkgd.R, bkgd.G, bkgd.B);
            // Delta is how far the background is from white: 0 for a white background and 1 for
            // black.
            double delta = 1.0 - bkgdHSL.Lightness;
            for (int i = 0; i < pixelLength; i += 4)
            {
                // Fully transparent pixels keep their colour bytes.
                if (pixels[i + 3] == 0)
                {
                    continue;
                }

                HSLColor hsl = (HSLColor)new RGBColor(pixels[i + 2], pixels[i + 1], pixels[i + 0]);
                // Near-white pixels take the background colour itself. Alpha is never changed
                // here.
                if (hsl.Lightness > 0.95)
                {
                    hsl = bkgdHSL;
                }
                else if (delta <= 0.5)
                {
                    // On a light background, pixels darken in proportion. At background lightness
                    // 0.7, delta is 0.3, and lightness 0.5 becomes 0.35.
                    hsl.Lightness = hsl.Lightness - (hsl.Lightness * delta);
                }
                else
                {
                    // On a dark background, lightness is inverted. On black, delta is 1, and
                    // lightness 0.2 becomes 0.8.
                    hsl.Lightness = 1.0 - (hsl.Lightness * delta);
                }

                var rgb = (RGBColor)hsl;
                pixels[i + 0] = rgb.Blue;
                pixels[i + 1] = rgb.Green;
                pixels[i + 2] = rgb.Red;
            }
        }

        /// <summary>
        /// Represents a key used to look a themed representation of any input bitmap. Don't
        /// want to simply use a tuple as we need a identifiable type.
        /// </summary>
        private class Key : Tuple<Color, bool, Color>
        {
            /// <summary>
            /// Deriving from Tuple gives value equality and hashing over the three values, which
            /// the dictionary lookup relies on.
            /// </summary>
            public Key(Color background, bool enabled, Color bias)
                : base(background, enabled, bias)
            {
            }
        } // LORVIVIO.Editor.Controls.Helpers.ThemeHelper.Key {Class}
    } // LORVIVIO.Editor.Controls.Helpers.ThemeHelper {Static Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
