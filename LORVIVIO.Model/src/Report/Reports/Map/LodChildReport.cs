/*
 * Writes a CSV of LOD-level entities whose HD LOD children reference more than one distinct
 * archetype name. GenerationTask first streams entity stats into every section, then
 * GenerateReport passes the report filename to ExportCSVReport. ExportCSVReport requests each
 * section's statistics, collects matching entities with their sets of archetype names, and writes
 * a header plus one row per match through WriteCsvHeader and WriteCsvEntity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Report.Reports.Map
{
    public class LodChildReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const string c_name = "Lod Children";
        private const string c_description = "Exports the lod objects that have more than one unique object underneath them in the selected level into a .csv file";
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Built on first access to GenerationTask and reused on every later access.
        /// </summary>
        private ITask m_task;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the task that is used to generate the report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (m_task == null)
                {
                    CompositeTask mainTask = new CompositeTask("Generate Report");
                    mainTask.AddSubTask(
                        new ActionTask("Loading data",
                            (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)),
                        50);
                    mainTask.AddSubTask(
                        new ActionTask("Generating report",
                            (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                    m_task = mainTask;
                }
                return m_task;
            }
        }

        /// <summary>
        /// Gets or sets the required statistics that this report needs in order to run
        /// correctly.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return null; }
        }
        #endregion // Properties
        
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="LodChildReport"/> class.
        /// </summary>
        public LodChildReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)

        #region Task Methods
        /// <summary>
        /// Ensures that the data that is needed to run this report is loaded.
        /// </summary>
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Each section gets an equal progress share, and cancellation is checked before
                // each one; only Entities stats are loaded here.
                float reportStepValue = 1.0f / hierarchy.AllSections.Count();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    string loadingMessage = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(reportStepValue, true, loadingMessage));
                    section.LoadStats(new List<StreamableStat>()
                        {
                            StreamableMapSectionStat.Entities,
                        });
                }
            }
        }

        /// <summary>
        /// Runs the report generation
        /// </summary>
        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            ExportCSVReport(this.Filename, context.Level, context.GameView);
        }

        /// <summary>
        /// Exports a simple level report using the context of this report instance
        /// </summary>
        private void ExportCSVReport(String filename, ILevel level, ConfigGameView gv)
        {
            // Iterate over the sections getting the objects that have more than one object in their lod tree
            IMapHierarchy hierarchy = level.MapHierarchy;
            // With no hierarchy, no file is written. With a hierarchy but no matches, the file
            // holds only the header.
            if (hierarchy != null)
            {
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    // Statistics are requested for every section before any section is scanned.
                    section.RequestAllStatistics(false);
                }

                // Iterate over all the sections collecting the lod objects with more than one unique child
                ISet<Tuple<IMapSection, IEntity, ISet<String>>> lodChildNames = new HashSet<Tuple<IMapSection, IEntity, ISet<String>>>();
                foreach (IMapSection section in hierarchy.AllSections)
                {

                    // Only entities at LodLevel.LOD are candidates. Among their LOD children, only
                    // HD ones with a referenced archetype are counted.
                    IEnumerable<IEntity> potentialObjects = section.ChildEntities.Where(entity => entity.LodLevel == LodLevel.LOD);
                    foreach (IEntity baseObject in potentialObjects)
                    {
                        ISet<String> names = new HashSet<String>();
                        foreach (IEntity entity in baseObject.LodChildren)
                        {
                            if (entity.LodLevel == LodLevel.HD && entity.ReferencedArchetype != null && !names.Contains(entity.ReferencedArchetype.Name))
                            {
                                names.Add(entity.ReferencedArchetype.Name);
                            }
                        }

                        // Example: HD children referencing A, A and B give names {A, B} with count
                        // 2, so the entity is reported. Children referencing only A and A give a
                        // count of 1 and are skipped.
                        if (names.Count > 1)
                        {
                            lodChildNames.Add(new Tuple<IMapSection, IEntity, ISet<String>>(section, baseObject, names));
                        }
                    }
                }

                using (StreamWriter writer = new StreamWriter(filename))
                {
                    // Produce the headers
                    WriteCsvHeader(writer);

                    // Iterate over the selected objects printing out the information
                    foreach (Tuple<IMapSection, IEntity, ISet<String>> entity in lodChildNames)
                    {
                        WriteCsvEntity(writer, entity);
                    }
                }
            }
        }

        private void WriteCsvHeader(StreamWriter sw)
        {
            String headerString = "Name,Section,Parent Area,Grandparent Area,Unique Lod Child Count";
            sw.WriteLine(headerString);
        }

        private void WriteCsvEntity(StreamWriter sw, Tuple<IMapSection, IEntity, ISet<String>> entity)
        {
            // The section shown comes from the LOD entity's own Parent, which is expected to be an
            // IMapSection. The area columns are that section's parent and grandparent areas, with
            // n/a when absent.
            IMapSection section = entity.Item2.Parent as IMapSection;
            IMapArea childArea = section.ParentArea;
            IMapArea parentArea = childArea != null ? childArea.ParentArea : null;
            String firstPart = String.Format("{0},{1},{2},{3}", entity.Item2.Name, section.Name, childArea != null ? childArea.Name : "n/a", parentArea != null ? parentArea.Name : "n/a");
            firstPart += String.Format(",{0}",
                                    entity.Item3.Count
                                    );
            // Each distinct archetype name follows the count as its own trailing field, as in
            // lod_x,sec,area,top,2,A,B, so row length varies with the count.
            foreach (String name in entity.Item3)
            {
                firstPart += String.Format(",{0}", name);
            }

            sw.WriteLine(firstPart);
        }
        #endregion // Task Methods
    }
}
