using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Provides methods for converting images into greyscale.
    /// </summary>
    internal static class GreyscaleConverter
    {
        #region Fields
        /// <summary>
        /// The weight used for a pixels blue channel when calculating its greyscale luminance.
        /// </summary>
        private const Single BlueChannelWeight = 0.11f / 256f;

        /// <summary>
        /// The weight used for a pixels green channel when calculating its greyscale luminance.
        /// </summary>
        private const Single GreenChannelWeight = 0.59f / 256f;

        /// <summary>
        /// The weight used for a pixels red channel when calculating its greyscale luminance.
        /// </summary>
        private const Single RedChannelWeight = 0.30f / 256f;

        /// <summary>
        /// A buffer used for a grayscale image transformation.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1805:DoNotInitializeUnnecessarily",
            Justification = "Initialization to null makes the code more readable.")]
        private static Byte[] _conversionBuffer = null;
        #endregion

        /// <summary>
        /// Converts the specified source into a grayscale image using the specified color as
        /// the bias.
        /// </summary>
        /// <param name="image">The image to convert into grayscale.</param>
        /// <param name="bias">The color that will be used as the bias color.</param>
        /// <returns>
        /// The grayscale equivalent of <paramref name="image"/> with the specified
        /// <paramref name="bias"/>.
        /// </returns>
        public static BitmapSource Convert(BitmapSource image, Color bias)
        {
            if (image == null)
            {
                return null;
            }

            // Only BGRA32 images get the bias colour and alpha; other formats fall back to a plain
            // format conversion, which cannot apply a tint.
            if (image.Format == PixelFormats.Bgra32)
            {
                // Transform the image into a grayscale image with the specified transparency.
                return GreyscaleConverter.GrayscaleTransform(image, bias);
            }

            // For any non-BGRA32 image only a white bias is accepted; the alpha of the bias is not
            // checked and is ignored on this path.
            if (bias.R != 255 || bias.G != 255 || bias.B != 255)
            {
                string message = "Specifying a non-white bias colour is not supported for " +
                                 "images with PixelFormat other than BGRA32.";
                throw new NotSupportedException(message);
            }

            // Convert the source image into a grayscale image by changing its PixelFormat.
            FormatConvertedBitmap grayscaleBitmap = new FormatConvertedBitmap();
            grayscaleBitmap.BeginInit();
            grayscaleBitmap.DestinationFormat = PixelFormats.Gray32Float;
            grayscaleBitmap.Source = image;
            grayscaleBitmap.EndInit();

            if (grayscaleBitmap.CanFreeze)
            {
                // Freezing when possible lets the result be shared across threads and cached
                // without change tracking.
                grayscaleBitmap.Freeze();
            }

            return grayscaleBitmap;
        }

        /// <summary>
        /// Transforms the pixels of a 32Bpp image to a grayscale. The input array must
        /// represent 32Bpp pixel data.
        /// </summary>
        /// <param name="pixels">The pixels that are to be converted.</param>
        /// <param name="pixelLength">
        /// The length of the pixels array (in case the length of pixels is greater than the
        /// number of pixels represented).
        /// </param>
        /// <param name="bias">The color that is to be used as the color bias.</param>
        internal static void GrayscaleTransform(Byte[] pixels, Int32 pixelLength, Color bias)
        {
            // Channel weights add up to 1/256, so gray stays below 1 and gray * 255 fits in a
            // byte; e.g. pure white gives 255/256, times a bias of 255 is about 254.
            Single alphaBias = bias.A / 256f;
            // The i + 4 <= pixelLength test stops at whole pixels, so a buffer longer than the
            // image is left alone past pixelLength.
            for (Int32 i = 0; i + 4 <= pixelLength; i += 4)
            {
                Single blueChannel = pixels[i + 0] * BlueChannelWeight;
                Single greenChannel = pixels[i + 1] * GreenChannelWeight;
                Single redChannel = pixels[i + 2] * RedChannelWeight;

                Single gray = blueChannel + greenChannel + redChannel;
                pixels[i + 0] = (Byte)(gray * bias.B);
                pixels[i + 1] = (Byte)(gray * bias.G);
                pixels[i + 2] = (Byte)(gray * bias.R);
                pixels[i + 3] = (Byte)(alphaBias * pixels[i + 3]);
            }
        }

        /// <summary>
        /// Transforms a specified image into a greyscale image with the specified bias colour.
        /// </summary>
        private static BitmapSource GrayscaleTransform(BitmapSource image, Color bias)
        {
            // The stride assumes 4 bytes per pixel with no row padding, which holds only because
            // the caller admits BGRA32 images.
            Int32 stride = image.PixelWidth * 4;
            Int32 pixelLength = image.PixelWidth * image.PixelHeight * 4;
            // Taking the shared buffer and putting null in its place gives this call sole use of
            // it; a concurrent call finds null and allocates its own.
            Byte[] pixels = Interlocked.Exchange(ref _conversionBuffer, null);
            if (pixels == null || pixels.Length < pixelLength)
            {
                // A buffer that is too small is replaced rather than resized, so the cached buffer
                // only ever grows.
                pixels = new Byte[pixelLength];
            }

            try
            {
                image.CopyPixels(pixels, stride, 0);
                GreyscaleConverter.GrayscaleTransform(pixels, pixelLength, bias);
                BitmapSource output = BitmapSource.Create(
                    image.PixelWidth,
                    image.PixelHeight,
                    image.DpiX,
                    image.DpiY,
                    PixelFormats.Bgra32,
                    image.Palette,
                    pixels,
                    stride);

                // The output is frozen so it can be used from other threads; the pixel data is
                // passed to Create before the buffer goes back to the cache for reuse.
                output.Freeze();
                return output;
            }
            finally
            {
                // The buffer goes back to the cache even on failure; if several calls ran at once,
                // the last one to finish leaves its buffer there.
                Interlocked.Exchange(ref _conversionBuffer, pixels);
            }
        }
    } // LORVIVIO.Editor.Imaging.GreyscaleConverter {Class}
} // LORVIVIO.Editor.Imaging {Namespace}
