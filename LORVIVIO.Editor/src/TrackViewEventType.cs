namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the possible shape of events on the track view.
    /// </summary>
    public enum TrackViewEventType
    {
        /// <summary>
        /// A rendered rectangle which is flat on its top and bottom.
        /// </summary>
        Rectangle,

        /// <summary>
        /// A rendered rectangle which is flat on its top and bottom whose left slop is tilted
        /// either left or right relative to the corresponding height.
        /// </summary>
        Parallelogram,
    }
}
