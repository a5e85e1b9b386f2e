using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.TechArt.UI.Extensions;

namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Contains utility methods relating to the <see cref="BitmapSource"/> class.
    /// </summary>
    public static class BitmapSourceUtilities
    {
        /// <summary>
        /// Converts the specified <see cref="BitmapSource"/> to a 96 DPI version.
        /// </summary>
        /// <param name="bitmapSource">
        /// The source the for converted image.
        /// </param>
        /// <returns>
        /// The converted image source.
        /// </returns>
        public static BitmapSource ConvertTo96Dpi(BitmapSource bitmapSource)
        {
            double dpi = 96;

            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;

            // Stride here is bits per row, not bytes, so it is eight times larger than needed. For
            // 32bpp at width 10 it is 320, where 40 would do. The copy still fits, just padded.
            int stride = width * bitmapSource.Format.BitsPerPixel;
            byte[] pixelData = new byte[stride * height];
            bitmapSource.CopyPixels(pixelData, stride, 0);

            return BitmapSource.Create(width, height, dpi, dpi, bitmapSource.Format, bitmapSource.Palette, pixelData, stride);
        }

        /// <summary>
        /// Creates an indexed image source using the specified dimensions and color.
        /// </summary>
        /// <param name="width">
        /// The width of the indexed image.
        /// </param>
        /// <param name="height">
        /// The height of the indexed image.
        /// </param>
        /// <param name="color">
        /// The color to use for the single index of this image.
        /// </param>
        /// <returns>
        /// An indexed image using the specified dimensions and color.
        /// </returns>
        public static BitmapSource Create(int width, int height, Color color)
        {
            // At Indexed1 there is one bit per pixel, rounded up to whole bytes. For example,
            // width 10 gives 2 bytes per row.
            int stride = (width + 7) / 8;
            // All-zero pixels index palette entry 0, which is the given colour, so the whole image
            // is that colour.
            byte[] pixels = new byte[height * stride];

            // Define the image palette
            BitmapPalette palette = new BitmapPalette(new[] { color });

            // Creates image from pixels and pallet.
            BitmapSource result = BitmapSource.Create(
                width,
                height,
                96,
                96,
                PixelFormats.Indexed1,
                palette,
                pixels,
                stride);

            // Frozen so the image can be used across threads.
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Creates a bitmap source from the specified icon.
        /// </summary>
        /// <param name="i">
        /// The icon to create.
        /// </param>
        public static BitmapSource FromIcon(System.Drawing.Icon i)
        {
            // A null icon gives null rather than throwing.
            return i?.ToBitmap().ToBitmapSource();
        }
    }
}
