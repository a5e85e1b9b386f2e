/*
 * Defines the keys and stat objects for vehicle statistics loaded on request, one for each stat
 * property IVehicle declares. The const strings serve as StreamableStat attribute arguments, which
 * must be compile-time constants. Each readonly StreamableStat is built from its key, so the
 * attribute on a property and the object requested for it share one value.
 */
namespace LORVIVIO.Model.Common
{

    #region StreamableVehicleStat
    /// <summary>
    /// Streamable stats for vehicles; the keys match the [StreamableStat] attributes on the vehicle model's properties.
    /// </summary>
    public static class StreamableVehicleStat
    {
        #region Constants
        /// <summary>
        /// Name and category are streamable here too. The character model's category, by contrast,
        /// is a plain property set in its constructor, so a vehicle's naming data can be among the
        /// stats still to load.
        /// </summary>
        public const string FriendlyNameString = "3D89F3A4-EBD3-4F05-BA1E-99A75E137265";
        public const string GameNameString = "338C8451-7593-482B-A349-34228D0C7325";
        public const string CategoryString = "3324B877-694C-4D38-A5E1-851563127DE7";
        public const string ShadersString = "B353CC6D-CDB4-44BB-9ECF-C2377CA23BD8";
        public const string PolyCountString = "9DD6AC8A-E9FA-4B23-93D2-E1E659B695F2";
        public const string CollisionCountString = "B3A20F7E-CA6A-4B97-B51D-B2A8A50C8978";
        public const string BoneCountString = "592F7FD8-195D-40DF-930F-120330D04D43";
        /// <summary>
        /// Three separate flags, one per LOD level, each with its own key so each can be requested
        /// alone.
        /// </summary>
        public const string HasLod1String = "442AC013-8A78-4FC7-87F9-42259369CFD2";
        public const string HasLod2String = "54E8565B-F9AD-4105-B649-73F615EA8865";
        public const string HasLod3String = "31F606F1-C34D-43A6-8F45-12A3CC1BC5E3";
        /// <summary>
        /// Every component count below has its own key, so a LoadStats call can ask for any subset
        /// of them.
        /// </summary>
        public const string WheelCountString = "7634A80C-E852-45A9-923F-E1EF81675D61";
        public const string SeatCountString = "BAF2A812-A28E-4B10-92F0-E593E67BE006";
        public const string DoorCountString = "168ACD64-F48D-4AC7-B8EE-7F3E77DA337A";
        public const string LightCountString = "E1DB580A-9C50-469D-B0FE-4FC2E7C85F83";
        public const string ExtraCountString = "5ADE30E5-4398-4094-83DE-6DEBB0CAD144";
        public const string RudderCountString = "E4F08D29-E487-4754-9CB0-FD40E5962FB6";
        public const string RotorCountString = "B67462DD-A2EE-4745-9580-533BE260D52D";
        public const string PropellerCountString = "46CCD1D0-791A-405B-BD84-73B4FB69DDF7";
        public const string ElevatorCountString = "92C2AFD1-6D23-46A1-9FB8-684EC5BFAB80";
        public const string HandlebarCountString = "4AD67648-3A30-4D75-BD5C-F844592AC88A";
        public const string PlatformStatsString = "654BAB86-45CD-4445-AE0A-6E4FB3A15662";
        #endregion // Constants

        #region Stats
        /// <summary>
        /// Only Shaders and PlatformStats take the third true argument, as in
        /// StreamableCharacterStat; every name, flag and count uses the two-argument form.
        /// </summary>
        public static readonly StreamableStat FriendlyName = new StreamableStat(FriendlyNameString, true);
        public static readonly StreamableStat GameName = new StreamableStat(GameNameString, true);
        public static readonly StreamableStat Category = new StreamableStat(CategoryString, true);
        public static readonly StreamableStat Shaders = new StreamableStat(ShadersString, true, true);
        public static readonly StreamableStat PolyCount = new StreamableStat(PolyCountString, true);
        public static readonly StreamableStat CollisionCount = new StreamableStat(CollisionCountString, true);
        public static readonly StreamableStat BoneCount = new StreamableStat(BoneCountString, true);
        public static readonly StreamableStat HasLod1 = new StreamableStat(HasLod1String, true);
        public static readonly StreamableStat HasLod2 = new StreamableStat(HasLod2String, true);
        public static readonly StreamableStat HasLod3 = new StreamableStat(HasLod3String, true);
        public static readonly StreamableStat WheelCount = new StreamableStat(WheelCountString, true);
        public static readonly StreamableStat SeatCount = new StreamableStat(SeatCountString, true);
        public static readonly StreamableStat DoorCount = new StreamableStat(DoorCountString, true);
        public static readonly StreamableStat LightCount = new StreamableStat(LightCountString, true);
        public static readonly StreamableStat ExtraCount = new StreamableStat(ExtraCountString, true);
        public static readonly StreamableStat RudderCount = new StreamableStat(RudderCountString, true);
        public static readonly StreamableStat RotorCount = new StreamableStat(RotorCountString, true);
        public static readonly StreamableStat PropellerCount = new StreamableStat(PropellerCountString, true);
        public static readonly StreamableStat ElevatorCount = new StreamableStat(ElevatorCountString, true);
        public static readonly StreamableStat HandlebarCount = new StreamableStat(HandlebarCountString, true);
        public static readonly StreamableStat PlatformStats = new StreamableStat(PlatformStatsString, true, true);
        #endregion // Stats
    } // StreamableVehicleStat
    #endregion // StreamableVehicleStat

} // LORVIVIO.Model.Common namespace
