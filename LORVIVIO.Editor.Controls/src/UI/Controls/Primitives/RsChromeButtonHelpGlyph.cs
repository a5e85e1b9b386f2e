using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a glyph that is placed on the RsChromeButton to open the development /
    /// help page for the application and the user.
    /// </summary>
    public class RsChromeButtonHelpGlyph : RsChromeButtonGlyph
    {
        #region Fields
        /// <summary>
        /// The actual Point in bitmap coordinates where the font should be drawn.
        /// </summary>
        private Point _origin;

        /// <summary>
        /// The current scale this glyph should be drawn at.
        /// </summary>
        private double _scale;

        /// <summary>
        /// The actual font size to draw the text at.
        /// </summary>
        private double _size;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonHelpGlyph"/>
        /// class.
        /// </summary>
        static RsChromeButtonHelpGlyph()
        {
            // Aliased edges keep the icon-font glyph crisp at its pixel-snapped origin.
            RenderOptions.EdgeModeProperty.OverrideMetadata(
                typeof(RsChromeButtonHelpGlyph),
                new FrameworkPropertyMetadata(EdgeMode.Aliased));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsChromeButtonHelpGlyph"/>
        /// class.
        /// </summary>
        public RsChromeButtonHelpGlyph()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Recalculates any render assets necessary when rendering the help button
        /// glyph.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        protected override void InvalidateRenderAssets(double scale)
        {
            this._scale = scale;
            double dipsToBitmap = 1.0 / this._scale;
            // The font size equals the glyph size in device independent units, so the icon covers
            // the same box as the drawn glyphs.
            this._size = this.ScaledGlyphSize * dipsToBitmap;

            // Text measured with the current foreground gives the glyph width used to centre it.
            FormattedText txt = this.CreateFormattedText(TextElement.GetForeground(this));
            double left = Math.Floor((this.ScaledWidth - txt.Width) * 0.5);
            // The two pixel shift left is a fixed horizontal offset applied after centring.
            left -= 2;
            double top = Math.Round((this.ScaledHeight - this.ScaledGlyphSize) * 0.5);

            this._origin = new Point(left * dipsToBitmap, top * dipsToBitmap);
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
            Brush brush = TextElement.GetForeground(this);
            if (brush == null)
            {
                return;
            }

            dc.DrawText(this.CreateFormattedText(brush), this._origin);
        }

        /// <summary>
        /// Creates and returns the formatted text for this glyph.
        /// </summary>
        /// <param name="stroke">The glyph stroke brush.</param>
        /// <returns>The formatted text for this glyph.</returns>
        private FormattedText CreateFormattedText(Brush stroke)
        {
            FontFamily iconFont = new FontFamily("Segoe MDL2 Assets");
            FontWeight iconFontWeight = FontWeights.Normal;
            // A bolder weight is used from 2x scale upward.
            if (this._scale >= 2)
            {
                iconFontWeight = FontWeights.ExtraBold;
            }

            // The pixelsPerDip argument lets text be laid out for the current DPI scale.
            return new FormattedText(
                new string('\xE897', 1),
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(iconFont, FontStyles.Normal, iconFontWeight, FontStretches.Normal),
                this._size,
                stroke,
                new NumberSubstitution(),
                TextFormattingMode.Ideal,
                this._scale);
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
