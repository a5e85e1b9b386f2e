namespace LORVIVIO.Editor
{
    /// <summary>
    /// Unpinned is the default value (0) of an unassigned field.
    /// </summary>
    public enum TrackViewPinType
    {
        /// <summary>
        /// Not pinned.
        /// </summary>
        Unpinned,

        /// <summary>
        /// Pinned to the top.
        /// </summary>
        Top,

        /// <summary>
        /// Pinned to the bottom.
        /// </summary>
        Bottom
    }
}
