using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides extension methods for the <see cref="DrawingContext"/> that allow you to
    /// draw graphics to a icon image using the <see cref="DrawingVisual.RenderOpen"/> method.
    /// </summary>
    internal static class BitmapFailedRenderer
    {
        /// <summary>
        /// Draws to the <see cref="RenderTargetBitmap"/> context used by this instance to draw to an
        /// icon image using the supplied arguments.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to draw with.
        /// </param>
        /// <param name="args">
        /// Additional arguments used when rendering since render operation passed to the icon
        /// can't have any arguments.
        /// </param>
        public static void Render(this DrawingContext dc, BitmapFailedRendererArgs args)
        {
            // The placeholder fills a square of Size by Size units starting at the origin.
            Rect area = new Rect(0, 0, args.Size, args.Size);
            Brush brush = ThemeConverter.Convert(Brushes.Red, args.ThemeBackground);
            // Scaling by InverseDpiScale keeps the stroke one device pixel wide. At 150% scaling
            // it is 1/1.5, about 0.67 units.
            Pen pen = new Pen(brush, 1.0 * args.InverseDpiScale);
            dc.DrawRoundedRectangle(Brushes.Transparent, pen, area, 2, 2);
            // The two diagonals form a cross inside the rounded border.
            dc.DrawLine(pen, area.TopLeft, area.BottomRight);
            dc.DrawLine(pen, area.TopRight, area.BottomLeft);
        }
    }
} // LORVIVIO.Editor.UI.Media
