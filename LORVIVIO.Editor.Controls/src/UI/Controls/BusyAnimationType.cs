namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines a value indicating the type of animation to use for a
    /// <see cref="BusyAnimation"/> control.
    /// </summary>
    public enum BusyAnimationType
    {
        /// <summary>
        /// Single dot that rotates in a circle around the center.
        /// This is the default value.
        /// </summary>
        DotCircle,

        /// <summary>
        /// A single sliced circle that rotates around the center.
        /// </summary>
        SlicedCircle,

        /// <summary>
        /// A sliced ring that rotates around the center.
        /// </summary>
        SlicedRing,
    } // LORVIVIO.Editor.UI.Controls.BusyAnimationType {Enum}
} // LORVIVIO.Editor.UI.Controls
