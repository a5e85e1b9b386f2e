/*
 * Defines the keys and stat objects for level statistics loaded on request, in the same two-part
 * form as the character and vehicle stats. Const key strings are used in attributes, and readonly
 * StreamableStat objects are built from them.
 */
namespace LORVIVIO.Model.Common
{

    #region StreamableLevelStat
    /// <summary>
    /// Streamable stats for levels; the keys match the [StreamableStat] attributes on the level model's properties.
    /// </summary>
    public static class StreamableLevelStat
    {
        #region Constants
        /// <summary>
        /// Each key must differ from every other, because the attribute and the stat object are
        /// matched only through it.
        /// </summary>
        public const string BackgroundImageString = "16A4E4A3-0AA7-4269-8B96-738E18DCF9A4";
        public const string ImageBoundsString = "CB8C57F7-6D10-4BC3-9B72-CEA129072D46";
        public const string SpawnPointsString = "6D19DCAE-9244-4CC4-83A2-504A14384BBB";
        public const string SpawnPointClustersString = "E8303273-D6FE-4A85-A2F9-593E53D0DE1D";
        public const string ChainingGraphsString = "A3EB7CB1-4297-48D8-92E4-A11D18EA7FF3";
        public const string ExportDataPathString = "DABAB0F0-A7CD-4B6C-89D5-AB182B8082CB";
        public const string ProcessedDataPathString = "0FD27D71-3156-4B8D-A128-D17FC4D74AF5";
        public const string MapHierarchyString = "0F54C347-7A82-4D58-BC68-527B293724B8";
        public const string CharactersString = "32E6A0F2-FC57-4FF1-8373-FC8457968D62";
        public const string VehiclesString = "3AC53DAE-980B-411D-B660-E08AD08C1F0E";
        public const string WeaponsString = "8D832270-D70B-4A0B-BB7F-EA39AFAA6B4D";
        #endregion // Constants

        #region Stats
        /// <summary>
        /// The image, point sets, graphs, map hierarchy and the character, vehicle and weapon lists
        /// take a third true argument. ImageBounds and the two data paths do not.
        /// </summary>
        public static readonly StreamableStat BackgroundImage = new StreamableStat(BackgroundImageString, true, true);
        public static readonly StreamableStat ImageBounds = new StreamableStat(ImageBoundsString, true);
        public static readonly StreamableStat SpawnPoints = new StreamableStat(SpawnPointsString, true, true);
        public static readonly StreamableStat SpawnPointClusters = new StreamableStat(SpawnPointClustersString, true, true);
        public static readonly StreamableStat ChainingGraphs = new StreamableStat(ChainingGraphsString, true, true);
        public static readonly StreamableStat ExportDataPath = new StreamableStat(ExportDataPathString, true);
        public static readonly StreamableStat ProcessedDataPath = new StreamableStat(ProcessedDataPathString, true);
        public static readonly StreamableStat MapHierarchy = new StreamableStat(MapHierarchyString, true, true);
        /// <summary>
        /// These level stats are separate from the per-character keys in StreamableCharacterStat
        /// and the per-vehicle keys in StreamableVehicleStat.
        /// </summary>
        public static readonly StreamableStat Characters = new StreamableStat(CharactersString, true, true);
        public static readonly StreamableStat Vehicles = new StreamableStat(VehiclesString, true, true);
        public static readonly StreamableStat Weapons = new StreamableStat(WeaponsString, true, true);
        #endregion // Stats
    } // StreamableLevelStat
    #endregion // StreamableLevelStat

} // LORVIVIO.Model.Common namespace
