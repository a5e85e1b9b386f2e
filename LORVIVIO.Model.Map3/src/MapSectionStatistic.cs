using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Model.GlobalTXD;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Model.Common.Extensions;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Map section statistics.
    /// </summary>
    public class MapSectionStatistic : IMapSectionStatistic
    {
        #region Properties

        /// <summary>
        /// Total count of this entity type in the section(s).
        /// </summary>
        public uint TotalCount { get; set; }

        /// <summary>
        /// Unique count of this entity type in the section(s).
        /// </summary>
        public uint UniqueCount { get; set; }

        /// <summary>
        /// Drawable size in bytes.
        /// </summary>
        public uint DrawableCost { get; set; }

        /// <summary>
        /// Texture size in bytes.
        /// </summary>
        public uint TXDCost { get; set; }

        /// <summary>
        /// Number of unique texture dictionaries.
        /// </summary>
        public uint TXDCount { get; set; }

        /// <summary>
        /// Number of unique shaders.
        /// </summary>
        public uint ShaderCount { get; set; }

        /// <summary>
        /// Number of unique textures.
        /// </summary>
        public uint TextureCount { get; set; }

        /// <summary>
        /// Number of polygons in drawables.
        /// </summary>
        public uint PolygonCount { get; set; }

        /// <summary>
        /// Number of polygons in collision.
        /// </summary>
        public uint CollisionCount { get; set; }

        /// <summary>
        /// Number of polygons in collision by type.
        /// </summary>
        public IDictionary<CollisionType, uint> CollisionTypePolygonCounts { get; set; }

        /// <summary>
        /// LOD distance.
        /// </summary>
        public float LodDistance { get; set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MapSectionStatistic()
        {
        }

        /// <summary>
        /// Constructor using the specified section.
        /// </summary>
        /// <param name="section">
        /// Map section to gather statistics from.
        /// </param>
        /// <param name="group">
        /// Map section group to use when retrieving objects.
        /// </param>
        /// <param name="lodLevel">
        /// Map section lod level to use when retrieving objects.
        /// </param>
        /// <param name="entityType">
        /// Entity type (dynamic, non-dynamic or entire)
        /// </param>
        public MapSectionStatistic(
            IMapSection section,
            StatGroup group,
            StatLodLevel lodLevel,
            StatEntityType entityType)
        {
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();
            // A single section yields archetype stats only if it exports archetypes; otherwise it
            // falls through to the entity path, which also needs ExportEntities. With neither flag
            // set, all counts stay zero.
            if (group == StatGroup.Archetypes && section.ExportArchetypes)
            {
                GatherArchetypeStatistics(new List<IMapSection>{ section }, entityType);
            }
            else
            {
                if (section.ExportEntities)
                {
                    GatherEntityStatistics(
                        new List<IMapSection> {section}, group, lodLevel, entityType);
                }
            }
        }

        /// <summary>
        /// Constructor using the specified sections.
        /// </summary>
        /// <param name="sections">
        /// Map sections to gather statistics from.
        /// </param>
        /// <param name="group">
        /// Map section group to use when retrieving objects.
        /// </param>
        /// <param name="lodLevel">
        /// Map section lod level to use when retrieving objects.
        /// </param>
        /// <param name="entityType">
        /// Entity type (dynamic, non-dynamic or entire)
        /// </param>
        public MapSectionStatistic(
            IList<IMapSection> sections,
            StatGroup group,
            StatLodLevel lodLevel,
            StatEntityType entityType)
        {
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();

            // Allow for archetyped and container groups to be handled seperately.
            if (group == StatGroup.Archetypes)
            {
                // The list constructor does not check the export flags, unlike the single-section
                // one.
                GatherArchetypeStatistics(sections, entityType);
            }
            else
            {
                GatherEntityStatistics(sections, group, lodLevel, entityType);
            }
        }
        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Gets the sum of statistics for all collision types that share a flag with the given type.
        /// </summary>
        public uint GetPolyCountForCollisionType(CollisionType type)
        {
            uint polyCount = 0;
            foreach (KeyValuePair<CollisionType, uint> item in CollisionTypePolygonCounts)
            {
                // Matches on any shared flag bit, so a key holding several flags is counted for
                // each of them. With keys 0x1=10, 0x3=5 and type 0x2, the result is 5.
                if ((item.Key & type) != 0)
                {
                    polyCount += item.Value;
                }
            }

            return polyCount;
        }

        /// <summary>
        /// Loads the statistics from an aggregate database record.
        /// </summary>
        public void LoadStatsFromDatabase(MapSectionAggregateStatDto dto)
        {
            this.TotalCount = dto.TotalCount;
            this.UniqueCount = dto.UniqueCount;
            this.DrawableCost = dto.DrawableCost;
            this.TXDCost = dto.TXDCost;
            this.TXDCount = dto.TXDCount;
            this.ShaderCount = dto.ShaderCount;
            this.TextureCount = dto.TextureCount;
            this.PolygonCount = dto.PolygonCount;
            this.CollisionCount = dto.CollisionCount;
            this.LodDistance = dto.LodDistance;
            // Replaces, not merges, any earlier collision counts.
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();
            foreach (CollisionPolyStatDto polyStat in dto.CollisionTypePolygonCounts)
            {
                // Add throws if two records carry the same flags.
                this.CollisionTypePolygonCounts.Add((CollisionType)polyStat.CollisionFlags, polyStat.PolygonCount);
            }
        }
        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Gathers statistics from the specified sections for only archetypes.
        /// </summary>
        private void GatherArchetypeStatistics(
            IList<IMapSection> sections,
            StatEntityType entityType)
        {
            // Gets the full list of objects to calculate our stats from
            IEnumerable<IMapArchetype> allArchetypes = sections.SelectMany(item => item.Archetypes);

            GatherEntityTypeStatistics(allArchetypes, entityType);
        }

        /// <summary>
        /// Gathers statistics from the specified sections for only entities.
        /// </summary>
        private void GatherEntityStatistics(
            IList<IMapSection> sections,
            StatGroup group, 
            StatLodLevel lodLevel,
            StatEntityType entityType)
        {
            // Get the list of entities who we are going to aggregate the stats over
            IEnumerable<IEntity> entities = null;

            // For any of the archetype based stats we only care about the archetype
            if (group == StatGroup.Interiors)
            {
                // Interiors keep only entities whose archetype is an interior; no lod filter
                // applies to them.
                entities = (from ent in sections.SelectMany(item => item.ChildEntities)
                            where ent.ReferencedArchetype is IInteriorArchetype
                            select ent);
            }
            else
            {
                IEnumerable<IArchetype> allArchetypes = sections.SelectMany(item => item.Archetypes);
                // Entities with no archetype and interior entities are left out of every other
                // group.
                IEnumerable<IEntity> archetypeEntities =
                    sections.SelectMany(item => item.ChildEntities).
                    Where(ent => ent.ReferencedArchetype != null && !(ent.ReferencedArchetype is IInteriorArchetype));

                IEnumerable<IEntity> filteredValues = null;
                if (group == StatGroup.ContainerArchetypes)
                {
                    // Keeps entities whose archetype is declared in the given sections; the next
                    // branch keeps those whose archetype lies elsewhere.
                    filteredValues = archetypeEntities.Where(ent => allArchetypes.Contains(ent.ReferencedArchetype));
                }
                else if (group == StatGroup.ContainerOnlyArchetypes)
                {
                    filteredValues = archetypeEntities.Where(ent => !allArchetypes.Contains(ent.ReferencedArchetype));
                }
                else
                {
                    filteredValues = archetypeEntities;
                }

                switch (lodLevel)
                {
                    case StatLodLevel.HighLod:
                        // Each band takes two lod levels, so every level on the switch falls in
                        // exactly one of High, Medium or Low.
                        entities = filteredValues.Where(ent => ent.LodLevel == LodLevel.HD || ent.LodLevel == LodLevel.OrphanHD);
                        break;
                    case StatLodLevel.MediumLod:
                        entities = filteredValues.Where(ent => ent.LodLevel == LodLevel.LOD || ent.LodLevel == LodLevel.SLOD1);
                        break;
                    case StatLodLevel.LowLod:
                        entities = filteredValues.Where(ent => ent.LodLevel >= LodLevel.SLOD2 && ent.LodLevel <= LodLevel.SLOD4 || ent.LodLevel == LodLevel.Orphan);
                        break;
                    case StatLodLevel.Entire:
                    case StatLodLevel.Total:
                        entities = filteredValues;
                        break;
                    default:
                        throw new ArgumentException(String.Format("Stats requested for an unsupported lod level '{0}'", lodLevel));
                }
            }

            // The "as" cast yields null for archetypes that are not IMapArchetype, and those nulls
            // are then passed on and dereferenced.
            IEnumerable<IMapArchetype> allArchetypesCollection = entities.Select(ent => ent.ReferencedArchetype as IMapArchetype);
            GatherEntityTypeStatistics(allArchetypesCollection, entityType);
        }

        /// <summary>
        /// Gathers statistics for the given archetypes, filtered by entity type.
        /// </summary>
        private void GatherEntityTypeStatistics(
            IEnumerable<IMapArchetype> allArchetypes,
            StatEntityType entityType)
        {
            IEnumerable<IMapArchetype> archetypesCollection = null;
            switch (entityType)
            {
                case StatEntityType.Dynamic:
                    // Only simple archetypes can be dynamic; the Static case counts all others as
                    // static, so Dynamic and Static together cover Entire.
                    archetypesCollection = allArchetypes.Where(item => item is ISimpleMapArchetype && ((ISimpleMapArchetype)item).IsDynamic);
                    break;
                case StatEntityType.Static:
                    archetypesCollection = allArchetypes.Where(item => !(item is ISimpleMapArchetype) || !((ISimpleMapArchetype)item).IsDynamic);
                    break;
                case StatEntityType.Entire:
                case StatEntityType.Total:
                    archetypesCollection = allArchetypes;
                    break;
                default:
                    throw new ArgumentException(String.Format("Stats requested for an unsupported entity type '{0}'", entityType));
            }

            // The queries are lazy, so each Count and foreach below walks the sections again.
            IEnumerable<IMapArchetype> uniqueArchetypes = archetypesCollection.Distinct();

            // Now gather the rest of the required statistics
            this.TotalCount = (uint)archetypesCollection.Count();
            // Total counts every placement; unique counts each archetype once, so three placements
            // of one archetype give 3 and 1.
            this.UniqueCount = (uint)uniqueArchetypes.Count();

            // Gather all the texture dictionaries (stupid TXD drawables)
            IEnumerable<string> txds = uniqueArchetypes.SelectMany(arch => arch.TxdExportSizes.Keys).Distinct(new TXDNameComparer());
            this.TXDCount = (uint)txds.Count();

            // Gets all the textures and shaders for these classifications
            IEnumerable<IShader> shaders = uniqueArchetypes.SelectMany(arch => arch.Shaders).Distinct();
            // Textures come only from the distinct shaders, each counted once across all of them.
            IEnumerable<ITexture> textures = shaders.SelectMany(shader => shader.Textures).Distinct();
            this.ShaderCount = (uint)shaders.Count();
            this.TextureCount = (uint)textures.Count();

            // Polygon and collision counts add once per placement, not once per unique archetype.
            foreach (IMapArchetype archetype in archetypesCollection)
            {
                this.PolygonCount += archetype.PolygonCount;
                this.CollisionCount += archetype.CollisionPolygonCount;
                foreach (KeyValuePair<CollisionType, uint> pair in archetype.CollisionTypePolygonCounts)
                {
                    // Creates a zero entry first so the += below does not throw on a new key.
                    if (!this.CollisionTypePolygonCounts.ContainsKey(pair.Key))
                    {
                        this.CollisionTypePolygonCounts.Add(pair.Key, 0);
                    }
                    this.CollisionTypePolygonCounts[pair.Key] += pair.Value;
                }
            }

            // Loop that gathers the yet to be gathered statistics
            ISet<String> texturePairs = new HashSet<string>();
            foreach (IMapArchetype archetype in uniqueArchetypes)
            {
                // Geometry and texture sizes are counted once per unique archetype, since memory
                // is shared by placements.
                this.DrawableCost += archetype.ExportGeometrySize;
                foreach (KeyValuePair<string, uint> pair in archetype.TxdExportSizes)
                {
                    // This check is case-sensitive, unlike the TXD count, so "Foo" and "foo" both
                    // add to TXDCost.
                    if (!(texturePairs.Contains(pair.Key)))
                    {
                        // Adds can wrap past uint range without an error, as the code is not
                        // checked.
                        this.TXDCost += pair.Value;
                        texturePairs.Add(pair.Key);
                    }
                }
            }

            // Gather the LOD distance
            if (archetypesCollection.Count() > 0)
            {
                this.LodDistance = archetypesCollection.Select(arch => (float)arch.LodDistance).Max();
            }
            else
            {
                this.LodDistance = 0f;
            }
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// A comparer for a list of texture dictionaries (strings)
    /// </summary>
    class TXDNameComparer : IEqualityComparer<String>
    {
        public bool Equals(String x, String y)
        {
            // Lowercases with the current culture; a null name throws here.
            if (String.Compare(x.ToLower(), y.ToLower()) == 0)
                return true;
            return false;
        }

        public int GetHashCode(String obj)
        {
            // Hashes the lowercased name so it agrees with Equals.
            return obj.ToLower().GetHashCode();
        }
    }
}
