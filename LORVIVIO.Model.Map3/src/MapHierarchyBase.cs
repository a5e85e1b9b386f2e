using System;
using System.Collections.Generic;
using System.ComponentModel;
using LORVIVIO.Base.Collections;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Map3
{

    /// <summary>
    /// Contains the area that defines a certain part of the level
    /// </summary>
    public abstract class MapHierarchyBase : AssetBase, IMapHierarchy
    {

        #region Properties

        /// <summary>
        /// The level that owns this map hierarchy instance
        /// </summary>
        [Browsable(false)]
        public ILevel OwningLevel { get; protected set; }

        /// <summary>
        /// Collection of areas owned by this hierarchy
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<IMapNode> ChildNodes { get; protected set; }

        /// <summary>
        /// All areas within the hierarchy, including nested ones.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IMapArea> AllAreas
        {
            get
            {
                return this.GetAreaEnumerator(this.ChildNodes);
            }
        }

        /// <summary>
        /// All sections within the hierarchy, including those in nested areas.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IMapSection> AllSections
        {
            get
            {
                return this.GetSectionEnumerator(this.ChildNodes);
            }
        }

        /// <summary>
        /// A reference to a map archetypes within the hierarchy arranged by their names.
        /// </summary>
        [Browsable(false)]
        public IDictionary<String, IMapArchetype> ArchetypeLookup { get; private set; }

        /// <summary>
        /// Coordinator used to load statistics for the hierarchy.
        /// </summary>
        public MapStatStreamingCoordinator StreamingCoordinator { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor that takes the owning level and the streaming coordinator,
        /// initializes the sub-item collections to empty.
        /// </summary>
        public MapHierarchyBase( ILevel level, MapStatStreamingCoordinator streamingCoordinator )
            : base("Map Areas")
        {
            this.OwningLevel = level;
            this.ChildNodes = new ObservableCollection<IMapNode>();
            this.ArchetypeLookup = new Dictionary<String, IMapArchetype>();
            this.StreamingCoordinator = streamingCoordinator;
        }
        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Adds an archetype to the lookup keyed by its lower-case name.
        /// </summary>
        /// <param name="archetype"></param>
        public void AddArchetypeToLookup(IMapArchetype archetype)
        {
            // The lookup is locked because archetypes may be added from several threads.
            lock (this.ArchetypeLookup)
            {
                // Names are keyed in lower case so lookups ignore case; a second archetype with
                // the same name is silently ignored and the first one kept.
                if (!this.ArchetypeLookup.ContainsKey(archetype.Name.ToLower()))
                {
                    this.ArchetypeLookup.Add(archetype.Name.ToLower(), archetype);
                }
            }
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for a section.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForSection(IMapSection section, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // A single section is wrapped in an array so all requests go through the same
            // LoadStats entry point.
            this.StreamingCoordinator.LoadStats(new IMapSection[] { section }, statsToLoad, async);
        }

        /// <summary>
        /// Loads statistics for several sections in one request to the streaming coordinator.
        /// </summary>
        public void RequestStatisticsForSections(IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(sections, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for all map archetypes.
        /// </summary>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForMapArchetypes(IEnumerable<IMapArchetype> archetypes, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(archetypes, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for a drawable.
        /// </summary>
        /// <param name="drawable"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForDrawable(IDrawableArchetype drawable, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(new IDrawableArchetype[] { drawable }, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for a fragment.
        /// </summary>
        /// <param name="fragment"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForFragment(IFragmentArchetype fragment, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(new IFragmentArchetype[] { fragment }, statsToLoad, async);
        }
        
        /// <summary>
        /// Requests a set of statistics to be loaded for an interior.
        /// </summary>
        /// <param name="interior"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForInterior(IInteriorArchetype interior, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(new IInteriorArchetype[] { interior }, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for a stated anim.
        /// </summary>
        /// <param name="statedAnim"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForStatedAnim(IStatedAnimArchetype statedAnim, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(new IStatedAnimArchetype[] { statedAnim }, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for a room.
        /// </summary>
        /// <param name="room"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForRoom(IRoom room, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(new IRoom[] { room }, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for an entity.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForEntity(IEntity entity, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(new IEntity[] { entity }, statsToLoad, async);
        }

        /// <summary>
        /// Requests a set of statistics to be loaded for a number of entities.
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="statsToLoad"></param>
        /// <param name="async"></param>
        public void RequestStatisticsForEntities(IEnumerable<IEntity> entities, IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            this.StreamingCoordinator.LoadStats(entities, statsToLoad, async);
        }

        /// <summary>
        /// Creates a task that loads the requested statistics for the sections.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="statsToLoad"></param>
        /// <returns></returns>
        public LORVIVIO.Base.Tasks.ITask CreateStatLoadTask(IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> statsToLoad)
        {
            // Unlike the Request methods, this only builds the task and leaves running it to the
            // caller.
            return (this.StreamingCoordinator.CreateLoadTask(sections, statsToLoad));
        }

        /// <summary>
        /// Recursively enumerates the areas among the nodes.
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private IEnumerable<IMapArea> GetAreaEnumerator(IEnumerable<IMapNode> nodes)
        {
            // Only area nodes are returned and walked into; other node types, such as sections,
            // are skipped along with anything beneath them.
            foreach (IMapNode node in nodes)
            {
                if (node is IMapArea)
                {
                    IMapArea area = node as IMapArea;
                    // Areas are yielded parent first, then their nested areas depth first.
                    yield return area;
                    foreach (IMapArea childArea in this.GetAreaEnumerator(area.ChildNodes))
                    {
                        yield return childArea;
                    }
                }
            }
        }

        /// <summary>
        /// Recursively enumerates the sections among the nodes.
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private IEnumerable<IMapSection> GetSectionEnumerator(IEnumerable<IMapNode> nodes)
        {
            // Sections are leaves here; nested areas are searched recursively, and nodes of any
            // other type are ignored.
            foreach (IMapNode node in nodes)
            {
                if (node is IMapSection)
                {
                    yield return (node as IMapSection);
                }
                else if (node is IMapArea)
                {
                    IMapArea area = node as IMapArea;
                    // The recursion is lazy, so adding to ChildNodes while enumerating throws from
                    // the observable collection.
                    foreach (IMapSection childSection in this.GetSectionEnumerator(area.ChildNodes))
                    {
                        yield return childSection;
                    }
                }
            }
        }
        #endregion // Methods
    } // MapHierarchyBase
}
