using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a toggle button used inside the document well that displays a glyph.
    /// </summary>
    public class RsDocumentWellGlyphToggleButton : ToggleButton
    {
        #region Depedency Property Definitions
        /// <summary>
        /// Defines the dependency property for the <see cref="Glyph"/> property.
        /// </summary>
        public static readonly DependencyProperty GlyphProperty;

        /// <summary>
        /// The dependency property that controls the height of the glyph path of the
        /// <see cref="RsDocumentWellGlyphToggleButton"/>.
        /// </summary>
        public static readonly DependencyProperty PathHeightProperty;

        /// <summary>
        /// The dependency property that controls the width of the glyph path of the
        /// <see cref="RsDocumentWellGlyphToggleButton"/>.
        /// </summary>
        public static readonly DependencyProperty PathWidthProperty;

        /// <summary>
        /// Defines the dependency property that indicates how the glyph fills the
        /// available space.
        /// </summary>
        public static readonly DependencyProperty StretchProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static memebers of the <see cref="RsDocumentWellGlyphToggleButton"/> class.
        /// </summary>
        static RsDocumentWellGlyphToggleButton()
        {
            var type = typeof(RsDocumentWellGlyphToggleButton);
            GlyphProperty =
                DependencyProperty.Register(
                    "Glyph",
                    typeof(Geometry),
                    type);
            // NaN is the default for the path size, so a template can tell an unset size apart
            // from an explicit zero.
            PathHeightProperty =
                DependencyProperty.Register(
                    "PathHeight",
                    typeof(double),
                    type,
                    new PropertyMetadata(double.NaN));
            PathWidthProperty =
                DependencyProperty.Register(
                    "PathWidth",
                    typeof(double),
                    type,
                    new PropertyMetadata(double.NaN));

            // Stretch changes the glyph's desired size and placement, so both measure and arrange
            // must run again when it changes.
            FrameworkPropertyMetadataOptions flags =
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange;
            StretchProperty =
                DependencyProperty.Register(
                    "Stretch",
                    typeof(Stretch),
                    type,
                    new FrameworkPropertyMetadata(Stretch.Uniform, flags));

            // Overriding the default style key makes the toggle button use its own theme template
            // instead of the plain ToggleButton look.
            DefaultStyleKeyProperty.OverrideMetadata(
                type,
                new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentWellGlyphToggleButton"/> class.
        /// </summary>
        public RsDocumentWellGlyphToggleButton()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the geometric description associated with this glyph button.
        /// </summary>
        public Geometry Glyph
        {
            get { return (Geometry)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the glyph path.
        /// </summary>
        public double PathHeight
        {
            get { return (double)GetValue(PathHeightProperty); }
            set { SetValue(PathHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the glyph path.
        /// </summary>
        public double PathWidth
        {
            get { return (double)GetValue(PathWidthProperty); }
            set { SetValue(PathWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a Stretch enum that represents how the glyph will stretch to fill
        /// the available space.
        /// </summary>
        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.RsDocumentWellGlyphToggleButton {Class}
} // LORVIVIO.Editor.Controls {Namespace}
