/*
 * Declares the single streamable stat for stated animation archetypes, ComponentArchetypes, built
 * with two true flags. The class-level DependentStat attribute ties it to the map section's
 * Archetypes stat through that class's public constant.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableStatedAnimArchetypeStat
    /// <summary>
    /// Streamable stats for stated animation archetypes.
    /// </summary>
    [DependentStat(StreamableMapSectionStat.ArchetypesString)]
    public static class StreamableStatedAnimArchetypeStat
    {
        #region Constants
        public const string ComponentArchetypesString = "046678CD-18C0-4715-AEC8-A6E36180E517";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat ComponentArchetypes = new StreamableStat(ComponentArchetypesString, true, true);
        #endregion // Stats
    } // StreamableStatedAnimArchetypeStat
    #endregion // StreamableStatedAnimArchetypeStat

} // LORVIVIO.Model.Common.Map namespace
