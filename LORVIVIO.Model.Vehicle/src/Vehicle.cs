using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Platform;
using LORVIVIO.SceneXml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;



namespace LORVIVIO.Model.Vehicle
{

    /// <summary>
    /// Base class for a vehicle asset and its streamable statistics.
    /// </summary>
    public abstract class Vehicle : StreamableAssetContainerBase, IVehicle
    {
        #region Properties

        /// <summary>
        /// The parent collection that this vehicle belongs to, if any.
        /// </summary>
        [Browsable(false)]
        public IVehicleCollection ParentCollection
        {
            get;
            protected set;
        }

        /// <summary>
        /// The friendly name of this vehicle (e.g. 'Sultan RS'), if any.
        /// </summary>
        [StreamableStat("3D89F3A4-EBD3-4F05-BA1E-99A75E137265")]
        public String FriendlyName
        {
            // Returns null until this stat has been set; reading it does not trigger a load.
            get { return m_friendlyName; }
            protected set 
            { 
                // The stat is marked loaded even when the value is unchanged, so a repeated load
                // of the same value still counts as loaded.
                this.SetPropertyValue(ref m_friendlyName, value, "FriendlyName");
                SetStatLodaded(StreamableVehicleStat.FriendlyName, true);
            }
        }
        private string m_friendlyName;

        /// <summary>
        /// The name as defined in the game of this vehicle. typically the same as
        /// the name defined in the parent asset class
        /// </summary>
        [StreamableStat("338C8451-7593-482B-A349-34228D0C7325")]
        public String GameName
        {
            get { return m_gameName; }
            protected set 
            { 
                this.SetPropertyValue(ref m_gameName, value, "GameName");
                SetStatLodaded(StreamableVehicleStat.GameName, true);
            }
        }
        private string m_gameName;

        /// <summary>
        /// The category of this vehicle. The category is defined in the vehicle schema 
        /// file.
        /// </summary>
        [StreamableStat("3324B877-694C-4D38-A5E1-851563127DE7")]
        public VehicleCategory Category
        {
            get { return m_category; }
            protected set 
            { 
                this.SetPropertyValue(ref m_category, value, "Category");
                SetStatLodaded(StreamableVehicleStat.Category, true);
            }
        }
        private VehicleCategory m_category;

        /// <summary>
        /// The distinct textures used by this vehicle's shaders, ordered by name.
        /// </summary>
        [Browsable(false)]
        public ITexture[] Textures
        {
            get { return m_textures; }
            private set 
            { 
                // TextureCount is derived from this array, so its change notification is raised
                // together with Textures.
                this.SetPropertyValue(ref m_textures, value, "Textures", "TextureCount");
            }
        }
        private ITexture[] m_textures;

        /// <summary>
        /// The number of textures this vehicle uses.
        /// </summary>
        public int TextureCount
        {
            get 
            { 
                // A vehicle whose shaders have not been loaded, or were cleared, reports zero
                // textures rather than throwing.
                if (this.Textures == null)
                {
                    return 0;
                }
                return this.Textures.Count();
            }
        }

        /// <summary>
        /// The shaders that this vehicle uses.
        /// </summary>
        [Browsable(false)]
        [StreamableStat("B353CC6D-CDB4-44BB-9ECF-C2377CA23BD8")]
        public IShader[] Shaders
        {
            get { return m_shaders; }
            protected set 
            { 
                // Textures are rebuilt only when the shader array actually changes, so setting the
                // same array again keeps the existing texture list.
                if (this.SetPropertyValue(ref m_shaders, value, "Shaders", "ShaderCount"))
                {
                    if (m_shaders != null)
                    {
                        // Shaders that share a texture contribute it once, and the result is
                        // sorted by name. For example, shaders using {B, A} and {A, C} give [A, B,
                        // C].
                        this.Textures = m_shaders.SelectMany(shader => shader.Textures).Distinct().OrderBy(item => item.Name).ToArray();
                    }
                    else
                    {
                        // Clearing the shaders also clears the textures, so TextureCount falls
                        // back to zero.
                        this.Textures = null;
                    }
                }
                // This runs outside the change check, so the stat is marked loaded even when the
                // array is unchanged.
                SetStatLodaded(StreamableVehicleStat.Shaders, true);
            }
        }
        private IShader[] m_shaders;

