namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the sizes, in pixels, that tool bar icons can be displayed at.
    /// </summary>
    public enum ToolBarIconSize
    {
        /// <summary>
        /// Small icons, 16 pixels in size.
        /// </summary>
        Small = 16,

        /// <summary>
        /// Medium icons, 24 pixels in size.
        /// </summary>
        Medium = 24,
    } // LORVIVIO.Editor.Controls.ToolBarIconSize {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
