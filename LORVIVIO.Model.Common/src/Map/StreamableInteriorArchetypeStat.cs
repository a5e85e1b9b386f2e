/*
 * Declares the streamable stats for interior archetypes: Rooms, Portals and Entities, each built
 * with two true flags. The class-level DependentStat attribute attaches them to the map section's
 * Archetypes stat. StreamableRoomStat in turn names RoomsString here as its own parent, so that
 * constant must stay a const reachable from that class.
 */
namespace LORVIVIO.Model.Common.Map
{

    #region StreamableInteriorArchetypeStat
    /// <summary>
    /// Streamable stats for interior archetypes.
    /// </summary>
    [DependentStat(StreamableMapSectionStat.ArchetypesString)]
    public static class StreamableInteriorArchetypeStat
    {
        #region Constants
        public const string RoomsString = "4B560BA4-07E2-43B3-A683-F576E27EC5F8";
        public const string PortalsString = "07B32B8D-6F84-4A97-9C1A-F5111DC29A81";
        public const string EntitiesString = "5A5008F0-82CD-4A00-A7CB-EACB4061C9FC";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat Rooms = new StreamableStat(RoomsString, true, true);
        public static readonly StreamableStat Portals = new StreamableStat(PortalsString, true, true);
        public static readonly StreamableStat Entities = new StreamableStat(EntitiesString, true, true);
        #endregion // Stats
    } // StreamableInteriorArchetypeStat
    #endregion // StreamableInteriorArchetypeStat

} // LORVIVIO.Model.Common.Map namespace
