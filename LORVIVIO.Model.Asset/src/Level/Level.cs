namespace LORVIVIO.Model.Asset.Level
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows.Media.Imaging;
    using LORVIVIO.Base.Editor;
    using LORVIVIO.Base.Editor.Command;
    using LORVIVIO.Base.Math;
    using LORVIVIO.Model.Common;
    using LORVIVIO.Model.Common.Map;

    /// <summary>
    /// Abstract for the <see cref="ILevel"/> interface which holds implementation of
    /// general interface members no matter what the type of level is.
    /// </summary>
    public abstract class Level : StreamableAssetBase, ILevel
    {
        #region Member Data
        /// <summary>
        /// Private member data used for the <see cref="Initialised"/> property.
        /// </summary>
        private bool m_initialised;

        /// <summary>
        /// Private field for the <see cref="Image"/> property.
        /// </summary>
        private BitmapImage m_image;
        
        /// <summary>
        /// Private field for the <see cref="ImageBounds"/> property.
        /// </summary>
        private BoundingBox2f m_imageBounds;
        
        /// <summary>
        /// Private field for the <see cref="SpawnPoints"/> property.
        /// </summary>
        private IList<ISpawnPoint> m_spawnPoints;
        
        /// <summary>
        /// Private field for the <see cref="SpawnPointClusters"/> property.
        /// </summary>
        private IList<ISpawnPointCluster> m_spawnPointClusters;

        /// <summary>
        /// Private field for the <see cref="ChainingGraphs"/> property.
        /// </summary>
        private IList<IChainingGraph> m_chainingGraphs;

        /// <summary>
        /// Private field for the <see cref="ExportDataPath"/> property.
        /// </summary>
        private string m_exportDataPath;
        
        /// <summary>
        /// Private field for the <see cref="ProcessedDataPath"/> property.
        /// </summary>
        private string m_processedDataPath;

        /// <summary>
        /// Private member data used for the map hierarchy.
        /// </summary>
        private IMapHierarchy m_mapHierarchy;

        /// <summary>
        /// Private member data used for the characters.
        /// </summary>
        private ICharacterCollection m_characters;

        /// <summary>
        /// Private field for the <see cref="Vehicles"/> property.
        /// </summary>
        private IVehicleCollection m_vehicles;

        /// <summary>
        /// Private member data used for the weapons.
        /// </summary>
        private IWeaponCollection m_weapons;

        /// <summary>
        /// Private field for the <see cref="GeometryStats"/> property.
        /// </summary>
        private IGeometryStatsCollection m_geometryStatsCollection;
        #endregion Member Data

        #region Properties
        /// <summary>
        /// Gets a reference to the parent level collection.
        /// </summary>
        [Browsable(false)]
        public ILevelCollection ParentCollection { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this level has been initialised.
        /// </summary>
        public bool Initialised
        {
            get { return this.m_initialised; }
            set
            {
                // Initialised is not a streamed stat, so setting it raises the change notification
                // but leaves every loaded flag untouched.
                this.SetPropertyValue<bool>(
                    value,
                    () => this.Initialised,
                    new PropertySetDelegate(delegate(object newValue) { this.m_initialised = (bool)newValue; }));
            }
        }

        /// <summary>
        /// Gets the background image for the level
        /// </summary>
        [StreamableStat("16A4E4A3-0AA7-4269-8B96-738E18DCF9A4")]
        public BitmapImage Image
        {
            get
            {
                return this.m_image;
            }
            protected set
            {
                this.SetPropertyValue<BitmapImage>(
                    value,
                    () => this.Image,
                    new PropertySetDelegate(delegate(object newValue) { this.m_image = (BitmapImage)newValue; }));
                // Marked loaded after the set call on every assignment, including null, so a null
                // image still counts as a streamed stat that has been loaded.
                this.SetStatLodaded(StreamableLevelStat.BackgroundImage, true);
            }
        }

        /// <summary>
        /// Gets the bounds of the background image for the level
        /// </summary>
        [StreamableStat("CB8C57F7-6D10-4BC3-9B72-CEA129072D46")]
        public BoundingBox2f ImageBounds
        {
            get
            {
                return this.m_imageBounds;
            }
            protected set
            {
                this.SetPropertyValue<BoundingBox2f>(
                    value,
                    () => this.ImageBounds,
                    new PropertySetDelegate(delegate(object newValue)
                    {
                        this.m_imageBounds = (BoundingBox2f)newValue;
                        // The loaded flag is set inside the delegate, so it changes together with
                        // the field and follows its nullness: assigning null marks the bounds stat
                        // as not loaded.
                        this.SetStatLodaded(StreamableLevelStat.ImageBounds, newValue != null);
                    }));
            }
        }

        /// <summary>
        /// Gets the collection given to this level that stores all the spawn points
        /// for this level.
        /// </summary>
        [StreamableStat("6D19DCAE-9244-4CC4-83A2-504A14384BBB")]
        [Browsable(false)]
        public IList<ISpawnPoint> SpawnPoints
        {
            get
            {
                return this.m_spawnPoints;
            }
            protected set
            {
                // This overload also takes the current field value alongside the new one. The
                // field is still written only through the delegate, so the delegate is the one
                // place the list and its loaded flag are updated.
                this.SetPropertyValue<IList<ISpawnPoint>>(
                    value,
                    this.m_spawnPoints,
                    () => this.SpawnPoints,
                    new PropertySetDelegate(delegate(object newValue)
                    {
                        this.m_spawnPoints = (IList<ISpawnPoint>)newValue;
                        this.SetStatLodaded(StreamableLevelStat.SpawnPoints, newValue != null);
                    }));
            }
        }

        /// <summary>
        /// Gets the collection given to this level that stores all the spawn point clusters
        /// for this level.
        /// </summary>
        [StreamableStat("E8303273-D6FE-4A85-A2F9-593E53D0DE1D")]
        [Browsable(false)]
        public IList<ISpawnPointCluster> SpawnPointClusters
        {
            get
            {
                return this.m_spawnPointClusters;
            }
            protected set
            {
                // The cluster list and its loaded flag change together in the delegate; null
                // leaves the stat marked not loaded.
                this.SetPropertyValue<IList<ISpawnPointCluster>>(
                    value,
                    this.m_spawnPointClusters,
                    () => this.SpawnPointClusters,
                    new PropertySetDelegate(delegate(object newValue)
                    {
                        this.m_spawnPointClusters = (IList<ISpawnPointCluster>)newValue;
                        this.SetStatLodaded(StreamableLevelStat.SpawnPointClusters, newValue != null);
                    }));
            }
        }

        /// <summary>
        /// Gets the collection given to this level that stores all the chaining graphs
        /// for this level.
        /// </summary>
        [StreamableStat("A3EB7CB1-4297-48D8-92E4-A11D18EA7FF3")]
        [Browsable(false)]
        public IList<IChainingGraph> ChainingGraphs
        {
            get
            {
                return this.m_chainingGraphs;
            }
            protected set
            {
                // The graph list and its loaded flag change together in the delegate; null leaves
                // the stat marked not loaded.
                this.SetPropertyValue<IList<IChainingGraph>>(
                    value,
                    this.m_chainingGraphs,
                    () => this.ChainingGraphs,
                    new PropertySetDelegate(delegate(object newValue)
                    {
                        this.m_chainingGraphs = (IList<IChainingGraph>)newValue;
                        this.SetStatLodaded(StreamableLevelStat.ChainingGraphs, newValue != null);
                    }));
            }
        }

        /// <summary>
        /// The exported metadata data path this level refers to
        /// </summary>
        [StreamableStat("DABAB0F0-A7CD-4B6C-89D5-AB182B8082CB")]
        public string ExportDataPath
        {
            get
            {
                return this.m_exportDataPath;
            }
            protected set
            {
                this.SetPropertyValue<string>(
                    value,
                    this.m_exportDataPath,
                    () => this.ExportDataPath,
                    new PropertySetDelegate(delegate(object newValue) { this.m_exportDataPath = (string)newValue; }));
                // Flagged loaded on every assignment, null or empty included, unlike the list
                // stats, which clear their flag for null.
                this.SetStatLodaded(StreamableLevelStat.ExportDataPath, true);
            }
        }

        /// <summary>
        /// Gets or sets the directory path to the level's processed data (e.g. platform data).
        /// </summary>
        [StreamableStat("0FD27D71-3156-4B8D-A128-D17FC4D74AF5")]
        public string ProcessedDataPath
        {
            get
            {
                return this.m_processedDataPath;
            }
            protected set
            {
                this.SetPropertyValue<string>(
                    value,
                    this.m_processedDataPath,
                    () => this.ProcessedDataPath,
                    new PropertySetDelegate(delegate(object newValue) { this.m_processedDataPath = (string)newValue; }));
                // As with ExportDataPath, any assignment, null or empty included, marks this stat
                // as loaded.
                this.SetStatLodaded(StreamableLevelStat.ProcessedDataPath, true);
            }
        }

        /// <summary>
        /// Gets or sets the map hierarchy for this level.
        /// </summary>
        [StreamableStat("0F54C347-7A82-4D58-BC68-527B293724B8")]
        public IMapHierarchy MapHierarchy
        {
            get { return this.m_mapHierarchy; }
            set
            {
                // This overload writes the field by reference and raises a notification for the
                // listed property name. That name must match the property, or bindings will not
                // refresh.
                this.SetPropertyValue<IMapHierarchy>(ref this.m_mapHierarchy, value, new string[] { "MapHierarchy" });
                // Every assignment marks the stat loaded, including null. The flag is set after
                // the field and its change notification have been handled.
                this.SetStatLodaded(StreamableLevelStat.MapHierarchy, true);
            }
        }

        /// <summary>
        /// Gets or sets the characters for this level.
        /// </summary>
        [StreamableStat("32E6A0F2-FC57-4FF1-8373-FC8457968D62")]
        public ICharacterCollection Characters
        {
            get { return this.m_characters; }
            set
            {
                this.SetPropertyValue<ICharacterCollection>(ref this.m_characters, value, new string[] { "Characters" });
                // Any assignment, null included, marks the characters stat as loaded.
                this.SetStatLodaded(StreamableLevelStat.Characters, true);
            }
        }

        /// <summary>
        /// Gets or sets the vehicles for this level.
        /// </summary>
        [StreamableStat("3AC53DAE-980B-411D-B660-E08AD08C1F0E")]
        public IVehicleCollection Vehicles
        {
            get { return this.m_vehicles; }
            set
            {
                this.SetPropertyValue<IVehicleCollection>(ref this.m_vehicles, value, new string[] { "Vehicles" });
                // Any assignment, null included, marks the vehicles stat as loaded.
                this.SetStatLodaded(StreamableLevelStat.Vehicles, true);
            }
        }

        /// <summary>
        /// Gets or sets the weapons for this level.
        /// </summary>
        [StreamableStat("8D832270-D70B-4A0B-BB7F-EA39AFAA6B4D")]
        public IWeaponCollection Weapons
        {
            get { return this.m_weapons; }
            set
            {
                this.SetPropertyValue<IWeaponCollection>(ref this.m_weapons, value, new string[] { "Weapons" });
                // Any assignment, null included, marks the weapons stat as loaded.
                this.SetStatLodaded(StreamableLevelStat.Weapons, true);
            }
        }

        /// <summary>
        /// Gets the geometry stats object for the level
        /// </summary>
        public IGeometryStatsCollection GeometryStats
        {
            get
            {
                return this.m_geometryStatsCollection;
            }
            set
            {
                // This setter never touches a streamable stat flag, and the property carries no
                // StreamableStat attribute.
                this.SetPropertyValue<IGeometryStatsCollection>(ref this.m_geometryStatsCollection, value, new string[] { "GeometryStats" });
            }
        }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor for the <see cref="Level" /> class.
        /// </summary>
        /// <param name="name">
        /// The name this level is using for identification.
        /// </param>
        /// <param name="parentCollection">
        /// Reference to the parent level collection.
        /// </param>
        protected Level(string name, ILevelCollection parentCollection)
            : base(name)
        {
            // The parent collection is stored as given, with no null check. The setter is
            // protected, so only derived levels can reassign it.
            this.ParentCollection = parentCollection;
        }
        #endregion Constructor(s)

        #region IComparable<ILevel> Interface Methods
        /// <summary>
        /// Compares this item to another one.
        /// </summary>
        /// <param name="other">The other level to compare to.</param>
        /// <returns>A signed number indicating the relative values of this instance and the value parameter.</returns>
        public int CompareTo(ILevel other)
        {
            if (other == null)
            {
                // Null sorts first, so any level is greater than a missing one.
                return 1;
            }

            // Orders by name using the string's culture-sensitive CompareTo. A non-null level
            // always sorts after null: comparing against null returns 1. A null Name on this
            // instance throws.
            return this.Name.CompareTo(other.Name);
        }
        #endregion // IComparable<ILevel> Interface Methods

        #region IEquatable<ILevel> Interface Methods
        /// <summary>
        /// Equality comparer for the ILevel interface; just tests the IAsset.Name.
        /// </summary>
        public bool Equals(ILevel other)
        {
            if (other == null)
            {
                // A level is never equal to null.
                return false;
            }

            // Equality uses ordinal string comparison, while CompareTo is culture-sensitive, so
            // two names may compare as 0 yet be unequal. Two names that are both null count as
            // equal.
            return (this.Name == other.Name);
        }
        #endregion // IEquatable<ILevel> Interface Methods

        #region IDisposable Interface Methods
        /// <summary>
        /// Disposes of the character, vehicle and weapon collections of this level
        /// </summary>
        public void Dispose()
        {
            // Only the character, vehicle and weapon collections are disposed. Each is checked for
            // null because streamed stats that were never loaded leave these fields unset. The
            // collections stay referenced after disposal.
            if (this.Characters != null)
            {
                this.Characters.Dispose();
            }

            if (this.Vehicles != null)
            {
                this.Vehicles.Dispose();
            }

            if (this.Weapons != null)
            {
                this.Weapons.Dispose();
            }
        }
        #endregion // IDisposable Interface Methods

        #region Object Overrides

        public override bool Equals(object obj)
        {
            // A null argument is handed to the base implementation rather than answered here, so
            // the result for null depends on the base class.
            if (obj == null)
                return base.Equals(obj);

            // Any object that is not an ILevel is never equal. Any ILevel, whatever its concrete
            // class, is compared by name alone.
            if (!(obj is ILevel))
                return false;
            else
                return this.Equals(obj as ILevel);
        }

        /// <summary>
        /// The name doubles as the display text, the equality key and the sort key.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        public override int GetHashCode()
        {
            // Hashes by name to stay consistent with Equals, which also compares only names. Two
            // levels named the same give the same hash. A null Name throws here.
            return this.Name.GetHashCode();
        }
        #endregion // Object Overrides
    } // Level
} // LORVIVIO.Model.Asset.Level
