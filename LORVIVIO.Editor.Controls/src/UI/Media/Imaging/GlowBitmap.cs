/*
 * Builds a native glow bitmap for one border part. It reads the alpha channel of a PNG mask stored
 * as an assembly resource and fills every pixel with one colour premultiplied by that alpha. Masks
 * are decoded once per part and kept in a static array, so later calls for the same part reuse the
 * decoded Bgra32 data. Only the mask's alpha byte is read; its colour bytes are ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    internal sealed class GlowBitmap : NativeBitmap
    {
        #region Fields
        private static readonly CachedBitmapFrame[] AlphaMasks;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="GlowBitmap" /> class.
        /// </summary>
        static GlowBitmap()
        {
            // One slot per part, indexed by the enum value cast to int; a null slot means that
            // mask has not been loaded yet, and a part value outside 0 to 15 throws
            // IndexOutOfRangeException.
            AlphaMasks = new CachedBitmapFrame[16];
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="GlowBitmap"/> class.
        /// </summary>
        /// <param name="screenDrawingContext">The handle to the screen that is being drawn to.</param>
        /// <param name="width">The width in device pixels of the bitmap.</param>
        /// <param name="height">The height in device pixels of the bitmap.</param>
        public GlowBitmap(IntPtr screenDrawingContext, int width, int height)
            : base(screenDrawingContext, width, height)
        {
        }
        #endregion Constructors

        #region Methods
        public static GlowBitmap Create(IntPtr screenDevice, GlowBitmapPart part, Color color)
        {
            CachedBitmapFrame mask = GetOrCreateAlphaMask(part);
            GlowBitmap bitmap = new GlowBitmap(screenDevice, mask.Width, mask.Height);
            // The mask data is Bgra32, four bytes per pixel, and the native bitmap has the mask's
            // size, so offset i addresses the same pixel in both; bytes are written in blue,
            // green, red, alpha order.
            for (int i = 0; i < mask.Data.Length; i += 4)
            {
                byte alpha = mask.Data[i + 3];
                byte r = PremultiplyAlpha(color.R, alpha);
                byte g = PremultiplyAlpha(color.G, alpha);
                byte b = PremultiplyAlpha(color.B, alpha);
                Marshal.WriteByte(bitmap.Bits, i + 0, b);
                Marshal.WriteByte(bitmap.Bits, i + 1, g);
                Marshal.WriteByte(bitmap.Bits, i + 2, r);
                Marshal.WriteByte(bitmap.Bits, i + 3, alpha);
            }

            return bitmap;
        }

        private static CachedBitmapFrame GetImage(GlowBitmapPart bitmapPart)
        {
            // The image file name is the enum member name lower-cased, so each resource file must
            // be spelled that way.
            string partString = bitmapPart.ToString().ToLowerInvariant();
            return GetImage("UI/Resources/WindowGlowBorders/" + partString + ".png");
        }

        private static CachedBitmapFrame GetImage(string name)
        {
            return new CachedBitmapFrame(
                new BitmapImage(new Uri("pack://application:,,,/LORVIVIO.Editor.Controls;component/" + name, UriKind.Absolute)));
        }

        private static CachedBitmapFrame GetOrCreateAlphaMask(GlowBitmapPart bitmapPart)
        {
            CachedBitmapFrame frame = AlphaMasks[(int)bitmapPart];
            if (frame == null)
            {
                frame = GetImage(bitmapPart);
                AlphaMasks[(int)bitmapPart] = frame;
            }

            return frame;
        }

        private static byte PremultiplyAlpha(byte channel, byte alpha)
        {
            // Scales a channel by alpha/255 and truncates: channel 200 with alpha 128 gives
            // 25600/255 = 100.39, stored as 100; alpha 255 leaves the channel unchanged and alpha
            // 0 gives 0.
            return (byte)(channel * alpha / 255.0);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Media.Imaging.GlowBitmap {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
