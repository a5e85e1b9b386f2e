using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides the arguments for the <see cref="PathRenderer.Render"/> command in this class.
    /// </summary>
    internal struct PathRendererArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this icon state should be disabled or not.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the brush for the fill of the icon.
        /// </summary>
        public Brush Fill { get; set; }

        /// <summary>
        /// Gets the size of the icon to be rendered.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the stretch value for the rendered path.
        /// </summary>
        public Stretch Stretch { get; set; }

        /// <summary>
        /// Gets or sets the brush for the stroke of the icon.
        /// </summary>
        public Brush Stroke { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the icon stroke.
        /// </summary>
        public double StrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the theme background to pass to the color/brush conversion when
        /// rendering the icon.
        /// </summary>
        public IconThemeBackground ThemeBackground { get; set; }
    }
} // LORVIVIO.Editor.UI.Media
