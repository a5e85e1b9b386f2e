namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the ways a filter text can be matched.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>
        /// The filter text can appear anywhere.
        /// </summary>
        Contains = 0,

        /// <summary>
        /// The filter text must appear at the start.
        /// </summary>
        StartsWith = 1,
    } // LORVIVIO.Editor.Controls.FilterMode {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
