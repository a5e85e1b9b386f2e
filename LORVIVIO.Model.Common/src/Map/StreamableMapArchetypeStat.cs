/*
 * Declares the general map-archetype streamable stats, from bounding box and shader data through
 * export sizes and polygon counts to a few boolean markers. Like the other archetype stat classes,
 * it is tied by its DependentStat attribute to the map section's Archetypes stat. Each stat pairs
 * a const GUID-format identifier, usable in attribute arguments, with a StreamableStat instance
 * built from it.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableMapArchetypeStat
    /// <summary>
    /// Streamable stats shared by all map archetypes.
    /// </summary>
    [DependentStat(StreamableMapSectionStat.ArchetypesString)]
    public static class StreamableMapArchetypeStat
    {
        #region Constants
        /// <summary>
        /// These identifiers are separate from same-named ones elsewhere. For example,
        /// BoundingBoxString differs from the entity and room versions, and ShadersString differs
        /// from the room one.
        /// </summary>
        public const string BoundingBoxString = "EBF51B22-A695-481D-AE09-8E2503687EE7";
        public const string ShadersString = "BC6DC93F-501A-4EE6-A9A7-060C97D63CBC";
        public const string ExportGeometrySizeString = "04E3DE0E-ADE0-409F-B494-286CBB62DDF3";
        public const string TxdExportSizesString = "A8394DA8-276E-4257-A78A-B04E02AD4F93";
        public const string PolygonCountString = "B65E4E64-3C09-433E-9C87-BC5B5579524D";
        public const string CollisionPolygonCountString = "A391A1D6-C1F4-4671-8104-AFDAD877A8A7";
        public const string CollisionTypePolygonCountsString = "AE9A9646-827C-457A-AA79-E3D27DCE5E2D";
        public const string HasAttachedLightString = "52E6C7A7-4FE6-4245-B3F9-5BAE4FFA10A0";
        public const string HasExplosiveEffectString = "7261A853-3FC9-488D-B7C9-CE49733E3ACC";
        public const string DontAddToIplString = "DE7E7F0E-D051-4AB7-BDAD-6D69C3DE3C6F";
        public const string IsPermanentArchetypeString = "E94201A1-BCB0-4A60-A84E-EC5FC6591D00";
        #endregion // Constants

        #region Stats
        /// <summary>
        /// BoundingBox is the only stat here given three flags (true, true, false). Shaders,
        /// TxdExportSizes and CollisionTypePolygonCounts take two true flags, and the rest take
        /// one.
        /// </summary>
        public static readonly StreamableStat BoundingBox = new StreamableStat(BoundingBoxString, true, true, false);
        public static readonly StreamableStat Shaders = new StreamableStat(ShadersString, true, true);
        public static readonly StreamableStat ExportGeometrySize = new StreamableStat(ExportGeometrySizeString, true);
        public static readonly StreamableStat TxdExportSizes = new StreamableStat(TxdExportSizesString, true, true);
        public static readonly StreamableStat PolygonCount = new StreamableStat(PolygonCountString, true);
        public static readonly StreamableStat CollisionPolygonCount = new StreamableStat(CollisionPolygonCountString, true);
        public static readonly StreamableStat CollisionTypePolygonCounts = new StreamableStat(CollisionTypePolygonCountsString, true, true);
        public static readonly StreamableStat HasAttachedLight = new StreamableStat(HasAttachedLightString, true);
        public static readonly StreamableStat HasExplosiveEffect = new StreamableStat(HasExplosiveEffectString, true);
        /// <summary>
        /// DontAddToIpl and IsPermanentArchetype are the two stats in this class whose single flag
        /// is false.
        /// </summary>
        public static readonly StreamableStat DontAddToIpl = new StreamableStat(DontAddToIplString, false);
        public static readonly StreamableStat IsPermanentArchetype = new StreamableStat(IsPermanentArchetypeString, false);
        #endregion // Stats
    } // StreamableMapArchetypeStat
    #endregion // StreamableMapArchetypeStat

} // LORVIVIO.Model.Common.Map namespace
