namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Defines a value indicating the size of the font to use on a
    /// <see cref="PackIconBase"/>.
    /// </summary>
    public enum SizeMode
    {
        /// <summary>
        /// Small sized font.
        /// </summary>
        Small,

        /// <summary>
        /// Normal sized font.
        /// </summary>
        Normal,

        /// <summary>
        /// Large sized font.
        /// </summary>
        Large,
    } // LORVIVIO.Editor.UI.Controls.Primitives.SizeMode {Enum}
} // LORVIVIO.Editor.UI.Controls.Primitives
