namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides the arguments for the <see cref="BitmapFailedRenderer.Render"/> command in this
    /// class.
    /// </summary>
    internal struct BitmapFailedRendererArgs
    {
        /// <summary>
        /// Gets or sets the inverse of the monitor's DPI scaling factor,
        /// </summary>
        public double InverseDpiScale { get; set; }

        /// <summary>
        /// The size the bitmap needs to be rendered at.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the theme background to pass to the color/brush conversion when
        /// rendering the icon.
        /// </summary>
        public IconThemeBackground ThemeBackground { get; set; }
    }
} // LORVIVIO.Editor.UI.Media
