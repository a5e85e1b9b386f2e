using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// An immutable Bgra32 pixel buffer at 96 DPI; each transform returns a new frame and leaves
    /// Data unchanged.
    /// </summary>
    public sealed class CachedBitmapFrame
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Format"/> property.
        /// </summary>
        private static readonly PixelFormat FormatValue = PixelFormats.Bgra32;

        /// <summary>
        /// The DPI constant that is passed into bitmap usage as the X and Y DPI size.
        /// </summary>
        private const double DefaultDpi = 96.0;
        #endregion Fields

        #region Constructors
        public CachedBitmapFrame(BitmapSource source)
        {
            this.Data = GetPixels(source);
            this.Height = source.PixelHeight;
            this.Width = source.PixelWidth;
        }

        /// <summary>
        /// Sources larger than maximumSize in either dimension are first scaled down uniformly, so
        /// the longer side equals maximumSize.
        /// </summary>
        internal CachedBitmapFrame(BitmapSource source, int maximumSize)
        {
            BitmapSource clone = EnsureSize(source, maximumSize);
            this.Data = GetPixels(clone);
            this.Height = clone.PixelHeight;
            this.Width = clone.PixelWidth;
        }

        /// <summary>
        /// Only used for Empty; the other constructors never set IsEmpty, even for zero-sized data.
        /// </summary>
        private CachedBitmapFrame()
        {
            this.IsEmpty = true;
            this.Data = new byte[0];
            this.Height = 0;
            this.Width = 0;
        }

        private CachedBitmapFrame(byte[] data, int width, int height)
        {
            this.Data = data;
            this.Height = height;
            this.Width = width;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The empty <see cref="CachedBitmapFrame"/> instance.
        /// </summary>
        public static readonly CachedBitmapFrame Empty = new CachedBitmapFrame();

        /// <summary>
        /// Gets the raw data associated with this cached bitmap frame.
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Gets the pixel format of the raw data.
        /// </summary>
        public PixelFormat Format => FormatValue;

        /// <summary>
        /// Gets the pixel height for this cached frame.
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// Gets a value indicating whether this cached bitmap frame instance
        /// represents an empty frame.
        /// </summary>
        public bool IsEmpty { get; }

        /// <summary>
        /// Gets the pixel width for this cached frame.
        /// </summary>
        public int Width { get; }
        #endregion Properties

        #region Method
        /// <summary>
        /// Returns a new <see cref="BitmapSource"/> that represents this
        /// cached bitmap frame instance.
        /// </summary>
        /// <returns>
        /// The <see cref="BitmapSource"/>.
        /// </returns>
        public BitmapSource AsBitmapSource()
        {
            // The empty frame has no bitmap; callers get null rather than a zero-sized source.
            if (this.IsEmpty)
            {
                return null;
            }

            return BitmapSource.Create(
                this.Width,
                this.Height,
                DefaultDpi,
                DefaultDpi,
                FormatValue,
                null,
                this.Data,
                this.Width * 4);
        }

        /// <summary>
        /// Returns a new <see cref="CachedBitmapFrame"/> that is the grey-scale
        /// version of this source image.
        /// </summary>
        /// <returns>
        /// The <see cref="CachedBitmapFrame"/>.
        /// </returns>
        public CachedBitmapFrame AsGreyScale()
        {
            // Zero-length data is wrapped again rather than converted.
            if (this.Data.Length == 0)
            {
                return new CachedBitmapFrame(this.Data, this.Width, this.Height);
            }

            // Converters write in place, so the data is copied to keep this frame unchanged.
            byte[] data = this.CopyData();
            // Grey-scale conversion is given a half-opaque white colour.
            GreyScaleConverter.Convert(data, Color.FromArgb(127, 255, 255, 255));
            return new CachedBitmapFrame(data, this.Width, this.Height);
        }

        /// <summary>
        /// Returns a new <see cref="CachedBitmapFrame"/> that is this frame with its
        /// colours converted to the dark theme.
        /// </summary>
        /// <param name="background">
        /// The theme colour to base the conversion on.
        /// </param>
        /// <returns>
        /// The <see cref="CachedBitmapFrame"/>.
        /// </returns>
        public CachedBitmapFrame WithColourInversion(in IconThemeBackground background)
        {
            if (this.Data.Length == 0)
            {
                return new CachedBitmapFrame(this.Data, this.Width, this.Height);
            }

            byte[] data = this.CopyData();
            ThemeConverter.Convert(data, in background);
            return new CachedBitmapFrame(data, this.Width, this.Height);
        }

        /// <summary>
        /// Returns a new <see cref="CachedBitmapFrame"/> that is this frame but
        /// uniformly sized to the union of the specified size. This is done by
        /// scaling the image uniformly to the specified size and then placing it in the
        /// middle of a new squared bitmap.
        /// </summary>
        /// <param name="size">
        /// The value to use for both the width and the height of the resultant
        /// frame.
        /// </param>
        /// <returns>
        /// The <see cref="CachedBitmapFrame"/>.
        /// </returns>
        public CachedBitmapFrame WithUnionSize(int size)
        {
            // Returns this instance, not a copy, when nothing needs to change.
            if (this.Data.Length == 0 || this.Width == size && this.Height == size)
            {
                return this;
            }

            byte[] data = ResizeUniformly(this.GetBitmapSource(), size);
            return new CachedBitmapFrame(data, size, size);
        }
        #endregion Methods

        #region Helpers
        private static BitmapSource EnsureFormat(BitmapSource bitmap)
        {
            return bitmap.Format != PixelFormats.Bgra32 ? FormatBitmap(bitmap) : bitmap;
        }

        private static BitmapSource EnsureSize(BitmapSource bitmap, int size)
        {
            if (bitmap.PixelWidth <= size && bitmap.PixelHeight <= size)
            {
                return bitmap;
            }

            return Scale(bitmap, size);
        }

        private static BitmapSource FormatBitmap(BitmapSource bitmap)
        {
            return new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
        }

        private static byte[] GetPixels(BitmapSource source)
        {
            // Other pixel formats are converted to Bgra32, so the stride is always four bytes per
            // pixel.
            BitmapSource bitmap = EnsureFormat(source);

            int stride = bitmap.PixelWidth * 4;
            byte[] buffer = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
            bitmap.CopyPixels(buffer, stride, 0);

            return buffer;
        }

        private static byte[] ResizeUniformly(BitmapSource bitmap, int size)
        {
            int max = System.Math.Max(bitmap.PixelWidth, bitmap.PixelHeight);
            // The longer side is scaled to size, e.g. a 32 by 16 image into 24 becomes 24 by 12.
            double factor = (double)size / max;
            BitmapSource scaled = Scale(bitmap, factor);
            WriteableBitmap final = new WriteableBitmap(size, size, DefaultDpi, DefaultDpi, bitmap.Format, null);

            int stride = scaled.PixelWidth * 4;
            // Centres the scaled image; for 24 by 12 in 24 the offsets are 0 and 6, and the
            // uncovered area stays transparent.
            int xOffset = (int)System.Math.Round((size - (bitmap.PixelWidth * factor)) * 0.5);
            int yOffset = (int)System.Math.Round((size - (bitmap.PixelHeight * factor)) * 0.5);

            byte[] buffer = new byte[scaled.PixelHeight * stride];
            scaled.CopyPixels(buffer, stride, 0);

            final.WritePixels(
                new Int32Rect(0, 0, scaled.PixelWidth, scaled.PixelHeight),
                buffer,
                stride,
                xOffset,
                yOffset);

            return GetPixels(final);
        }

        private static BitmapSource Scale(BitmapSource bitmap, int size)
        {
            int max = System.Math.Max(bitmap.PixelWidth, bitmap.PixelHeight);
            double factor = (double)size / max;
            return Scale(bitmap, factor);
        }

        private static BitmapSource Scale(BitmapSource bitmap, double scale)
        {
            return new TransformedBitmap(bitmap, new ScaleTransform(scale, scale));
        }

        private byte[] CopyData()
        {
            byte[] copy = new byte[this.Data.Length];
            System.Array.Copy(this.Data, copy, copy.Length);
            return copy;
        }

        private BitmapSource GetBitmapSource()
        {
            return BitmapSource.Create(
                this.Width,
                this.Height,
                DefaultDpi,
                DefaultDpi,
                this.Format,
                null,
                this.Data,
                this.Width * 4);
        }
        #endregion Helpers
    }
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
