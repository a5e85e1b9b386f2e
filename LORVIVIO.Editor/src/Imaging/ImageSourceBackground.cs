namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Defines the backgrounds an image source is drawn for.
    /// </summary>
    public enum ImageSourceBackground
    {
        /// <summary>
        /// Any background.
        /// </summary>
        Any,

        /// <summary>
        /// Light backgrounds.
        /// </summary>
        Light,

        /// <summary>
        /// Dark backgrounds.
        /// </summary>
        Dark,
    } // LORVIVIO.Editor.Imaging.ImageSourceBackground {Enum}
} // LORVIVIO.Editor.Imaging {Namespace}
