/*
 * Builds a stated-anim archetype from its component archetypes and merges their stats into its
 * own. When loading from export data, the object defs are sorted into fragments and drawables,
 * each is loaded as its own archetype, and their figures are then combined. Geometry sizes and
 * per-type collision counts are summed, shaders are unioned, the largest polygon count and LOD
 * distance are kept, and the flags are OR'd. When loading from the statistics database, component
 * names are resolved through the map hierarchy's archetype lookup instead. Both paths assign the
 * components through one property setter, which also marks that stat as loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using RSGECommon=LORVIVIO.Statistics.Common;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Archetype representing a stated anim collection 
    /// </summary>
    public class StatedAnimArchetype :
        MapArchetypeBase,
        IStatedAnimArchetype
    {
        #region Member Data
        /// <summary>
        /// Backing store for ComponentArchetypes; it is only replaced as a whole list, never edited
        /// in place.
        /// </summary>
        private ICollection<IMapArchetype> m_componentArchetypes;
        #endregion // Member Data

        #region Streamable Stats
        /// <summary>
        /// List of component archetypes that are associated with this stated anim.
        /// </summary>
        [StreamableStat("046678CD-18C0-4715-AEC8-A6E36180E517")]
        public ICollection<IMapArchetype> ComponentArchetypes
        {
            get { return m_componentArchetypes; }
            private set
            {
                SetPropertyValue(ref m_componentArchetypes, value, "ComponentArchetypes");
                // Runs after the value is stored, so the stat counts as loaded whichever load path
                // assigned it.
                this.SetStatLodaded(StreamableStatedAnimArchetypeStat.ComponentArchetypes, true);
            }
        }
        #endregion // Streamable Stats

        #region Constructor
        /// <summary>
        /// Creates a new unloaded staged anim object.
        /// </summary>
        public StatedAnimArchetype(String name, IMapSection parent)
            : base(name, parent)
        {
        }
        #endregion // Constructor

        #region Methods
        public override void LoadStatsFromExportData(TargetObjectDef sceneObject, Scene scene)
        {
            // Only the list overload below can load a stated anim, because it is made up of
            // several object defs rather than one.
            throw new NotSupportedException("Programmer error. Use LoadStatsFromExportData() instead.");
        }

        /// <summary>
        /// Loads all of the stats that are found within the export data using
        /// the target object defs.
        /// </summary>
        public void LoadStatsFromExportData(List<TargetObjectDef> objectDefs, Scene scene)
        {
            // Initialise all of the default values before we start loading
            // data again
            this.BoundingBox = new BoundingBox3f();
            // These resets matter because the merge loop below only raises PolygonCount and
            // LodDistance and only adds to the sums. Without them, figures from an earlier load
            // would persist: an old PolygonCount of 500 would stop a 300-polygon component from
            // supplying its bounding box.
            this.LodDistance = 0;
            this.Shaders = new IShader[0];
            this.ExportGeometrySize = 0;
            this.PolygonCount = 0;
            this.CollisionPolygonCount = 0;
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();
            this.HasAttachedLight = false;
            this.HasExplosiveEffect = false;

            List<TargetObjectDef> fragments = new List<TargetObjectDef>();
            List<TargetObjectDef> drawables = new List<TargetObjectDef>();
            // Object defs that are not animated, or that have drawable LOD children, end up in
            // neither list and are left out of the components.
            CategoriseObjects(objectDefs, ref fragments, ref drawables);

            IList<IMapArchetype> components = new List<IMapArchetype>();
            foreach (TargetObjectDef fragmentDef in fragments)
            {
                // Each component is a full archetype that shares this archetype's parent section
                // and loads its own stats from its own def.
                IFragmentArchetype fragment = new FragmentArchetype(fragmentDef.Name, this.ParentSection);
                (fragment as FragmentArchetype).LoadStatsFromExportData(fragmentDef, scene);
                components.Add(fragment);
            }

            foreach (TargetObjectDef drawableDef in drawables)
            {
                IDrawableArchetype drawable = new DrawableArchetype(drawableDef.Name, this.ParentSection);
                (drawable as DrawableArchetype).LoadStatsFromExportData(drawableDef, scene);
                components.Add(drawable);
            }

            // Assigned before the merge; the loop below reads the local list, so the order of
            // these steps does not affect the totals.
            this.ComponentArchetypes = components;

            // Clearing out the cached data so that it's always up to date.
            TxdExportSizes = new Dictionary<string, uint>();

            // Loop through the child archetypes consolidating the data we need
            HashSet<IShader> allShaders = new HashSet<IShader>();
            foreach (IMapArchetype archetype in components)
            {
                // Summed, so two components of 1000 and 250 give 1250.
                ExportGeometrySize += archetype.ExportGeometrySize;

                // Add the shaders
                foreach (IShader item in archetype.Shaders)
                {
                    // The set drops shaders that more than one component uses, so each is listed
                    // once.
                    allShaders.Add(item);
                }

                // If the archetype has a higher polygon count we store the bounding
                // box.
                if (archetype.PolygonCount > PolygonCount)
                {
                    // These three values always come from one component, the one with the most
                    // polygons; they are not summed. The strict comparison keeps the first on a
                    // tie, so counts of 100, 300 and 300 take the second component's box and
                    // collision count.
                    PolygonCount = archetype.PolygonCount;
                    CollisionPolygonCount = archetype.CollisionPolygonCount;
                    BoundingBox = archetype.BoundingBox;
                }

                // Add the texture stats
                foreach (KeyValuePair<String, uint> txdExportSize in archetype.TxdExportSizes)
                {
                    // When two components report the same texture dictionary, the first size seen
                    // is kept and the later one is ignored rather than added.
                    if (!TxdExportSizes.ContainsKey(txdExportSize.Key))
                    {
                        TxdExportSizes.Add(txdExportSize);
                    }
                }

                if (archetype.LodDistance > LodDistance)
                {
                    LodDistance = archetype.LodDistance;
                }

                foreach (KeyValuePair<CollisionType, uint> value in archetype.CollisionTypePolygonCounts)
                {
                    if (!CollisionTypePolygonCounts.ContainsKey(value.Key))
                    {
                        CollisionTypePolygonCounts.Add(value.Key, 0);
                    }

                    // Counts are added per collision type across components, so 10 and 5 of one
                    // type give 15.
                    CollisionTypePolygonCounts[value.Key] += value.Value;
                }

                // Any single component with a light or an explosive effect sets the flag for the
                // whole stated anim.
                if (archetype.HasAttachedLight == true)
                {
                    HasAttachedLight = true;
                }

                if (archetype.HasExplosiveEffect == true)
                {
                    HasExplosiveEffect = true;
                }
            }

            // The array's order follows the set's enumeration, not component order.
            Shaders = allShaders.ToArray();
        }

        /// <summary>
        /// Request statistics for a number of stats
        /// </summary>
        public override void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // Stat loading for stated anims is handed to the map hierarchy, which knows how to
            // fetch them.
            ParentSection.MapHierarchy.RequestStatisticsForStatedAnim(this, statsToLoad, async);
        }
        #endregion // Methods

        #region Overrriden Methods
        /// <summary>
        /// Processes a complex dto stat from the statistics database
        /// </summary>
        protected override void ProcessComplexArchetypeStat(RSGECommon.Dto.GameAssetStats.ArchetypeStatDto dto, StreamableStat stat)
        {
            RSGECommon.Dto.GameAssetStats.StatedAnimArchetypeStatDto statedAnimDto =
                dto as RSGECommon.Dto.GameAssetStats.StatedAnimArchetypeStatDto;

            // Only the component list needs special handling here; every other stat goes through
            // the base class.
            if (stat == StreamableStatedAnimArchetypeStat.ComponentArchetypes)
            {
                ProcessComponentArchetypeStats(statedAnimDto.ComponentArchetypeStats);
            }
            else
            {
                base.ProcessComplexArchetypeStat(dto, stat);
            }
        }
        #endregion // Overrriden Methods

        #region Private Methods
        /// <summary>
        /// Separates a list of objectDef's into drawable and fragments.
        /// </summary>
        private void CategoriseObjects(List<TargetObjectDef> objectDefs, 
            ref List<TargetObjectDef> fragments, 
            ref List<TargetObjectDef> drawables)
        {
            foreach (TargetObjectDef objectDef in objectDefs)
            {
                // An object counts as animated only when its anim-state attribute exists and holds
                // a string.
                bool isAnimatedObject = objectDef.Attributes.ContainsKey(AttrNames.OBJ_ANIM_STATE) &&
                                        objectDef.Attributes[AttrNames.OBJ_ANIM_STATE] is string;

                if (isAnimatedObject)
                {
                    if (objectDef.IsCloth())
                    {
                        // Cloth is tested before fragment, so an object that is both goes to the
                        // drawables.
                        if (objectDef.DrawableLOD.Children == null || objectDef.DrawableLOD.Children == null || objectDef.DrawableLOD.Children.Count() == 0)
                        {
                            drawables.Add(objectDef);
                        }
                    }
                    else if (objectDef.IsFragment())
                    {
                        if (objectDef.DrawableLOD.Children == null || objectDef.DrawableLOD.Children == null || objectDef.DrawableLOD.Children.Count() == 0)
                        {
                            fragments.Add(objectDef);
                        }
                    }
                    else
                    {
                        // Plain objects are kept, but any kind of reference object is excluded.
                        if (objectDef.IsObject() && !objectDef.IsXRef() && !objectDef.IsRefObject() && !objectDef.IsInternalRef() && !objectDef.IsRefInternalObject())
                        {
                            if (objectDef.DrawableLOD.Children == null || objectDef.DrawableLOD.Children == null || objectDef.DrawableLOD.Children.Count() == 0)
                            {
                                drawables.Add(objectDef);
                            }
                        }
                    }
                }
            }
        }
        #endregion // Private Methods

        #region Private Methods
        /// <summary>
        /// Processes a list of archetype stats that represent are the child components
        /// that the stated anim is comprised of.
        /// </summary>
        private void ProcessComponentArchetypeStats(List<RSGECommon.Dto.GameAssetStats.BasicArchetypeStatDto> archetypeDtos)
        {
            // A fresh list is built, so the result replaces the previous components rather than
            // adding to them.
            IList<IMapArchetype> componentArchetypes = new List<IMapArchetype>();
            lock (this.ParentSection.MapHierarchy.ArchetypeLookup)
            {
                // This lock is here to protect us against async updating of the lookup while this is
                // trying to retrieve references off it.
                foreach (RSGECommon.Dto.GameAssetStats.BasicArchetypeStatDto archetypeDto in archetypeDtos)
                {
                    // Names are lowercased before lookup, and a missing name is only logged, so
                    // the result can hold fewer archetypes than there are DTOs.
                    if (!this.ParentSection.MapHierarchy.ArchetypeLookup.ContainsKey(archetypeDto.Name.ToLower()))
                    {
                        Log.Log__Warning("Archetype '{0}' wasn't found in the archetype look up for stated anim '{1}'.",
                            archetypeDto.Name, this.Name);
                    }
                    else
                    {
                        IMapArchetype archetype = this.ParentSection.MapHierarchy.ArchetypeLookup[archetypeDto.Name.ToLower()];
                        componentArchetypes.Add(archetype);
                    }
                }
            }

            // Assigned after the lock is released; the list holds references taken from the
            // lookup.
            ComponentArchetypes = componentArchetypes;
        }
        #endregion // Private Methods

        #region Object Overrides
        /// <summary>
        /// Returns a string representation of the object
        /// </summary>
        public override string ToString()
        {
            // The hash follows the bracketed name directly, e.g. "Stated Anim Archetype:
            // [door]123".
            return (string.Format("Stated Anim Archetype: [{0}]{1}", this.Name, this.Hash));
        }
        #endregion // Object Overrides
    }
}
