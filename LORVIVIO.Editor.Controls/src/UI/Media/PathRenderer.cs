using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides extension methods for the <see cref="DrawingContext"/> that allow you to
    /// draw graphics to a icon image using the <see cref="DrawingVisual.RenderOpen"/> method.
    /// </summary>
    internal static class PathRenderer
    {
        #region Methods

        /// <summary>
        /// Draws to the <see cref="RenderTargetBitmap"/> context used by this instance to draw to an
        /// icon image using the supplied arguments.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to draw with.
        /// </param>
        /// <param name="geometry">
        /// The geometry to render.
        /// </param>
        /// <param name="args">
        /// Additional arguments used when rendering since render operation passed to the icon
        /// can't have any arguments.
        /// </param>
        public static void Render(
            this DrawingContext dc, Geometry geometry, PathRendererArgs args)
        {
            // The geometry goes through a Path shape so that Size, Stretch and stroke thickness
            // are applied before drawing.
            Geometry rendered = GetRenderedGeometry(geometry, args);
            if (rendered != Geometry.Empty)
            {
                RenderCore(dc, rendered, args);
            }
        }

        /// <summary>
        /// Gets the pen to use for stroking the image when rendered on the icon.
        /// </summary>
        /// <param name="args">
        /// The arguments that have info on the stroking.
        /// </param>
        /// <returns>
        /// The pen to use when rendering the icon.
        /// </returns>
        private static Pen GetPen(PathRendererArgs args)
        {
            // A null stroke, or a thickness that is NaN or zero, gives no pen, so only the fill is
            // drawn.
            if (args.Stroke != null && HasStrokeThickness(args))
            {
                Pen pen = new Pen();
                // The pen uses the raw thickness; Stretch changes the geometry but not the pen
                // width.
                pen.Thickness = args.StrokeThickness;
                pen.Brush = ResolveBrush(args.Stroke, args);

                return pen;
            }

            return null;
        }

        /// <summary>
        /// Gets the fully rendered geometry -- the input geometry with the path properties applied
        /// to it.
        /// </summary>
        /// <param name="geometry">
        /// The geometry to render with paths properties applied to it.
        /// </param>
        /// <param name="args">
        /// The arguments containing the path properties that need to be applied.
        /// </param>
        /// <returns>
        /// The rendered geometry -- the input geometry with the path properties applied to it.
        /// </returns>
        private static Geometry GetRenderedGeometry(Geometry geometry, PathRendererArgs args)
        {
            return GetRenderedPath(geometry, args).RenderedGeometry;
        }

        /// <summary>
        /// Gets the fully rendered path object -- the input geometry with the path properties
        /// applied to it.
        /// </summary>
        /// <param name="geometry">
        /// The geometry to render with paths properties applied to it.
        /// </param>
        /// <param name="args">
        /// The arguments containing the path properties that need to be applied.
        /// </param>
        /// <returns>
        /// The path with its rendered geometry -- this is the input geometry with the path
        /// properties applied to it.
        /// </returns>
        private static Path GetRenderedPath(Geometry geometry, PathRendererArgs args)
        {
            Path path = new Path();

            // The path is laid out as a square of Size units, matching the arranged rectangle
            // below.
            path.Width = args.Size;
            path.Height = args.Size;

            // A null geometry becomes empty.
            path.Data = geometry ?? Geometry.Empty;
            path.StrokeThickness = args.StrokeThickness;
            path.Stroke = args.Stroke;
            path.Stretch = args.Stretch;

            // Arranging at the icon size lets the shape fit Data to Size according to Stretch
            // before RenderedGeometry is read.
            path.Arrange(new Rect(0, 0, args.Size, args.Size));
            return path;
        }

        /// <summary>
        /// Determines whether this item has a non-zero stroke thickness.
        /// </summary>
        /// <param name="args">
        /// The arguments to check for the stroke thickness property.
        /// </param>
        /// <returns>
        /// True if this object has a non-zero stroke thickness; otherwise, false.
        /// </returns>
        private static bool HasStrokeThickness(PathRendererArgs args)
        {
            var thickness = args.StrokeThickness;
            return !DoubleUtil.IsNaN(in thickness) && DoubleUtil.IsNotZero(in thickness);
        }

        /// <summary>
        /// Draws to the <see cref="RenderTargetBitmap"/> context used by this instance to draw to an
        /// icon image using the supplied arguments.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to draw with.
        /// </param>
        /// <param name="geometry">
        /// The rendered geometry object that is ready to be drawn to the context.
        /// </param>
        /// <param name="args">
        /// Additional arguments used when rendering since render operation passed to the icon
        /// can't have any arguments.
        /// </param>
        private static void RenderCore(
            DrawingContext dc, Geometry geometry, PathRendererArgs args)
        {
            // A null fill brush means the geometry is drawn without a fill.
            Brush fill = ResolveBrush(args.Fill, args);
            Pen pen = GetPen(args);

            // Draw geometry
            dc.DrawGeometry(fill, pen, geometry);
        }

        /// <summary>
        /// Resolves the specified brush into a useful value depending on the arguments value.
        /// </summary>
        /// <param name="brush">
        /// The brush we want to resolve.
        /// </param>
        /// <param name="args">
        /// Additional arguments used when resolving the brush.
        /// </param>
        /// <returns>
        /// The resolved brush.
        /// </returns>
        private static Brush ResolveBrush(Brush brush, PathRendererArgs args)
        {
            if (brush != null)
            {
                // The theme conversion runs before greying, so a disabled icon is greyed from its
                // theme-adjusted colour.
                Brush resolved = ThemeConverter.Convert(brush, args.ThemeBackground);

                if (args.Disabled)
                {
                    // This uses the default half-alpha white bias, and only SolidColorBrush is
                    // supported, so a disabled gradient brush throws.
                    return GreyScaleConverter.Convert(resolved);
                }

                return resolved;
            }

            return null;
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
