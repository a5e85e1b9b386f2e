/*
 * Draws a vector geometry as a square bitmap icon at whatever pixel size the caller asks for.
 * GetIconFrame picks the fill, turning it grey when the icon is disabled, freezes the geometry and
 * calls RenderToBitmap, which draws through DrawGeometry. DrawGeometry scales from the viewbox to
 * the requested size and, when Aliased is set, adds pixel-snapping guidelines, pushing and popping
 * these in matching order on the drawing context. Instances never change after construction;
 * WithFill returns a copy that carries a fill.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Contains the image data for a pathway symbol.
    /// </summary>
    public class SymbolIconResource : IconResource
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolIconResource"/> class.
        /// </summary>
        /// <param name="viewboxSize">
        /// The dimensions of the vector viewport used to create the symbol.
        /// </param>
        /// <param name="aliased">
        /// A value indicating whether the symbol should be rendered with aliasing
        /// preserved, defeating the effects of layout rounding.
        /// </param>
        /// <param name="data">
        /// The geometry data that describes the shape of the symbol.
        /// </param>
        public SymbolIconResource(
            double viewboxSize, bool aliased, Geometry data)
        {
            this.Aliased = aliased;
            this.Data = data;
            // ViewboxSize is the divisor in PushScale, so it must be non-zero.
            this.ViewboxSize = viewboxSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolIconResource"/> class.
        /// </summary>
        /// <param name="resource">
        /// The resource that this new resource is based on.
        /// </param>
        /// <param name="fill">
        /// The brush to use when filling the symbol.
        /// </param>
        private SymbolIconResource(SymbolIconResource resource, Brush fill)
        {
            // Copies every setting from the source resource and replaces only the fill; the
            // geometry is shared by reference, not cloned.
            this.Aliased = resource.Aliased;
            this.Data = resource.Data;
            this.Fill = fill;
            this.ViewboxSize = resource.ViewboxSize;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the geometry data that describes the shape of the symbol.
        /// </summary>
        public Geometry Data { get; }

        /// <summary>
        /// Gets the brush to use when filing the symbol.
        /// </summary>
        public Brush Fill { get; }

        /// <summary>
        /// Gets a value indicating whether the symbol should be rendered with aliasing
        /// preserved, defeating the effects of layout rounding.
        /// </summary>
        private bool Aliased { get; }

        /// <summary>
        /// Gets the dimensions of the vector viewport used to create the symbol.
        /// </summary>
        private double ViewboxSize { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gets the icon resource frame as an asynchronous operation.
        /// </summary>
        /// <param name="store">
        /// The image store requesting the frame.
        /// </param>
        /// <param name="parameters">
        /// An object representing the parameters of the icon.
        /// </param>
        /// <returns>
        /// When the asynchronous has completed; the icon resources frame.
        /// </returns>
        public override Task<IconFrame> GetIconFrame(
            IconStore store, IconParameters parameters)
        {
            // Grey-scaling depends only on Enabled; a null Fill stays null in both states.
            Brush brush = ResolveBrush(this.Fill, !parameters.Enabled);
            int size = parameters.Size;
            // Rendering happens synchronously on the calling thread, so the task is already
            // complete when it is returned.
            return Task.FromResult(
                new IconFrame(this.RenderToBitmap(EnsureFrozen(this.Data), size, brush)));
        }

        /// <summary>
        /// Gets a new instance of the <see cref="IconResource"/> class that uses the
        /// specified fill brush.
        /// </summary>
        /// <param name="fill">
        /// The fill brush the new icon resource will use.
        /// </param>
        /// <returns>
        /// The new instance of the <see cref="IconResource"/> class.
        /// </returns>
        public override IconResource WithFill(Brush fill)
        {
            // An existing fill always wins: a resource that already has a Fill returns itself, and
            // a null argument also returns this, so WithFill can never clear or replace a fill.
            if (this.Fill != null || fill == null)
            {
                return this;
            }

            return new SymbolIconResource(this, fill);
        }

        /// <summary>
        /// Ensures that a given geometry freezable instance is frozen.
        /// </summary>
        /// <param name="geometry">
        /// The freezable whose frozen status is to be checked.
        /// </param>
        /// <returns>
        /// A frozen instance of the specified freezable.
        /// </returns>
        private static Geometry EnsureFrozen(Geometry geometry)
        {
            // GetAsFrozen returns a frozen copy and leaves the original unfrozen, so the stored
            // Data is never frozen by this method. Geometry.Empty is already frozen and passes
            // through unchanged, which lets RenderToBitmap recognise it by reference.
            if (geometry.IsFrozen)
            {
                return geometry;
            }
            return (geometry.GetAsFrozen() as Geometry);
        }

        /// <summary>
        /// Gets the brush to apply to an icon based on the specified user interface state
        /// specifying if the item is disabled.
        /// </summary>
        /// <param name="brush">
        /// The original brush defined by the user for this icons data.
        /// </param>
        /// <param name="disabled">
        /// A value indicating if the ui is disabled.
        /// </param>
        /// <returns>
        /// If disabled; a brush instance based on the specified one but in grey-scale
        /// format; otherwise the supplied brush instance is returned.
        /// </returns>
        private static Brush ResolveBrush(Brush brush, bool disabled)
        {
            // A null brush is returned as null whether or not the icon is disabled. With a null
            // fill and no pen, the geometry draws nothing and the bitmap stays transparent.
            if (brush != null)
            {
                return disabled ? GreyScaleConverter.Convert(brush) : brush;
            }
            return null;
        }

        /// <summary>
        /// Draws the specified geometry as an icon using the drawing context.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to use.
        /// </param>
        /// <param name="geometry">
        /// The symbol icon data geometry to draw.
        /// </param>
        /// <param name="size">
        /// The size to render the icon at.
        /// </param>
        /// <param name="fill">
        /// The fill brush to use.
        /// </param>
        private void DrawGeometry(DrawingContext dc, Geometry geometry, int size, Brush fill)
        {
            // Order matters here. The scale is pushed first and popped last, and PopGuideLines
            // pops only when PushGuideLines pushed, so every push has exactly one matching pop on
            // the drawing context.
            this.PushScale(dc, size);
            this.PushGuideLines(dc, size);
            // No pen is passed, so the symbol has no outline.
            dc.DrawGeometry(fill, null, geometry);
            this.PopGuideLines(dc);
            dc.Pop();
        }

        /// <summary>
        /// Pops the guide lines from the top of the drawing context if the <see cref="Aliased"/>
        /// is set to true, otherwise this method does nothing.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to pop from.
        /// </param>
        private void PopGuideLines(DrawingContext dc)
        {
            // Must test the same Aliased flag as PushGuideLines. An unmatched Pop would remove the
            // scale transform instead, leaving the final Pop in DrawGeometry with nothing to pop.
            if (this.Aliased)
            {
                dc.Pop();
            }
        }

        /// <summary>
        /// Pushes the layout rounding guidelines onto the drawing context if the level of
        /// aliasing is to be preserved.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to push from.
        /// </param>
        /// <param name="size">
        /// The size to render the icon at.
        /// </param>
        private void PushGuideLines(DrawingContext dc, int size)
        {
            if (this.Aliased)
            {
                GuidelineSet guidelines = new GuidelineSet();
                // These guidelines are pushed after the scale, so they sit in the scaled
                // coordinate space. For size 16 the X lines are 0 and 16.5 and the Y lines are 0.5
                // and 16.5.
                guidelines.GuidelinesX.Add(0);
                guidelines.GuidelinesX.Add(size + 0.5);
                guidelines.GuidelinesY.Add(0.5);
                guidelines.GuidelinesY.Add(size + 0.5);
                dc.PushGuidelineSet(guidelines);
            }
        }

        /// <summary>
        /// Pushes the drawing context's scale transform factors onto the top of its transform
        /// stack.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to push from.
        /// </param>
        /// <param name="size">
        /// The size to render the icon at.
        /// </param>
        private void PushScale(DrawingContext dc, int size)
        {
            // size is an int but ViewboxSize is a double, so the division is floating point: a
            // 24-unit viewbox drawn at 16 pixels gives a scale of 16 / 24 ≈ 0.667 in both
            // directions.
            double scale = size / this.ViewboxSize;
            dc.PushTransform(new ScaleTransform(scale, scale));
        }

        /// <summary>
        /// Renders the specified geometry to the appropriate size bitmap.
        /// </summary>
        /// <param name="geometry">
        /// The symbol icon data geometry to draw.
        /// </param>
        /// <param name="size">
        /// The size to render the icon at.
        /// </param>
        /// <param name="fill">
        /// The fill brush to use.
        /// </param>
        /// <returns>
        /// A cached bitmap image frame containing the image data.
        /// </returns>
        private CachedBitmapFrame RenderToBitmap(Geometry geometry, int size, Brush fill)
        {
            // This is a reference comparison with the shared Geometry.Empty instance; an empty
            // geometry built any other way still goes through rendering.
            if (geometry != Geometry.Empty)
            {
                // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly
                // size by size pixels.
                RenderTargetBitmap bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    this.DrawGeometry(dc, geometry, size, fill);
                }
                // The visual is rendered only after the using block has closed the drawing
                // context, because a DrawingVisual's content is committed when its context is
                // closed.
                bitmap.Render(drawingVisual);
                return new CachedBitmapFrame(bitmap);
            }
            return CachedBitmapFrame.Empty;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Media.Imaging.SymbolIconResource {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
