namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the different ways events in the track view can choose to render themselves.
    /// </summary>
    public enum TrackViewEventStaggerType
    {
        /// <summary>
        /// Events in this mode are rendered with only one row in the lane, either overriding
        /// the top row or being put in at the bottom if there is no top row.
        /// </summary>
        Inline,

        /// <summary>
        /// Events in this mode are rendered with two visible rows, the top and bottom. The
        /// top row being the same as staggered and the bottom row is the highest row in the
        /// lane.
        /// </summary>
        Overlap,

        /// <summary>
        /// Events in this mode are rendered with two non-visible rows, the top and bottom.
        /// The bottom row is the lowest row within the lane and the top row is the top row.
        /// </summary>
        Staggered
    }
}
