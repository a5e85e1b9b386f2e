/*
 * Defines the keys and stat objects for the character statistics that are loaded on request. The
 * keys are const strings so they can be StreamableStat attribute arguments on Character's
 * properties, which must be compile-time constants. The readonly StreamableStat objects built from
 * the same keys are what the setters flag and what LoadStats receives.
 */
namespace LORVIVIO.Model.Common
{

    #region StreamableCharacterStat
    /// <summary>
    /// Streamable stats for characters.
    /// </summary>
    public static class StreamableCharacterStat
    {
        #region Constants
        /// <summary>
        /// Keep each key unique within the class, since the key is the only link between a
        /// property's attribute and its stat object.
        /// </summary>
        public const string ShadersString = "0DD4BC2F-2593-4A39-BF79-C1CE1406B94F";
        public const string PolyCountString = "450CEEE2-1EF1-4D81-885A-89429C14FA3B";
        public const string CollisionCountString = "9F2659C1-B391-4901-BACA-1585E2570CFA";
        public const string BoneCountString = "51C9E34A-AFD2-4EB0-9CE1-C7179D7CCF5B";
        public const string ClothCountString = "B6731B50-7C9E-466E-B7E6-7366A3F22F28";
        public const string ClothPolyCountString = "89AE7AC5-3B38-4E0F-93FF-DD127D1ABC69";
        public const string PlatformStatsString = "CFB24178-DF83-4DFD-BE91-BE06025F8C2A";
        #endregion // Constants

        #region Stats
        /// <summary>
        /// Shaders and PlatformStats, the two array- or dictionary-valued stats, are the only ones
        /// built with a third true argument.
        /// </summary>
        public static readonly StreamableStat Shaders = new StreamableStat(ShadersString, true, true);
        public static readonly StreamableStat PolyCount = new StreamableStat(PolyCountString, true);
        public static readonly StreamableStat CollisionCount = new StreamableStat(CollisionCountString, true);
        public static readonly StreamableStat BoneCount = new StreamableStat(BoneCountString, true);
        public static readonly StreamableStat ClothCount = new StreamableStat(ClothCountString, true);
        public static readonly StreamableStat ClothPolyCount = new StreamableStat(ClothPolyCountString, true);
        public static readonly StreamableStat PlatformStats = new StreamableStat(PlatformStatsString, true, true);
        #endregion // Stats
    } // StreamableCharacterStat
    #endregion // StreamableCharacterStat

} // LORVIVIO.Model.Common namespace
