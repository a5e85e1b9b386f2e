using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// A native bitmap holding one piece of the drop shadow of a flyout, made from the alpha
    /// mask image of that piece, or a block of one colour.
    /// </summary>
    internal sealed class DropShadowBitmap : NativeBitmap
    {
        #region Fields
        /// <summary>
        /// The alpha masks loaded so far, indexed by part.
        /// </summary>
        private static readonly CachedBitmapFrame[] AlphaMasks = new CachedBitmapFrame[21];
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DropShadowBitmap"/> class.
        /// </summary>
        private DropShadowBitmap(IntPtr screenDrawingContext, int width, int height)
            : base(screenDrawingContext, width, height)
        {
        }
        #endregion // Constructors

        #region Enums
        /// <summary>
        /// The pieces of a drop shadow; the NoShadow pieces are the top pieces without shadow,
        /// used when the top edge of the flyout is left unshaded.
        /// </summary>
        public enum Part
        {
            TopLeft,
            Top,
            TopRight,
            CornerTopLeft,
            CornerTopRight,
            LeftTop,
            Left,
            LeftBottom,
            RightTop,
            Right,
            RightBottom,
            CornerBottomLeft,
            CornerBottomRight,
            BottomLeft,
            Bottom,
            BottomRight,
            TopNoShadow,
            TopLeftNoShadow,
            TopRightNoShadow,
            CornerTopLeftNoShadow,
            CornerTopRightNoShadow,
        } // LORVIVIO.Editor.UI.Native.DropShadowBitmap.Part {Enum}
        #endregion // Enums

        #region Methods
        /// <summary>
        /// Creates a bitmap of the specified size filled with one colour.
        /// </summary>
        public static DropShadowBitmap Create(IntPtr screenDevice, int width, int height, Color colour)
        {
            DropShadowBitmap bitmap = new DropShadowBitmap(screenDevice, System.Math.Max(1, width), System.Math.Max(1, height));
            int length = bitmap.Width * bitmap.Height * 4;
            for (int i = 0; i < length; i += 4)
            {
                WritePixel(bitmap.Bits, i, colour.R, colour.G, colour.B, colour.A);
            }

            return bitmap;
        }

        /// <summary>
        /// Creates the bitmap of a shadow piece: the shadow is black with the alpha of the mask,
        /// its colours come from the mask image.
        /// </summary>
        public static DropShadowBitmap Create(IntPtr screenDevice, Part part, DropShadowSettings settings)
        {
            CachedBitmapFrame mask = GetOrCreateAlphaMask(part);
            DropShadowBitmap bitmap = new DropShadowBitmap(screenDevice, System.Math.Max(1, mask.Width), System.Math.Max(1, mask.Height));
            for (int i = 0; i + 3 < mask.Data.Length; i += 4)
            {
                // The mask is stored blue, green, red, alpha; its colour is kept and
                // premultiplied by its alpha.
                byte alpha = mask.Data[i + 3];
                WritePixel(bitmap.Bits, i, mask.Data[i + 2], mask.Data[i + 1], mask.Data[i], alpha);
            }

            return bitmap;
        }

        private static CachedBitmapFrame GetOrCreateAlphaMask(Part part)
        {
            CachedBitmapFrame frame = AlphaMasks[(int)part];
            if (frame == null)
            {
                string name = "UI/Resources/DropShadows/" + part.ToString().ToLowerInvariant() + ".png";
                frame = new CachedBitmapFrame(
                    new BitmapImage(new Uri("pack://application:,,,/LORVIVIO.Editor.Controls;component/" + name, UriKind.Absolute)));
                AlphaMasks[(int)part] = frame;
            }

            return frame;
        }

        private static void WritePixel(IntPtr bits, int offset, byte r, byte g, byte b, byte alpha)
        {
            Marshal.WriteByte(bits, offset + 0, (byte)(b * alpha / 255));
            Marshal.WriteByte(bits, offset + 1, (byte)(g * alpha / 255));
            Marshal.WriteByte(bits, offset + 2, (byte)(r * alpha / 255));
            Marshal.WriteByte(bits, offset + 3, alpha);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Native.DropShadowBitmap {Class}
} // LORVIVIO.Editor.UI.Native {Namespace}
