using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Dto representing TelemetryCoord game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordStatDto : TelemetryStatDto, IHasLocationDto
    {
        #region Properties

        /// <summary>
        /// Coords of the game camera at this timestamp 
        /// </summary>
        [DataMember]
        public Vector3f Location { get; set; }

        #endregion

        #region Json Value Setters

        /// <summary>
        /// Set the x coordinate of the game camera at this timestamp
        /// </summary>
        [JsonValueProperty("x")]
        public float X { set { if (Location == null) { Location = new Vector3f(); } Location.X = value; } }

        /// <summary>
        /// Set the y coordinate of the game camera at this timestamp
        /// </summary>
        [JsonValueProperty("y")]
        public float Y { set { if (Location == null) { Location = new Vector3f(); } Location.Y = value; } }

        /// <summary>
        /// Set the z coordinate of the game camera at this timestamp
        /// </summary>
        [JsonValueProperty("z")]
        public float Z { set { if (Location == null) { Location = new Vector3f(); } Location.Z = value; } }

        /// <summary>
        /// Set the coords of the game camera at this timestamp
        /// </summary>
        [JsonValueProperty("c")]
        public float[] Coords { set { if (value != null) { if (value.Length > 0) { X = value[0]; } if (value.Length > 1) { Y = value[1]; } if (value.Length > 2) { Z = value[2]; } } } }

        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordDeath game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordDeathStatDto : TelemetryCoordStatDto, IHasWeaponIdentifier
    {
        #region Properties

        /// <summary>
        /// Name of the weapon the killer held when victim died. Useful for death breakdown charts
        /// </summary>
        [DataMember]
        public string WeaponIdentifier { get; set; }

        /// <summary>
        /// A string representation of the Killer Id in hexidecimal
        /// </summary>
        [DataMember]
        [JsonValueProperty("k")]
        public string Killer { get; set; }

        /// <summary>
        /// Flag indicating is the killer is a player or not
        /// </summary>
        [DataMember]
        public bool KillerIsPlayer { get; set; }

        /// <summary>
        /// Flag indicating is the killer is a local player or not
        /// </summary>
        [DataMember]
        public bool KillerIsLocalPlayer { get; set; }

        /// <summary>
        /// Flag indicating if the killer was in a vehicle or not
        /// </summary>
        [DataMember]
        public bool KillerInVehicle { get; set; }

        /// <summary>
        /// Flag indicating if the killer was running or not
        /// </summary>
        [DataMember]
        public bool KillerRunning { get; set; }

        /// <summary>
        /// Flag indicating if the killer was sprinting or not
        /// </summary>
        [DataMember]
        public bool KillerSprinting { get; set; }

        /// <summary>
        /// Flag indicating if the killer was crouching or not
        /// </summary>
        [DataMember]
        public bool KillerCrouching { get; set; }

        /// <summary>
        /// A string representation of the Victim Id in hexidecimal
        /// </summary>
        [DataMember]
        [JsonValueProperty("v")]
        public string Victim { get; set; }

        /// <summary>
        /// Flag indicating is the victim is a player or not
        /// </summary>
        [DataMember]
        public bool VictimIsPlayer { get; set; }

        /// <summary>
        /// Flag indicating is the victim is a local player or not
        /// </summary>
        [DataMember]
        public bool VictimIsLocalPlayer { get; set; }

        /// <summary>
        /// Flag indicating if the victim was in a vehicle or not
        /// </summary>
        [DataMember]
        public bool VictimInVehicle { get; set; }

        /// <summary>
        /// Flag indicating if the victim was running or not
        /// </summary>
        [DataMember]
        public bool VictimRunning { get; set; }

        /// <summary>
        /// Flag indicating if the victim was sprinting or not
        /// </summary>
        [DataMember]
        public bool VictimSprinting { get; set; }

        /// <summary>
        /// Flag indicating if the victim was crouching or not
        /// </summary>
        [DataMember]
        public bool VictimCrouching { get; set; }

        #endregion

        #region Json Value Setters

        /// <summary>
        /// Set the WeaponIdentifier Id based on a long id.
        /// </summary>
        [JsonValueProperty("w")]
        public long JsonWeapon { set { WeaponIdentifier = value.ToString(); } }

        /// <summary>
        /// The type of ped the killer is, extracted from the raw json
        /// </summary>
        [JsonValueProperty("ki")]
        public long KillerInfo
        {
            // Each bit of the value sets one flag. For example, 0b101 (5) sets KillerIsPlayer and
            // KillerInVehicle and clears the other four flags. Bits 6 and higher are ignored.
            set
            {
                // All six flags are assigned on every set, so a later value fully replaces an
                // earlier one rather than adding to it.
                KillerIsPlayer = ((value & (1L << 0)) != 0);
                KillerIsLocalPlayer = ((value & (1L << 1)) != 0);
                KillerInVehicle = ((value & (1L << 2)) != 0);
                KillerRunning = ((value & (1L << 3)) != 0);
                KillerSprinting = ((value & (1L << 4)) != 0);
                KillerCrouching = ((value & (1L << 5)) != 0);
            }
        }

        /// <summary>
        /// The type of ped the victim is, extracted from the raw json
        /// </summary>
        [JsonValueProperty("vi")]
        public long VictimInfo
        {
            // This uses the same bit layout as KillerInfo. For example, 0b11000 (24) sets
            // VictimRunning and VictimSprinting.
            set
            {
                // All six victim flags are overwritten on every set. A value of 0 clears them all.
                VictimIsPlayer = ((value & (1L << 0)) != 0);
                VictimIsLocalPlayer = ((value & (1L << 1)) != 0);
                VictimInVehicle = ((value & (1L << 2)) != 0);
                VictimRunning = ((value & (1L << 3)) != 0);
                VictimSprinting = ((value & (1L << 4)) != 0);
                VictimCrouching = ((value & (1L << 5)) != 0);
            }
        }

        #endregion

    }

    /// <summary>
    /// Dto representing TelemetryCoordFps game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordFpsStatDto : TelemetryCoordStatDto
    {
        #region Static Members
        /// <summary>
        /// This hash-to-config table is built the first time a numeric "build" value is seen. It is
        /// then shared by every instance of this class and of TelemetryCoordDrawListsStatDto, which
        /// inherits it.
        /// </summary>
        private static IDictionary<uint, BuildConfig> s_buildConfigHashMap;
        #endregion // Static Members

        #region Properties

        /// <summary>
        /// The fps of the game at this timestamp
        /// </summary>
        [DataMember]
        [JsonValueProperty("fps")]
        public float Fps { get; set; }

        /// <summary>
        /// The parsed build config of the game at this timestamp
        /// </summary>
        [DataMember]
        public BuildConfig BuildConfig { get; set; }
        #endregion

        #region Json Value Setters
        /// <summary>
        /// Set the build configuration of the game at this timestamp
        /// </summary>
        [JsonValueProperty("build")]
        public string BuildConfigJsonOld { set { BuildConfig = BuildConfigUtils.ParseFromRuntimeString(value); } }

        /// <summary>
        /// Set the build configuration of the game at this timestamp
        /// </summary>
        [JsonValueProperty("build")]
        public uint BuildConfigJson
        {
            // The game may send "build" either as a string or as a hash of the config name, so two
            // setters share the key. This one handles the hashed form.
            set
            {
                // The table is built only once per process, from every value of the BuildConfig
                // enum.
                if (s_buildConfigHashMap == null)
                {
                    s_buildConfigHashMap = new Dictionary<uint, BuildConfig>();
                    foreach (BuildConfig config in Enum.GetValues(typeof(BuildConfig)))
                    {
                        // Each enum name is hashed with seed 0, so the table matches only senders
                        // that hash the exact enum name with the same seed.
                        uint hash = StringHashUtil.atStringHash(config.ToString(), 0);
                        // If two names hash to the same value, the later enum value overwrites the
                        // earlier one.
                        s_buildConfigHashMap[hash] = config;
                    }
                }
                // An unknown hash leaves BuildConfig unchanged, which is the default value unless
                // the string setter has already run. No exception is thrown.
                if (s_buildConfigHashMap.ContainsKey(value))
                {
                    this.BuildConfig = s_buildConfigHashMap[value];
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordDrawLists game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordDrawListsStatDto : TelemetryCoordFpsStatDto
    {
        #region Properties
        /// <summary>
        /// Flag indicating if the game was paused at the time of this data being sent
        /// </summary>
        [DataMember]
        [JsonValueProperty("gp")]
        public bool IsGamePaused { get; set; }

        /// <summary>
        /// Flag indicating that game was in an automated test when this data was sent
        /// </summary>
        [JsonValueProperty("au")]
        public bool FromAutomatedTestOld { set { AutomatedTestNumber = value ? 1U : default(uint?); } }
        /// <summary>
        /// Flag indicating that game was in an automated test when this data was sent
        /// </summary>
        [DataMember]
        [JsonValueProperty("au")]
        public uint? AutomatedTestNumber { get; set; }

        /// <summary>
        /// Flag indicating whether the game was loading the scene 
        /// when this data was sent
        /// </summary>
        [DataMember]
        [JsonValueProperty("ls")]
        public bool IsLoadScene { get; set; }

        /// <summary>
        /// The update time reported with this data.
        /// </summary>
        [DataMember]
        [JsonValueProperty("ut")]
        public float UpdateTime { get; set; }

        /// <summary>
        /// The draw time reported with this data.
        /// </summary>
        [DataMember]
        [JsonValueProperty("dt")]
        public float DrawTime { get; set; }

        /// <summary>
        /// The gpu time reported with this data.
        /// </summary>
        [DataMember]
        [JsonValueProperty("gt")]
        public float GpuTime { get; set; }

        /// <summary>
        /// The drawlist index count reported with this data.
        /// </summary>
        [DataMember]
        [JsonValueProperty("idx")]
        public uint IndexCount { get; set; }

        /// <summary>
        /// The gbuffer index count reported with this data.
        /// </summary>
        [DataMember]
        [JsonValueProperty("gidx")]
        public float GBufferIndexCount { get; set; }

        /// <summary>
        /// The stats describing all the drawlists
        /// </summary>
        [DataMember]
        [JsonValueProperty("dls")]
        public TelemetryDrawListStatDto[] DrawListStats { get; set; }

        #endregion

        /// <summary>
        /// The constructor sets the paused flag and the test number explicitly. A bool "au"
        /// arriving later becomes 1 for true and null for false. A numeric "au" is stored as sent.
        /// </summary>
        public TelemetryCoordDrawListsStatDto()
            : base()
        {
            // A missing "gp" key therefore reads as not paused.
            this.IsGamePaused = false;
            // Null means the data did not come from an automated test, as opposed to test number
            // 0.
            this.AutomatedTestNumber = default(uint?);
        }
    }

    /// <summary>
    /// Dto representing TelemetryCoordWantedLevel game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordWantedLevelStatDto : TelemetryCoordStatDto
    {
        #region Properties

        /// <summary>
        /// The wanted level the game is at at this timestamp 
        /// </summary>
        [DataMember]
        [JsonValueProperty("wantedlvl")]
        public uint WantedLevel { get; set; }

        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordEmergencySvcs game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordEmergencySvcsStatDto : TelemetryCoordWantedLevelStatDto, IHasVehicleIdentifier
    {
        #region Properties
        /// <summary>
        /// The id of the vehicle the emergency serice is at this timestamp
        /// </summary>
        [DataMember]
        public string VehicleIdentifier { get; set; }
        #endregion

        #region Json Value Setters

        /// <summary>
        /// Set the vehicle id of the game at this timestamp
        /// </summary>
        [JsonValueProperty("name")]
        public string VehicleHexIdentifier { set { VehicleIdentifier = Convert.ToUInt64(value, 16).ToString(); } }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordMemShortfall game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordMemShortfallDto : TelemetryCoordStatDto
    {
        #region Properties

        /// <summary>
        /// The amount of physical memory in this location that is unavailable 
        /// </summary>
        [DataMember]
        [JsonValueProperty("msf")]
        public uint PhysicalShortfall { get; set; }

        /// <summary>
        /// The amount of virtual memory in this location that is unavailable 
        /// </summary>
        [DataMember]
        [JsonValueProperty("vsf")]
        public uint VirtualShortfall { get; set; }

        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordPlayerInjured game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordPlayerInjuredDto : TelemetryCoordStatDto
    {
        #region Properties

        /// <summary>
        /// The time at which the player spawned
        /// </summary>
        [DataMember]
        public DateTime SpawnTime { get; set; }

        /// <summary>
        /// Set the spawn time from epoch seconds
        /// </summary>
        [JsonValueProperty("st")]
        public uint SpawnTimeSurrogate { set { SpawnTime = DateTimeUtils.CreateFromEpochSeconds(value); } }

        /// <summary>
        /// The amount of time since the player spawned
        /// </summary>
        public TimeSpan TimeSinceSpawned
        {
            // This value is derived and is not stored. For example, a Timestamp of 12:05:30 and a
            // SpawnTime of 12:00:00 give 5 minutes 30 seconds. If SpawnTime was never set, it
            // stays DateTime.MinValue, which gives a very large span.
            get { return Timestamp - SpawnTime; }
        }

        /// <summary>
        /// Where the player spawned at
        /// </summary>
        [DataMember]
        public Vector3f SpawnLocation { get; set; }

        /// <summary>
        /// Set the coords the player spawned at
        /// </summary>
        [JsonValueProperty("sc")]
        public float[] SpawnCoordsSurrogate
        { 
            // A null array leaves SpawnLocation untouched. Any other array replaces it with a new
            // vector.
            set 
            {
                // A shorter array fills only the leading components. For example, [10, 20] gives
                // (10, 20, 0). Values after the third are ignored.
                if (value != null)
                {
                    // A new vector is created each time, so values from an earlier "sc" do not
                    // carry over into missing components.
                    SpawnLocation = new Vector3f();
                    if (value.Length > 0) { SpawnLocation.X = value[0]; }
                    if (value.Length > 1) { SpawnLocation.Y = value[1]; }
                    if (value.Length > 2) { SpawnLocation.Z = value[2]; }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordShapeTest game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordShapeTestDto : TelemetryCoordStatDto
    {
        #region Properties

        /// <summary>
        /// The minimum number of shape tests at this location
        /// </summary>
        [DataMember]
        [JsonValueProperty("min")]
        public float Min { get; set; }

        /// <summary>
        /// The maximum number of shape tests at this location
        /// </summary>
        [DataMember]
        [JsonValueProperty("max")]
        public float Max { get; set; }

        /// <summary>
        /// The average number of shape tests at this location
        /// </summary>
        [DataMember]
        [JsonValueProperty("avg")]
        public float Average { get; set; }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCoordWeapon game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCoordWeaponStatDto : TelemetryCoordStatDto, IHasWeaponIdentifier
    {
        #region Properties

        /// <summary>
        /// Identifier for the equipped weapon at this location. 
        /// </summary>
        [DataMember]
        public string WeaponIdentifier { get; set; }

        #endregion

        #region Json Value Setters

        /// <summary>
        /// Set the WeaponIdentifier Id based on a long id.
        /// </summary>
        [JsonValueProperty("weapon")]
        public long JsonWeapon { set { WeaponIdentifier = value.ToString(); } }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryCutscene game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryCutsceneStatDto : TelemetryStatDto
    {
        #region Properties

        /// <summary>
        /// The cutscene name hashed
        /// </summary>
        [DataMember]
        public string CutsceneIdentifier { get; set; }

        #endregion


        #region Json Value Setters

        /// <summary>
        /// Set the cutscene identifier from the cutscene name
        /// </summary>
        [JsonValueProperty("name")]
        public string JsonCutscene { set { CutsceneIdentifier = StringHashUtil.atStringHash(value, 0).ToString(); } }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryDrawList game stats. Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryDrawListStatDto : EntityDtoBase
    {
        #region Properties

        /// <summary>
        /// Hashed name of this draw list
        /// </summary>
        [DataMember]
        [JsonValueProperty("dln")]
        public uint NameHash { get; set; }

        /// <summary>
        /// The number entities in this drawlist
        /// </summary>
        [DataMember]
        [JsonValueProperty("dlc")]
        public uint EntityCount { get; set; }

        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryMemoryPool game stats. Used for de-serialising raw json
    /// </summary>
    [DataContract]
    public class TelemetryMemoryPoolDto : EntityDtoBase
    {
        #region Properties
        /// <summary>
        /// Hashed name of this memory pool
        /// </summary>
        [DataMember]
        [JsonValueProperty("n")]
        public uint Name { get; set; }

        /// <summary>
        /// Peak number of entities in this pool.
        /// </summary>
        [DataMember]
        [JsonValueProperty("p")]
        public uint Peak { get; set; }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryMemoryPoolQuery game stats. Used for consuming client query pipeline
    /// </summary>
    [DataContract]
    [Serializable]
    [ReportType]
    public class TelemetryMemoryPoolQueryDto : EntityDtoBase
    {
        #region Properties
        /// <summary>
        /// The name of the mission
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Name of the memory pool
        /// </summary>
        [DataMember]
        public String PoolName { get; set; }

        /// <summary>
        /// The sample size to calculate statistics.
        /// </summary>
        [DataMember]
        public int NumSamples { get; set; }

        /// <summary>
        /// Minimum Peak
        /// </summary>
        [DataMember]
        public uint MinPeak { get; set; }

        /// <summary>
        /// Average Peak
        /// </summary>
        [DataMember]
        public double AvgPeak { get; set; }

        /// <summary>
        /// Maximum Peak
        /// </summary>
        [DataMember] 
        public uint MaxPeak { get; set; }
        #endregion
    }

    /// <summary>
    /// Dto representing TelemetryMemoryPools game stats. Used for de-serialising raw json]
    /// </summary>
    [DataContract]
    public class TelemetryMemoryPoolsDto : TelemetryCoordStatDto
    {
        #region Static Members
        /// <summary>
        /// This table is separate from the one in TelemetryCoordFpsStatDto. Each class builds and
        /// holds its own copy, keyed the same way.
        /// </summary>
        private static IDictionary<uint, BuildConfig> s_buildConfigHashMap;
        #endregion // Static Members

        #region Properties

        /// <summary>
        /// The build config at the timestamp
        /// </summary>
         [DataMember]
        public BuildConfig BuildConfig { get; set; }
        
        /// <summary>
        /// The mission active at the timestamp
        /// </summary>
        [DataMember]
        [JsonValueProperty("m")]
        public uint Mission { get; set; }

        /// <summary>
        /// The list of memory pools associated with this timestamp
        /// </summary>
        [DataMember]
        [JsonValueProperty("#")]
        public TelemetryMemoryPoolDto[] PoolsDto { get; set; }

        #endregion //Properties

        #region Json Value Setters

        /// <summary>
        /// Set the build configuration of the game at this timestamp
        /// </summary>
        [JsonValueProperty("build")]
        public uint BuildConfigJson
        {
            // The enum name is hashed with seed 0 so it matches a numeric "build" sent by the
            // game. An unmatched value is ignored and BuildConfig keeps its default.
            set
            {
                // The table is filled once per process, on the first numeric "build" value this
                // class receives.
                if (s_buildConfigHashMap == null)
                {
                    s_buildConfigHashMap = new Dictionary<uint, BuildConfig>();
                    foreach (BuildConfig config in Enum.GetValues(typeof(BuildConfig)))
                    {
                        uint hash = StringHashUtil.atStringHash(config.ToString(), 0);
                        s_buildConfigHashMap[hash] = config;
                    }
                }

                // Values with no match leave BuildConfig as it was, which is the enum default if
                // nothing else set it.
                if (s_buildConfigHashMap.ContainsKey(value))
                {
                    this.BuildConfig = s_buildConfigHashMap[value];
                }
            }
        }
        #endregion
    } // TelemetryMemoryPoolsDto

    /// <summary>
    /// Dto representing TelemetryMemorySkeleton game stats. Used for de-serialising raw json]
    /// </summary>
    [DataContract]
    public class TelemetryMemorySkeletonDto : TelemetryCoordStatDto
    {
        #region Static Members
        /// <summary>
        /// This class keeps its own copy of the build config table, built the same way as the one
        /// in TelemetryMemoryPoolsDto.
        /// </summary>
        private static IDictionary<uint, BuildConfig> s_buildConfigHashMap;
        #endregion // Static Members

        #region Properties

        /// <summary>
        /// The build config at the timestamp
        /// </summary>
        [DataMember]
        public BuildConfig BuildConfig { get; set; }

        /// <summary>
        /// The mission active at the timestamp
        /// </summary>
        [DataMember]
        [JsonValueProperty("m")]
        public uint Mission { get; set; }

        /// <summary>
        /// Number of vehicle allocations.
        /// </summary>
        [DataMember]
        [JsonValueProperty("v")]
        public uint Vehicles { get; set; }

        /// <summary>
        /// Number of ped allocations.
        /// </summary>
        [DataMember]
        [JsonValueProperty("p")]
        public uint Peds { get; set; }

        /// <summary>
        /// Number of object allocations.
        /// </summary>
        [DataMember]
        [JsonValueProperty("o")]
        public uint Objects { get; set; }

        /// <summary>
        /// Number of building proxy allocations.
        /// </summary>
        [DataMember]
        [JsonValueProperty("b")]
        public uint Buildings { get; set; }

        /// <summary>
        /// Total number of allocations.
        /// </summary>
        [DataMember]
        [JsonValueProperty("t")]
        public uint Total { get; set; }
        #endregion //Properties

        #region Json Value Setters

        /// <summary>
        /// Set the build configuration of the game at this timestamp
        /// </summary>
        [JsonValueProperty("build")]
        public uint BuildConfigJson
        {
            // The "build" value arrives as a hash of the enum name with seed 0. It is mapped back
            // to BuildConfig through the table below.
            set
            {
                // The table is built lazily, once per process, from all BuildConfig values. Later
                // calls only look it up.
                if (s_buildConfigHashMap == null)
                {
                    s_buildConfigHashMap = new System.Collections.Generic.Dictionary<uint, BuildConfig>();
                    foreach (BuildConfig config in Enum.GetValues(typeof(BuildConfig)))
                    {
                        uint hash = StringHashUtil.atStringHash(config.ToString(), 0);
                        s_buildConfigHashMap[hash] = config;
                    }
                }

                // An unknown hash is skipped silently and leaves BuildConfig at its current value.
                if (s_buildConfigHashMap.ContainsKey(value))
                {
                    this.BuildConfig = s_buildConfigHashMap[value];
                }
            }
        }
        #endregion
    } // TelemetryMemorySkeletonDto
}
