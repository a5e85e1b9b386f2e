/*
 * Models one map section: its outline polygon, its export statistics (archetypes, entities, car
 * generators, collision counts, per-platform pack sizes, container attributes and aggregated
 * stats) and the other sections that neighbour it. Statistics arrive by one of two routes. The
 * Load*FromExportData methods read the content tree, the scene XML, the processed zip and the
 * per-platform pack files, while LoadStatsFromDatabase copies or rebuilds values from a
 * MapSectionStatDto. Every statistic property is assigned through a private setter that also
 * records its StreamableStat in LoadedStats, and IsStatLoaded, AreStatsLoaded and
 * StatsRequiredForObject consult that set. VectorMapPoints drives Area, BoundingBox and the three
 * neighbour lists built by GenerateNeighbours.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Ionic.Zip;
using LORVIVIO.ManagedRage;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Map3.Util;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Base;
using LORVIVIO.Platform;
using Filename = LORVIVIO.Platform.Filename;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A section is created with a name, a type and either a hierarchy or a parent area, and then
    /// starts with no statistics loaded. Values are filled in later, either from export data or
    /// from the database. Callers should check IsStatLoaded before reading a streamable property,
    /// because an unloaded property keeps its default value, which may be null.
    /// </summary>
    public class MapSection : MapNode, IMapSection
    {
        #region Properties
        /// <summary>
        /// Gets the type of map section.
        /// </summary>
        public SectionType Type { get; protected set; }

        /// <summary>
        /// Gets or sets the list of vectors that make up the outline for the map section.
        /// </summary>
        public IList<Vector2f> VectorMapPoints
        {
            get
            {
                // Returns the stored list itself, so a caller that edits it in place changes the
                // outline without running the setter.
                return m_vectorMapPoints;
            }
            set
            {
                // The check compares references, not contents. Assigning the same list object
                // again therefore skips the area recalculation, while assigning a new list with
                // equal points still recalculates it.
                if (value != m_vectorMapPoints)
                {
                    m_vectorMapPoints = value;
                    // Area depends only on the point list, so it is refreshed here rather than on
                    // every read.
                    Area = CalculateSectionArea();
                }
            }
        }
        private IList<Vector2f> m_vectorMapPoints;

        /// <summary>
        /// Gets the bounding box for this section.
        /// </summary>
        public BoundingBox2f BoundingBox
        {
            get
            {
                // The box is built on the first read from whatever points exist at that moment,
                // and the same instance is returned afterwards. With no points it stays as a
                // default-constructed BoundingBox2f that has never been expanded.
                if (m_boundingBox == null)
                {
                    m_boundingBox = new BoundingBox2f();
                    if (VectorMapPoints != null)
                    {
                        foreach (Vector2f point in VectorMapPoints)
                        {
                            m_boundingBox.Expand(point);
                        }
                    }
                }
                return m_boundingBox;
            }
        }
        private BoundingBox2f m_boundingBox;

        /// <summary>
        /// The area (in m^2) of the section.
        /// </summary>
        public float Area { get; set; }

        /// <summary>
        /// Gets the prop group for this section (if applicable).
        /// </summary>
        public IMapSection PropGroup { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this map section instance is a prop group.
        /// </summary>
        public bool IsPropGroup { get; set; }

        /// <summary>
        /// Gets the various types of neighbours for this map section.
        /// </summary>
        public IList<IMapSection>[] Neighbours { get; protected set; }

        /// <summary>
        /// Each streamable statistic property follows one pattern. SetPropertyValue stores the
        /// value under the given property name, and SetStatLodaded then marks the matching
        /// StreamableMapSectionStat as loaded. Reflection-driven loading in LoadStatsFromDatabase
        /// therefore marks stats loaded simply by invoking these setters.
        /// </summary>
        [StreamableStat("60F833CB-08CB-4D46-BBA7-F9F3565241A1")]
        public bool ExportArchetypes
        {
            get { return m_exportArchetypes; }
            private set
            {
                SetPropertyValue(ref m_exportArchetypes, value, "ExportArchetypes");
                SetStatLodaded(StreamableMapSectionStat.ExportArchetypes, true);
            }
        }
        private bool m_exportArchetypes;

        [StreamableStat("63597796-C27F-4C06-B207-C24EA0C21314")]
        public bool ExportEntities
        {
            get { return m_exportEntities; }
            private set
            {
                SetPropertyValue(ref m_exportEntities, value, "ExportEntities");
                SetStatLodaded(StreamableMapSectionStat.ExportEntities, true);
            }
        }
        private bool m_exportEntities;

        [StreamableStat("2DE21FD7-58AE-4BD9-A433-69EFD66AB258")]
        public ObservableCollection<IMapArchetype> Archetypes
        {
            get { return m_archetypes; }
            private set
            {
                SetPropertyValue(ref m_archetypes, value, "Archetypes");
                SetStatLodaded(StreamableMapSectionStat.Archetypes, true);
            }
        }
        private ObservableCollection<IMapArchetype> m_archetypes;

        [Browsable(false)]
        public IEnumerable<IInteriorArchetype> InteriorArchetypes
        {
            get
            {
                // Filters the loaded Archetypes collection on each enumeration, so it reflects
                // later additions. Archetypes must be assigned first, because LINQ rejects a null
                // source.
                return Archetypes.Where(item => (item is IInteriorArchetype)).Select(item => item as IInteriorArchetype);
            }
        }

        [Browsable(false)]
        public IEnumerable<IMapArchetype> NonInteriorArchetypes
        {
            get
            {
                // This is the complement of InteriorArchetypes over the same collection, so every
                // archetype appears in exactly one of the two sequences.
                return Archetypes.Where(item => !(item is IInteriorArchetype));
            }
        }

        [StreamableStat("C827401F-DC24-4608-842A-831A264EB35F")]
        public ObservableCollection<IEntity> ChildEntities
        {
            get { return m_childEntities; }
            private set
            {
                SetPropertyValue(ref m_childEntities, value, "ChildEntities");
                // This setter marks the stat named Entities, not ChildEntities. That is the
                // identifier ProcessComplexMapSectionStat matches when it routes the dto's entity
                // list here.
                SetStatLodaded(StreamableMapSectionStat.Entities, true);
            }
        }
        private ObservableCollection<IEntity> m_childEntities;

        [StreamableStat("BBB7C480-7982-48AB-BB3B-6AFC41256CDA")]
        public ObservableCollection<ICarGen> CarGens
        {
            get { return m_carGens; }
            private set
            {
                SetPropertyValue(ref m_carGens, value, "CarGens");
                SetStatLodaded(StreamableMapSectionStat.CarGens, true);
            }
        }
        private ObservableCollection<ICarGen> m_carGens;

        [StreamableStat("DABA5F41-06D6-4A43-986A-ED67A204AEBE")]
        public uint CollisionPolygonCount
        {
            get { return m_collisionPolygonCount; }
            private set
            {
                // The total is also built up incrementally by AddCollisionCount. Each increment
                // goes through this setter, so the stat is re-marked as loaded on every addition.
                SetPropertyValue(ref m_collisionPolygonCount, value, "CollisionPolygonCount");
                SetStatLodaded(StreamableMapSectionStat.CollisionPolygonCount, true);
            }
        }
        private uint m_collisionPolygonCount;

        [Browsable(false)]
        [StreamableStat("E349D3AD-FDAE-45FA-B6EE-7AEA5F2954F8")]
        public IList<CollisionInfo> CollisionPolygonCountBreakdown
        {
            get { return m_collisionPolygonCountBreakdown; }
            private set
            {
                // Holds one CollisionInfo per distinct pair of collision flags and primitive type.
                // AddCollisionCount merges into an existing entry instead of adding a duplicate.
                SetPropertyValue(ref m_collisionPolygonCountBreakdown, value, "CollisionPolygonCountBreakdown");
                SetStatLodaded(StreamableMapSectionStat.CollisionPolygonCountBreakdown, true);
            }
        }
        private IList<CollisionInfo> m_collisionPolygonCountBreakdown;

        [StreamableStat("892904FA-943A-4D04-A492-E791D34C4C50")]
        public string LastExportUser
        {
            get { return m_lastExportUser; }
            private set
            {
                SetPropertyValue(ref m_lastExportUser, value, "LastExportUser");
                SetStatLodaded(StreamableMapSectionStat.LastExportUser, true);
            }
        }
        private string m_lastExportUser;

        [StreamableStat("350E385B-C990-4C5F-B209-211878F38A96")]
        public DateTime LastExportTime
        {
            get { return m_lastExportTime; }
            private set
            {
                SetPropertyValue(ref m_lastExportTime, value, "LastExportTime");
                SetStatLodaded(StreamableMapSectionStat.LastExportTime, true);
            }
        }
        private DateTime m_lastExportTime;

        [StreamableStat("4D33D6B2-63A7-44A9-BCA4-89EA564F2D88")]
        public string ExportZipFilepath
        {
            get { return m_exportZipFilepath; }
            private set
            {
                SetPropertyValue(ref m_exportZipFilepath, value, "ExportZipFilepath");
                SetStatLodaded(StreamableMapSectionStat.ExportZipFilepath, true);
            }
        }
        private string m_exportZipFilepath;

        [StreamableStat("55F506C2-6482-4641-B096-C1635F49DC65")]
        public string DCCSourceFilename
        {
            get { return m_DCCSourceFilename; }
            private set
            {
                SetPropertyValue(ref m_DCCSourceFilename, value, "DCCSourceFilename");
                SetStatLodaded(StreamableMapSectionStat.DCCSourceFilename, true);
            }
        }
        private string m_DCCSourceFilename;

        [StreamableStat("7BECF606-D992-4A87-9A6C-DA98C243246B")]
        public IDictionary<string, object> ContainerAttributes
        {
            get { return m_containerAttributes; }
            private set
            {
                // Values are typed objects. On the export path they are copied from the container
                // object's attributes, and on the database path they are parsed from strings by
                // declared type in ProcessContainerAttributeStats.
                SetPropertyValue(ref m_containerAttributes, value, "ContainerAttributes");
                SetStatLodaded(StreamableMapSectionStat.ContainerAttributes, true);
            }
        }
        private IDictionary<string, object> m_containerAttributes;

        [Browsable(false)]
        [StreamableStat("C5B276CC-9FB0-4E1B-9372-9F598B8D3086")]
        public IDictionary<LORVIVIO.Platform.Platform, IMapSectionPlatformStat> PlatformStats
        {
            get { return m_platformStats; }
            private set
            {
                // Keyed by platform. Each value carries summed physical and virtual sizes per file
                // type for that platform's pack file.
                SetPropertyValue(ref m_platformStats, value, "PlatformStats");
                SetStatLodaded(StreamableMapSectionStat.PlatformStats, true);
            }
        }
        private IDictionary<LORVIVIO.Platform.Platform, IMapSectionPlatformStat> m_platformStats;

        [Browsable(false)]
        [StreamableStat("7B03D6E6-FBB4-4A02-B5B7-FE25004B3540")]
        public IDictionary<StatKey, IMapSectionStatistic> AggregatedStats
        {
            get { return m_aggregatedStats; }
            private set
            {
                // Keyed by group, LOD level, entity type and whether the prop group is included.
                // GatherAggregatedStatistics and ProcessAggregateStats each replace the whole
                // dictionary.
                SetPropertyValue(ref m_aggregatedStats, value, "AggregatedStats");
                SetStatLodaded(StreamableMapSectionStat.AggregatedStats, true);
            }
        }
        private IDictionary<StatKey, IMapSectionStatistic> m_aggregatedStats;
        #endregion

        #region Underlying Database Related Properties
        /// <summary>
        /// Gets the type of container attribute that was used to identify the section.
        /// </summary>
        public string ContainerAttributeGuid { get; private set; }

        /// <summary>
        /// A HashSet, so marking a stat loaded twice leaves one entry. Removal by
        /// SetStatLodaded(stat, false) is the only way a stat becomes unloaded again.
        /// </summary>
        private ISet<StreamableStat> LoadedStats { get; set; }
        #endregion

        #region Constructors
        public MapSection(String name, SectionType type, IMapHierarchy hierarchy)
            : base(name, hierarchy)
        {
            // Both constructors create an empty loaded set, so IsStatLoaded reports false for
            // everything until a setter runs.
            this.Type = type;
            this.LoadedStats = new HashSet<StreamableStat>();
        }

        public MapSection(String name, SectionType type, IMapArea parent)
            : base(name, parent)
        {
            this.Type = type;
            this.LoadedStats = new HashSet<StreamableStat>();
        }
        #endregion

        #region Controller Methods
        /// <summary>
        /// Loads all of the available streaming stats from the statistic database.
        /// </summary>
        public void LoadAllStats()
        {
            // Collects every StreamableStat attached to this runtime type's properties. A derived
            // type's extra attributed properties are therefore included.
            this.LoadStats(StreamableStatUtils.GetValuesAssignedToProperties(this.GetType()));
        }

        /// <summary>
        /// When overridden in a derived class, gets all of the streaming stats for the specified
        /// stat names.
        /// </summary>
        public virtual void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            // Passes false for async, so this goes through the same hierarchy request path as
            // RequestStatistics but asks for a synchronous load.
            this.RequestStatistics(statsToLoad, false);
        }

        public void RequestAllStatistics(bool async)
        {
            // Same stat set as LoadAllStats, but the caller chooses whether the hierarchy loads
            // them asynchronously.
            this.RequestStatistics(StreamableStatUtils.GetValuesAssignedToProperties(this.GetType()), async);
        }

        public void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // The hierarchy owns the actual fetching. It is expected to call back into
            // LoadStatsFromDatabase, which skips any stat already marked loaded.
            this.MapHierarchy.RequestStatisticsForSection(this, statsToLoad, async);
        }

        /// <summary>
        /// Returns a value indicating whether the statistics for the specified property have
        /// already been loaded.
        /// </summary>
        public bool IsStatLoaded(StreamableStat stat)
        {
            // Reflects only what the property setters have recorded. A property assigned directly
            // to its backing field would not appear here.
            return this.LoadedStats.Contains(stat);
        }

        /// <summary>
        /// Returns a value indicating whether all of the specified stats have already been loaded.
        /// </summary>
        public bool AreStatsLoaded(IEnumerable<StreamableStat> requestedStats)
        {
            // An empty request yields true, because there is nothing left to load.
            return !this.StatsRequiredForObject(requestedStats).Any();
        }
        #endregion

        #region Static Controller Methods
        /// <summary>
        /// Gets the subset of <paramref name="requestedStats"/> for which this object does not have all of
        /// the relevant data loaded.
        /// </summary>
        /// <param name="requestedStats">
        /// The property names for any stats on this object that should be loaded.
        /// </param>
        /// <returns>
        /// The subset of <paramref name="requestedStats"/> for which this object does not have all of
        /// the relevant data loaded.
        /// </returns>
        /// <remarks>
        /// This object should be checked to make sure that one of the returned objects hasn't just had
        /// its data removed by another thread between this method returning and the calling code
        /// trying to access the data.
        /// </remarks>
        protected IEnumerable<StreamableStat> StatsRequiredForObject(IEnumerable<StreamableStat> requestedStats)
        {
            // This is an iterator, so each IsStatLoaded check runs lazily as the caller
            // enumerates. A stat loaded between creating and enumerating the sequence is not
            // yielded.
            foreach (var stat in requestedStats)
            {
                if (!this.IsStatLoaded(stat))
                {
                    yield return stat;
                }
            }
        }
        #endregion // Static Controller Methods

        #region Loading From Export Data
        /// <summary>
        /// Loads in mainly basic stats (name, exportArchetype, exportInstance)
        /// </summary>
        /// <param name="gv"></param>
        internal void LoadBasicStatsFromExportData(ConfigGameView gv)
        {
            // Searches the whole content tree for nodes named after this section with the "map"
            // type and takes the first. When nothing matches, node is null, the cast gives null
            // and nothing is set.
            ContentNode node = gv.Content.Root.FindAll(this.Name, "map").FirstOrDefault();
            ContentNodeMap map = (ContentNodeMap)node;
            if (map != null)
            {
                // The source file path is the parent group's absolute directory joined with the
                // map node's name.
                this.DCCSourceFilename = Path.Combine(((ContentNodeGroup)map.Parent).AbsolutePath, map.Name);
                this.ExportArchetypes = map.ExportDefinitions;
                this.ExportEntities = map.ExportInstances;

                // Only the first output is considered. If it is not a map zip node,
                // ExportZipFilepath stays unset, and LoadPlatformStatsFromExportData later depends
                // on that value.
                ContentNodeMapZip zipNode = map.Outputs.FirstOrDefault() as ContentNodeMapZip;
                if (zipNode != null)
                {
                    this.ExportZipFilepath = zipNode.Filename;
                }

            }
        }

        /// <summary>
        /// Loads in all the exported stats
        /// </summary>
        /// <param name="gv"></param>
        internal void LoadStatsFromExportData(ConfigGameView gv)
        {
            // This uses the same lookup as LoadBasicStatsFromExportData. The scene XML is expected
            // beside the export zip.
            ContentNode node = gv.Content.Root.FindAll(this.Name, "map").FirstOrDefault();
            ContentNodeMap map = (ContentNodeMap)node;
            if (map != null)
            {
                ContentNodeMapZip zipNode = map.Outputs.FirstOrDefault() as ContentNodeMapZip;
                if (zipNode != null)
                {
                    // Swaps only the extension, so "a.zip" becomes "a.xml" in the same directory.
                    string sceneXmlFilename = Path.ChangeExtension(zipNode.Filename, "xml");
                    this.ParseInternal(sceneXmlFilename, map);
                }
            }
        }

        /// <summary>
        /// Loads in the info about collision (count, breakdown)
        /// </summary>
        /// <param name="gv"></param>
        internal void LoadCollisionStatsFromProcessedData(ConfigGameView gv)
        {
            // Resetting first means repeated calls start again from zero instead of adding to
            // earlier totals, since AddCollisionCount accumulates.
            this.CollisionPolygonCount = 0;
            this.CollisionPolygonCountBreakdown = new List<CollisionInfo>();

            // A missing processed zip node or a missing file leaves the count at zero and the
            // breakdown empty. In either case both stats are still marked loaded by the
            // assignments above.
            ContentNodeMapProcessedZip procesedZip = this.GetProcesedZipNode(gv);
            if (procesedZip != null && File.Exists(procesedZip.Filename))
            {
                using (ZipFile zipfile = ZipFile.Read(procesedZip.Filename))
                {
                    // Only nested archives ending in ".ibn.zip" are opened. Each one holds the
                    // bounds files that are counted.
                    IEnumerable<ZipEntry> results = zipfile.Where(item => (item.FileName.EndsWith(".ibn.zip")));
                    foreach (ZipEntry entry in results)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            entry.Extract(ms);
                            // Extract leaves the stream positioned at its end, so it is rewound
                            // before ZipFile.Read parses it.
                            ms.Position = 0;
                            this.ExtractCollisionDataFromIbnZipFile(ms);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads in the per platform stats info
        /// </summary>
        /// <param name="config"></param>
        internal void LoadPlatformStatsFromExportData(IConfig config)
        {
            // The pack files are opened once per platform target and closed together at the end of
            // this method. ExportZipFilepath must already be set, because each platform path is
            // derived from it.
            IDictionary<LORVIVIO.Platform.Platform, Packfile> packfiles = this.OpenPerPlatformPackfiles(config);
            this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>();
            foreach (KeyValuePair<LORVIVIO.Platform.Platform, Packfile> packfileEntry in packfiles)
            {
                MapSectionPlatformStat platformStat = new MapSectionPlatformStat(packfileEntry.Key);
                // A pack file with no entry list still produces a platform entry, but with no file
                // type sizes.
                if (packfileEntry.Value.Entries != null)
                {
                    foreach (PackEntry entry in packfileEntry.Value.Entries)
                    {
                        FileType[] results = Filename.GetFileTypes(entry.Name);
                        if (results.Length > 0)
                        {
                            // Only the first file type reported for an entry's name is used.
                            // Entries of types outside the five listed here are ignored entirely.
                            FileType type = results[0];
                            if (type == FileType.ZipArchive || type == FileType.Metadata ||
                                type == FileType.ITYP || type == FileType.IMAP ||
                                type == FileType.Unknown)
                            {
                                if (!platformStat.FileTypeSizes.ContainsKey(type))
                                {
                                    platformStat.FileTypeSizes.Add(type, new MemoryStat());
                                }
                                // Sizes are cast to uint and summed per type. For example, two
                                // IMAP entries of 1000 and 500 physical bytes give an IMAP
                                // PhysicalSize of 1500.
                                platformStat.FileTypeSizes[type].PhysicalSize += (uint)entry.PhysicalSize;
                                platformStat.FileTypeSizes[type].VirtualSize += (uint)entry.VirtualSize;
                            }
                        }
                    }
                }
                this.PlatformStats.Add(packfileEntry.Key, platformStat);
            }
            // Closing happens after the dictionary is fully built. Nothing kept in PlatformStats
            // refers back to the pack files.
            this.ClosePerPlaformPackfiles(packfiles);
        }
        #endregion // Loading From Export Data

        #region Aggregation Loading and Saving
        internal void GatherAggregatedStatistics()
        {
            // Builds a fresh dictionary with one statistic for every combination of group, LOD
            // level and entity type. For example, 3 groups, 2 LOD levels and 4 entity types give
            // 24 entries.
            this.AggregatedStats = new Dictionary<StatKey, IMapSectionStatistic>();
            foreach (StatGroup group in Enum.GetValues(typeof(StatGroup)))
            {
                foreach (StatLodLevel lodLevel in Enum.GetValues(typeof(StatLodLevel)))
                {
                    foreach (StatEntityType entityType in Enum.GetValues(typeof(StatEntityType)))
                    {
                        // The final false marks keys that exclude the prop group. The matching
                        // true key below covers this section plus its prop group.
                        StatKey key = new StatKey(group, lodLevel, entityType, false);
                        this.AggregatedStats[key] = new MapSectionStatistic(this, group, lodLevel, entityType);
                        // Prop-group-inclusive keys exist only when a prop group is set, so the
                        // same enum sizes as above give 48 entries instead of 24.
                        if (this.PropGroup != null)
                        {
                            key = new StatKey(group, lodLevel, entityType, true);
                            this.AggregatedStats[key] = new MapSectionStatistic(new IMapSection[]{ this, this.PropGroup }, group, lodLevel, entityType);
                        }
                    }
                }
            }
        }
        #endregion

        #region Map Neighbours
        /// <summary>
        /// Generates all of the various neighours for this map section
        /// </summary>
        public void GenerateNeighbours()
        {
            this.GenerateNeighboursInternal();
        }

        /// <summary>
        /// Sets the prop section which is a MapSection that has all the props attached to a MapSection
        /// that has all the types and entities to make the process of calculating neighbours quicker.
        /// </summary>
        /// <param name="propSection">The MapSection that contains all the props for this MapSection</param>
        public void SetPropGroup(IMapSection propSection)
        {
            // Passing null clears the link and leaves any previously linked section untouched.
            this.PropGroup = propSection;
            if (this.PropGroup != null)
            {
                this.PropGroup.IsPropGroup = true;
                // The prop group receives this section's Neighbours array by reference.
                // GenerateNeighbours replaces that array, so calling this afterwards is what lets
                // the prop group share the generated lists.
                this.PropGroup.SetNeighbours(this.Neighbours);
            }
        }

        /// <summary>
        /// Sets the neighbours for this map section to equal the mentioned neighbours.
        /// </summary>
        /// <param name="neighbours">The neighbours we will set the MapSection to</param>
        public void SetNeighbours(IList<IMapSection>[] neighbours)
        {
            this.Neighbours = neighbours;
        }
        #endregion // Map Neighbours

        #region Database Stat Loading

        /// <summary>
        /// Loads the stat data from a dto object coming from the database
        /// </summary>
        /// <param name="dto"></param>
        internal void LoadStatsFromDatabase(MapSectionStatDto dto, IList<StreamableStat> requestedStats)
        {
            // Both lookups map StreamableStat identifiers to properties by their attributes. A
            // stat only transfers when the dto and the model both declare it.
            IDictionary<StreamableStat, PropertyInfo> localInfo = StreamableStatUtils.GetPropertyInfoLookup(this.GetType());
            IDictionary<StreamableStat, PropertyInfo> dtoInfo = StreamableStatUtils.GetPropertyInfoLookup(dto.GetType());

            // Stats already loaded are skipped, so a value set from export data is not overwritten
            // by the database copy.
            foreach (StreamableStat stat in requestedStats.Where(item => !this.IsStatLoaded(item)))
            {
                if (dtoInfo.ContainsKey(stat) && localInfo.ContainsKey(stat))
                {
                    // Collection and dictionary stats cannot be copied as they stand, because the
                    // dto holds dto types. They are rebuilt into model objects by
                    // ProcessComplexMapSectionStat.
                    if (stat.DtoToModelRequiresProcessing)
                    {
                        this.ProcessComplexMapSectionStat(dto, (Guid)stat);
                    }
                    else
                    {
                        // A plain value is read from the dto and written through the model
                        // property's setter. That setter also marks the stat as loaded.
                        object result = dtoInfo[stat].GetValue(dto, null);
                        localInfo[stat].SetValue(this, result, null);
                    }
                }
                else
                {
                    // A stat declared on only one side is logged and left unloaded, so later
                    // checks still report it as required.
                    Log.Log__Error("One of the MapSectionStat dto class or the model class doesn't have the '{0}' stat marked up.", stat);
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Checks to see if the statistic has been loaded
        /// </summary>
        /// <param name="stat"></param>
        [Conditional("DEBUG")]
        protected void CheckStatLoaded(Guid stat)
        {
        }

        /// <summary>
        /// Sets a value indicating whether the specified stat is loaded.
        /// </summary>
        /// <param name="stat">
        /// The stat whose loaded state is to be set.
        /// </param>
        /// <param name="loaded">
        /// Whether the stat is loaded.
        /// </param>
        protected void SetStatLodaded(StreamableStat stat, bool loaded)
        {
            // Adding an already-present stat or removing an absent one changes nothing.
            if (loaded)
                this.LoadedStats.Add(stat);
            else
                this.LoadedStats.Remove(stat);
        }

        #region Private Methods for Parsing Export Data

        /// <summary>
        /// Parses a sceneXml file
        /// </summary>
        /// <param name="sceneXmlFilename"></param>
        private void ParseInternal(String sceneXmlFilename, ContentNodeMap contentNode)
        {
            // Loads the scene with every option enabled. The content node is passed along with the
            // filename.
            LORVIVIO.SceneXml.LoadOptions options = LORVIVIO.SceneXml.LoadOptions.All;
            Scene scene = new LORVIVIO.SceneXml.Scene(sceneXmlFilename, contentNode, options, true);
            if (scene != null && contentNode != null)
            {
                // Set the section attribute guid based on wether the container attribute was found
                if (scene.Objects.Length > 0 && scene.Objects[0].IsContainer() && Guid.Empty != scene.Objects[0].AttributeGuid)
                {
                    // When the first scene object is a container carrying a non-empty attribute
                    // GUID, that GUID identifies the section.
                    this.ContainerAttributeGuid = scene.Objects[0].AttributeGuid.ToString();
                }
                else
                {
                    // Otherwise the scene's filename is used as the identifier.
                    this.ContainerAttributeGuid = scene.Filename;
                }

                this.LastExportUser = scene.ExportUser;
                this.LastExportTime = scene.ExportTimestamp;

                // Categorising must happen before archetype and entity processing, which both read
                // the categorised lists. Car generators are scanned separately from the raw scene
                // objects.
                ProcessContainerAttributes(scene);
                CategorisedObjects categorisedObjects = CategoriseScene(scene, contentNode);
                ProcessArchetypes(scene, contentNode, categorisedObjects);
                ProcessEntities(scene, contentNode, categorisedObjects.Entities);
                ProcessCarGens(scene);
            }
        }

        private void ProcessContainerAttributes(Scene scene)
        {
            Dictionary<string, object> containerAttributes = new Dictionary<string, object>();
            // The object's name is lower-cased before comparison and this.Name is not, so a match
            // needs a lower-case section name. Only the first matching container is used.
            TargetObjectDef targetObject = scene.Objects.Where(item => (item.Name.ToLower() == this.Name && item.Class == "container")).FirstOrDefault();
            if (targetObject != null)
            {
                containerAttributes.AddRange(targetObject.Attributes);
            }
            // The property is always assigned, even as an empty dictionary, so the stat counts as
            // loaded when no container is found.
            this.ContainerAttributes = containerAttributes;
        }

        private CategorisedObjects CategoriseScene(Scene scene, ContentNodeMap contentNode)
        {
            CategorisedObjects categorisedObjects = new CategorisedObjects();
            // Top-level objects are categorised, and for containers so are their direct children.
            // Deeper descendants are not visited, and objects flagged as not exported are skipped
            // at both levels.
            foreach (TargetObjectDef sceneObject in scene.Objects.Where(item => IsSceneObjectValidToShow(item)))
            {
                CategoriseSceneObject(sceneObject, contentNode, ref categorisedObjects);
                if (sceneObject.IsContainer())
                {
                    foreach (TargetObjectDef child in sceneObject.Children.Where(item => IsSceneObjectValidToShow(item)))
                    {
                        CategoriseSceneObject(child, contentNode, ref categorisedObjects);
                    }
                }
            }
            // Roots are matched only after the full pass, because a fragment's "_frag_" root may
            // appear later in the scene than the fragment itself.
            foreach (TargetObjectDef fragment in categorisedObjects.Fragments)
            {
                bool foundRoot = false;
                if (fragment.SkeletonRoot != null)
                {
                    foundRoot = true;
                    categorisedObjects.FragmentsWithRoots.Add(fragment, fragment.SkeletonRoot);
                }
                else
                {
                    foreach (var fragRoot in categorisedObjects.FragmentRoots)
                    {
                        // A root matches when its name is the fragment's name plus "_frag_", so
                        // fragment "door01" pairs with root "door01_frag_".
                        if (fragRoot.Name == fragment.Name + "_frag_")
                        {
                            foundRoot = true;
                            categorisedObjects.FragmentsWithRoots.Add(fragment, fragRoot);
                            break;
                        }
                    }
                }
                // A fragment with no skeleton root and no named root is paired with itself, so
                // every fragment still yields an archetype.
                if (!foundRoot)
                {
                    categorisedObjects.FragmentsWithRoots.Add(fragment, fragment);
                }
            }
            return categorisedObjects;
        }

        private bool IsSceneObjectValidToShow(TargetObjectDef sceneObject)
        {
            // Both do-not-export flags must be false for an object to be processed.
            return (sceneObject.DontExport() == false && sceneObject.DontExportIDE() == false);
        }

        private static void CategoriseSceneObject(TargetObjectDef sceneObject, ContentNodeMap contentNode, ref CategorisedObjects categorisedObjects)
        {
            // This runs before the dummy check, so a dummy object with this suffix is still
            // recorded as a fragment root.
            if (sceneObject.Name.EndsWith("_frag_"))
            {
                categorisedObjects.FragmentRoots.Add(sceneObject);
            }
            // Dummies leave here, so they become neither archetypes nor entities.
            if (sceneObject.IsDummy() == true)
            {
                return;
            }

            // Archetypes
            if (contentNode.ExportDefinitions)
            {
                // The archetype branches run only when the map exports definitions. Their order
                // matters, because an object is placed by the first branch that matches.
                if (sceneObject.IsCloth())
                {
                    // An object whose drawable LOD has children returns from the whole method. It
                    // is then also skipped by the entity checks further down.
                    if (sceneObject.DrawableLOD.Children != null && sceneObject.DrawableLOD.Children != null && sceneObject.DrawableLOD.Children.Count() != 0)
                    {
                        return;
                    }
                    categorisedObjects.Drawables.Add(sceneObject);
                }
                else if (sceneObject.IsFragment() && sceneObject.IsXRef() == false && sceneObject.IsRefObject() == false && sceneObject.IsInternalRef() == false && sceneObject.IsRefInternalObject() == false)
                {
                    if (sceneObject.DrawableLOD.Children != null && sceneObject.DrawableLOD.Children != null && sceneObject.DrawableLOD.Children.Count() != 0)
                    {
                        return;
                    }
                    // Fragments reach this list only if they are not any kind of reference. Their
                    // roots are paired afterwards in CategoriseScene.
                    categorisedObjects.Fragments.Add(sceneObject);
                }
                else if (sceneObject.IsMilo() == true)
                {
                    // Interiors become InteriorArchetype entries in ProcessArchetypes.
                    categorisedObjects.Interiors.Add(sceneObject);
                }
                else if (sceneObject.IsStatedAnim())
                {
                    // Stated animation objects are grouped by their group-name attribute. An
                    // object without that attribute, or with a non-string value, is ignored.
                    if (sceneObject.Attributes.ContainsKey(AttrNames.OBJ_GROUP_NAME))
                    {
                        string groupName = sceneObject.Attributes[AttrNames.OBJ_GROUP_NAME] as string;
                        if (groupName != null)
                        {
                            // Group keys are lower-cased, so "Door" and "door" share one group and
                            // one archetype.
                            if (!categorisedObjects.AnimGroups.ContainsKey(groupName.ToLower()))
                            {
                                categorisedObjects.AnimGroups.Add(groupName.ToLower(), new List<TargetObjectDef>());

                            }
                            categorisedObjects.AnimGroups[groupName.ToLower()].Add(sceneObject);
                        }
                    }
                }
                else if (sceneObject.IsObject() && sceneObject.IsXRef() == false && sceneObject.IsRefObject() == false && sceneObject.IsInternalRef() == false && sceneObject.IsRefInternalObject() == false)
                {
                    // This is the same LOD-children rule as for cloth and fragments: such objects
                    // leave the method here.
                    if (sceneObject.DrawableLOD.Children != null && sceneObject.DrawableLOD.Children != null && sceneObject.DrawableLOD.Children.Count() != 0)
                    {
                        return;
                    }
                    categorisedObjects.Drawables.Add(sceneObject);
                }
            }

            // Entities
            if (contentNode.ExportInstances && sceneObject.DontExportIPL() == false)
            {
                // Reference objects can be entities but never archetypes. They are added unless
                // they sit under a LOD parent that is not a container LOD reference object.
                if (sceneObject.IsXRef() || sceneObject.IsRefObject() || sceneObject.IsInternalRef() || sceneObject.IsRefInternalObject())
                {
                    // When a LOD parent exists and is not a container LOD reference object, the
                    // object is dropped. With no LOD parent it is always added.
                    if (sceneObject.LOD != null && sceneObject.LOD.Parent != null)
                    {
                        if (sceneObject.LOD.Parent.IsContainerLODRefObject())
                        {
                            categorisedObjects.Entities.Add(sceneObject);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        categorisedObjects.Entities.Add(sceneObject);
                    }
                }
                else if (sceneObject.IsObject())
                {
                    // Plain objects follow the same LOD-parent rule as references.
                    if (sceneObject.LOD != null && sceneObject.LOD.Parent != null)
                    {
                        if (sceneObject.LOD.Parent.IsContainerLODRefObject())
                        {
                            categorisedObjects.Entities.Add(sceneObject);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        categorisedObjects.Entities.Add(sceneObject);
                    }
                }
                else if (sceneObject.IsMilo())
                {
                    // Interior objects are added as entities without any LOD check.
                    categorisedObjects.Entities.Add(sceneObject);
                }
            }
        }

        private void ProcessArchetypes(Scene scene, ContentNodeMap contentNode, CategorisedObjects categorisedObjects)
        {
            // The collection is replaced, so archetypes from an earlier parse are dropped before
            // the new ones are added.
            this.Archetypes = new ObservableCollection<IMapArchetype>();
            List<TargetObjectDef> zeroPolyDrawables = new List<TargetObjectDef>();
            foreach (TargetObjectDef sceneObject in categorisedObjects.Drawables)
            {
                // Zero-polygon drawables are still added as archetypes. They are collected only so
                // that one combined error can be logged.
                if (sceneObject.PolyCount == 0)
                {
                    zeroPolyDrawables.Add(sceneObject);
                }
                IDrawableArchetype newDrawable = new DrawableArchetype(sceneObject.Name, this);
                (newDrawable as DrawableArchetype).LoadStatsFromExportData(sceneObject, scene);
                this.Archetypes.Add(newDrawable);
            }
            if (zeroPolyDrawables.Count > 0)
            {
                LORVIVIO.Base.Logging.Log.Log__Error("The container {0} has the following objects in it that appear " +
                                "to be made up of zero polygons: {1}.  Re-exporting this container will most likely fix this " +
                                "issue.", this.Name, String.Join(", ", zeroPolyDrawables.Select(item => item.Name)));
            }
            // Each fragment is loaded together with the root it was paired with in
            // CategoriseScene, which may be the fragment itself.
            foreach (var kvp in categorisedObjects.FragmentsWithRoots)
            {
                IFragmentArchetype newFragment = new FragmentArchetype(kvp.Key.Name, this);
                (newFragment as FragmentArchetype).LoadStatsFromExportData(kvp.Key, kvp.Value, scene);
                this.Archetypes.Add(newFragment);
            }
            foreach (var worldGroup in categorisedObjects.AnimGroups)
            {
                // One archetype is created per animation group, named after the lower-cased group
                // key with an "_anim" suffix.
                var animArch = new StatedAnimArchetype(worldGroup.Key + "_anim", this);
                animArch.LoadStatsFromExportData(worldGroup.Value, scene);
                this.Archetypes.Add(animArch);
            }
            foreach (TargetObjectDef sceneObject in categorisedObjects.Interiors)
            {
                InteriorArchetype newInterior = new InteriorArchetype(sceneObject.Name, this);
                newInterior.LoadStatsFromExportData(sceneObject, scene);
                // Archetypes are added in a fixed order: drawables, fragments, animation groups,
                // then interiors.
                this.Archetypes.Add(newInterior);
            }
        }

        private void ProcessEntities(Scene scene, ContentNodeMap contentNode, List<TargetObjectDef> instances)
        {
            // The collection is replaced before the loop, so entities from an earlier parse are
            // not kept. Each object is then passed with this section to Creation.ProcessEntity.
            this.ChildEntities = new ObservableCollection<IEntity>();
            foreach (TargetObjectDef sceneObject in instances)
            {
                Creation.ProcessEntity(this, sceneObject);
            }
        }

        private void ProcessCarGens(Scene scene)
        {
            this.CarGens = new ObservableCollection<ICarGen>();
            // Car generators are found directly from the scene, not from the categorised lists.
            // The map's export flags and dummy status therefore do not filter them.
            foreach (TargetObjectDef sceneObject in scene.Objects.Where(item => IsSceneObjectValidToShow(item)))
            {
                if (sceneObject.IsCarGen())
                {
                    CarGen carGen = new CarGen(sceneObject.Name, this);
                    carGen.LoadStatsFromExportData(sceneObject);
                    this.CarGens.Add(carGen);
                }
                // Only one level of container children is searched, matching the depth used by
                // CategoriseScene.
                if (sceneObject.IsContainer())
                {
                    foreach (TargetObjectDef child in sceneObject.Children.Where(item => IsSceneObjectValidToShow(item)))
                    {
                        if (child.IsCarGen())
                        {
                            CarGen carGen = new CarGen(child.Name, this);
                            carGen.LoadStatsFromExportData(child);
                            this.CarGens.Add(carGen);
                        }
                    }
                }
            }
        }

        private CollisionType GetCollisionFlagsForObject(ObjectDef sceneObject)
        {
            CollisionType collisionFlags = CollisionType.None;
            bool noCollision = false;
            bool defaultValue = true;
            String defaultValueStr = "true";

            bool.TryParse(sceneObject.GetProperty<string>(CollisionType.NoCollision.GetUserPropertyName(), "false"), out noCollision);
            if (noCollision)
            {
                collisionFlags |= CollisionType.NoCollision;
                defaultValue = false;
                defaultValueStr = "false";
            }

            foreach (CollisionType type in Enum.GetValues(typeof(CollisionType)))
            {
                if (type != CollisionType.NoCollision)
                {
                    bool value = false;
                    if (!bool.TryParse(sceneObject.GetProperty<string>(type.GetUserPropertyName(), defaultValueStr), out value))
                    {
                        value = defaultValue;
                    }

                    if (value)
                    {
                        collisionFlags |= type;
                    }
                }
            }
            return collisionFlags;
        }

        private IDictionary<LORVIVIO.Platform.Platform, Packfile> OpenPerPlatformPackfiles(IConfig config)
        {
            IDictionary<LORVIVIO.Platform.Platform, Packfile> packfiles = new Dictionary<LORVIVIO.Platform.Platform, Packfile>();
            foreach (KeyValuePair<LORVIVIO.Platform.Platform, ITarget> branchTarget in config.Project.DefaultBranch.Targets)
            {
                LORVIVIO.Platform.Platform thisPlatform = branchTarget.Key;
                ITarget target = branchTarget.Value;

                // Each platform target converts the exported zip path to that platform's
                // equivalent before the pack file is loaded from it.
                String platformZipPath = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(target, this.ExportZipFilepath);
                packfiles[thisPlatform] = new Packfile();
                packfiles[thisPlatform].Load(platformZipPath);
            }
            return packfiles;
        }

        private void ClosePerPlaformPackfiles(IDictionary<LORVIVIO.Platform.Platform, Packfile> packfiles)
        {
            foreach (KeyValuePair<LORVIVIO.Platform.Platform, Packfile> packfileEntry in packfiles)
            {
                // Every pack file opened by OpenPerPlatformPackfiles is closed here.
                packfileEntry.Value.Close();
            }
        }
        #endregion

        private ContentNodeMapProcessedZip GetProcesedZipNode(ConfigGameView gv)
        {
            ContentNodeMapProcessedZip processedZip = null;
            // Follows a chain: the first map node with this name, then its first output as a map
            // zip, then that zip's first output as a processed zip. Any break in the chain returns
            // null.
            ContentNode node = gv.Content.Root.FindAll(this.Name, "map").FirstOrDefault();
            ContentNodeMap map = (ContentNodeMap)node;
            if (map != null)
            {
                ContentNodeMapZip zipNode = map.Outputs.FirstOrDefault() as ContentNodeMapZip;
                if (zipNode != null)
                {
                    processedZip = zipNode.Outputs.FirstOrDefault() as ContentNodeMapProcessedZip;
                }
            }
            return processedZip;
        }

        /// <summary>
        /// Extracts the collision data from the binary mesh file inside the specified stream.
        /// </summary>
        private void ExtractCollisionDataFromIbnZipFile(Stream ibnZipStream)
        {
            using (ZipFile file = ZipFile.Read(ibnZipStream))
            {
                // Only entries ending in ".bnd" are parsed as bounds files. Other entries are
                // ignored.
                IEnumerable<ZipEntry> results = file.Where(item => item.FileName.EndsWith(".bnd"));
                foreach (ZipEntry entry in results)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        entry.Extract(ms);
                        ms.Position = 0;
                        // The stream is rewound after extraction so that BNDFile.Load reads from
                        // the start. The entry name is passed along with the stream.
                        BNDFile boundsFile = BNDFile.Load(entry.FileName, ms);
                        this.ExtractCollisionDataFromBndFile(boundsFile);
                    }
                }
            }
        }

        private void ExtractCollisionDataFromBndFile(BNDFile file)
        {
            // The bounds file's root object is cast to a composite, and each child's bound object
            // is cast to a BVH, whose primitives are counted by kind.
            LORVIVIO.Bounds.Composite composite = (LORVIVIO.Bounds.Composite) file.BoundObject;
            foreach (LORVIVIO.Bounds.CompositeChild child in composite.Children)
            {
                LORVIVIO.Bounds.BVH bvh = (LORVIVIO.Bounds.BVH) child.BoundObject;
                // Each primitive kind is counted separately under the child's collision flags.
                // Kinds with no primitives are dropped inside AddCollisionCount.
                AddCollisionCount(child.CollisionType, CollisionPrimitiveType.Triangle, (uint)bvh.Primitives.OfType<LORVIVIO.Bounds.BVHTriangle>().Count());
                AddCollisionCount(child.CollisionType, CollisionPrimitiveType.Box, (uint)bvh.Primitives.OfType<LORVIVIO.Bounds.BVHBox>().Count());
                AddCollisionCount(child.CollisionType, CollisionPrimitiveType.Sphere, (uint)bvh.Primitives.OfType<LORVIVIO.Bounds.BVHSphere>().Count());
                AddCollisionCount(child.CollisionType, CollisionPrimitiveType.Cylinder, (uint)bvh.Primitives.OfType<LORVIVIO.Bounds.BVHCylinder>().Count());
                AddCollisionCount(child.CollisionType, CollisionPrimitiveType.Capsule, (uint)bvh.Primitives.OfType<LORVIVIO.Bounds.BVHCapsule>().Count());
                AddCollisionCount(child.CollisionType, CollisionPrimitiveType.Quad, (uint)bvh.Primitives.OfType<LORVIVIO.Bounds.BVHQuad>().Count());
            }
        }

        private void AddCollisionCount(BNDFile.CollisionType collisionFlags, CollisionPrimitiveType primitiveType, uint count)
        {
            // Skipping zero counts keeps empty flag and primitive combinations out of the
            // breakdown.
            if (count == 0)
                return;

            // Entries are merged by the exact pair of collision flags and primitive type. For
            // example, two children with the same flags holding 30 and 20 triangles end up as one
            // triangle entry of 50.
            CollisionInfo info = this.CollisionPolygonCountBreakdown.FirstOrDefault(
                item => item.CollisionFlags == collisionFlags && item.PrimitiveType == primitiveType
            );

            if (info == null)
            {
                info = new CollisionInfo(collisionFlags, primitiveType);
                this.CollisionPolygonCountBreakdown.Add(info);
            }
            // The entry count and the section total both grow by the same amount, so the total
            // equals the sum of the breakdown entries.
            info.Count += count;
            this.CollisionPolygonCount += count;
        }
        #endregion

        #region Complex Stat Loading
        /// <param name="dto"></param>
        /// <param name="stat"></param>
        private void ProcessComplexMapSectionStat(MapSectionStatDto dto, Guid stat)
        {
            // Each branch rebuilds one complex stat through its property setter, which also marks
            // it loaded. A stat that matches no branch is neither set nor marked.
            if (stat == (Guid)StreamableMapSectionStat.Archetypes)
            {
                this.ProcessArchetypeStats(dto.Archetypes);
            }
            else if (stat == (Guid)StreamableMapSectionStat.Entities)
            {
                this.ProcessEntityStats(dto.Entities);
            }
            else if (stat == (Guid)StreamableMapSectionStat.CarGens)
            {
                this.ProcessCarGenStats(dto.CarGens);
            }
            else if (stat == (Guid)StreamableMapSectionStat.ContainerAttributes)
            {
                this.ProcessContainerAttributeStats(dto.ContainerAttributes);
            }
            else if (stat == (Guid)StreamableMapSectionStat.CollisionPolygonCountBreakdown)
            {
                this.ProcessCollisionPolyCountStats(dto.CollisionPolygonCountBreakdown);
            }
            else if (stat == (Guid)StreamableMapSectionStat.PlatformStats)
            {
                this.ProcessPlatformStats(dto.PlatformStats);
            }
            else if (stat == (Guid)StreamableMapSectionStat.AggregatedStats)
            {
                this.ProcessAggregateStats(dto.AggregatedStats);
            }
        }

        private void ProcessArchetypeStats(IEnumerable<BasicArchetypeStatDto> archetypeDtos)
        {
            // The collection is replaced and filled between BeginUpdate and EndUpdate. Only names
            // are restored here, not per-archetype statistics.
            this.Archetypes = new ObservableCollection<IMapArchetype>();
            this.Archetypes.BeginUpdate();
            // Archetypes are added grouped by dto type: drawables, fragments, interiors, then
            // stated animations. The order in the dto list is not kept.
            foreach (BasicDrawableArchetypeStatDto drawable in archetypeDtos.OfType<BasicDrawableArchetypeStatDto>())
            {
                this.Archetypes.Add(new DrawableArchetype(drawable.Name, this));
            }
            foreach (BasicFragmentArchetypeStatDto drawable in archetypeDtos.OfType<BasicFragmentArchetypeStatDto>())
            {
                this.Archetypes.Add(new FragmentArchetype(drawable.Name, this));
            }
            foreach (BasicInteriorArchetypeStatDto drawable in archetypeDtos.OfType<BasicInteriorArchetypeStatDto>())
            {
                this.Archetypes.Add(new InteriorArchetype(drawable.Name, this));
            }
            foreach (BasicStatedAnimArchetypeStatDto drawable in archetypeDtos.OfType<BasicStatedAnimArchetypeStatDto>())
            {
                this.Archetypes.Add(new StatedAnimArchetype(drawable.Name, this));
            }
            this.Archetypes.EndUpdate();
        }

        private void ProcessEntityStats(IEnumerable<BasicEntityStatDto> entityDtos)
        {
            this.ChildEntities = new ObservableCollection<IEntity>();
            this.ChildEntities.BeginUpdate();
            // Lookups into the hierarchy's shared archetype table are done under a lock on that
            // table.
            lock (MapHierarchy.ArchetypeLookup)
            {
                foreach (BasicEntityStatDto entity in entityDtos)
                {
                    // Archetypes are looked up by lower-cased name. An entity whose archetype is
                    // not in the table is logged and skipped.
                    if (MapHierarchy.ArchetypeLookup.ContainsKey(entity.ArchetypeName.ToLower()))
                    {
                        IArchetype archetype = MapHierarchy.ArchetypeLookup[entity.ArchetypeName.ToLower()];
                        // The new entity is not stored here. It receives its archetype and this
                        // section as parent in its constructor.
                        new Entity(entity.Name, archetype, this);
                    }
                    else
                    {
                        Log.Log__Warning("Archetype '{0}' wasn't found in the archetype look up for entity '{1}'.", entity.ArchetypeName, entity.Name);
                    }
                }
            }
            this.ChildEntities.EndUpdate();
        }

        private void ProcessCarGenStats(IEnumerable<CarGenStatDto> carGenDtos)
        {
            this.CarGens = new ObservableCollection<ICarGen>();
            this.CarGens.BeginUpdate();
            foreach (CarGenStatDto carGen in carGenDtos)
            {
                // Unlike archetypes, each car generator also loads its own values from its dto.
                CarGen newCarGen = new CarGen(carGen.Name, this);
                newCarGen.LoadStatsFromDatabase(carGen);
                this.CarGens.Add(newCarGen);
            }
            this.CarGens.EndUpdate();
        }

        private void ProcessContainerAttributeStats(IEnumerable<MapSectionAttributeStatDto> attributeDtos)
        {
            // The dictionary is replaced, so attributes from any earlier load are dropped.
            this.ContainerAttributes = new Dictionary<string, object>();
            object value;
            foreach (MapSectionAttributeStatDto attribute in attributeDtos)
            {
                value = null;
                try
                {
                    // The declared type is matched case-insensitively. For example, a type of
                    // "Int32" with value "42" gives the integer 42.
                    switch (attribute.Type.ToLower())
                    {
                        case "string":
                            value = attribute.Value;
                            break;
                        case "boolean":
                            value = Boolean.Parse(attribute.Value);
                            break;
                        case "int32":
                            value = Int32.Parse(attribute.Value);
                            break;
                        case "uint32":
                            value = UInt32.Parse(attribute.Value);
                            break;
                        case "int64":
                            value = Int64.Parse(attribute.Value);
                            break;
                        case "uint64":
                            value = UInt64.Parse(attribute.Value);
                            break;
                        case "float":
                            value = Single.Parse(attribute.Value);
                            break;
                        case "double":
                            value = Double.Parse(attribute.Value);
                            break;
                        default:
                            Log.Log__Warning("Unable to determine the type of container attribute for '{0}' with type '{1}'.", attribute.Name, attribute.Type);
                            break;
                    }
                }
                catch
                {
                    // Parse failures are caught per attribute, logged, and leave the value null,
                    // so one bad attribute does not stop the rest.
                    Log.Log__Warning("Unable to parse the '{0}' string value into a '{1}' object.", attribute.Value, attribute.Type);
                    value = null;
                }
                // A null value, whether from an unknown type, a failed parse or a null string,
                // leaves the attribute out of the dictionary.
                if (value != null)
                {
                    this.ContainerAttributes.Add(attribute.Name, value);
                }
            }
        }

        private void ProcessCollisionPolyCountStats(List<CollisionPolyStatDto> collisionDtos)
        {
            this.CollisionPolygonCountBreakdown = new List<CollisionInfo>();
            foreach (CollisionPolyStatDto dto in collisionDtos)
            {
                // The dto's flags are converted through int into the bounds file's collision type.
                // The stored polygon count is used as it is, and the section total is not
                // recomputed here.
                CollisionInfo info = new CollisionInfo((BNDFile.CollisionType)(int)dto.CollisionFlags, dto.PrimitiveType);
                info.Count = dto.PolygonCount;
                this.CollisionPolygonCountBreakdown.Add(info);
            }
        }

        private void ProcessPlatformStats(List<MapSectionPlatformStatDto> platformDtos)
        {
            this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>();
            foreach (var dto in platformDtos)
            {
                MapSectionPlatformStat platformStat = new MapSectionPlatformStat(dto.Platform.Value);
                foreach (var memoryDto in dto.FileTypeSizes)
                {
                    // Assigning through the indexer means a repeated file type in the dto
                    // overwrites the earlier size instead of adding to it.
                    platformStat.FileTypeSizes[memoryDto.FileType.Value] = new MemoryStat(memoryDto.MemorySat.PhysicalSize, memoryDto.MemorySat.VirtualSize);
                }
                // Platforms are added with Add, one entry per dto.
                this.PlatformStats.Add(dto.Platform.Value, platformStat);
            }
        }

        private void ProcessAggregateStats(List<MapSectionAggregateStatDto> aggregateDtos)
        {
            this.AggregatedStats = new Dictionary<StatKey, IMapSectionStatistic>();
            foreach (var dto in aggregateDtos)
            {
                // The key is rebuilt from the dto's four fields, and the statistic loads its
                // values from the same dto.
                StatKey key = new StatKey(dto.Group, dto.LodLevel, dto.EntityType, dto.IncludesPropGroup);
                MapSectionStatistic stat = new MapSectionStatistic();
                stat.LoadStatsFromDatabase(dto);
                this.AggregatedStats.Add(key, stat);
            }
        }
        #endregion

        #region Neighbouring code

        /// <summary>
        /// Generates all of the various lists this map section has
        /// </summary>
        private void GenerateNeighboursInternal()
        {
            // One list is allocated for each NeighbourMode value and indexed by the enum's integer
            // value. The lists stay empty when the section has no outline.
            this.Neighbours = new List<IMapSection>[Enum.GetValues(typeof(NeighbourMode)).Length];
            for (int idx = 0; idx < Enum.GetValues(typeof(NeighbourMode)).Length; ++idx)
            {
                this.Neighbours[idx] = new List<IMapSection>();
            }

            // An empty or missing outline leaves all three lists empty, as allocated above.
            if (this.VectorMapPoints != null && this.VectorMapPoints.Any())
            {
                //Setup various area use for determining neighbours
                BoundingBox2f expandedBounds = new BoundingBox2f(this.BoundingBox);
                // The box is padded by 20 along its longer axis, and by 0.3 of the width and
                // height difference on each side of its shorter axis. For example, a 100 by 40 box
                // becomes 140 wide and 76 tall.
                if (expandedBounds.Width > expandedBounds.Height)
                {
                    expandedBounds.Min.X -= 20;
                    expandedBounds.Max.X += 20;
                    expandedBounds.Min.Y -= (expandedBounds.Width - expandedBounds.Height) * 0.3f;
                    expandedBounds.Max.Y += (expandedBounds.Width - expandedBounds.Height) * 0.3f;
                }
                else if (expandedBounds.Height > expandedBounds.Width)
                {
                    expandedBounds.Min.Y -= 20;
                    expandedBounds.Max.Y += 20;
                    expandedBounds.Min.X -= (expandedBounds.Height - expandedBounds.Width) * 0.3f;
                    expandedBounds.Max.X += (expandedBounds.Height - expandedBounds.Width) * 0.3f;
                }
                else
                {
                    // A square box is padded by 20 on all four sides.
                    expandedBounds.Min.X -= 20;
                    expandedBounds.Min.Y -= 20;
                    expandedBounds.Max.X += 20;
                    expandedBounds.Max.Y += 20;
                }
                // The coarse first test compares bounding circles, which is cheaper than testing
                // polygon edges.
                BoundingCirclef expandedBoundsCircle = new BoundingCirclef(expandedBounds);

                //Generate list of segments for determining overlapping areas
                List<KeyValuePair<Vector2f, Vector2f>> ourSegments = new List<KeyValuePair<Vector2f, Vector2f>>();
                for (int ii = 0; ii < this.VectorMapPoints.Count; ++ii)
                {
                    // The last point joins back to the first, so an outline of n points gives n
                    // closed segments.
                    Vector2f p2 = ii == this.VectorMapPoints.Count - 1 ? this.VectorMapPoints[0] : this.VectorMapPoints[ii + 1];
                    ourSegments.Add(new KeyValuePair<Vector2f, Vector2f>(this.VectorMapPoints[ii], p2));
                }

                //Check for intersection with all sections which have already had their points generated
                foreach (MapSection section in this.MapHierarchy.AllSections.Where(sec => sec != this && sec != this.PropGroup && sec.VectorMapPoints != null && sec.VectorMapPoints.Count > 0))
                {
                    // Each candidate already has outline points and is neither this section nor
                    // its prop group. Its circle comes from its own bounding box, which is not
                    // expanded.
                    BoundingCirclef circle = new BoundingCirclef(section.BoundingBox);
                    if (expandedBoundsCircle.Intersects(circle))
                    {
                        // The three lists are nested: every Actual neighbour is also an
                        // ExpandedBoundingBox neighbour, and every ExpandedBoundingBox neighbour
                        // is also a BoundingBox neighbour.
                        this.Neighbours[(int)NeighbourMode.BoundingBox].Add(section);

                        //use grids to get info
                        if (this.Intersect(section.VectorMapPoints, expandedBounds.Min, expandedBounds.Max) == true)
                        {
                            // The second tier requires at least one edge of the other section's
                            // outline to cross the expanded box.
                            this.Neighbours[(int)NeighbourMode.ExpandedBoundingBox].Add(section);
                            foreach (KeyValuePair<Vector2f, Vector2f> segment in ourSegments)
                            {
                                float u = this.DistanceSquared(section.VectorMapPoints, segment);
                                // The threshold is squared, so 100 * 100 means any part of the
                                // other outline lying within 100 units of one of this section's
                                // edges. The loop stops at the first hit, so a section is added at
                                // most once.
                                if (u < (100 * 100))
                                {
                                    this.Neighbours[(int)NeighbourMode.Actual].Add(section);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines the area of the non self intersecting polygon we use
        /// to define the map section. This is calulated in square metres.
        /// </summary>
        /// <returns>The area of the polygon in square metres</returns>
        private float CalculateSectionArea()
        {
            float area = 0;
            if (VectorMapPoints != null)
            {
                //Find the center point of our node all the nodes move relative to this
                Vector2f centerPoint = new Vector2f();
                foreach (Vector2f point in VectorMapPoints)
                {
                    centerPoint.X += point.X;
                    centerPoint.Y += point.Y;
                }
                // The centroid is the plain average of the vertices. The shoelace sum is taken
                // relative to it to keep the products small.
                centerPoint = new Vector2f((float)(centerPoint.X / VectorMapPoints.Count), (float)(centerPoint.Y / VectorMapPoints.Count));

                //Calculate the relative points to the center point (we need this because points with similiar x and y can give false total areas)
                List<Vector2f> relativePoints = new List<Vector2f>(VectorMapPoints.Count);
                foreach (Vector2f vertex in VectorMapPoints)
                {
                    relativePoints.Add(new Vector2f(vertex.X - centerPoint.X, vertex.Y - centerPoint.Y));
                }

                //Calculate the area based on the shoelace method (this assumes the points were not self instersecting)
                for (int ii = 0; ii < relativePoints.Count; ++ii)
                {
                    Vector2f p1 = relativePoints[ii];
                    Vector2f p2 = ii == relativePoints.Count - 1 ? relativePoints[0] : relativePoints[ii + 1];
                    // These are shoelace terms. For a 10 by 10 square at the origin, the centred
                    // corners give four terms of 50, a sum of 200 and an area of 100.
                    float curValue = (p1.X * p2.Y) - (p2.X * p1.Y);
                    area += curValue;
                }
                // Halving completes the shoelace formula. A clockwise outline gives a negative
                // sum, which is flipped to positive below. An empty list gives 0.
                area *= 0.5f;

                //Ensure this returns a value greater than 0
                if (area < 0)
                    area = -area;
            }
            return area;
        }

        /// <summary>
        /// Determines if any of the specified points intersect with the specified bounding
        /// sphere.
        /// </summary>
        /// <param name="points">The list of points that should be checked as intersecting.</param>
        /// <param name="center">The center point for the bounding sphere.</param>
        /// <param name="radiusSquared">The radius squared for the bounding sphere.</param>
        /// <returns>
        /// True if one of the points intersect with the bounding sphere; otherwise false.
        /// </returns>
        private bool Intersect(IList<Vector2f> points, Vector2f center, float radiusSquared)
        {
            List<KeyValuePair<Vector2f, Vector2f>> segments = new List<KeyValuePair<Vector2f, Vector2f>>();
            for (int p1index = 0; p1index < points.Count; p1index++)
            {
                Vector2f p2 = (p1index == points.Count - 1) ? points[0] : points[p1index + 1];
                segments.Add(new KeyValuePair<Vector2f, Vector2f>(points[p1index], p2));
            }

            foreach (KeyValuePair<Vector2f, Vector2f> seg in segments)
            {
                if (DistanceSquared(center, seg) <= radiusSquared)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if any of the specified points intersect with the specified
        /// bounding box.
        /// </summary>
        /// <param name="points">The list of points that should be checked as intersecting.</param>
        /// <param name="min">The minimum point for the bounding box.</param>
        /// <param name="max">The maximum point for the bounding box.</param>
        /// <returns>
        /// True if one of the points intersect with the bounding box; otherwise false.
        /// </returns>
        private bool Intersect(IList<Vector2f> points, Vector2f min, Vector2f max)
        {
            // Builds the polygon's closed edges and reports true as soon as any edge overlaps the
            // box. A polygon lying wholly inside the box also returns true, because its edges
            // overlap it.
            List<KeyValuePair<Vector2f, Vector2f>> segments = new List<KeyValuePair<Vector2f, Vector2f>>();
            for (int p1index = 0; p1index < points.Count; p1index++)
            {
                Vector2f p2 = (p1index == points.Count - 1) ? points[0] : points[p1index + 1];
                segments.Add(new KeyValuePair<Vector2f, Vector2f>(points[p1index], p2));
            }

            foreach (KeyValuePair<Vector2f, Vector2f> seg in segments)
            {
                if (Intersect(seg, min, max))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the specified segment intersects with the specified bounding box.
        /// </summary>
        /// <param name="s">The segment to test.</param>
        /// <param name="min">The minimum point for the bounding box.</param>
        /// <param name="max">The maximum point for the bounding box.</param>
        /// <returns>
        /// True if the segment intersects with the bounding box; otherwise - false.
        /// </returns>
        private bool Intersect(KeyValuePair<Vector2f, Vector2f> s, Vector2f min, Vector2f max)
        {
            // The segment's x range is ordered and then clipped to the box. If nothing remains,
            // the segment lies wholly to one side of the box.
            double xPtMin = (double)s.Key.X;
            double xPtMax = (double)s.Value.X;
            if (s.Key.X > s.Value.X)
            {
                xPtMin = (double)s.Value.X;
                xPtMax = (double)s.Key.X;
            }
            if (xPtMax > max.X) { xPtMax = max.X; }
            if (xPtMin < min.X) { xPtMin = min.X; }
            if (xPtMin > xPtMax) return false;

            double yPtMin = (double)s.Key.Y;
            double yPtMax = (double)s.Value.Y;
            double dx = (double)(s.Value.X - s.Key.X);
            // For a segment that is not near-vertical, y is evaluated from the line equation at
            // the clipped x ends. For a near-vertical one, the endpoint y values are used as they
            // are.
            if (Math.Abs(dx) > 0.0000001)
            {
                double a = (double)((s.Value.Y - s.Key.Y) / dx);
                double b = (double)(s.Key.Y - a * s.Key.X);
                yPtMin = (double)(a * xPtMin + b);
                yPtMax = (double)(a * xPtMax + b);
            }
            if (yPtMin > yPtMax)
            {
                double temp = yPtMax;
                yPtMax = yPtMin;
                yPtMin = temp;
            }
            if (yPtMax > max.Y) { yPtMax = max.Y; }
            if (yPtMin < min.Y) { yPtMin = min.Y; }
            // For example, segment (0,0)-(10,10) against a box from (5,-1) to (20,3): x clips to
            // 5..10, y becomes 5..10, clipped to 5..3, which is empty, so the result is false.
            if (yPtMin > yPtMax) return false;
            return true;
        }

        /// <summary>
        /// Gets the distance squared value between a set of points and a segment
        /// </summary>
        /// <param name="points">The set of points which define our bounds we are testing</param>
        /// <param name="segment">The segment we are testing against</param>
        /// <returns>The distance squared between both</returns>
        private float DistanceSquared(IList<Vector2f> points, KeyValuePair<Vector2f, Vector2f> segment)
        {
            // Returns the smallest squared distance from the given segment to any closed edge of
            // the polygon. With no points it returns float.MaxValue.
            List<KeyValuePair<Vector2f, Vector2f>> ourSegments = new List<KeyValuePair<Vector2f, Vector2f>>();
            for (int ii = 0; ii < points.Count; ++ii)
            {
                Vector2f p2 = ii == points.Count - 1 ? points[0] : points[ii + 1];
                ourSegments.Add(new KeyValuePair<Vector2f, Vector2f>(points[ii], p2));
            }

            float minDistanceSquared = float.MaxValue;
            foreach (KeyValuePair<Vector2f, Vector2f> curSeg in ourSegments)
            {
                minDistanceSquared = Math.Min(this.DistanceSquared(curSeg, segment), minDistanceSquared);
            }
            return minDistanceSquared;
        }

        /// <summary>
        /// Gets the distance squared value between two specified segments
        /// </summary>
        /// <param name="seg1">The first segment we are testing</param>
        /// <param name="seg2">The second segment we are testing</param>
        /// <returns>The squared distance between the two</returns>
        private float DistanceSquared(KeyValuePair<Vector2f, Vector2f> seg1, KeyValuePair<Vector2f, Vector2f> seg2)
        {
            // With r as the vector between the two start points, a and e are the squared lengths,
            // f is the dot product of the directions, and c and b are the directions dotted with
            // r. The closest-point parameters s and t are kept as numerator and denominator pairs
            // until the end.
            Vector2f d1 = new Vector2f(seg1.Value.X - seg1.Key.X, seg1.Value.Y - seg1.Key.Y);
            Vector2f d2 = new Vector2f(seg2.Value.X - seg2.Key.X, seg2.Value.Y - seg2.Key.Y);
            Vector2f r = new Vector2f(seg1.Key.X - seg2.Key.X, seg1.Key.Y - seg2.Key.Y);
            float a = d1.X * d1.X + d1.Y * d1.Y;
            float e = d2.X * d2.X + d2.Y * d2.Y;
            float f = d2.X * d1.X + d2.Y * d1.Y;
            float c = d1.X * r.X + d1.Y * r.Y;
            float b = d2.X * r.X + d2.Y * r.Y;
            // The denominator comes from the two directions and is zero for parallel segments. The
            // branches below choose and clamp s and t toward the segment ends instead of dividing
            // by it directly.
            float denom = a * e - f * f;

            float s, t;
            float num = denom;
            float numS = denom;
            float numT = denom;
            if (denom < 0.0f)
            {
                s = 0.0f;
                num = 1.0f;
                numT = e;
                numS = b;
            }
            else
            {
                s = f * b - e * c;
                numS = a * b - f * c;
                if (s < 0.0)
                {
                    s = 0.0f;
                    numT = e;
                    numS = b;
                }
                else if (s > num)
                {
                    s = num;
                    numS = b + f;
                    numT = e;
                }
            }

            // When the t numerator falls outside its range, t is pinned to an end and s is
            // re-derived for that end, limited to the range 0 to a.
            if (numS < 0.0)
            {
                numS = 0.0f;
                if (-c < 0.0)
                {
                    s = 0.0f;
                }
                else if (-c > a)
                {
                    s = num;
                }
                else
                {
                    s = -c;
                    num = a;
                }
            }
            else if (numS > numT)
            {
                numS = numT;
                if ((-c + f) < 0.0)
                {
                    s = 0.0f;
                }
                else if (-c + f > a)
                {
                    s = num;
                }
                else
                {
                    s = (-c + f);
                    num = a;
                }
            }
            // Numerators smaller than 1e-7 give a parameter of 0 without dividing, which avoids a
            // 0/0 division when the matching denominator is also 0.
            s = (Math.Abs(s) < 0.0000001 ? 0.0f : s / num);
            t = (Math.Abs(numS) < 0.0000001 ? 0.0f : numS / numT);

            Vector2f diff1 = new Vector2f(t * d2.X, t * d2.Y);
            Vector2f diff2 = new Vector2f(s * d1.X, s * d1.Y);
            Vector2f diff = new Vector2f(r.X + diff2.X - diff1.X, r.Y + diff2.Y - diff1.Y);
            // The result is the squared length of r + s·d1 − t·d2, the gap between the chosen
            // points on the two segments.
            return diff.X * diff.X + diff.Y * diff.Y;
        }

        /// <summary>
        /// Gets the distance squared value between a specified point and a segment
        /// </summary>
        /// <param name="p">The point we are testing</param>
        /// <param name="l">The segment we are testing against</param>
        /// <returns>The squared distance between the two</returns>
        private float DistanceSquared(Vector2f p, KeyValuePair<Vector2f, Vector2f> l)
        {
            // A zero-length segment is treated as a single point.
            float l2 = this.DistanceSquared(l.Key, l.Value);
            if (l2 == 0.0)
                return this.DistanceSquared(p, l.Key);
            Vector2f pl = new Vector2f((p.X - l.Key.X), (p.Y - l.Key.Y));
            Vector2f ll = new Vector2f((l.Value.X - l.Key.X), (l.Value.Y - l.Key.Y));
            // t is the projection of the point onto the segment as a fraction of its length. For
            // example, point (5,5) against (0,0)-(10,0) gives t = 50/100 = 0.5, a projection at
            // (5,0) and a squared distance of 25.
            float t = (pl.X * ll.X + pl.Y * ll.Y) / l2;
            if (t < 0.0f)
                return this.DistanceSquared(p, l.Key);
            if (t > 1.0)
                return this.DistanceSquared(p, l.Value);
            // Values of t below 0 or above 1 were already resolved to the nearer endpoint, so here
            // the projection lies on the segment.
            Vector2f projection = new Vector2f((float)(l.Key.X + t * ll.X), (float)(l.Key.Y + t * ll.Y));
            return this.DistanceSquared(p, projection);
        }

        /// <summary>
        /// Gets the distance squared between two points
        /// </summary>
        /// <param name="p1">The first point to test</param>
        /// <param name="p2">The second point to test</param>
        /// <returns>The squared distance between the points</returns>
        private float DistanceSquared(Vector2f p1, Vector2f p2)
        {
            // The square root is never taken, so callers compare against squared thresholds such
            // as 100 * 100.
            return ((p1.X - p2.X) * (p1.X - p2.X)) + ((p1.Y - p2.Y) * (p1.Y - p2.Y));
        }

        #endregion // Neighbouring code

        #region Object Overrides

        public override string ToString()
        {
            // Formats as "Map Section: [name]" followed directly by the hash, with no separator.
            return String.Format("Map Section: [{0}]{1}", this.Name, this.Hash);
        }
        #endregion // Object Overrides
    } // MapSection
}
