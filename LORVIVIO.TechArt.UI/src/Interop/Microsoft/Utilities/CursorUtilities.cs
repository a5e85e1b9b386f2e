using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Input;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Builds WPF cursors from bitmaps.
    /// </summary>
    public static class CursorUtilities
    {
        /// <summary>
        /// A cursor showing the bitmap, with its hot spot at the given pixel. The bitmap is
        /// written into an in-memory cursor file (one PNG image), which WPF reads.
        /// </summary>
        public static Cursor CreateCursor(Bitmap bitmap, int xHotSpot, int yHotSpot)
        {
            byte[] png;
            using (MemoryStream pngStream = new MemoryStream())
            {
                bitmap.Save(pngStream, ImageFormat.Png);
                png = pngStream.ToArray();
            }

            MemoryStream cursorStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(cursorStream, System.Text.Encoding.ASCII, true))
            {
                // ICONDIR: reserved, type 2 (cursor), one image.
                writer.Write((ushort)0);
                writer.Write((ushort)2);
                writer.Write((ushort)1);
                // ICONDIRENTRY: size (0 means 256), colours, reserved, hot spot, data size and offset.
                writer.Write((byte)(bitmap.Width >= 256 ? 0 : bitmap.Width));
                writer.Write((byte)(bitmap.Height >= 256 ? 0 : bitmap.Height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((ushort)xHotSpot);
                writer.Write((ushort)yHotSpot);
                writer.Write((uint)png.Length);
                writer.Write((uint)(6 + 16));
                writer.Write(png);
            }
            cursorStream.Position = 0;
            return new Cursor(cursorStream);
        }
    }
}
