/*
 * Builds a per-section CSV report of map statistics for one level, writing two files: one for
 * sections that export entities and one for those that don't. GenerationTask runs two subtasks in
 * order: EnsureDataLoaded streams archetype, entity and aggregated stats into every section, then
 * GenerateReport derives both file names and calls ExportSectionCSVReport. That method reads each
 * section's aggregated stats once into a cache, and fills one SectionCsvData row per section with
 * counts, densities, the number of distinct collision groups and a collision polygon breakdown.
 * The rows are then split by the section's ExportEntities flag and each list is written out as
 * CSV.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using CollisionType = LORVIVIO.Bounds.BNDFile.CollisionType;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Model.Report.Reports.Map
{
    /// <summary>
    /// Section report class. This report aggregates some interesting information about map sections and generates a CSV file 
    /// </summary>
    public class SectionReport : CSVReport, IDynamicLevelReport
    {
        #region Private Classes
        /// <summary>
        /// Cached section stats lookup
        /// </summary>
        private class CachedSectionStats
        {
            public IMapSectionStatistic ArchetypeStats { get; private set; }
            public IMapSectionStatistic EntityStats { get; private set; }
            public IMapSectionStatistic InteriorEntityStats { get; private set; }
            public IMapSectionStatistic DrawableEntityStats { get; private set; }
            public IMapSectionStatistic NonDrawableEntityStats { get; private set; }

            public CachedSectionStats(IMapSection section)
            {
                // Each lookup uses the Total LOD level and Total entity type, so every property
                // holds a summed figure for the whole section rather than a per-LOD or per-type
                // one.
                ArchetypeStats = section.AggregatedStats[new StatKey(StatGroup.Archetype, StatLodLevel.Total, StatEntityType.Total, false)];
                EntityStats = section.AggregatedStats[new StatKey(StatGroup.Entity, StatLodLevel.Total, StatEntityType.Total, false)];
                InteriorEntityStats = section.AggregatedStats[new StatKey(StatGroup.Interior, StatLodLevel.Total, StatEntityType.Total, false)];
                DrawableEntityStats = section.AggregatedStats[new StatKey(StatGroup.EntityDrawable, StatLodLevel.Total, StatEntityType.Total, false)];
                NonDrawableEntityStats = section.AggregatedStats[new StatKey(StatGroup.EntityNonDrawable, StatLodLevel.Total, StatEntityType.Total, false)];
            }
        }




        /// <summary>
        /// Contains all the data relevant to a single csv file row
        /// </summary>
        private class SectionCsvData
        {
            [FriendlyName("Name")]
            public string Name { get; set; }

            [FriendlyName("Parent Area")]
            public string ParentArea { get; set; }

            [FriendlyName("Grandparent Area")]
            public string GrandParentArea { get; set; }

            #region CSV Columns
            [FriendlyName("Drawable Entity Count")]
            public uint DrawableEntityCount { get; set; }

            [FriendlyName("Non-Drawable Entity Count")]
            public uint NonDrawableEntityCount { get; set; }

            [FriendlyName("Interior Instance Count")]
            public uint InteriorEntityCount { get; set; }

            [FriendlyName("Polygon Count")]
            public uint PolygonCount { get; set; }

            [FriendlyName("Texture Count")]
            public uint TextureCount { get; set; }

            [FriendlyName("Shader Count")]
            public uint ShaderCount { get; set; }

            [FriendlyName("Collision Group Count")]
            public uint CollisionGroupCount { get; set; }

            [FriendlyName("Light Instance Count")]
            public uint LightInstanceCount { get; set; }

            /// <summary>
            /// The density columns stay at 0 when the section's area is 0, because
            /// ExportSectionCSVReport only sets them for a non-zero area.
            /// </summary>
            [FriendlyName("Texture Density")]
            public float TextureDensity { get; set; }

            [FriendlyName("Shader Density")]
            public float ShaderDensity { get; set; }

            [FriendlyName("Drawable Entity Density")]
            public float DrawableEntityDensity { get; set; }

            [FriendlyName("Non-Drawable Entity Density")]
            public float NonDrawableEntityDensity { get; set; }

            [FriendlyName("Polygon Density")]
            public float PolygonDensity { get; set; }

            /// <summary>
            /// The collision columns hold polygon counts taken from the section's collision
            /// breakdown, bucketed by GatherCollisionData.
            /// </summary>
            [FriendlyName("Weapon Collision")]
            public UInt64 WeaponCollision { get; set; }

            [FriendlyName("Weapon Mover Collision")]
            public UInt64 WeaponMoverCollision { get; set; }

            [FriendlyName("Mover Collision")]
            public UInt64 MoverCollision { get; set; }

            [FriendlyName("Horse Collision")]
            public UInt64 HorseCollision { get; set; }

            [FriendlyName("Horse Vehicle Collision")]
            public UInt64 HorseVehicleCollision { get; set; }

            [FriendlyName("Vehicle Collision")]
            public UInt64 VehicleCollision { get; set; }

            [FriendlyName("Cover Collision")]
            public UInt64 CoverCollision { get; set; }

            [FriendlyName("Foliage Collision")]
            public UInt64 FoliageCollision { get; set; }

            [FriendlyName("River Collision")]
            public UInt64 RiverCollision { get; set; }

            [FriendlyName("Stair Slope Collision")]
            public UInt64 StairSlopeCollision { get; set; }

            [FriendlyName("Other Collision")]
            public UInt64 OtherCollision { get; set; }
            #endregion // CSV Columns

        }
        #endregion // Private Classes

        #region Constants
        /// <summary>
        /// Reports name key
        /// </summary>
        private const string c_name = "Section Report";

        /// <summary>
        /// Reports description key
        /// </summary>
        private const string c_description = "Exports the selected levels map sections into a .csv file";
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Built on the first read of GenerationTask and reused after that.
        /// </summary>
        private ITask m_task = null;
        #endregion // Fields

        #region Properties
        public ITask GenerationTask
        {
            get
            {
                // Built lazily, so every later read returns the same task instance and its
                // subtasks are created only once.
                if (m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    // Loading has to run before generation, because CachedSectionStats reads
                    // AggregatedStats that this step streams in. Both lambdas cast the context, so
                    // running the task with any other context type throws InvalidCastException.
                    task.AddSubTask(new ActionTask("Loading data", (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)), 50);
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                    m_task = task;
                }
                return m_task;
            }
        }

            /// <summary>
        /// The derived report should provide a list of all stats required by that report
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return null; }
        }
        #endregion // Properties

        #region Constructor(s)
        public SectionReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)

        #region Private Function(s)

        /// <summary>
        /// Makes sure the hierarchy has all of its required stats loaded
        /// </summary>
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // With no map hierarchy nothing is loaded, and ExportSectionCSVReport later skips the
            // level the same way.
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Each section reports an equal share of this step's progress: with 4 sections,
                // each report adds 0.25. With no sections the division gives infinity, but the
                // loop body never runs, so that value is never reported.
                float increment = 1.0f / hierarchy.AllSections.Count();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    // Cancellation is checked before each section loads, so a cancel takes effect
                    // between sections, not in the middle of one.
                    context.Token.ThrowIfCancellationRequested();
                    string progressMessage = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(increment, true, progressMessage));
                    // Archetypes feed GetCollisionGroups, Entities feed the light count from
                    // ChildEntities, and AggregatedStats feed CachedSectionStats.
                    section.LoadStats(new List<StreamableStat>()
                    { StreamableMapSectionStat.Archetypes, StreamableMapSectionStat.Entities, StreamableMapSectionStat.AggregatedStats });
                }
            }
        }

        /// <summary>
        /// Turns the single configured Filename into two outputs in the same folder. For example,
        /// out/level.csv becomes out/level_generic.csv and out/level_nongeneric.csv.
        /// </summary>
        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            string outputDir = Path.GetDirectoryName(Filename);
            string reportName = Path.GetFileNameWithoutExtension(Filename);

            string genericFilename = Path.Combine(outputDir, (reportName + "_generic.csv"));
            string nonGenericFilename = Path.Combine(outputDir, (reportName + "_nongeneric.csv"));

            ExportSectionCSVReport(genericFilename, nonGenericFilename, context.Level, context.GameView);
        }

        /// <summary>
        /// Exports the level sections to a .csv file
        /// </summary>
        public void ExportSectionCSVReport(String genericFilename, string nonGenericFilename, ILevel level, LORVIVIO.Base.ConfigParser.ConfigGameView gv)
        {
            // A level without a map hierarchy produces no files at all.
            IMapHierarchy hierarchy = level.MapHierarchy;
            if (hierarchy != null)
            {
                // Cache previously calculated section stats so they aren't re-calculated for every column of data
                Dictionary<IMapSection, CachedSectionStats> sectionStats = new Dictionary<IMapSection, CachedSectionStats>();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    // Dictionary.Add throws ArgumentException if AllSections yields the same
                    // section twice.
                    sectionStats.Add(section, new CachedSectionStats(section));
                }

                IList<SectionCsvData> genericData = new List<SectionCsvData>();
                IList<SectionCsvData> nonGenericData = new List<SectionCsvData>();

                // Gather the data that should be represented for each map section as a csv row of interesting values
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    IMapArea parentArea = section.ParentArea;
                    IMapArea grandparentArea = (parentArea != null ? parentArea.ParentArea : null);

                    uint drawableEntCount = 0;
                    uint nonDrawableEntCount = 0;
                    uint interiorCount = 0;
                    int lightCount = 0;
                    uint polyCount = 0;
                    uint shaderCount = 0;
                    uint textureCount = 0;

                    CachedSectionStats cachedStats = sectionStats[section];
                    // Sections that export entities take their counts from the entity-based
                    // aggregates and their lights from their child entities.
                    if (section.ExportEntities)
                    {
                        drawableEntCount = cachedStats.DrawableEntityStats.TotalCount;

                        nonDrawableEntCount = cachedStats.NonDrawableEntityStats.TotalCount;
                        interiorCount = cachedStats.InteriorEntityStats.TotalCount;
                        polyCount = cachedStats.EntityStats.PolygonCount;
                        shaderCount = cachedStats.EntityStats.ShaderCount;
                        textureCount = cachedStats.EntityStats.TextureCount;

                        // Null entries are skipped. The sum is kept as an int and cast to uint
                        // when the row is built.
                        foreach (IEntity entity in section.ChildEntities)
                        {
                            if (entity != null)
                                lightCount += entity.RageLightInstanceCount;
                        }
                    }
                    else
                    {
                        // Sections that don't export entities fill every count column from the
                        // archetype totals, and their light count stays 0.
                        drawableEntCount = cachedStats.ArchetypeStats.TotalCount;

                        nonDrawableEntCount = cachedStats.ArchetypeStats.TotalCount;
                        interiorCount = cachedStats.ArchetypeStats.TotalCount;
                        polyCount = cachedStats.ArchetypeStats.PolygonCount;
                        shaderCount = cachedStats.ArchetypeStats.ShaderCount;
                        textureCount = cachedStats.ArchetypeStats.TextureCount;
                        lightCount = 0;
                    }



                    SectionCsvData sectionCsv = new SectionCsvData
                    {
                        Name = section.Name,
                        ParentArea = (parentArea != null ? parentArea.Name : "n/a"),
                        GrandParentArea = (grandparentArea != null ? grandparentArea.Name : "n/a"),
                        DrawableEntityCount = drawableEntCount,
                        NonDrawableEntityCount = nonDrawableEntCount,
                        InteriorEntityCount = interiorCount,
                        PolygonCount = polyCount,
                        TextureCount = textureCount,
                        ShaderCount = shaderCount,
                        CollisionGroupCount = (uint)GetCollisionGroups(section).Count(),
                        LightInstanceCount = (uint)lightCount
                    };

                    // Fills the eleven collision columns of this row in place.
                    GatherCollisionData(section, ref sectionCsv);

                    // Densities are counts per unit of section area. For example, 200 textures
                    // over an area of 50 give a texture density of 4.
                    float fSurfaceArea = section.Area;
                    if (fSurfaceArea != 0)
                    {
                        sectionCsv.TextureDensity = textureCount / fSurfaceArea;
                        sectionCsv.ShaderDensity = shaderCount / fSurfaceArea;
                        sectionCsv.DrawableEntityDensity = drawableEntCount / fSurfaceArea;
                        sectionCsv.NonDrawableEntityDensity = nonDrawableEntCount / fSurfaceArea;
                        sectionCsv.PolygonDensity = polyCount / fSurfaceArea;
                    }

                    // Rows are split by the same flag that chose the data source above:
                    // entity-exporting sections go to the non-generic file, all others to the
                    // generic file.
                    if (section.ExportEntities)
                    {
                        nonGenericData.Add(sectionCsv);
                        continue;
                    }

                    genericData.Add(sectionCsv);
                }

                // Both files are written even when their list is empty.
                Stream csvGenericOutput = GenerateCSVStream(genericData, true);
                SaveStreamToFile(csvGenericOutput, genericFilename);

                Stream csvNonGenericOutput = GenerateCSVStream(nonGenericData, true);
                SaveStreamToFile(csvNonGenericOutput, nonGenericFilename);
            }
        }


        /// <summary>
        /// The HashSet drops duplicate names. For example, archetypes with groups "a", "a" and "b"
        /// yield 2. Archetypes that aren't ISimpleMapArchetype, or that use the default collision
        /// group, are not counted.
        /// </summary>
        private IEnumerable<string> GetCollisionGroups(IMapSection section)
        {
            ISet<String> uniqueCollisionGroups = new HashSet<String>();
            foreach (IMapArchetype archetype in section.Archetypes)
            {
                ISimpleMapArchetype simpleArchetype = (archetype as ISimpleMapArchetype);
                if (simpleArchetype != null && (simpleArchetype.HasDefaultCollisionGroup == false))
                {
                    uniqueCollisionGroups.Add(simpleArchetype.CollisionGroup);
                }
            }

            return uniqueCollisionGroups;
        }

        /// <summary>
        /// Sums the section's collision polygon counts into fixed buckets and writes all of them
        /// into the row, so any bucket with no match stays 0.
        /// </summary>
        private void GatherCollisionData(IMapSection section, ref SectionCsvData data)
        {
            ulong weaponColl = 0;
            ulong weaponMoverColl = 0;
            ulong moverColl = 0;
            ulong horseColl = 0;
            ulong horseVehicleColl = 0;
            ulong vehicleColl = 0;
            ulong coverColl = 0;
            ulong foliageColl = 0;
            ulong riverColl = 0;
            ulong stairSlopeColl = 0;
            ulong otherColl = 0;
            
            IList<CollisionInfo> collisionBreakdown = section.CollisionPolygonCountBreakdown;
            // Entries are grouped by their exact flag combination, and each group's counts are
            // summed before it is matched to a bucket.
            foreach (IGrouping<CollisionType, CollisionInfo> collInfo in collisionBreakdown.GroupBy(item => item.CollisionFlags))
            {
                long count = collInfo.Sum(item => item.Count);

                // Any combination containing Mover is handled first, whatever other flags it has.
                // Mover with Weapons goes to the weapon-mover bucket and any other Mover
                // combination goes to the mover bucket.
                if (collInfo.Key.HasFlag(CollisionType.Mover))
                {
                    if (collInfo.Key.HasFlag(CollisionType.Weapons))
                    {
                        weaponMoverColl += (UInt64)count;
                    }
                    else
                    {
                        moverColl += (UInt64)count;
                    }
                }
                else if (collInfo.Key == (CollisionType.Vehicle | CollisionType.Horse))
                {
                    horseVehicleColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.Weapons)
                {
                    weaponColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.Horse)
                {
                    horseColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.Vehicle)
                {
                    vehicleColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.Cover)
                {
                    coverColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.Foliage)
                {
                    foliageColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.River)
                {
                    riverColl += (UInt64)count;
                }
                else if (collInfo.Key == CollisionType.StairSlope)
                {
                    stairSlopeColl += (UInt64)count;
                }
                else
                {
                    otherColl += (UInt64)count;
                }                
            }

            // Each column is overwritten rather than added to, so the row holds only this
            // section's totals.
            data.WeaponCollision = weaponColl;
            data.WeaponMoverCollision = weaponMoverColl;
            data.MoverCollision = moverColl;
            data.HorseCollision = horseColl;
            data.HorseVehicleCollision = horseVehicleColl;
            data.VehicleCollision = vehicleColl;
            data.CoverCollision = coverColl;
            data.FoliageCollision = foliageColl;
            data.RiverCollision = riverColl;
            data.StairSlopeCollision = stairSlopeColl;
            data.OtherCollision = otherColl;
        }
        #endregion

    }

} // LORVIVIO.Model.Report.Reports.Map namespace
