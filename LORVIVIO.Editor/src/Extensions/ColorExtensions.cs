/*
 * Packs a WPF media colour into a 32-bit unsigned integer in one of four channel orders (ARGB,
 * RGBA, ABGR, BGRA), unpacks such integers back, and converts channel by channel between WPF and
 * System.Drawing colours. Each To method shifts every byte channel to its slot and ORs them
 * together. The matching From method masks each byte out and shifts it down, so FromX(ToX(c))
 * gives back c. The packing methods are extension methods on Color, while the From and
 * drawing-colour methods are plain static calls.
 */
using System.Windows.Media;
using DrawingColor = System.Drawing.Color;

namespace LORVIVIO.Editor.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Bit offsets of each channel inside the packed value: the channel named first in an order
        /// sits at 24 (top byte) and the last at 0, so RGBA puts red at 24 and alpha at 0.
        /// </summary>
        private const int ARGBAlphaShift = 24;
        private const int RGBAAlphaShift = 0;
        private const int ABGRAlphaShift = 24;
        private const int BGRAAlphaShift = 0;
        private const int ARGBRedShift = 16;
        private const int RGBARedShift = 24;
        private const int ABGRRedShift = 0;
        private const int BGRARedShift = 8;
        private const int ARGBGreenShift = 8;
        private const int RGBAGreenShift = 16;
        private const int ABGRGreenShift = 8;
        private const int BGRAGreenShift = 16;
        private const int ARGBBlueShift = 0;
        private const int RGBABlueShift = 8;
        private const int ABGRBlueShift = 16;
        private const int BGRABlueShift = 24;

        public static uint ToArgb(this Color colour)
        {
            // The byte channels promote to int for the shifts, so the OR is built as an int and
            // then cast to uint; for A=0x80, R=0x10, G=0x20, B=0x30 this yields 0x80102030.
            return (uint)(
                colour.A << ARGBAlphaShift |
                colour.R << ARGBRedShift |
                colour.G << ARGBGreenShift |
                colour.B << ARGBBlueShift
                );
        }

        public static uint ToRgba(this Color colour)
        {
            // The same colour gives 0x10203080 here, with alpha moved to the lowest byte.
            return (uint)(
                colour.A << RGBAAlphaShift |
                colour.R << RGBARedShift |
                colour.G << RGBAGreenShift |
                colour.B << RGBABlueShift
                );
        }

        public static uint ToAbgr(this Color colour)
        {
            return (uint)(
                colour.A << ABGRAlphaShift |
                colour.R << ABGRRedShift |
                colour.G << ABGRGreenShift |
                colour.B << ABGRBlueShift
                );
        }

        public static uint ToBgra(this Color colour)
        {
            return (uint)(
                colour.A << BGRAAlphaShift |
                colour.R << BGRARedShift |
                colour.G << BGRAGreenShift |
                colour.B << BGRABlueShift
                );
        }

        public static Color FromArgb(uint argb)
        {
            byte a = (byte)((argb & 0xFF000000) >> 24);
            byte r = (byte)((argb & 0x00FF0000) >> 16);
            byte g = (byte)((argb & 0x0000FF00) >> 8);
            byte b = (byte)((argb & 0x000000FF));

            return Color.FromArgb(a, r, g, b);
        }

        public static Color FromRgba(uint rgba)
        {
            // Reverses ToRgba: 0x10203080 yields alpha 0x80 from the low byte and red 0x10 from
            // the top byte.
            byte a = (byte)((rgba & 0x000000FF) >> 0);
            byte r = (byte)((rgba & 0xFF000000) >> 24);
            byte g = (byte)((rgba & 0x00FF0000) >> 16);
            byte b = (byte)((rgba & 0x0000FF00) >> 8);

            return Color.FromArgb(a, r, g, b);
        }

        public static Color FromAbgr(uint abgr)
        {
            byte a = (byte)((abgr & 0xFF000000) >> 24);
            byte r = (byte)((abgr & 0x000000FF));
            byte g = (byte)((abgr & 0x0000FF00) >> 8);
            byte b = (byte)((abgr & 0x00FF0000) >> 16);

            return Color.FromArgb(a, r, g, b);
        }

        public static Color FromBgra(uint bgra)
        {
            byte a = (byte)((bgra & 0x000000FF));
            byte r = (byte)((bgra & 0x0000FF00) >> 8);
            byte g = (byte)((bgra & 0x00FF0000) >> 16);
            byte b = (byte)((bgra & 0xFF000000) >> 24);

            return Color.FromArgb(a, r, g, b);
        }

        public static DrawingColor ToDrawingColor(Color mediaColor)
        {
            // Copies the four channel bytes unchanged, so converting to a drawing colour and back
            // keeps the same channel values.
            return DrawingColor.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }

        public static Color FromDrawingColor(DrawingColor drawingColor)
        {
            return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }
    }
}
