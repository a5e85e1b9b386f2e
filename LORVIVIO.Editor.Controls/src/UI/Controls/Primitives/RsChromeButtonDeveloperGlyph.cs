using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a glyph that is placed on the RsChromeButton to open the
    /// development page for the specific user.
    /// </summary>
    public class RsChromeButtonDeveloperGlyph : RsChromeButtonGlyph
    {
        #region Fields
        /// <summary>
        /// The actual bounding box in bitmap coordinates used to draw the glyph.
        /// </summary>
        private Rect _bounds;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonDeveloperGlyph"/>
        /// class.
        /// </summary>
        static RsChromeButtonDeveloperGlyph()
        {
            // The default edge mode is overridden here to Unspecified, so the curved geometry is
            // anti-aliased.
            RenderOptions.EdgeModeProperty.OverrideMetadata(
                typeof(RsChromeButtonDeveloperGlyph),
                new FrameworkPropertyMetadata(EdgeMode.Unspecified));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromeButtonDeveloperGlyph"/>
        /// class.
        /// </summary>
        public RsChromeButtonDeveloperGlyph()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the geometry that defines the drawing of the stroke of the glyph,
        /// the fill of the glyph, or the clipping area for the glyph.
        /// </summary>
        public Geometry Data
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Recalculates any render assets necessary when rendering the developer button
        /// glyph.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        protected override void InvalidateRenderAssets(double scale)
        {
            double dipsToBitmap = 1.0 / scale;

            double left = (this.ScaledWidth - this.ScaledGlyphSize) * 0.5;
            double right = left + this.ScaledGlyphSize;

            // The rounded top keeps the glyph box on whole device pixels; for example, a height of
            // 36 and a glyph of 12 give top 12.
            double top = Math.Round((this.ScaledHeight - this.ScaledGlyphSize) * 0.5);
            double bottom = top + this.ScaledGlyphSize;

            Point topLeft = new Point(left * dipsToBitmap, top * dipsToBitmap);
            Point topRight = new Point(right * dipsToBitmap, bottom * dipsToBitmap);
            this._bounds = new Rect(topLeft, topRight);
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that
        /// are directed by the layout system. The rendering instructions for this
        /// element are not used directly when this method is invoked, and are instead
        /// preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="dc">
        /// The drawing instructions for a specific element. This context is provided to
        /// the layout system.
        /// </param>
        protected override void OnRender(DrawingContext dc)
        {
            Brush background = TextElement.GetForeground(this);
            if (background == null)
            {
                return;
            }

            // The Path is used only to stretch Data uniformly into the glyph bounds; it is never
            // added to the visual tree, and its Stroke is never drawn.
            Path path = new Path()
            {
                Width = this._bounds.Width,
                Height = this._bounds.Height,
                Data = this.Data ?? Geometry.Empty,
                StrokeThickness = this.Thickness * 0.5,
                Stroke = Brushes.Black,
                Stretch = Stretch.Uniform,
            };

            // Arrange produces RenderedGeometry with the stretch applied, at the element's local
            // origin.
            path.Arrange(this._bounds);
            Pen pen = new Pen(background, this.Thickness * 0.5);

            // The translation moves the arranged geometry, which sits at the local origin, to the
            // position of the glyph bounds.
            dc.PushTransform(new TranslateTransform(this._bounds.Left, this._bounds.Top));
            dc.DrawGeometry(null, pen, path.RenderedGeometry);
            dc.Pop();
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
