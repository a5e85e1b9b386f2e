/*
 * Loads statistics onto map sections, archetypes, rooms and entities, drawing on one of two
 * sources. The source is chosen by the type of the map hierarchy that the first object belongs to:
 * export data for an ExportDataMapHierarchy, or the build statistics service for a
 * SingleBuildMapHierarchy. The public LoadStats overloads drop empty requests, dispatch on the
 * hierarchy and queue MapTask objects through the base ExecuteTask, either asynchronously or not.
 * ProcessTasks drains the base TaskQueue on a worker thread and runs one task at a time.
 * CreateLoadTask instead builds a tree of CompositeTask and ActionTask for the caller to chain.
 * Load steps check AreRequestedStatsLoaded first, so stats that are already present are not
 * fetched again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Threading;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using System.Threading;
using LORVIVIO.Base.Collections;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Model.Map3
{

    /// <summary>
    /// Map Statistics streaming coordinator; deals with streaming map statistics.
    /// </summary>
    public class MapStatStreamingCoordinator : StatStreamingCoordinatorBase
    {
        #region Properties
        /// <summary>
        /// ProcessTasks formats this value into the worker thread's name, which gives "Map Stat
        /// Streaming Coordinator".
        /// </summary>
        protected override string CoordinatorName
        {
            get { return "Map"; }
        }

        /// <summary>
        /// Client instance for the build level statistics.
        /// </summary>
        private BuildClient BuildClient
        {
            get
            {
                // The client is created on first access and then reused for every database fetch
                // in this class; Dispose closes it.
                if (m_buildClient == null)
                {
                    m_buildClient = new BuildClient();
                }

                // Every batch fetch below goes through this one instance.
                return m_buildClient;
            }
        }
        /// <summary>
        /// Stays null until the BuildClient property is first read.
        /// </summary>
        private BuildClient m_buildClient;
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor; requires the game view to access map hierarchy.
        /// </summary>
        /// <param name="gv"></param>
        public MapStatStreamingCoordinator(ConfigGameView gv)
            : base(gv)
        {
        }
        #endregion // Constructor

        #region Public Functions
        /// <summary>
        /// Request the specified map stats be loaded.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // An empty object list or an empty stat list returns before the hierarchy is looked
            // up, so First() below always has an element.
            if (!sections.Any() || !requestedStats.Any())
            {
                return;
            }

            // Only the first section's hierarchy decides the source, so every section passed in
            // one call must belong to the same hierarchy; the rest are not checked.
            IMapHierarchy hierarchy = sections.First().MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                // Export-data sections are split into per-section tasks below, each queued
                // separately.
                this.LoadExportStats(sections, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                // Database loads are batched: all sections that still need stats share one service
                // request.
                this.LoadDatabaseStats(sections, requestedStats, async);
            }
            else
            {
                // Any hierarchy type other than the two handled here throws, and nothing is loaded
                // or queued.
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request the specified archetype stats be loaded.
        /// </summary>
        /// <param name="archetypes"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(IEnumerable<IMapArchetype> archetypes, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // The same empty-input guard as the section overload, so First() is safe below.
            if (!archetypes.Any() || !requestedStats.Any())
            {
                return;
            }

            // An archetype reaches its hierarchy through its parent section, and the first
            // archetype stands for the whole collection.
            IMapHierarchy hierarchy = archetypes.First().ParentSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(archetypes, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(archetypes, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request the specified drawable stats be loaded.
        /// </summary>
        /// <param name="drawables"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(IEnumerable<IDrawableArchetype> drawables, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // Returns without doing anything when there are no drawables or no stats.
            if (!drawables.Any() || !requestedStats.Any())
            {
                return;
            }

            // As with archetypes, the first drawable's parent section supplies the hierarchy for
            // the whole batch.
            IMapHierarchy hierarchy = drawables.First().ParentSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(drawables, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(drawables, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request the specified fragment stats be loaded.
        /// </summary>
        /// <param name="fragments"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(IEnumerable<IFragmentArchetype> fragments, IEnumerable<StreamableStat> requestedStats,
            bool async)
        {
            // Returns without doing anything when there are no fragments or no stats.
            if (!fragments.Any() || !requestedStats.Any())
            {
                return;
            }

            // The first fragment's parent section decides the source for every fragment passed in.
            IMapHierarchy hierarchy = fragments.First().ParentSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(fragments, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(fragments, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown weapon collection type encountered.");
            }
        }

        /// <summary>
        /// Request the specified interior stats be loaded.
        /// </summary>
        /// <param name="interiors"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(IEnumerable<IInteriorArchetype> interiors, IEnumerable<StreamableStat> requestedStats,
            bool async)
        {
            // Returns without doing anything when there are no interiors or no stats.
            if (!interiors.Any() || !requestedStats.Any())
            {
                return;
            }

            // The first interior's parent section decides the source for every interior passed in.
            IMapHierarchy hierarchy = interiors.First().ParentSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(interiors, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(interiors, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request the specified stated anim stats be loaded.
        /// </summary>
        /// <param name="statedAnims"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(IEnumerable<IStatedAnimArchetype> statedAnims,
            IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // Returns without doing anything when there are no stated anims or no stats.
            if (!statedAnims.Any() || !requestedStats.Any())
            {
                return;
            }

            // The first stated anim's parent section decides the source for every item passed in.
            IMapHierarchy hierarchy = statedAnims.First().ParentSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(statedAnims, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(statedAnims, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request the specified room stats be loaded.
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(
            IEnumerable<IRoom> rooms, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // Returns without doing anything when there are no rooms or no stats.
            if (!rooms.Any() || !requestedStats.Any())
            {
                return;
            }

            // A room sits two levels below its section, so the hierarchy is reached through
            // ParentArchetype and then ParentSection.
            IMapHierarchy hierarchy = rooms.First().ParentArchetype.ParentSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(rooms, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(rooms, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request the specified entity stats be loaded.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="requestedStats"></param>
        public void LoadStats(
            IEnumerable<IEntity> entities, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            if (!entities.Any() || !requestedStats.Any())
            {
                return;
            }

            // An entity reaches its hierarchy through ContainingSection instead of a parent
            // archetype.
            IMapHierarchy hierarchy = entities.First().ContainingSection.MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                this.LoadExportStats(entities, requestedStats, async);
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                this.LoadDatabaseStats(entities, requestedStats, async);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }

        /// <summary>
        /// Request that the specified map stat load task is created
        /// and handed back to caller so that it can be chained.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="requestedStats"></param>
        /// <returns></returns>
        public ITask CreateLoadTask(
            IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> requestedStats)
        {
            // Returns null instead of a task on empty input, so callers that chain the result must
            // allow for null.
            if (!sections.Any() || !requestedStats.Any())
            {
                return null;
            }

            IMapHierarchy hierarchy = sections.First().MapHierarchy;
            if (hierarchy is ExportDataMapHierarchy)
            {
                // Only stats assigned to MapSection properties are kept on the export path. For
                // example, a request for ExportArchetypes plus an entity-only stat becomes just
                // ExportArchetypes.
                IEnumerable<StreamableStat> sectionStats = StreamableStatUtils.GetValuesAssignedToProperties(typeof(MapSection));
                // This can also return null when every section already has its stats, even though
                // the input was not empty.
                return CreateExportStatTask(sections, requestedStats.Intersect(sectionStats));
            }
            else if (hierarchy is SingleBuildMapHierarchy)
            {
                // The full list is passed on unfiltered; LoadSectionDatabaseStats later splits it
                // by object type when the task runs.
                return this.CreateDatabaseTask(sections, requestedStats);
            }
            else
            {
                throw new NotSupportedException("Unknown map hierarchy type encountered.");
            }
        }
        #endregion // Public Functions

        #region Task Entry
        /// <summary>
        /// Runs on the coordinator's worker thread, taking queued tasks one at a time so that only
        /// one task runs here at once.
        /// </summary>
        protected override void ProcessTasks()
        {
            // Take the tasks of the queue as they become available and run them.
            Thread.CurrentThread.Name = String.Format("{0} Stat Streaming Coordinator", this.CoordinatorName);

            // The loop hands each queued item over as a MapTask.
            foreach (MapTask task in this.TaskQueue.GetConsumingEnumerable())
            {
                try
                {
                    // A task that cannot run yet is added back at the end of the queue, so tasks
                    // queued behind it get their turn first.
                    if (!task.CanRunTask)
                    {
                        // if we cant run this task stick it back on the queue and carry on
                        this.TaskQueue.Add(task);
                    }
                    else
                    {
                        // Execute task synchronously.
                        task.Start();
                        // Wait blocks until the task finishes, so tasks run strictly one after
                        // another, and the task is disposed only once it has completed.
                        task.Wait();
                        task.Dispose();
                    }

                    // The 30 ms pause after every item paces the loop, including one that keeps
                    // re-adding a task that still cannot run.
                    Thread.Sleep(30);
                }
                catch (Exception ex)
                {
                    // An exception from any task is logged and the loop goes on to the next task.
                    // A task whose Wait throws skips the Dispose call above.
                    Log.Log__Exception(ex, "Unhandled thread exception");
                }
            }
        }
        #endregion // Task Entry

        #region Export Data Access
        /// <summary>
        /// Load the specified stats on a collection of map section objects from the export data.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="requestedStats"></param>
        private void LoadExportStats(
            IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // we only need to request the prop sections aggregated stats
            if (requestedStats.Contains(StreamableMapSectionStat.AggregatedStats))
            {
                // Collects the prop group of each section that has one. Deferred LINQ means this
                // runs only inside the AggregatedStats branch.
                IEnumerable<IMapSection> propSections = sections.Where(item => item.PropGroup != null).Select(item => item.PropGroup);
                foreach (IMapSection item in propSections)
                {
                    // Each prop group is loaded with these four fixed stats, not with the caller's
                    // list.
                    StreamableStat[] propStats = new StreamableStat[] {
                        StreamableMapSectionStat.ExportArchetypes,
                        StreamableMapSectionStat.ExportEntities,
                        StreamableMapSectionStat.Archetypes,
                        StreamableMapSectionStat.Entities                        
                    };
                    // Prop group tasks are queued ahead of the requested sections' own tasks.
                    LoadExportStats(item, propStats, async);
                }
            }

            // Each section is then handled separately with the caller's full stat list.
            foreach (IMapSection section in sections)
            {
                LoadExportStats(section, requestedStats, async);
            }
        }

        /// <summary>
        /// Load the specified stats on a map section object from the export data.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="requestedStats"></param>
        private void LoadExportStats(
            IMapSection section, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // The whole section is skipped when every requested stat is already loaded.
            if (!this.AreRequestedStatsLoaded(section, requestedStats))
            {
                // The result of the base StatsRequiredForObject is materialized once, because the
                // checks below read it several times.
                IList<StreamableStat> fastBasicStats = this.StatsRequiredForObject(section, requestedStats).ToList();

                string taskName = String.Format("Load export data map section stats for {0}", section.Name);
                // The stat groups below decide which of up to five tasks are queued for this
                // section.
                StreamableStat[] basicStats = new StreamableStat[] {
                    StreamableMapSectionStat.ExportArchetypes,
                    StreamableMapSectionStat.ExportEntities,
                    StreamableMapSectionStat.DCCSourceFilename,
                    StreamableMapSectionStat.ExportZipFilepath
                };
                // Platform stats come from configuration rather than the game view, so they get
                // their own task.
                StreamableStat platformStats = StreamableMapSectionStat.PlatformStats;
                // Collision stats come from processed data and also get their own task.
                StreamableStat[] collisionStats = new StreamableStat[] {
                    StreamableMapSectionStat.CollisionPolygonCount,
                    StreamableMapSectionStat.CollisionPolygonCountBreakdown
                };
                // Aggregated stats also cause the basic task to be queued, in addition to their
                // own task at the end.
                StreamableStat propStats = StreamableMapSectionStat.AggregatedStats;

                // Generate the basic tasks.
                if (fastBasicStats.Intersect(basicStats).Any() ||
                    fastBasicStats.Contains(platformStats) ||
                    fastBasicStats.Contains(propStats))
                {
                    // The basic task is queued for any basic stat, and also for platform or
                    // aggregated stats. For example, a request for PlatformStats alone queues both
                    // the Basic task and the Platform task.
                    ILevel level = section.MapHierarchy.OwningLevel;
                    string recordedName = String.Format("{0} - Basic", taskName);
                    // The section is passed as the task's state object and cast back inside the
                    // lambda.
                    MapTask task = new MapTask(level, recordedName,
                        (obj) => this.LoadBasicStatsFromExportData(obj as IMapSection),
                        section, base.TaskCancellationSouce.Token);
                    // The async flag is passed through to the base ExecuteTask, which handles both
                    // asynchronous and immediate execution.
                    base.ExecuteTask(task, async);
                }

                // Generate the processed data tasks.
                if (fastBasicStats.Intersect(collisionStats).Any())
                {
                    // Queued only when a collision stat is required.
                    ILevel level = section.MapHierarchy.OwningLevel;
                    string recordedName = String.Format("{0} - Processed", taskName);
                    MapTask task = new MapTask(level, recordedName,
                        (obj) => LoadCollisionStatsFromExportData(obj as IMapSection),
                        section, base.TaskCancellationSouce.Token);
                    base.ExecuteTask(task, async);
                }

                // Generate the platform data tasks.
                if (fastBasicStats.Contains(platformStats))
                {
                    // Queued only when PlatformStats is required.
                    ILevel level = section.MapHierarchy.OwningLevel;
                    string recordedName = String.Format("{0} - Platform", taskName);
                    MapTask task = new MapTask(level, recordedName,
                        (obj) => this.LoadPlatformStatsFromExportData(obj as IMapSection),
                        section, base.TaskCancellationSouce.Token);
                    base.ExecuteTask(task, async);
                }

                // Generate the extended export data tasks.
                IList<StreamableStat> basicStatsList = new List<StreamableStat>();
                // Gathers every stat that the dedicated tasks cover: 4 basic, 2 collision,
                // platform and aggregated, which makes 8 entries.
                basicStatsList.AddRange(basicStats);
                basicStatsList.AddRange(collisionStats);
                basicStatsList.Add(platformStats);
                basicStatsList.Add(propStats);

                // Every stat assigned to MapSection properties; minus the 8 above, these are the
                // stats that only the full export load provides.
                IEnumerable<StreamableStat> extendedStats = StreamableStatUtils.GetValuesAssignedToProperties(typeof(MapSection));
                if (fastBasicStats.Except(basicStatsList).Any() ||
                    (fastBasicStats.Contains(propStats) && !this.AreRequestedStatsLoaded(section, extendedStats.Except(basicStatsList))))
                {
                    // The export-data task is queued when a required stat lies outside the 8, or
                    // when aggregated stats are requested and some stat outside the 8 is still
                    // unloaded. For example, a request for AggregatedStats alone on a fresh
                    // section queues Basic, then ExportData, then Aggregated.
                    ILevel level = section.MapHierarchy.OwningLevel;
                    string recordedName = String.Format("{0} - ExportData", taskName);
                    MapTask task = new MapTask(level, recordedName,
                        (obj) => LoadStatsFromExportData(obj as IMapSection),
                        section, base.TaskCancellationSouce.Token);
                    base.ExecuteTask(task, async);
                }

                // Generate the aggregated data tasks.
                if (fastBasicStats.Contains(propStats))
                {
                    // Queued last, after the Basic and ExportData tasks for the same section.
                    ILevel level = section.MapHierarchy.OwningLevel;
                    string recordedName = String.Format("{0} - Aggregated", taskName);
                    MapTask task = new MapTask(level, recordedName,
                        (obj) => LoadAggregatedStatsFromExportData(obj as IMapSection),
                        section, base.TaskCancellationSouce.Token);
                    base.ExecuteTask(task, async);
                }
            }
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the section is not in an export-data
        /// hierarchy, and the as-cast yields null for anything that is not a MapSection.
        /// </summary>
        private void LoadBasicStatsFromExportData(IMapSection section)
        {
            ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
            (section as MapSection).LoadBasicStatsFromExportData(hierarchy.GameView);
        }

        /// <summary>
        /// Runs the full export load, passing the hierarchy's game view.
        /// </summary>
        private void LoadStatsFromExportData(IMapSection section)
        {
            ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
            (section as MapSection).LoadStatsFromExportData(hierarchy.GameView);
        }

        /// <summary>
        /// Unlike the other loaders, this one passes the hierarchy's Config rather than its
        /// GameView.
        /// </summary>
        private void LoadPlatformStatsFromExportData(IMapSection section)
        {
            ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
            (section as MapSection).LoadPlatformStatsFromExportData(hierarchy.Config);
        }

        /// <summary>
        /// Collision stats are read from processed data through the game view.
        /// </summary>
        private void LoadCollisionStatsFromExportData(IMapSection section)
        {
            ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
            (section as MapSection).LoadCollisionStatsFromProcessedData(hierarchy.GameView);
        }

        /// <summary>
        /// Aggregation works from the section alone and needs no hierarchy lookup.
        /// </summary>
        private void LoadAggregatedStatsFromExportData(IMapSection section)
        {
            (section as MapSection).GatherAggregatedStatistics();
        }

        /// <summary>
        /// Load the specified stats on a collection of map archetype object from the export data.
        /// </summary>
        /// <param name="archetypes"></param>
        /// <param name="requestedStats"></param>
        private void LoadExportStats(
            IEnumerable<IMapArchetype> archetypes, IEnumerable<StreamableStat> requestedStats, bool async)
        {
        }

        /// <summary>
        /// Load the specified stats on a collection of map room object from the export data.
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="requestedStats"></param>
        private void LoadExportStats(
            IEnumerable<IRoom> rooms, IEnumerable<StreamableStat> requestedStats, bool async)
        {

        }

        /// <summary>
        /// Load the specified stats on a collection of map entity object from the export data.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="requestedStats"></param>
        private void LoadExportStats(
            IEnumerable<IEntity> entities, IEnumerable<StreamableStat> requestedStats, bool async)
        {

        }

        /// <summary>
        /// Create a load stats task for the map sections
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="requestedStats"></param>
        /// <returns></returns>
        private ITask CreateExportStatTask(
            IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> requestedStats)
        {
            // Create a composite task that will get handed back to the caller.
            CompositeTask mainTask = new CompositeTask("Load Data");

            // we only need to request the prop sections aggregated stats
            IEnumerable<IMapSection> propSections = sections.Where(item => item.PropGroup != null)
                .Select(item => item.PropGroup);
            // Prop groups are only loaded when aggregated stats are among the requested stats.
            if (requestedStats.Contains(StreamableMapSectionStat.AggregatedStats))
            {
                foreach (IMapSection item in propSections)
                {
                    // Each prop group is loaded with these four fixed stats, regardless of what
                    // the caller asked for.
                    StreamableStat[] propStats = new StreamableStat[] {
                        StreamableMapSectionStat.ExportArchetypes,
                        StreamableMapSectionStat.ExportEntities,
                        StreamableMapSectionStat.Archetypes,
                        StreamableMapSectionStat.Entities
                    };
                    // A prop group whose stats are all loaded yields a composite with no subtasks,
                    // and it is left out.
                    CompositeTask task = this.CreateExportStatTask(item, propStats);
                    if (task.SubTasks.Count > 0)
                    {
                        mainTask.AddSubTask(this.CreateExportStatTask(item, propStats));
                    }
                }
            }

            // Section tasks are added after the prop group tasks, so they follow them in the
            // composite's subtask order.
            foreach (IMapSection section in sections)
            {
                CompositeTask task = this.CreateExportStatTask(section, requestedStats);
                // An empty per-section composite means nothing needs loading for that section, so
                // it is dropped.
                if (task.SubTasks.Count > 0)
                {
                    mainTask.AddSubTask(task);
                }
            }

            // Null is returned rather than an empty composite, which makes CreateLoadTask return
            // null when nothing needs loading.
            if (mainTask.SubTasks.Count > 0)
            {
                return mainTask;
            }

            return null;
        }

        /// <summary>
        /// Create a load stats task for the map section.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="requestedStats"></param>
        /// <returns></returns>
        private CompositeTask CreateExportStatTask(IMapSection section, IEnumerable<StreamableStat> requestedStats)
        {
            // A composite is always returned, possibly with no subtasks; callers check
            // SubTasks.Count to tell whether any work exists.
            CompositeTask mainTask = new CompositeTask(String.Format("Loading {0} Data", section.Name));

            // The same already-loaded short cut as the queue-based version.
            if (!this.AreRequestedStatsLoaded(section, requestedStats))
            {
                // Materialized once because several of the checks below read it.
                IList<StreamableStat> fastBasicStats = this.StatsRequiredForObject(section, requestedStats).ToList();

                string taskName = String.Format("Load export data map section stats for {0}", section.Name);
                StreamableStat[] basicStats = new StreamableStat[] {
                    StreamableMapSectionStat.ExportArchetypes,
                    StreamableMapSectionStat.ExportEntities,
                    StreamableMapSectionStat.DCCSourceFilename,
                    StreamableMapSectionStat.ExportZipFilepath
                };
                StreamableStat platformStats = StreamableMapSectionStat.PlatformStats;
                StreamableStat[] collisionStats = new StreamableStat[] {
                    StreamableMapSectionStat.CollisionPolygonCount,
                    StreamableMapSectionStat.CollisionPolygonCountBreakdown
                };
                StreamableStat propStats = StreamableMapSectionStat.AggregatedStats;

                // Generate the basic tasks.
                if (fastBasicStats.Intersect(basicStats).Any() ||
                    fastBasicStats.Contains(platformStats) ||
                    fastBasicStats.Contains(propStats))
                {
                    // Follows the same trigger rules as the queued version, but adds ActionTask
                    // children to the composite instead of executing MapTasks.
                    string recordedName = "Basic Data";
                    ActionTask task = new ActionTask(recordedName,
                        (ctx, prg) => LoadBasicStatsFromExportData(ctx, prg, section));
                    // Subtasks are added in a fixed order: Basic, Processed, Platform, Export and
                    // Aggregated.
                    mainTask.AddSubTask(task);
                }

                // Generate the processed data tasks.
                if (fastBasicStats.Intersect(collisionStats).Any())
                {
                    // Added only when a collision stat is required.
                    string recordedName = "Processed Data";
                    ActionTask task = new ActionTask(recordedName,
                        (ctx, prg) => LoadCollisionStatsFromExportData(ctx, prg, section));
                    mainTask.AddSubTask(task);
                }

                // Generate the platform data tasks.
                if (fastBasicStats.Contains(platformStats))
                {
                    // Added only when PlatformStats is required.
                    string recordedName = "Platform Data";
                    ActionTask task = new ActionTask(recordedName,
                        (ctx, prg) => LoadPlatformStatsFromExportData(ctx, prg, section));
                    mainTask.AddSubTask(task);
                }

                // Generate the extended export data tasks.
                IList<StreamableStat> basicStatsList = new List<StreamableStat>();
                // The same 8-entry list of stats covered by the dedicated subtasks.
                basicStatsList.AddRange(basicStats);
                basicStatsList.AddRange(collisionStats);
                basicStatsList.Add(platformStats);
                basicStatsList.Add(propStats);

                IEnumerable<StreamableStat> extendedStats = StreamableStatUtils.GetValuesAssignedToProperties(typeof(MapSection));
                if (fastBasicStats.Except(basicStatsList).Any() ||
                    (fastBasicStats.Contains(propStats) &&
                    !this.AreRequestedStatsLoaded(section, extendedStats.Except(basicStatsList))))
                {
                    // Added on the same condition as the queued ExportData task: a stat outside
                    // the 8 is required, or aggregated stats are requested and extended stats are
                    // still missing.
                    string recordedName = "Export Data";
                    ActionTask task = new ActionTask(recordedName,
                        (ctx, prg) => LoadStatsFromExportData(ctx, prg, section));
                    mainTask.AddSubTask(task);
                }

                // Generate the aggregated data tasks.
                if (fastBasicStats.Contains(propStats))
                {
                    // Kept last so it follows the basic and export loads within the composite.
                    string recordedName = "Aggregated Data";
                    ActionTask task = new ActionTask(recordedName,
                        (ctx, prg) => LoadAggregatedStatsFromExportData(ctx, prg, section));
                    mainTask.AddSubTask(task);
                }
            }

            return mainTask;
        }

        /// <summary>
        /// The action bodies check the stats again when they run, because a load that finished
        /// after the task was built may already have supplied them.
        /// </summary>
        private void LoadBasicStatsFromExportData(ITaskContext context, IProgress<TaskProgress> progress,
            IMapSection section)
        {
            StreamableStat[] basicStats = new StreamableStat[] {
                StreamableMapSectionStat.ExportArchetypes,
                StreamableMapSectionStat.ExportEntities,
                StreamableMapSectionStat.DCCSourceFilename,
                StreamableMapSectionStat.ExportZipFilepath
            };
            // The basic export load is skipped when all four basic stats are already present.
            if (!this.AreRequestedStatsLoaded(section, basicStats))
            {
                ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
                (section as MapSection).LoadBasicStatsFromExportData(hierarchy.GameView);
            }
        }

        /// <summary>
        /// Covers every MapSection stat that the dedicated subtasks do not.
        /// </summary>
        private void LoadStatsFromExportData(ITaskContext context, IProgress<TaskProgress> progress,
            IMapSection section)
        {
            StreamableStat[] basicStats = new StreamableStat[] {
                StreamableMapSectionStat.ExportArchetypes,
                StreamableMapSectionStat.ExportEntities,
                StreamableMapSectionStat.DCCSourceFilename,
                StreamableMapSectionStat.ExportZipFilepath
            };
            StreamableStat platformStats = StreamableMapSectionStat.PlatformStats;
            StreamableStat[] collisionStats = new StreamableStat[] {
                StreamableMapSectionStat.CollisionPolygonCount,
                StreamableMapSectionStat.CollisionPolygonCountBreakdown
            };
            StreamableStat propStats = StreamableMapSectionStat.AggregatedStats;

            IList<StreamableStat> basicStatsList = new List<StreamableStat>();
            basicStatsList.AddRange(basicStats);
            basicStatsList.AddRange(collisionStats);
            basicStatsList.Add(platformStats);
            basicStatsList.Add(propStats);

            // All MapSection-assigned stats; removing the 8-entry list leaves the ones that only
            // the full export load fills.
            IEnumerable<StreamableStat> allStats =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(MapSection));
            // Runs the full export load only if at least one of those remaining stats is unloaded.
            if (!this.AreRequestedStatsLoaded(section, allStats.Except(basicStatsList)))
            {
                ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
                (section as MapSection).LoadStatsFromExportData(hierarchy.GameView);
            }
        }

        private void LoadPlatformStatsFromExportData(ITaskContext context, IProgress<TaskProgress> progress,
            IMapSection section)
        {
            // PlatformStats is the only stat this step checks.
            StreamableStat[] platformStats = new StreamableStat[] {
                StreamableMapSectionStat.PlatformStats
            };
            // The platform load reads from the hierarchy's Config and is skipped once
            // PlatformStats is loaded.
            if (!this.AreRequestedStatsLoaded(section, platformStats))
            {
                ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
                (section as MapSection).LoadPlatformStatsFromExportData(hierarchy.Config);
            }
        }

        private void LoadCollisionStatsFromExportData(ITaskContext context, IProgress<TaskProgress> progress,
            IMapSection section)
        {
            // The load runs unless both collision stats are already present.
            StreamableStat[] collisionStats = new StreamableStat[] {
                StreamableMapSectionStat.CollisionPolygonCount,
                StreamableMapSectionStat.CollisionPolygonCountBreakdown
            };
            // Skipped when both collision stats are loaded; otherwise the stats are read from
            // processed data.
            if (!this.AreRequestedStatsLoaded(section, collisionStats))
            {
                ExportDataMapHierarchy hierarchy = (ExportDataMapHierarchy)section.MapHierarchy;
                (section as MapSection).LoadCollisionStatsFromProcessedData(hierarchy.GameView);
            }
        }

        private void LoadAggregatedStatsFromExportData(ITaskContext context, IProgress<TaskProgress> progress,
            IMapSection section)
        {
            // AggregatedStats is the only stat checked here.
            StreamableStat[] propStats = new StreamableStat[] {
                StreamableMapSectionStat.AggregatedStats
            };
            // Aggregation is skipped when AggregatedStats is already loaded.
            if (!this.AreRequestedStatsLoaded(section, propStats))
            {
                (section as MapSection).GatherAggregatedStatistics();
            }
        }
        #endregion // Export Data Access

        #region Database Access
        /// <summary>
        /// Load the specified stats on a collection of map section objects from the single build database.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="requestedStats"></param>
        private void LoadDatabaseStats(IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // First filter the collection down to those that need to actually have stats loaded
            IList<IStreamableObject> reqSections = new List<IStreamableObject>();
            // Keeps only the sections that lack at least one requested stat, so loaded sections
            // are not sent to the service.
            foreach (IMapSection section in sections)
            {
                if (!this.AreRequestedStatsLoaded(section, requestedStats))
                {
                    reqSections.Add(section);
                }
            }

            // No task is created when every section already has its stats.
            if (reqSections.Any())
            {
                string name = String.Format("Load database data map section stats for {0} sections.",
                    reqSections.Count);
                // The context carries the filtered sections and a materialized copy of the stats,
                // so the task does not depend on the caller's enumerable later.
                StreamableObjectLoadContext context = new StreamableObjectLoadContext(){
                    Objects = reqSections,
                    Stats = requestedStats.ToList()
                };
                // The level is taken from the first section of the original input, not the
                // filtered list.
                ILevel level = sections.First().MapHierarchy.OwningLevel;
                string recordedName = String.Format("{0} - DatabaseData", name);
                // The context travels as the task's state object and is cast back to
                // StreamableObjectLoadContext inside the lambda.
                MapTask task = new MapTask(level, recordedName,
                    (obj) => this.LoadSectionStatsFromDatabase(obj as StreamableObjectLoadContext),
                    context, base.TaskCancellationSouce.Token);
                base.ExecuteTask(task, async);
            }
        }

        /// <summary>
        /// Also runs directly from LoadSectionDatabaseStats, where the list can be empty.
        /// </summary>
        private void LoadSectionStatsFromDatabase(StreamableObjectLoadContext context)
        {
            // Cast throws if any object in the context is not an IMapSection.
            IList<IMapSection> sections = context.Objects.Cast<IMapSection>().ToList();
            IList<StreamableStat> requestedStats = context.Stats;
            // Returns early on an empty batch, so First() below has an element and no empty
            // request is sent.
            if (!sections.Any())
            {
                return;
            }

            // The explicit cast throws unless the first section belongs to a single-build
            // hierarchy.
            SingleBuildMapHierarchy hierarchy = (SingleBuildMapHierarchy)sections.First().MapHierarchy;
            // One request carries all the section hashes and the requested stats together.
            StreamableStatFetchDto dto = new StreamableStatFetchDto(
                sections.Select(item => item.Hash).ToList(),
                requestedStats.ToList()
            );
            // A single service call serves the whole batch, keyed by the build identifier and the
            // level hash formatted as a string.
            IList<MapSectionStatDto> sectionStats = this.BuildClient.GetMultipleMapSectionStats(
                hierarchy.BuildIdentifier, hierarchy.OwningLevel.Hash.ToString(), dto
            );
            // ToDictionary throws ArgumentException on duplicate hashes, so section hashes must be
            // unique within a batch.
            IDictionary<uint, IMapSection> sectionLookup = sections.ToDictionary(item => item.Hash);
            foreach (MapSectionStatDto stats in sectionStats)
            {
                // Results whose identifier matches no section in the batch are ignored. Sections
                // missing from the response are left unchanged.
                if (sectionLookup.ContainsKey(stats.Identifier))
                {
                    // The as-cast yields null for anything that is not a MapSection.
                    IMapSection section = sectionLookup[stats.Identifier];
                    (section as MapSection).LoadStatsFromDatabase(stats, requestedStats);
                }
            }
        }

        /// <summary>
        /// Load the specified stats on a collection of map archetype objects from the single build database.
        /// </summary>
        /// <param name="archetypes"></param>
        /// <param name="requestedStats"></param>
        private void LoadDatabaseStats(IEnumerable<IMapArchetype> archetypes, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // First filter the collection down to those that need to actually have stats loaded
            IList<IStreamableObject> reqArchetypes = new List<IStreamableObject>();
            // Keeps only the archetypes that lack a requested stat.
            foreach (IMapArchetype archetype in archetypes)
            {
                if (!this.AreRequestedStatsLoaded(archetype, requestedStats))
                {
                    reqArchetypes.Add(archetype);
                }
            }

            // No task is created when every archetype already has its stats.
            if (reqArchetypes.Any())
            {
                string name = String.Format("Load database data map archetype stats for {0} archetypes.",
                    reqArchetypes.Count);
                StreamableObjectLoadContext context = new StreamableObjectLoadContext(){
                    Objects = reqArchetypes,
                    Stats = requestedStats.ToList()
                };
                // The level comes from the first archetype's parent section.
                ILevel level = archetypes.First().ParentSection.MapHierarchy.OwningLevel;
                string recordedName = String.Format("{0} - DatabaseData", name);
                MapTask task = new MapTask(level, recordedName,
                    (obj) => this.LoadMapArchetypeStatsFromDatabase(obj as StreamableObjectLoadContext),
                    context, base.TaskCancellationSouce.Token);
                base.ExecuteTask(task, async);
            }
        }

        /// <summary>
        /// Serves drawable, fragment, interior and stated anim batches alike, because each is
        /// loaded through MapArchetypeBase.
        /// </summary>
        private void LoadMapArchetypeStatsFromDatabase(StreamableObjectLoadContext context)
        {
            IList<IMapArchetype> archetypes = context.Objects.Cast<IMapArchetype>().ToList();
            IList<StreamableStat> requestedStats = context.Stats;
            // Returns early on an empty batch, so First() below is safe and no request is sent.
            if (!archetypes.Any())
            {
                return;
            }

            // The explicit cast throws unless the first archetype's section belongs to a
            // single-build hierarchy.
            SingleBuildMapHierarchy hierarchy = (SingleBuildMapHierarchy)archetypes.First().ParentSection.MapHierarchy;
            StreamableStatFetchDto dto = new StreamableStatFetchDto(
                archetypes.Select(item => item.Hash).ToList(),
                requestedStats.ToList()
            );
            // One service call fetches the stats for all archetype hashes in the batch.
            IList<ArchetypeStatDto> archetypeStats = this.BuildClient.GetMultipleArchetypeStats(
                hierarchy.BuildIdentifier, hierarchy.OwningLevel.Hash.ToString(), dto
            );
            // ToDictionary throws on duplicate hashes, so archetype hashes must be unique within a
            // batch.
            IDictionary<uint, IMapArchetype> archLookup = archetypes.ToDictionary(item => item.Hash);
            foreach (ArchetypeStatDto stats in archetypeStats)
            {
                // Only results that match a requested archetype are applied; the rest are ignored.
                if (archLookup.ContainsKey(stats.Identifier))
                {
                    IMapArchetype section = archLookup[stats.Identifier];
                    (section as MapArchetypeBase).LoadStatsFromDatabase(stats, requestedStats);
                }
            }
        }

        /// <summary>
        /// Load the specified stats on a collection of map room objects from the single build database.
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="requestedStats"></param>
        private void LoadDatabaseStats(IEnumerable<IRoom> rooms, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // First filter the collection down to those that need to actually have stats loaded
            IList<IStreamableObject> reqRooms = new List<IStreamableObject>();
            // Keeps only the rooms that lack a requested stat.
            foreach (IRoom room in rooms)
            {
                if (!this.AreRequestedStatsLoaded(room, requestedStats))
                {
                    reqRooms.Add(room);
                }
            }

            // No task is created when every room already has its stats.
            if (reqRooms.Any())
            {
                string name = String.Format("Load database data room stats for {0} rooms.",
                    reqRooms.Count);
                StreamableObjectLoadContext context = new StreamableObjectLoadContext(){
                    Objects = reqRooms,
                    Stats = requestedStats.ToList()
                };
                // The level is reached through the first room's archetype and then its section.
                ILevel level = rooms.First().ParentArchetype.ParentSection.MapHierarchy.OwningLevel;
                string recordedName = String.Format("{0} - DatabaseData", name);
                MapTask task = new MapTask(level, recordedName,
                    (obj) => this.LoadRoomStatsFromDatabase(obj as StreamableObjectLoadContext),
                    context, base.TaskCancellationSouce.Token);
                base.ExecuteTask(task, async);
            }
        }

        /// <summary>
        /// Works like the section loader, but for rooms, which are reached through their parent
        /// archetype.
        /// </summary>
        private void LoadRoomStatsFromDatabase(StreamableObjectLoadContext context)
        {
            IList<IRoom> rooms = context.Objects.Cast<IRoom>().ToList();
            IList<StreamableStat> requestedStats = context.Stats;
            // Returns early on an empty batch, so First() below is safe.
            if (!rooms.Any())
            {
                return;
            }

            // The explicit cast throws unless the first room's hierarchy is a single-build one.
            SingleBuildMapHierarchy hierarchy = (SingleBuildMapHierarchy)rooms.First().ParentArchetype.ParentSection.MapHierarchy;
            StreamableStatFetchDto dto = new StreamableStatFetchDto(
                rooms.Select(item => item.Hash).ToList(),
                requestedStats.ToList()
            );
            // One service call fetches the stats for all room hashes in the batch.
            IList<RoomStatDto> roomStats = this.BuildClient.GetMultipleRoomStats(
                hierarchy.BuildIdentifier, hierarchy.OwningLevel.Hash.ToString(), dto
            );
            // Room hashes must be unique within a batch, or ToDictionary throws.
            IDictionary<uint, IRoom> roomLookup = rooms.ToDictionary(item => item.Hash);
            foreach (RoomStatDto stats in roomStats)
            {
                // Only results that match a requested room are applied.
                if (roomLookup.ContainsKey(stats.Identifier))
                {
                    IRoom room = roomLookup[stats.Identifier];
                    (room as Room).LoadStatsFromDatabase(stats, requestedStats);
                }
            }
        }

        /// <summary>
        /// Load the specified stats on a collection of map entity objects from the single build database.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="requestedStats"></param>
        private void LoadDatabaseStats(IEnumerable<IEntity> entities, IEnumerable<StreamableStat> requestedStats, bool async)
        {
            // First filter the collection down to those that need to actually have stats loaded
            IList<IStreamableObject> reqEntities = new List<IStreamableObject>();
            // Keeps only the entities that lack a requested stat.
            foreach (IEntity entity in entities)
            {
                if (!this.AreRequestedStatsLoaded(entity, requestedStats))
                {
                    reqEntities.Add(entity);
                }
            }

            // No task is created when every entity already has its stats.
            if (reqEntities.Any())
            {
                string name = String.Format("Load database data entity stats for {0} entities.",
                    reqEntities.Count);
                StreamableObjectLoadContext context = new StreamableObjectLoadContext(){
                    Objects = reqEntities,
                    Stats = requestedStats.ToList()
                };
                // The level comes from the first entity's containing section.
                ILevel level = entities.First().ContainingSection.MapHierarchy.OwningLevel;
                string recordedName = String.Format("{0} - DatabaseData", name);
                MapTask task = new MapTask(level, recordedName,
                    (obj) => this.LoadEntityStatsFromDatabase(obj as StreamableObjectLoadContext),
                    context, base.TaskCancellationSouce.Token);
                base.ExecuteTask(task, async);
            }
        }

        /// <summary>
        /// Works like the other database loaders, but for entities, which are reached through
        /// ContainingSection.
        /// </summary>
        private void LoadEntityStatsFromDatabase(StreamableObjectLoadContext context)
        {
            IList<IEntity> entities = context.Objects.Cast<IEntity>().ToList();
            IList<StreamableStat> requestedStats = context.Stats;
            // Returns early on an empty batch, so First() below is safe.
            if (!entities.Any())
            {
                return;
            }

            // The explicit cast throws unless the first entity's section belongs to a single-build
            // hierarchy.
            SingleBuildMapHierarchy hierarchy = (SingleBuildMapHierarchy)entities.First().ContainingSection.MapHierarchy;
            StreamableStatFetchDto dto = new StreamableStatFetchDto(
                entities.Select(item => item.Hash).ToList(),
                requestedStats.ToList()
            );
            // One service call fetches the stats for all entity hashes in the batch.
            IList<EntityStatDto> entityStats = this.BuildClient.GetMultipleEntityStats(
                hierarchy.BuildIdentifier, hierarchy.OwningLevel.Hash.ToString(), dto
            );
            // Entity hashes must be unique within a batch, or ToDictionary throws.
            IDictionary<uint, IEntity> entityLookup = entities.ToDictionary(item => item.Hash);
            foreach (EntityStatDto stats in entityStats)
            {
                // Only results that match a requested entity are applied.
                if (entityLookup.ContainsKey(stats.Identifier))
                {
                    IEntity entity = entityLookup[stats.Identifier];
                    (entity as Entity).LoadStatsFromDatabase(stats, requestedStats);
                }
            }
        }

        /// <summary>
        /// Create a load task for the specified sections.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="requestedStats"></param>
        /// <returns></returns>
        private ITask CreateDatabaseTask(
            IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> requestedStats)
        {
            // No already-loaded filtering happens here; LoadSectionDatabaseStats checks each
            // object when the action actually runs.
            StreamableObjectLoadContext context = new StreamableObjectLoadContext()
            {
                Objects = sections.Cast<IStreamableObject>().ToList(),
                Stats = requestedStats.ToList()
            };
            // Count() enumerates the sections once more just to build the task name.
            return new ActionTask(String.Format("Loading data for {0} sections.", sections.Count()),
                (ctx, prg) => this.LoadSectionDatabaseStats(context));
        }

        /// <summary>
        /// Loads in stages in a fixed order: sections, drawable archetypes, fragments, interiors,
        /// stated anims, entities and rooms. Each stage intersects the request with the stats
        /// assigned to that type. For example, a request for one MapSection stat and one Entity
        /// stat runs only the first stage and the entity stage.
        /// </summary>
        private void LoadSectionDatabaseStats(StreamableObjectLoadContext context)
        {
            IList<IMapSection> sections = context.Objects.Cast<IMapSection>().ToList();
            IList<StreamableStat> requestedStats = context.Stats;

            // First load the basic section stats
            IEnumerable<StreamableStat> sectionStats =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(MapSection));
            // Keeps only the requested stats that are assigned to MapSection properties.
            IEnumerable<StreamableStat> loadStats = requestedStats.Intersect(sectionStats);
            if (loadStats.Any())
            {
                IList<IStreamableObject> reqSections = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // Sections that already have every stat in this stage are left out of the
                    // request.
                    if (!this.AreRequestedStatsLoaded(section, loadStats))
                    {
                        reqSections.Add(section);
                    }
                }
                // Called even when no section needs loading; the loader returns at once on an
                // empty batch.
                this.LoadSectionStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqSections,
                    Stats = loadStats.ToList()
                });
            }

            // Now all of the map archetype stats
            IEnumerable<StreamableStat> drawableArchetypeStats =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(DrawableArchetype));
            // Keeps only the requested stats that are assigned to DrawableArchetype properties.
            IEnumerable<StreamableStat> loadArchetypeStats = requestedStats.Intersect(drawableArchetypeStats);
            if (loadArchetypeStats.Any())
            {
                IList<IStreamableObject> reqArchetypes = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // OfType keeps only the drawable archetypes of each section.
                    foreach (IDrawableArchetype archetype in section.Archetypes.OfType<IDrawableArchetype>())
                    {
                        if (!this.AreRequestedStatsLoaded(archetype, loadArchetypeStats))
                        {
                            reqArchetypes.Add(archetype);
                        }
                    }
                }

                // Drawable archetypes go through the shared archetype loader.
                this.LoadMapArchetypeStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqArchetypes,
                    Stats = loadArchetypeStats.ToList()
                });
            }

            // Fragment stats
            IEnumerable<StreamableStat> fragArchetypeStats =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(FragmentArchetype));
            // Keeps only the requested stats that are assigned to FragmentArchetype properties.
            IEnumerable<StreamableStat> loadFragmentStats = requestedStats.Intersect(fragArchetypeStats);
            if (loadFragmentStats.Any())
            {
                IList<IStreamableObject> reqFragments = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // Only the fragment archetypes of each section are checked.
                    foreach (IFragmentArchetype archetype in section.Archetypes.OfType<IFragmentArchetype>())
                    {
                        if (!this.AreRequestedStatsLoaded(archetype, loadFragmentStats))
                        {
                            reqFragments.Add(archetype);
                        }
                    }
                }

                // Fragment archetypes also go through the shared archetype loader.
                this.LoadMapArchetypeStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqFragments,
                    Stats = loadFragmentStats.ToList()
                });
            }

            // Interior stats
            IEnumerable<StreamableStat> intArchetypeStats =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(InteriorArchetype));
            // Keeps only the requested stats that are assigned to InteriorArchetype properties.
            IEnumerable<StreamableStat> loadInteriorStats = requestedStats.Intersect(intArchetypeStats);
            if (loadInteriorStats.Any())
            {
                IList<IStreamableObject> reqInteriors = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // Only the interior archetypes of each section are checked.
                    foreach (IInteriorArchetype archetype in section.Archetypes.OfType<IInteriorArchetype>())
                    {
                        if (!this.AreRequestedStatsLoaded(archetype, loadInteriorStats))
                        {
                            reqInteriors.Add(archetype);
                        }
                    }
                }

                // Interior archetypes also go through the shared archetype loader.
                this.LoadMapArchetypeStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqInteriors,
                    Stats = loadInteriorStats.ToList()
                });
            }

            // Stated anim stats
            IEnumerable<StreamableStat> anmArchetypeStats =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(StatedAnimArchetype));
            // Keeps only the requested stats that are assigned to StatedAnimArchetype properties.
            IEnumerable<StreamableStat> loadAnimStats = requestedStats.Intersect(anmArchetypeStats);
            if (loadAnimStats.Any())
            {
                IList<IStreamableObject> reqAnims = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // Only the stated anim archetypes of each section are checked.
                    foreach (IStatedAnimArchetype archetype in section.Archetypes.OfType<IStatedAnimArchetype>())
                    {
                        if (!this.AreRequestedStatsLoaded(archetype, loadAnimStats))
                        {
                            reqAnims.Add(archetype);
                        }
                    }
                }

                // Stated anim archetypes also go through the shared archetype loader.
                this.LoadMapArchetypeStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqAnims,
                    Stats = loadAnimStats.ToList()
                });
            }

            // Entity prop stats
            IEnumerable<StreamableStat> entStatsEnum =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(Entity));
            // Keeps only the requested stats that are assigned to Entity properties.
            IEnumerable<StreamableStat> loadInstanceStats = requestedStats.Intersect(entStatsEnum);
            if (loadInstanceStats.Any())
            {
                IList<IStreamableObject> reqInstances = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // Every child entity of each section is checked against the entity stats.
                    foreach (IEntity entity in section.ChildEntities)
                    {
                        if (!this.AreRequestedStatsLoaded(entity, loadInstanceStats))
                        {
                            reqInstances.Add(entity);
                        }
                    }
                }

                // The entities from all sections go out in one batch.
                this.LoadEntityStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqInstances,
                    Stats = loadInstanceStats.ToList()
                });
            }

            // Interior entity room stats
            IEnumerable<StreamableStat> roomStatsEnum =
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(Room));
            // Keeps only the requested stats that are assigned to Room properties.
            IEnumerable<StreamableStat> loadRoomStats = requestedStats.Intersect(roomStatsEnum);
            if (loadRoomStats.Any())
            {
                IList<IStreamableObject> reqRooms = new List<IStreamableObject>();
                foreach (IMapSection section in sections)
                {
                    // Rooms are found through each section's interior archetypes, one level below
                    // the section.
                    foreach (IInteriorArchetype interior in section.InteriorArchetypes)
                    {
                        foreach (IRoom room in interior.Rooms)
                        {
                            if (!this.AreRequestedStatsLoaded(room, loadRoomStats))
                            {
                                reqRooms.Add(room);
                            }
                        }
                    }
                }

                // The rooms from all sections go out in one batch.
                this.LoadRoomStatsFromDatabase(new StreamableObjectLoadContext()
                {
                    Objects = reqRooms,
                    Stats = loadRoomStats.ToList()
                });
            }
        }
        #endregion // Database Access

        #region Overridden Methods
        public override void Dispose()
        {
            // The base coordinator is disposed first, then the service client is closed.
            base.Dispose();
            this.BuildClient.Close();
        }
        #endregion // Overridden Methods
    } // MapStatStreamingCoordinator
}