        /// <summary>
        /// The number of shaders this vehicle uses.
        /// </summary>
        public int ShaderCount
        {
            get
            {
                // Null means the shaders have not been loaded yet, and the count is reported as
                // zero.
                if (this.Shaders == null)
                {
                    return 0;
                }
                return this.Shaders.Count();
            }
        }

        /// <summary>
        /// The count of polys used by the drawable lod
        /// </summary>
        [StreamableStat("9DD6AC8A-E9FA-4B23-93D2-E1E659B695F2")]
        public Int32 PolyCount
        {
            get { return m_polyCount; }
            protected set 
            {
                this.SetPropertyValue(ref m_polyCount, value, "PolyCount");
                SetStatLodaded(StreamableVehicleStat.PolyCount, true);
            }
        }
        private Int32 m_polyCount;

        /// <summary>
        /// The count of polys used by the colision 
        /// </summary>
        [StreamableStat("B3A20F7E-CA6A-4B97-B51D-B2A8A50C8978")]
        public Int32 CollisionCount
        {
            get { return m_collisionCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_collisionCount, value, "CollisionCount");
                SetStatLodaded(StreamableVehicleStat.CollisionCount, true);
            }
        }
        private Int32 m_collisionCount;

        /// <summary>
        /// The count of bones that this vehicle has.
        /// </summary>
        [StreamableStat("592F7FD8-195D-40DF-930F-120330D04D43")]
        public Int32 BoneCount
        {
            get { return m_boneCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_boneCount, value, "BoneCount");
                SetStatLodaded(StreamableVehicleStat.BoneCount, true);
            }
        }
        private Int32 m_boneCount;

        /// <summary>
        /// Whether the vehicle has a lod1 asset present
        /// </summary>
        [StreamableStat("442AC013-8A78-4FC7-87F9-42259369CFD2")]
        public Boolean HasLod1
        {
            // The field names end in "Count", but each of the three LOD flags holds a Boolean.
            get { return m_hasLod1Count; }
            protected set 
            { 
                this.SetPropertyValue(ref m_hasLod1Count, value, "HasLod1");
                SetStatLodaded(StreamableVehicleStat.HasLod1, true);
            }
        }
        private Boolean m_hasLod1Count;

        /// <summary>
        /// Whether the vehicle has a lod2 asset present
        /// </summary>
        [StreamableStat("54E8565B-F9AD-4105-B649-73F615EA8865")]
        public Boolean HasLod2
        {
            get { return m_hasLod2Count; }
            protected set 
            { 
                this.SetPropertyValue(ref m_hasLod2Count, value, "HasLod2");
                SetStatLodaded(StreamableVehicleStat.HasLod2, true);
            }
        }
        private Boolean m_hasLod2Count;

        /// <summary>
        /// Whether the vehicle has a lod3 asset present
        /// </summary>
        [StreamableStat("31F606F1-C34D-43A6-8F45-12A3CC1BC5E3")]
        public Boolean HasLod3
        {
            get { return m_hasLod3Count; }
            protected set 
            { 
                this.SetPropertyValue(ref m_hasLod3Count, value, "HasLod3");
                SetStatLodaded(StreamableVehicleStat.HasLod3, true);
            }
        }
        private Boolean m_hasLod3Count;

        /// <summary>
        /// The number of wheels the vehicle has
        /// </summary>
        [StreamableStat("7634A80C-E852-45A9-923F-E1EF81675D61")]
        public Int32 WheelCount
        {
            get { return m_wheelCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_wheelCount, value, "WheelCount");
                SetStatLodaded(StreamableVehicleStat.WheelCount, true);
            }
        }
        private Int32 m_wheelCount;

        /// <summary>
        /// The number of seats the vehicle has
        /// </summary>
        [StreamableStat("BAF2A812-A28E-4B10-92F0-E593E67BE006")]
        public Int32 SeatCount
        {
            get { return m_seatCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_seatCount, value, "SeatCount");
                SetStatLodaded(StreamableVehicleStat.SeatCount, true);
            }
        }
        private Int32 m_seatCount;

        /// <summary>
        /// The number of doors the vehicle has
        /// </summary>
        [StreamableStat("168ACD64-F48D-4AC7-B8EE-7F3E77DA337A")]
        public Int32 DoorCount
        {
            get { return m_doorCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_doorCount, value, "DoorCount");
                SetStatLodaded(StreamableVehicleStat.DoorCount, true);
            }
        }
        private Int32 m_doorCount;

        /// <summary>
        /// The number of lights the vehicle has
        /// </summary>
        [StreamableStat("E1DB580A-9C50-469D-B0FE-4FC2E7C85F83")]
        public Int32 LightCount
        {
            get { return m_lightCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_lightCount, value, "LightCount");
                SetStatLodaded(StreamableVehicleStat.LightCount, true);
            }
        }
        private Int32 m_lightCount;

        /// <summary>
        /// The number of extras the vehicle has
        /// </summary>
        [StreamableStat("5ADE30E5-4398-4094-83DE-6DEBB0CAD144")]
        public Int32 ExtraCount
        {
            get { return m_extraCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_extraCount, value, "ExtraCount");
                SetStatLodaded(StreamableVehicleStat.ExtraCount, true);
            }
        }
        private Int32 m_extraCount;

        /// <summary>
        /// The number of rudders the vehicle has
        /// </summary>
        [StreamableStat("E4F08D29-E487-4754-9CB0-FD40E5962FB6")]
        public Int32 RudderCount
        {
            get { return m_rudderCount; }
            protected set 
            {
                this.SetPropertyValue(ref m_rudderCount, value, "RudderCount");
                SetStatLodaded(StreamableVehicleStat.RudderCount, true);
            }
        }
        private Int32 m_rudderCount;

        /// <summary>
        /// The number of rotors the vehicle has
        /// </summary>
        [StreamableStat("B67462DD-A2EE-4745-9580-533BE260D52D")]
        public Int32 RotorCount
        {
            get { return m_rotorCount; }
            protected set 
            { 
                this.SetPropertyValue(ref m_rotorCount, value, "RotorCount");
                SetStatLodaded(StreamableVehicleStat.RotorCount, true);
            }
        }
        private Int32 m_rotorCount;

        /// <summary>
        /// The number of propellers the vehicle has
        /// </summary>
        [StreamableStat("46CCD1D0-791A-405B-BD84-73B4FB69DDF7")]
        public Int32 PropellerCount
        {
            get { return m_propellerCount; }
            protected set
            {
                this.SetPropertyValue(ref m_propellerCount, value, "PropellerCount");
                SetStatLodaded(StreamableVehicleStat.PropellerCount, true);
            }
        }
        private Int32 m_propellerCount;

        /// <summary>
        /// The number of elevators the vehicle has
        /// </summary>
        [StreamableStat("92C2AFD1-6D23-46A1-9FB8-684EC5BFAB80")]
        public Int32 ElevatorCount
        {
            get { return m_elevatorCount; }
            protected set 
            {
                this.SetPropertyValue(ref m_elevatorCount, value, "ElevatorCount");
                SetStatLodaded(StreamableVehicleStat.ElevatorCount, true);
            }
        }
        private Int32 m_elevatorCount;

        /// <summary>
        /// The number of handlebars the vehicle has
        /// </summary>
        [StreamableStat("4AD67648-3A30-4D75-BD5C-F844592AC88A")]
        public Int32 HandlebarCount
        {
            get { return m_handlebarCount; }
            protected set
            {
                this.SetPropertyValue(ref m_handlebarCount, value, "HandlebarCount");
                SetStatLodaded(StreamableVehicleStat.HandlebarCount, true);
            }
        }
        private Int32 m_handlebarCount;

        /// <summary>
        /// A dictionary containing the information for this vehicle for each
        /// platform.
        /// </summary>
        [Browsable(false)]
        [StreamableStat("654BAB86-45CD-4445-AE0A-6E4FB3A15662")]
        public IDictionary<LORVIVIO.Platform.Platform, IVehiclePlatformStat> PlatformStats
        {
            // Null until the platform stats are loaded. Callers that index into it must load this
            // stat first.
            get { return this.m_platformStats; }
            protected set
            {
                // Assigning a new dictionary raises a change notification. Adding entries to the
                // existing one does not.
                this.SetPropertyValue(ref this.m_platformStats, value, "PlatformStats");
                SetStatLodaded(StreamableVehicleStat.PlatformStats, true);
            }
        }
        private IDictionary<LORVIVIO.Platform.Platform, IVehiclePlatformStat> m_platformStats;

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="friendlyName"></param>
        /// <param name="gameName"></param>
        /// <param name="category"></param>
        /// <param name="parentCollection"></param>
        public Vehicle(String name, String friendlyName, String gameName, VehicleCategory category, IVehicleCollection parentCollection)
            : base(name)
        {
            // ParentCollection is assigned first because derived loaders cast it to reach the
            // build they read from.
            ParentCollection = parentCollection;
            // Setting these four properties in the constructor marks their stats as loaded, so a
            // later load only has to fetch the remaining ones.
            Category = category;
            FriendlyName = friendlyName;
            GameName = gameName;
        }

        #endregion // Constructor

        #region Controller Methods

        /// <summary>
        /// Returns the platform stat for a specific platform.
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        public IVehiclePlatformStat GetPlatformStat(Platform.Platform platform)
        {
            IVehiclePlatformStat stat = null;
            // Throws if PlatformStats has not been loaded yet. A platform missing from a loaded
            // dictionary returns null.
            if (this.PlatformStats.ContainsKey(platform))
            {
                stat = this.PlatformStats[platform];
            }

            return stat;
        }

        #endregion // Controller Methods

        #region IComparable<IVehicle> Implementation

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(IVehicle other)
        {
            // Non-null vehicles sort after null, which matches the usual IComparable convention.
            if (other == null)
            {
                return 1;
            }
            else
            {
                // Ordering is by Name only, using culture-sensitive string comparison. It throws
                // if this vehicle's Name is null.
                return this.Name.CompareTo(other.Name);
            }
        }

        #endregion // IComparable<IVehicle> Implementation

        #region IEquatable<IVehicle> Implementation

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type. 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IVehicle other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                // Identity is the name alone, so two vehicles with the same name compare equal
                // whatever their loaded stats.
                return this.Name == other.Name;
            }
        }

        #endregion // IEquatable<IVehicle> Implementation

        #region Overridden Methods

        /// <summary>
        /// Determines whether the given object is a vehicle with the same name.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                // A null argument is handed to the base implementation rather than returning false
                // directly.
                return base.Equals(obj);
            }

            // Any IVehicle implementation with a matching name counts as equal, not only a
            // Vehicle.
            return (obj is IVehicle) && this.Equals(obj as IVehicle);
        }

        /// <summary>
        /// Returns the name of this vehicle.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return (this.Name);
        }

        /// <summary>
        /// Override the GetHashCode method to ensure that two vehicle objects that are
        /// essentially the same are the same.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashing uses the same Name as Equals so hashed collections stay consistent. It
            // throws if Name is null.
            return this.Name.GetHashCode();
        }

        #endregion // Overridden Methods
    } // Vehicle }
} // LORVIVIO.Model.Vehicle }
