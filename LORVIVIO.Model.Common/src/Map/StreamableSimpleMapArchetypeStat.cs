/*
 * Declares the streamable stats for simple map archetypes, covering dynamic and fixed state,
 * collision grouping and baking, spawn points and drawable LODs. The DependentStat attribute ties
 * them to the map section's Archetypes stat, alongside the fragment, interior, stated-animation
 * and general map-archetype stat classes.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableSimpleMapArchetypeStat
    /// <summary>
    /// Streamable stats for simple map archetypes.
    /// </summary>
    [DependentStat(StreamableMapSectionStat.ArchetypesString)]
    public static class StreamableSimpleMapArchetypeStat
    {
        #region Constants
        public const string IsDynamicString = "48871690-903A-499C-BFE4-7C022864D141";
        public const string IsFixedString = "63EEE483-B521-41C8-8D92-606D67C02ED0";
        public const string CollisionGroupString = "C625FB20-E5B9-4BF2-A478-141DBBD29DA4";
        /// <summary>
        /// ForceBakeCollisionString and SpawnPointsString differ from the entity class's constants
        /// of the same name, so archetype and entity values are tracked as separate stats.
        /// </summary>
        public const string ForceBakeCollisionString = "4C234941-1217-4850-B7A7-87FFEB4BF123";
        public const string NeverBakeCollisionString = "B80EE81E-F3A6-494C-BF72-5BD4674B6936";
        public const string SpawnPointsString = "905F9328-03B0-48A3-918B-D88A1C3E7DF4";
        public const string DrawableLODsString = "2E96EB8B-18A4-4322-B4E1-4C432BF27357";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat IsDynamic = new StreamableStat(IsDynamicString, true);
        /// <summary>
        /// IsFixed is the one stat here passing false. The others pass true, with SpawnPoints and
        /// DrawableLODs adding a second true flag.
        /// </summary>
        public static readonly StreamableStat IsFixed = new StreamableStat(IsFixedString, false);
        public static readonly StreamableStat CollisionGroup = new StreamableStat(CollisionGroupString, true);
        public static readonly StreamableStat ForceBakeCollision = new StreamableStat(ForceBakeCollisionString, true);
        public static readonly StreamableStat NeverBakeCollision = new StreamableStat(NeverBakeCollisionString, true);
        public static readonly StreamableStat SpawnPoints = new StreamableStat(SpawnPointsString, true, true);
        public static readonly StreamableStat DrawableLODs = new StreamableStat(DrawableLODsString, true, true);
        #endregion // Stats
    } // StreamableSimpleMapArchetypeStat
    #endregion // StreamableSimpleMapArchetypeStat

} // LORVIVIO.Model.Common.Map namespace
