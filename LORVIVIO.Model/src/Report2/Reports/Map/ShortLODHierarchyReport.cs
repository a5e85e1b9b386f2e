/*
 * Finds HD entities whose LOD chain ends early and writes them to a CSV at the report's Filename.
 * A cached two-step task first loads archetype and entity stats for every section, then climbs
 * each HD entity's LodParent chain to its top. Entities whose chain tops out at SLOD1, or at an
 * SLOD2 with no SLOD2 link, are wrapped in ShortLODEntity and written one row each. Each row holds
 * the section, the entity and archetype names, the top LOD level and the position. Both steps
 * return without doing anything when the context is not a DynamicLevelReportContext or the level
 * has no hierarchy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Report;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    public class ShortLODHierarchyReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const String Name = @"Short LOD Hierarchy";
        private const String Description =
            @"Exports a csv report that lists all HD entities with 'short' LOD hierarchies.  That is all HD entities that don't have a SLOD2 parent.";
        #endregion // Constants

        #region Constructor
        public ShortLODHierarchyReport()
            : base(Name, Description)
            {
            }
        #endregion // Constructor

        #region Private Classes
        /// <summary>
        /// Name, SectionName and Position read through to the wrapped entity at write time. The
        /// archetype name (empty when there is no referenced archetype) and the highest LOD level
        /// are fixed at construction.
        /// </summary>
        private class ShortLODEntity
        {
            #region Constructor(s)
            internal ShortLODEntity(IEntity entity, LodLevel highestLODLevel)
            {
                this.entity_ = entity;
                this.ArchetypeName = (null != entity.ReferencedArchetype ? entity.ReferencedArchetype.Name : String.Empty);
                this.HighestLODLevel = highestLODLevel;
            }
            #endregion // Constructor(s)

            #region Properties
            internal String Name
            {
                get { return entity_.Name; }
            }

            internal String SectionName
            {
                get { return entity_.ContainingSection.Name; }
            }

            internal String ArchetypeName
            {
                get; private set;
            }

            internal Vector3f Position
            {
                get { return entity_.Position; }
            }

            internal LodLevel HighestLODLevel
            {
                get;
                private set;
            }
            #endregion // Properties

            #region Member Data
            private IEntity entity_;
            #endregion // Member Data
        }
        #endregion // Private Classes

        #region IReport Overridden Properties
        /// <summary>
        /// The task is built on first access and cached in _generationTask. Its steps are method
        /// groups wrapped as Action delegates, and each step checks the context type itself instead
        /// of casting.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (_generationTask == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");

                    task.AddSubTask(new ActionTask("Loading data",
                        new Action<ITaskContext, IProgress<TaskProgress>>(EnsureDataLoaded)));

                    task.AddSubTask(new ActionTask("Generating report",
                        new Action<ITaskContext, IProgress<TaskProgress>>(GenerateReport)));

                    _generationTask = task;
                }
                return _generationTask;
            }
        }

        public System.Collections.Generic.IEnumerable<LORVIVIO.Model.Common.StreamableStat> RequiredStats
        {
            get
            {
                return null;
            }
        }
        #endregion // IReport Overridden Properties

        #region Private Methods
        private void EnsureDataLoaded(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext dynLevelContext = context as DynamicLevelReportContext;
            if (dynLevelContext == null)
                return;

            IMapHierarchy hierarchy = dynLevelContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
                return;

            List<IMapSection> allSections = hierarchy.AllSections.ToList();
            // Each section gets an equal share of the progress. With zero sections the float
            // division gives infinity, but the loop body never runs.
            float singleProgress = 1.0f / allSections.Count;
            String progressText = @"Loading {0}";
            String progressString;
            foreach (IMapSection mapSection in allSections)
            {
                context.Token.ThrowIfCancellationRequested();
                progressString = String.Format(progressText, mapSection.Name);
                progress.Report(new TaskProgress(singleProgress, true, progressString));

                // Each section loads just its archetype and entity stats before GenerateReport
                // walks its ChildEntities.
                mapSection.LoadStats(new List<StreamableStat>()
                {
                    StreamableMapSectionStat.Archetypes,
                    StreamableMapSectionStat.Entities,
                });
            }
        }

        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext dynLevelContext = context as DynamicLevelReportContext;
            if (dynLevelContext == null)
                return;

            IMapHierarchy hierarchy = dynLevelContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
                return;

            List<ShortLODEntity> shortLodEntities = new List<ShortLODEntity>();
            // Sections whose ChildEntities is null are skipped, and within each remaining section
            // only HD entities are examined.
            foreach (IMapSection mapSection in hierarchy.AllSections.Where(sec => sec.ChildEntities != null))
            {
                foreach (IEntity entity in mapSection.ChildEntities.Where(en => en.LodLevel == LodLevel.HD))
                {
                    // The loop climbs LodParent until there is no parent, leaving highestLODLevel
                    // as the level of the topmost ancestor. For example, HD to SLOD1 with no
                    // further parent gives SLOD1, and the entity is reported. An HD entity with no
                    // parent stays HD and is not reported.
                    LodLevel highestLODLevel = entity.LodLevel;
                    IEntity loopLodEntityParent = entity;
                    while (null != loopLodEntityParent.LodParent)
                    {
                        loopLodEntityParent = loopLodEntityParent.LodParent;
                        highestLODLevel = loopLodEntityParent.LodLevel;
                    }

                    // An SLOD2 top counts as short only when that top entity's HasSLOD2Link is
                    // false. A top at any other level is not reported.
                    if (highestLODLevel == LodLevel.SLOD1 ||
                        (highestLODLevel == LodLevel.SLOD2 && !loopLodEntityParent.HasSLOD2Link))
                    {
                        shortLodEntities.Add(new ShortLODEntity(entity, highestLODLevel));
                    }
                }
            }

            WriteCsvFile(shortLodEntities);
        }

        private void WriteCsvFile(IEnumerable<ShortLODEntity> shortLodEntities)
        {
            // The file is overwritten, and the header's column order must match the arguments in
            // WriteCsvData.
            using (StreamWriter sw = new StreamWriter(Filename))
            {
                sw.WriteLine("Section Name,Entity Name,Archetype Name,Highest LOD Level,X,Y,Z");
                WriteCsvData(sw, shortLodEntities);
            }
        }

        private void WriteCsvData(StreamWriter writer, IEnumerable<ShortLODEntity> shortLodEntities)
        {
            foreach (ShortLODEntity shortLodEntity in shortLodEntities)
            {
                // HighestLODLevel is written through the enum's ToString, so the row shows the
                // level name, such as SLOD1, rather than its number.
                writer.WriteLine(@"{0},{1},{2},{3},{4},{5},{6}",
                    shortLodEntity.SectionName, shortLodEntity.Name, shortLodEntity.ArchetypeName,
                    shortLodEntity.HighestLODLevel,
                    shortLodEntity.Position.X, shortLodEntity.Position.Y, shortLodEntity.Position.Z);
            }
        }
        #endregion // Private Methods

        #region Member Data
        private ITask _generationTask;
        #endregion // Member Data
    }

} // LORVIVIO.Model.Report2.Reports.Map namespace
