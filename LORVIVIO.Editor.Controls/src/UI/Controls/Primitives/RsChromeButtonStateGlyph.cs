using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a glyph that is placed on the RsChromeButton to set the maximize button
    /// state. It can represent both states - restore and maximize state.
    /// </summary>
    public class RsChromeButtonStateGlyph : RsChromeButtonGlyph
    {
        #region Fields
        /// <summary>
        /// The clip em geometry used to stop the back box for the restore state from being
        /// drawn inside the front box.
        /// </summary>
        private Geometry _clipGeometry;

        /// <summary>
        /// A value indicating whether the glyph is currently drawn in the restore state.
        /// </summary>
        private bool _inRestoreState;

        /// <summary>
        /// The actual bounding box on the rectangle used to draw the maximize glyph.
        /// </summary>
        private Rect _maximizeRect;

        /// <summary>
        /// The bounding box for the rectangle used to draw the back rectangle when the
        /// glyph is drawn in the restore state.
        /// </summary>
        private Rect _restoreBackRect;

        /// <summary>
        /// The bounding box for the rectangle used to draw the front rectangle when the
        /// glyph is drawn in the restore state.
        /// </summary>
        private Rect _restoreFrontRect;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonStateGlyph"/>
        /// class.
        /// </summary>
        static RsChromeButtonStateGlyph()
        {
            // Aliased edges together with guidelines keep the rectangle strokes one pixel sharp.
            RenderOptions.EdgeModeProperty.OverrideMetadata(
                typeof(RsChromeButtonStateGlyph),
                new FrameworkPropertyMetadata(EdgeMode.Aliased));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromeButtonStateGlyph"/> class.
        /// </summary>
        public RsChromeButtonStateGlyph()
        {
            // The glyph starts in the restore drawing until the first window-state refresh sets
            // it.
            this._inRestoreState = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Recalculates any render assets necessary when rendering the state button
        /// glyph.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        protected override void InvalidateRenderAssets(double scale)
        {
            this.InvalidateMaximizeGeometry(scale);
            this.InvalidateRestoreGeometry(scale);
        }

        /// <summary>
        /// Called when the parent window has been maximized or restored - this is normally
        /// called before the <see cref="OnDpiChanged"/> method but when the user resizes
        /// the window is not.
        /// </summary>
        /// <param name="maximized">
        /// A value indicating whether the parent window is maximized.
        /// </param>
        protected override void OnParentWindowStateChangedOverride(bool maximized)
        {
            // The restore drawing is shown while the window is maximized, and the maximize drawing
            // otherwise.
            this._inRestoreState = maximized;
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

            this.Render(dc, background);
        }

        /// <summary>
        /// Creates and returns a guideline set for the specified rectangle bounds. This
        /// ensures that the stroked lines are as sharp as they can be.
        /// </summary>
        /// <param name="rect">The rectangle bounds to create a guideline set for.</param>
        /// <param name="halfPenSize">Half the size of the pen used to stroke lines.</param>
        /// <returns>A guideline set for the specified rectangle bounds.</returns>
        private static GuidelineSet CreateGuideLines(Rect rect, double halfPenSize)
        {
            // Guidelines placed half a pen inside each edge snap the stroke centres so that every
            // edge covers whole pixels.
            return new GuidelineSet()
            {
                GuidelinesX =
                {
                    rect.Left + halfPenSize,
                    rect.Right - halfPenSize,
                },
                GuidelinesY =
                {
                    rect.Top + halfPenSize,
                    rect.Bottom - halfPenSize,
                },
            };
        }

        /// <summary>
        /// Draws a rectangle with the specified stroke and thickness.
        /// </summary>
        /// <param name="dc">
        /// The drawing instructions for a specific element. This context is provided to
        /// the layout system.
        /// </param>
        /// <param name="stroke">The brush to stroke the lines with.</param>
        /// <param name="rect">The bounding rectangle to draw a rectangle within.</param>
        /// <param name="thickness">The thickness of the pen to draw the line with.</param>
        private static void DrawRectangle(
            DrawingContext dc,
            Brush stroke,
            Rect rect,
            double thickness)
        {
            Pen pen = new Pen(stroke, thickness);
            dc.PushGuidelineSet(CreateGuideLines(rect, thickness * 0.5));
            dc.DrawRectangle(null, pen, rect);
            dc.Pop();
        }

        /// <summary>
        /// Recalculates the item bounds of anything that is to be drawn when the glyph is
        /// in the maximize state.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        private void InvalidateMaximizeGeometry(double scale)
        {
            double dipsToBitmap = 1.0 / scale;

            // A half pen inset keeps the whole stroke inside the glyph box, so the stroked
            // rectangle covers exactly the glyph size.
            double adjustment = this.ScaledThickness * 0.5;
            double left = ((this.ScaledWidth - this.ScaledGlyphSize) * 0.5) + adjustment;
            double right = left + this.ScaledGlyphSize - this.ScaledThickness;

            double vertEdgePos = (this.ScaledHeight - this.ScaledGlyphSize) * 0.5;
            double top = Math.Round(vertEdgePos) + adjustment;
            double bottom = top + this.ScaledGlyphSize - this.ScaledThickness;

            Point topLeft = new Point(left * dipsToBitmap, top * dipsToBitmap);
            Point topRight = new Point(right * dipsToBitmap, bottom * dipsToBitmap);
            this._maximizeRect = new Rect(topLeft, topRight);
        }

        /// <summary>
        /// Recalculates the item bounds of anything that is to be drawn when the glyph is
        /// in the restore state.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        private void InvalidateRestoreGeometry(double scale)
        {
            double dipsToBitmap = 1.0 / scale;

            double adjustment = this.ScaledThickness * 0.5;

            // Round the spacer assuming its 1.25x as we need to place the edges at full
            // corners otherwise the stroking thickness will be affected and offset up to
            // 1px.
            double shiftPx = Math.Round(scale, 0, MidpointRounding.AwayFromZero) + this.ScaledThickness;
            double glyphSize = this.ScaledGlyphSize - shiftPx;
            double left = ((this.ScaledWidth - this.ScaledGlyphSize) * 0.5) + adjustment;
            double right = left + glyphSize - this.ScaledThickness;

            double vertEdgePos = (this.ScaledHeight - this.ScaledGlyphSize) * 0.5;
            double top = Math.Round(vertEdgePos) + adjustment;
            double bottom = top + glyphSize - this.ScaledThickness;

            // The front box is shifted down by the offset and the back box is shifted right, so
            // together they form the overlapping restore shape.
            Point frontTopLeft = new Point(left * dipsToBitmap, (top + shiftPx) * dipsToBitmap);
            Point frontBottomRight = new Point(right * dipsToBitmap, (bottom + shiftPx) * dipsToBitmap);
            this._restoreFrontRect = new Rect(frontTopLeft, frontBottomRight);

            // The clip strips along the top band and the right band are the only parts of the back
            // box drawn, so it never shows inside the front box.
            RectangleGeometry topClip = new RectangleGeometry(
                new Rect(
                    left * dipsToBitmap,
                    (top - adjustment) * dipsToBitmap,
                    this.ScaledGlyphSize * dipsToBitmap,
                    shiftPx * dipsToBitmap));

            RectangleGeometry rightClip = new RectangleGeometry(
                new Rect(
                    ((left + glyphSize) - adjustment) * dipsToBitmap,
                    top * dipsToBitmap,
                    this.ScaledGlyphSize * dipsToBitmap,
                    this.ScaledGlyphSize * dipsToBitmap));

            // The CombinedGeometry is created with its default combine mode.
            this._clipGeometry = new CombinedGeometry(topClip, rightClip);

            Point backTopLeft = new Point((left + shiftPx) * dipsToBitmap, top * dipsToBitmap);
            Point backBottomRight = new Point((right + shiftPx) * dipsToBitmap, bottom * dipsToBitmap);
            this._restoreBackRect = new Rect(backTopLeft, backBottomRight);
        }

        /// <summary>
        /// Draws the icon using the specified drawing context.
        /// </summary>
        /// <param name="dc">
        /// The drawing instructions for a specific element. This context is provided to
        /// the layout system.
        /// </param>
        /// <param name="stroke">The brush to stroke the lines with.</param>
        private void Render(DrawingContext dc, Brush stroke)
        {
            if (this._inRestoreState)
            {
                this.RenderRestoreGlyph(dc, stroke);
            }
            else
            {
                this.RenderMaximizeGlyph(dc, stroke);
            }
        }

        /// <summary>
        /// Draws the glyph in the maximize state using the specified drawing context.
        /// </summary>
        /// <param name="dc">
        /// The drawing instructions for a specific element. This context is provided to
        /// the layout system.
        /// </param>
        /// <param name="stroke">The brush to stroke the lines with.</param>
        private void RenderMaximizeGlyph(DrawingContext dc, Brush stroke)
        {
            DrawRectangle(dc, stroke, this._maximizeRect, this.Thickness);
        }

        /// <summary>
        /// Draws the glyph in the restore state using the specified drawing context.
        /// </summary>
        /// <param name="dc">
        /// The drawing instructions for a specific element. This context is provided to
        /// the layout system.
        /// </param>
        /// <param name="stroke">The brush to stroke the lines with.</param>
        private void RenderRestoreGlyph(DrawingContext dc, Brush stroke)
        {
            // The front box is drawn without clipping, before the clip is pushed for the back box.
            DrawRectangle(dc, stroke, this._restoreFrontRect, this.Thickness);

            dc.PushClip(this._clipGeometry);
            DrawRectangle(dc, stroke, this._restoreBackRect, this.Thickness);
            dc.Pop();
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
