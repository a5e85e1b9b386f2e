using System;
using System.Runtime.InteropServices;
using LORVIVIO.Editor.UI.Media.Imaging;
using LORVIVIO.Editor.UI.Native;
using Color = System.Windows.Media.Color;
using PixelFormat = System.Windows.Media.PixelFormat;
using PixelFormats = System.Windows.Media.PixelFormats;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents an alpha blended bitmap to be rendered on the screen.
    /// </summary>
    internal sealed class GlowBitmap : IDisposable
    {
        #region Fields
        /// <summary>
        /// A private array of cached bitmap frames that represent the alpha masks.
        /// </summary>
        private static readonly CachedBitmapFrame[] AlphaMasks = new CachedBitmapFrame[16];

        /// <summary>
        /// The information about the backing DIB.
        /// </summary>
        private readonly BITMAPINFO _bitmapInfo;

        /// <summary>
        /// A pointer to the DIB bits that is exposed through <see cref="Bits"/>.
        /// </summary>
        private readonly IntPtr _bits;

        /// <summary>
        /// A value indicating whether the current instance has been disposed of
        /// yet.
        /// </summary>
        private bool _isDisposed;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GlowBitmap"/> class.
        /// </summary>
        /// <param name="screenDrawingContext">
        /// A handle to a Graphics Device Interface (GDI) device context.
        /// </param>
        /// <param name="width">
        /// The width of the device independent bitmap in logical units.
        /// </param>
        /// <param name="height">
        /// The height of the device independent bitmap in logical units.
        /// </param>
        public GlowBitmap(IntPtr screenDrawingContext, int width, int height)
        {
            // Size is set to the header size only, since a 32-bit uncompressed DIB has no colour
            // table after it.
            _bitmapInfo.Size = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER));
            _bitmapInfo.Planes = 1;
            _bitmapInfo.BitCount = 32;
            _bitmapInfo.Compression = (uint)BitmapCompressionMode.Rgb;
            _bitmapInfo.XPixelsPerMeter = 0;
            _bitmapInfo.YPixelsPerMeter = 0;
            _bitmapInfo.Width = width;
            // A negative height makes the DIB top-down, so row 0 is the top row and byte offsets
            // in Bits run in screen order. Height negates it back to a positive value.
            _bitmapInfo.Height = -height;
            this.Handle = NativeMethods.CreateDeviceIndependenctBitmapSection(
                screenDrawingContext,
                ref _bitmapInfo,
                out _bits);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="GlowBitmap"/> class.
        /// </summary>
        ~GlowBitmap()
        {
            // The finaliser deletes the GDI handle if Dispose was never called, so the bitmap is
            // still released if a caller forgets it.
            this.DisposeCore();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets an <see cref="IntPtr"/> that represents a pointer to an array of bytes
        /// that consists of the values of the pixels in the current <see cref="GlowBitmap"/>.
        /// </summary>
        public IntPtr Bits
        {
            get
            {
                return _bits;
            }
        }

        /// <summary>
        /// Gets the HBITMAP that represents the DIB section.
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// Gets the height of the bitmap.
        /// </summary>
        public int Height
        {
            get
            {
                return -_bitmapInfo.Height;
            }
        }

        /// <summary>
        /// Gets the width of the bitmap.
        /// </summary>
        public int Width
        {
            get
            {
                return _bitmapInfo.Width;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a rasterized version of the alpha mask defined by the specified glow
        /// bitmap part.
        /// </summary>
        /// <param name="dc">
        /// The device context to create a compatible image with.
        /// </param>
        /// <param name="part">
        /// The glow bitmap part that specifies the alpha mask to create.
        /// </param>
        /// <param name="color">
        /// The color of the image to create.
        /// </param>
        /// <returns>
        /// The newly created color image with having a transparent background with a
        /// supplied color in any pixel that was colored in the alpha mask.
        /// </returns>
        public static GlowBitmap Create(GlowBitmapDrawingContext dc, GlowBitmapPart part, Color color)
        {
            // Masks are loaded once per part and kept for the life of the process.
            CachedBitmapFrame alphaMask = GetOrCreateAlphaMask(part);

            GlowBitmap bitmap = new GlowBitmap(dc.ScreenDeviceContext, alphaMask.Width, alphaMask.Height);
            // Each mask pixel is four bytes and its alpha is at offset 3. The new bitmap has the
            // same width and height as the mask, so offset i refers to the same pixel in both
            // buffers. This assumes the mask's Data is packed 32 bits per pixel with no row
            // padding.
            for (int i = 0; i < alphaMask.Data.Length; i += 4)
            {
                byte alpha = alphaMask.Data[i + 3];

                // Colour channels are premultiplied, as per-pixel alpha blending of a layered
                // window expects. The colour's own alpha is ignored, and only the mask's alpha is
                // used.
                byte red = PremultiplyAlpha(color.R, alpha);
                byte green = PremultiplyAlpha(color.G, alpha);
                byte blue = PremultiplyAlpha(color.B, alpha);

                // The DIB stores each pixel in BGRA order, so blue is written first and red third.
                Marshal.WriteByte(bitmap.Bits, i + 0, blue);
                Marshal.WriteByte(bitmap.Bits, i + 1, green);
                Marshal.WriteByte(bitmap.Bits, i + 2, red);
                Marshal.WriteByte(bitmap.Bits, i + 3, alpha);
            }

            return bitmap;
        }

        /// <summary>
        /// Disposes of the native resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // The handle is released here, and finalisation is then suppressed so that
            // DeleteObject runs only once.
            this.DisposeCore();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the image asset associated with the specified glow bitmap part.
        /// </summary>
        /// <param name="bitmapPart">
        /// The part for which the image to return.
        /// </param>
        /// <returns>
        /// The image asset associated with the specified glow bitmap part.
        /// </returns>
        private static CachedBitmapFrame GetImage(GlowBitmapPart bitmapPart)
        {
            // The resource file name is the lower-cased enum member name, so renaming a
            // GlowBitmapPart member requires renaming its png.
            string name = bitmapPart.ToString().ToLowerInvariant();
            return GetImage("Resources/GlowBorders/" + name + ".png");
        }

        /// <summary>
        /// Gets the image with the specified pack URI.
        /// </summary>
        /// <param name="name">
        /// The name of the image to find, this should be specified as either a pack URI
        /// or the path to the file contained within this assembly.
        /// </param>
        /// <returns>
        /// The image within this assembly with the specified pack URI.
        /// </returns>
        private static CachedBitmapFrame GetImage(string name)
        {
            return new CachedBitmapFrame(
                new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("pack://application:,,,/LORVIVIO.Editor.Controls;component/" + name, UriKind.Absolute)));
        }

        /// <summary>
        /// Gets the alpha mask associated with the specified glow bitmap part.
        /// </summary>
        /// <param name="bitmapPart">
        /// The bitmap part for which to return.
        /// </param>
        /// <returns>
        /// The alpha mask associated with the specified glow bitmap part.
        /// </returns>
        private static CachedBitmapFrame GetOrCreateAlphaMask(GlowBitmapPart bitmapPart)
        {
            // The enum value indexes the 16-slot cache directly, so a part value of 16 or more
            // throws IndexOutOfRangeException. The check-then-store is not synchronised, so
            // concurrent first calls may each load the image, and the last one stored is kept.
            CachedBitmapFrame image = AlphaMasks[(int)bitmapPart];
            if (image == null)
            {
                image = GetImage(bitmapPart);
                AlphaMasks[(int)bitmapPart] = image;
            }

            return image;
        }

        /// <summary>
        /// Pre-multiplies the specified color channel using the specified alpha value.
        /// </summary>
        /// <param name="channel">
        /// The color channel value to be multiplied.
        /// </param>
        /// <param name="alpha">
        /// The alpha channel to scale the color channel by.
        /// </param>
        /// <returns>
        /// The specified color channel value that has been pre-multiplied by the specified
        /// alpha channel value.
        /// </returns>
        private static byte PremultiplyAlpha(byte channel, byte alpha)
        {
            // The result truncates rather than rounds, for example a channel of 200 at alpha 128
            // gives 25600 / 255 = 100.39, so 100 is stored. Full alpha leaves the channel
            // unchanged, and zero alpha gives 0.
            return (byte)(((double)channel * (double)alpha) / byte.MaxValue);
        }

        /// <summary>
        /// the core implementation of the disposal.
        /// </summary>
        private void DisposeCore()
        {
            if (!_isDisposed)
            {
                try
                {
                    this.DisposeNativeResources();
                }
                finally
                {
                    // The flag is set in finally so that a failure while deleting never leads to a
                    // second delete of the same handle from the finaliser or a later Dispose.
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Disposes of this objects native resources.
        /// </summary>
        private void DisposeNativeResources()
        {
            NativeMethods.DeleteObject(this.Handle);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Media.GlowBitmap {Class}
} // LORVIVIO.Editor.UI.Media {Namespace}
