/*
 * Declares the streamable stats for an interior room. The DependentStat attribute names
 * StreamableInteriorArchetypeStat.RoomsString, so these stats are tied to the interior archetype's
 * Rooms stat rather than directly to the map section. The list repeats the general map-archetype
 * stats for shaders, bounding box, export sizes and polygon counts, and adds Entities.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableRoomStat
    /// <summary>
    /// Streamable stats for interior rooms.
    /// </summary>
    [DependentStat(StreamableInteriorArchetypeStat.RoomsString)]
    public static class StreamableRoomStat
    {
        #region Constants
        /// <summary>
        /// Each identifier here is distinct from the same-named map-archetype constant, and
        /// EntitiesString also differs from the interior and section ones. So room values are kept
        /// as separate stats even where the names match.
        /// </summary>
        public const string ShadersString = "EF28D291-09B6-4C14-B124-4DC6230ABE21";
        public const string BoundingBoxString = "2AACA486-66F6-4549-A0A4-3DF6D2336947";
        public const string ExportGeometrySizeString = "0BC59BCE-18E6-4791-9BEF-4E253F93EA4A";
        public const string TxdExportSizesString = "12CB557D-2658-43E2-91F7-A9AC512BEB01";
        public const string PolygonCountString = "1160AAD0-53EE-451C-9B48-51DFE0216C40";
        public const string CollisionPolygonCountString = "5CBF5A4E-3E49-4CFE-9718-2FA4B1B435B2";
        public const string CollisionTypePolygonCountsString = "5EF9A177-B413-4E10-8A68-6A67EF8FDFF5";
        public const string EntitiesString = "90E1AFBA-7484-421A-868F-3584C71B3D64";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat Shaders = new StreamableStat(ShadersString, true, true);
        /// <summary>
        /// As in the map-archetype class, BoundingBox is the only stat with the true, true, false
        /// flags. The remaining entries use one or two true flags.
        /// </summary>
        public static readonly StreamableStat BoundingBox = new StreamableStat(BoundingBoxString, true, true, false);
        public static readonly StreamableStat ExportGeometrySize = new StreamableStat(ExportGeometrySizeString, true);
        public static readonly StreamableStat TxdExportSizes = new StreamableStat(TxdExportSizesString, true, true);
        public static readonly StreamableStat PolygonCount = new StreamableStat(PolygonCountString, true);
        public static readonly StreamableStat CollisionPolygonCount = new StreamableStat(CollisionPolygonCountString, true);
        public static readonly StreamableStat CollisionTypePolygonCounts = new StreamableStat(CollisionTypePolygonCountsString, true, true);
        public static readonly StreamableStat Entities = new StreamableStat(EntitiesString, true, true);
        #endregion // Stats
    } // StreamableRoomStat
    #endregion // StreamableRoomStat

} // LORVIVIO.Model.Common.Map namespace
