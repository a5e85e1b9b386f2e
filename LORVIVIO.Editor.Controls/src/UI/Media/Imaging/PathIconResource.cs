using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// An icon drawn from a single geometry with fill and stroke, rendered to a square bitmap at
    /// the requested size.
    /// </summary>
    public class PathIconResource : IconResource
    {
        #region Constructors

        /// <summary>
        ///   Initialises a new instance of the <see cref="PathIconResource" /> class.
        /// </summary>
        public PathIconResource()
        {
        }

        #endregion

        /// <summary>
        ///   Gets the geometry that defines this path element.
        /// </summary>
        public Geometry Data { get; set; }

        /// <summary>
        ///   Gets the brush used to fill the path.
        /// </summary>
        public Brush Fill { get; set; }

        /// <summary>
        ///   Gets the <see cref="Stretch" /> that is to be applied to this element.
        /// </summary>
        public Stretch Stretch { get; set; }

        /// <summary>
        ///   Gets the value of the stroke brush to use to stroke the path.
        /// </summary>
        public Brush Stroke { get; set; }

        /// <summary>
        ///   Gets the value indicating the thickness to apply to the stroke pen.
        /// </summary>
        public double StrokeThickness { get; set; }

        public override Task<IconFrame> GetIconFrame(IconStore store, IconParameters parameters)
        {
            // Rendering happens on every request; nothing is cached between calls with the same
            // parameters.
            IconFrame frame = new IconFrame(
                RenderToBitmap(
                    EnsureFrozen(Data),
                    new PathRendererArgs
                    {
                        Disabled = !parameters.Enabled,
                        Fill = Fill,
                        Size = parameters.Size,
                        Stretch = Stretch,
                        Stroke = Stroke,
                        StrokeThickness = StrokeThickness,
                        ThemeBackground = parameters.ThemeBackground
                    }));
            return Task.FromResult(frame);
        }

        /// <summary>
        /// A frozen copy can be used from threads other than the one that created the geometry,
        /// which rendering may need.
        /// </summary>
        private static Geometry EnsureFrozen(Geometry geometry)
        {
            if (geometry.IsFrozen)
            {
                return geometry;
            }

            // The original geometry is left unfrozen so it can still be edited; only the copy is
            // frozen.
            return geometry.GetAsFrozen() as Geometry;
        }

        private CachedBitmapFrame RenderToBitmap(Geometry geometry, PathRendererArgs args)
        {
            // The shared empty geometry has nothing to draw, so the bitmap allocation is skipped.
            if (geometry != Geometry.Empty)
            {
                // The bitmap is square, at 96 DPI, so one device-independent unit is one pixel; a
                // size of 16 gives a 16 by 16 pixel image.
                RenderTargetBitmap bitmap = new RenderTargetBitmap(
                    args.Size,
                    args.Size,
                    96,
                    96,
                    PixelFormats.Pbgra32);

                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext ctx = visual.RenderOpen())
                {
                    PathRenderer.Render(ctx, geometry, args);
                }

                // The drawing context must be closed (end of the using block) before rendering, or
                // the visual would be drawn without its content.
                bitmap.Render(visual);
                return new CachedBitmapFrame(bitmap);
            }

            return CachedBitmapFrame.Empty;
        }
    }
}
