/*
 * Declares the two streamable stats specific to fragment archetypes, each with its const
 * identifier and a StreamableStat passing true as its single flag. The class-level DependentStat
 * attribute links them to the map section's Archetypes stat, the same parent used by the interior,
 * simple, stated-animation and general map-archetype stat classes.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableFragmentArchetypeStat
    /// <summary>
    /// Streamable stats for fragment archetypes.
    /// </summary>
    [DependentStat(StreamableMapSectionStat.ArchetypesString)]
    public static class StreamableFragmentArchetypeStat
    {
        #region Constants
        public const string FragmentCountString = "2AD10412-AA32-49F2-AB60-7E6DC8E6475B";
        public const string IsClothString = "4B009D42-BDD3-49B7-8C46-4A766162FFE9";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat FragmentCount = new StreamableStat(FragmentCountString, true);
        public static readonly StreamableStat IsCloth = new StreamableStat(IsClothString, true);
        #endregion // Stats
    } // StreamableFragmentArchetypeStat
    #endregion // StreamableFragmentArchetypeStat
 
} // LORVIVIO.Model.Common.Map namespace
