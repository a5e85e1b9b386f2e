/*
 * Exports one CSV row per prop entity in a level, where a prop entity is one whose archetype
 * belongs to a different section than the entity itself. The loading step loads archetype and
 * entity stats for every section. The generating step then gathers the entities, builds a
 * collision column for each collision type seen on their archetypes, and writes a header followed
 * by the rows to the base class's Filename. Loading must run first for the entity and archetype
 * data to be available, and the cached composite task runs the two steps in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Extensions;

namespace LORVIVIO.Model.Report.Reports.Map
{
    public class PropEntityReport :
        CSVReport,
        IDynamicLevelReport
    {
        #region Constants
        private static readonly String c_name = "Prop Entity Report";

        private static readonly String c_description = "Exports the prop instance information to a CSV file.";
        #endregion // Constants

        #region Private Members
        private ITask m_task;
        #endregion // Private Members

        #region Properties
        /// <summary>
        /// The task that is used to generate this report.
        /// </summary>
        public Base.Tasks.ITask GenerationTask
        {
            get
            {
                if (m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data", (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)), 50);
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                    m_task = task;
                }
                return m_task;
            }
        }

        /// <summary>
        /// When processing this report which stats are required to be loaded.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null, so the report itself requests no extra stats. The stats it needs are
            // loaded per section in EnsureDataLoaded.
            get { return null; }
        }
        #endregion // Properties

        #region Constructor(s)
        public PropEntityReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)

        #region Private Functions

        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            IMapHierarchy mapHierarchy = context.Level.MapHierarchy;
            if (mapHierarchy != null)
            {
                // Every section reports the same share, for example 0.05 each for 20 sections. An
                // empty hierarchy skips the loop, so the division result is never used.
                float percent = 1.0f / mapHierarchy.AllSections.Count();
                foreach (IMapSection section in mapHierarchy.AllSections)
                {
                    // Cancellation is checked before each section load, so a cancel takes effect
                    // between sections.
                    context.Token.ThrowIfCancellationRequested();
                    string task = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(percent, true, task));

                    // Archetypes and entities are both needed later: the archetypes for names,
                    // polygon and collision counts, and the entities for positions and parents.
                    section.LoadStats(new StreamableStat[] { StreamableMapSectionStat.Archetypes, StreamableMapSectionStat.Entities });
                }
            }
        }

        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            IMapHierarchy mapHierarchy = context.Level.MapHierarchy;
            if (mapHierarchy != null)
            {
                using (StreamWriter writer = new StreamWriter(Filename))
                {
                    // GatherLodEntities is a lazy iterator. It is walked once to collect collision
                    // types and again to write rows, re-reading every section each time.
                    IEnumerable<IEntity> entities = GatherLodEntities(mapHierarchy);

                    ISet<CollisionType> collisionFlags = new HashSet<CollisionType>();
                    // Every collision type used by any referenced archetype becomes a column. The
                    // union is sorted so the header and every row share the same column order.
                    foreach (IMapArchetype arch in entities.Where(item => item.ReferencedArchetype != null).Select(item => item.ReferencedArchetype))
                    {
                        collisionFlags.AddRange(arch.CollisionTypePolygonCounts.Keys);
                    }

                    List<CollisionType> collisionFlagSorted = new List<CollisionType>();
                    collisionFlagSorted.AddRange(collisionFlags);
                    collisionFlagSorted.Sort();

                    WriteCsvHeader(writer, collisionFlagSorted);

                    foreach (IEntity entity in entities)
                    {
                        WriteCsvEntity(writer, entity, collisionFlagSorted);
                    }
                }
            }
        }

        private IEnumerable<IEntity> GatherLodEntities(IMapHierarchy hierarchy)
        {
            HashSet<IEntity> entities = new HashSet<IEntity>();
            foreach(IMapSection section in hierarchy.AllSections)
            {
                var children = section.ChildEntities;
                
                foreach(IEntity entity in children.Where(item => item.ReferencedArchetype != null))
                {
                    // An entity is yielded only when its parent differs from the archetype's
                    // parent section, meaning it places an archetype defined in another section.
                    if (entity.Parent != (entity.ReferencedArchetype as IMapArchetype).ParentSection)
                    {
                        yield return entity;
                    }
                }
            }
        }

        private void WriteCsvHeader(StreamWriter writer, IEnumerable<CollisionType> collisionFlags)
        {
            // There are 15 fixed columns, and the trailing comma on the first string joins the two
            // halves. Every row below must emit the same count before its collision cells.
            string headerLine = "Entity Name,Section,Parent Area,Grandparent Area,X,Y,Z,Archetype Name,Tri Count,Bounding Box Volume (m^3),Tri Density (tris/m^3),";
            headerLine += "Shader Count,Texture Count,TXD Name(s),Lod Distance";

            foreach (CollisionType t in collisionFlags)
            {
                // A collision type with several display names becomes one column titled with them
                // joined by " + ", followed by "Collision".
                headerLine += String.Format(",{0} Collision", String.Join(" + ", t.GetDisplayNames().ToArray()));
            }

            writer.WriteLine(headerLine);
        }

        /// <summary>
        /// Output an entity row.
        /// </summary>
        private void WriteCsvEntity(StreamWriter writer, IEntity entity, IEnumerable<CollisionType> collisionFlags)
        {
            // Ignore interior entities
            if (entity.IsInteriorReference)
            {
                return;
            }

            IMapSection parent = entity.Parent as IMapSection;
            IMapArea parentArea = parent.ParentArea;
            IMapArea grandparentArea = (parentArea != null) ? parentArea.ParentArea : null;
            IMapArchetype archetype = entity.ReferencedArchetype as IMapArchetype;

            // Density stays 0 when there is no archetype or the bounding box volume is zero, which
            // avoids dividing by zero. For example, 1200 tris in 8 m^3 gives 150.
            float triDensity = 0f;
            if (archetype != null && archetype.BoundingBox.Volume() != 0)
            {
                triDensity = archetype.PolygonCount / archetype.BoundingBox.Volume();
            }

            // Missing parent or grandparent areas are written as "n/a" so the column count stays
            // fixed.
            string line = String.Format("{0},{1},{2},{3},",
                                        entity.Name,
                                        parent.Name,
                                        parentArea != null ? parentArea.Name : "n/a",
                                        grandparentArea != null ? grandparentArea.Name : "n/a");

            line += String.Format("{0},{1},{2},",
                                        entity.Position.X,
                                        entity.Position.Y,
                                        entity.Position.Z);

            if (archetype != null)
            {
                line += String.Format("{0},{1},{2},{3},",
                                            archetype.Name,
                                            archetype.PolygonCount,
                                            archetype.BoundingBox.Volume(),
                                            triDensity);

                line += String.Format("{0},{1},",
                                      archetype.Shaders.Count(),
                                      archetype.Textures.Count());

                // Interior archetypes get an empty TXD cell. For other archetypes the TXD names
                // are joined with ";" so they stay inside one CSV cell.
                if (!(archetype is IInteriorArchetype))
                {
                    line += String.Format("{0},",
                                          String.Join(";", archetype.TxdExportSizes.Keys));
                }
                else
                {
                    line += ",";
                }
            }
            else
            {
                // Seven empty cells stand in for the seven archetype columns (name through TXD),
                // keeping the lod distance column aligned.
                line += ",,,,,,,";
            }

            line += String.Format("{0}",
                                  entity.LodDistance);

            uint collisionPolyCount;
            foreach (CollisionType collisionFlag in collisionFlags)
            {
                // Reset on each column, so a collision type missing from this archetype, or a row
                // with no archetype, writes 0 instead of the previous column's count.
                collisionPolyCount = 0;

                if (archetype != null && archetype.CollisionTypePolygonCounts.ContainsKey(collisionFlag))
                {
                    collisionPolyCount = archetype.CollisionTypePolygonCounts[collisionFlag];
                }

                line += String.Format(",{0}",
                                      collisionPolyCount);
            }

            writer.WriteLine(line);
        }
        #endregion // Private Functions
    } // PropEntityReport
} // LORVIVIO.Model.Report.Reports.Map namespace
