using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a glyph that is placed on the RsChromeButton to set the minimize button
    /// state.
    /// </summary>
    public class RsChromeButtonMinimizeGlyph : RsChromeButtonGlyph
    {
        #region Fields
        /// <summary>
        /// The right hand side of the minimize line inside the glyph.
        /// </summary>
        private Point _end;

        /// <summary>
        /// The left hand side of the minimize line inside the glyph.
        /// </summary>
        private Point _start;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonMinimizeGlyph"/>
        /// class.
        /// </summary>
        static RsChromeButtonMinimizeGlyph()
        {
            // Aliased edges keep the one-line glyph on exact pixel rows.
            RenderOptions.EdgeModeProperty.OverrideMetadata(
                typeof(RsChromeButtonMinimizeGlyph),
                new FrameworkPropertyMetadata(EdgeMode.Aliased));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromeButtonMinimizeGlyph"/>
        /// class.
        /// </summary>
        public RsChromeButtonMinimizeGlyph()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Recalculates any render assets necessary when rendering the minimize button
        /// glyph.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        protected override void InvalidateRenderAssets(double scale)
        {
            double dipsToBitmap = 1.0 / scale;

            // The line is set half a glyph plus half a pen below the glyph top, so its stroke
            // falls on a whole pixel row.
            double adjustment = (this.ScaledGlyphSize + this.ScaledThickness) * 0.5;
            double left = (this.ScaledWidth - this.ScaledGlyphSize) * 0.5;

            double vpos = (this.ScaledHeight - this.ScaledGlyphSize) * 0.5;
            // Rounding before the conversion puts the line centre on a pixel boundary plus half
            // the thickness.
            double top = Math.Round(vpos + adjustment) * dipsToBitmap;

            this._start = new Point(
                left * dipsToBitmap,
                top);
            this._end = new Point(
                (left + this.ScaledGlyphSize) * dipsToBitmap,
                top);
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
            dc.DrawLine(pen, this._start, this._end);
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
