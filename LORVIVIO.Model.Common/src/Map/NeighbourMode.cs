namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// The kinds of neighbours of a map section; each indexes one list of IMapSection.Neighbours.
    /// </summary>
    public enum NeighbourMode
    {
        /// <summary>Sections whose bounds overlap the section's bounds.</summary>
        BoundingBox,

        /// <summary>Sections that overlap the section's bounds once widened.</summary>
        ExpandedBoundingBox,

        /// <summary>Sections whose edges come close to the section's edges.</summary>
        Actual,
    } // NeighbourMode
} // LORVIVIO.Model.Common.Map namespace
