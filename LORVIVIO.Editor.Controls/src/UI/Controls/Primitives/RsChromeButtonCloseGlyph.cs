using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a glyph that is placed on the RsChromeButton to set the close button
    /// state.
    /// </summary>
    public class RsChromeButtonCloseGlyph : RsChromeButtonGlyph
    {
        #region Fields
        /// <summary>
        /// The actual bounding box in bitmap coordinates used to draw the glyph.
        /// </summary>
        private Rect _bounds;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonCloseGlyph"/> class.
        /// </summary>
        static RsChromeButtonCloseGlyph()
        {
            // The default edge mode is overridden here to Unspecified, so the diagonal close
            // strokes are anti-aliased.
            RenderOptions.EdgeModeProperty.OverrideMetadata(
                typeof(RsChromeButtonCloseGlyph),
                new FrameworkPropertyMetadata(EdgeMode.Unspecified));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromeButtonCloseGlyph"/> class.
        /// </summary>
        public RsChromeButtonCloseGlyph()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Recalculates any render assets necessary when rendering the close button
        /// glyph.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        protected override void InvalidateRenderAssets(double scale)
        {
            // The layout values are in device pixels, and multiplying by 1/scale brings them back
            // to device independent units.
            double dipsToBitmap = 1.0 / scale;

            // Only the vertical offset is rounded; the base class keeps the width minus glyph size
            // even, so the horizontal half is already whole.
            double left = (this.ScaledWidth - this.ScaledGlyphSize) * 0.5;
            double right = left + this.ScaledGlyphSize;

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

            Pen pen = new Pen(background, this.Thickness);
            // The clip trims the square pen caps that would otherwise stick out past the glyph box
            // at the cross ends.
            dc.PushClip(new RectangleGeometry(this._bounds));
            dc.DrawLine(pen, this._bounds.TopLeft, this._bounds.BottomRight);
            dc.DrawLine(pen, this._bounds.BottomLeft, this._bounds.TopRight);
            dc.Pop();
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
