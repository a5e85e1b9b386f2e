/*
 * Declares the top-level streamable stats for a map section, and its constants serve as the
 * parents that the other map stat classes name: ArchetypesString for the archetype classes and
 * EntitiesString for the entity class. The section class itself carries a DependentStat attribute
 * with a literal identifier rather than a named constant. Most stats pass one true flag.
 * Archetypes, Entities, CarGens, CollisionPolygonCountBreakdown, ContainerAttributes,
 * PlatformStats and AggregatedStats pass three.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableMapSectionStat
    /// <summary>
    /// Streamable stats for map sections.
    /// </summary>
    [DependentStat("0F54C347-7A82-4D58-BC68-527B293724B8")]
    public static class StreamableMapSectionStat
    {
        #region Constants
        /// <summary>
        /// These constants must stay public consts. Other stat classes pass ArchetypesString and
        /// EntitiesString into their DependentStat attributes, and AggregatedStats uses three of
        /// them in its own attributes.
        /// </summary>
        public const string ExportArchetypesString = "60F833CB-08CB-4D46-BBA7-F9F3565241A1";
        public const string ExportEntitiesString = "63597796-C27F-4C06-B207-C24EA0C21314";
        public const string ArchetypesString = "2DE21FD7-58AE-4BD9-A433-69EFD66AB258";
        public const string EntitiesString = "C827401F-DC24-4608-842A-831A264EB35F";
        public const string CarGensString = "BBB7C480-7982-48AB-BB3B-6AFC41256CDA";
        public const string CollisionPolygonCountString = "DABA5F41-06D6-4A43-986A-ED67A204AEBE";
        public const string CollisionPolygonCountBreakdownString = "E349D3AD-FDAE-45FA-B6EE-7AEA5F2954F8";
        public const string LastExportUserString = "892904FA-943A-4D04-A492-E791D34C4C50";
        public const string LastExportTimeString = "350E385B-C990-4C5F-B209-211878F38A96";
        public const string ContainerAttributesString = "7BECF606-D992-4A87-9A6C-DA98C243246B";
        public const string DCCSourceFilenameString = "55F506C2-6482-4641-B096-C1635F49DC65";
        public const string ExportZipFilepathString = "4D33D6B2-63A7-44A9-BCA4-89EA564F2D88";
        public const string PlatformStatsString = "C5B276CC-9FB0-4E1B-9372-9F598B8D3086";
        public const string AggregatedStatsString = "7B03D6E6-FBB4-4A02-B5B7-FE25004B3540";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat ExportArchetypes = new StreamableStat(ExportArchetypesString, true);
        public static readonly StreamableStat ExportEntities = new StreamableStat(ExportEntitiesString, true);
        /// <summary>
        /// Archetypes and Entities pass three true flags, unlike any stat in the archetype and
        /// entity classes, whose entries go no further than true, true, false.
        /// </summary>
        public static readonly StreamableStat Archetypes = new StreamableStat(ArchetypesString, true, true, true);
        public static readonly StreamableStat Entities = new StreamableStat(EntitiesString, true, true, true);
        public static readonly StreamableStat CarGens = new StreamableStat(CarGensString, true, true, true);
        /// <summary>
        /// CollisionPolygonCount is a single-flag stat, while its breakdown below takes three
        /// flags.
        /// </summary>
        public static readonly StreamableStat CollisionPolygonCount = new StreamableStat(CollisionPolygonCountString, true);
        public static readonly StreamableStat CollisionPolygonCountBreakdown = new StreamableStat(CollisionPolygonCountBreakdownString, true, true, true);
        public static readonly StreamableStat LastExportUser = new StreamableStat(LastExportUserString, true);
        public static readonly StreamableStat LastExportTime = new StreamableStat(LastExportTimeString, true);
        public static readonly StreamableStat ContainerAttributes = new StreamableStat(ContainerAttributesString, true, true, true);
        public static readonly StreamableStat DCCSourceFilename = new StreamableStat(DCCSourceFilenameString, true);
        public static readonly StreamableStat ExportZipFilepath = new StreamableStat(ExportZipFilepathString, true);
        public static readonly StreamableStat PlatformStats = new StreamableStat(PlatformStatsString, true, true, true);

        /// <summary>
        /// AggregatedStats carries three DependentStat attributes, each naming one section stat
        /// (Entities, Archetypes, CollisionPolygonCount) with DataSource.SceneXml as the source.
        /// Stacking the same attribute on one field compiles only because DependentStat allows
        /// multiple uses.
        /// </summary>
        [DependentStat(EntitiesString, DataSource.SceneXml)]
        [DependentStat(ArchetypesString, DataSource.SceneXml)]
        [DependentStat(CollisionPolygonCountString, DataSource.SceneXml)]
        public static readonly StreamableStat AggregatedStats = new StreamableStat(AggregatedStatsString, true, true, true);
        #endregion // Stats
    } // StreamableMapSectionStat
    #endregion // StreamableMapSectionStat
    
} // LORVIVIO.Model.Common.Map namespace
