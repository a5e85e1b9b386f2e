using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A <see cref="Button"/> that changes its ContentPresenter into a Path object.
    /// </summary>
    public class RsDocumentWellItemGlyphButton : Button
    {
        #region Fields
        public static readonly DependencyProperty GlyphProperty;

        public static readonly DependencyProperty PathHeightProperty;

        public static readonly DependencyProperty PathWidthProperty;

        public static readonly DependencyProperty StretchProperty;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Registers the properties once per type. None has a change callback, so the control
        /// template must read them through bindings.
        /// </summary>
        static RsDocumentWellItemGlyphButton()
        {
            Type ownerType = typeof(RsDocumentWellItemGlyphButton);

            GlyphProperty = DependencyProperty.Register(
                "Glyph",
                typeof(Geometry),
                ownerType);
            // NaN means unset. A Path given a NaN Height or Width sizes itself automatically.
            PathHeightProperty = DependencyProperty.Register(
                "PathHeight",
                typeof(double),
                ownerType,
                new PropertyMetadata(double.NaN));
            PathWidthProperty = DependencyProperty.Register(
                "PathWidth",
                typeof(double),
                ownerType,
                new PropertyMetadata(double.NaN));

            // Only Stretch is flagged to re-run measure and arrange. Changing PathHeight or
            // PathWidth does not invalidate layout through metadata.
            FrameworkPropertyMetadataOptions flags =
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange;
            // Defaults to Uniform, so the glyph keeps its aspect ratio unless a style overrides
            // it.
            StretchProperty = DependencyProperty.Register(
                "Stretch",
                typeof(Stretch),
                ownerType,
                new FrameworkPropertyMetadata(Stretch.Uniform, flags));

            // Makes the theme look up a style keyed by this type instead of the Button style, so
            // the template that shows the glyph is applied.
            DefaultStyleKeyProperty.OverrideMetadata(
                ownerType,
                new FrameworkPropertyMetadata(ownerType));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentWellItemGlyphButton"/> class.
        /// </summary>
        public RsDocumentWellItemGlyphButton()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the <see cref="Geometry"/> that describes the Path.
        /// </summary>
        public Geometry Glyph
        {
            get { return (Geometry)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height to set on the Path object.
        /// </summary>
        public double PathHeight
        {
            get { return (double)GetValue(PathHeightProperty); }
            set { SetValue(PathHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width to set on the Path object.
        /// </summary>
        public double PathWidth
        {
            get { return (double)GetValue(PathWidthProperty); }
            set { SetValue(PathWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a <see cref="Stretch"/> enumeration value that describes how the <see cref="Path"/>
        /// within the element should be stretched to fill allocated layout space.
        /// The default value is <see cref="Stretch.Uniform"/>.
        /// </summary>
        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }
        #endregion Properties
    }
} // LORVIVIO.Editor.Controls
