/*
 * Writes a CSV row for each exportable object in the exported scene XML of every map section whose
 * direct parent area is named "_prologue", leaving out objects that carry an IPL group attribute.
 * A composite task runs EnsureDataLoaded first, which loads archetype and entity stats for those
 * sections. GenerateReport then runs: it reads each section's XML file, walks it depth first, and
 * writes the object's name, section, area names and position. Both steps return quietly when the
 * context is not a DynamicLevelReportContext or the hierarchy is missing. Both also check for
 * cancellation before each section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Report;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Report that outputs entities and collsion placed outside of the IMAPs
    /// </summary>
    public class GhostPrologueReport : CSVReport, IDynamicLevelReport
    {
        #region Constants

        /// <summary>
        /// The name of the report
        /// </summary>
        private const string Name = "Ghost Prologue";

        /// <summary>
        /// The description of the report
        /// </summary>
        private const string Description =
            "Exports a csv report that lists the entities and collision that are defined outside of IMAP/IPL files.";

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Built once, on the first read of GenerationTask, and reused afterwards.
        /// </summary>
        private ITask _generationTask;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="GhostPrologueReport"/> class.
        /// </summary>
        public GhostPrologueReport()
            : base(Name, Description)
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Returns the task that needs to have been run before exports can take place.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (this._generationTask == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    // Method groups are passed directly here. Each method takes ITaskContext and
                    // checks the type itself with "as", so a wrong context type returns instead of
                    // throwing.
                    task.AddSubTask(new ActionTask("Loading data", this.EnsureDataLoaded));
                    task.AddSubTask(new ActionTask("Generating report", this.GenerateReport));
                    this._generationTask = task;
                }
                return this._generationTask;
            }
        }

        /// <summary>
        /// Gets the stats that will need to be loaded on a per section basis
        /// before the export can occur.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null; the needed stats are loaded explicitly in EnsureDataLoaded.
            get { return null; }
        }

        #endregion // Properties

        #region Task Methods

        /// <summary>
        /// Task method that loads all required data before generating the
        /// report.
        /// </summary>
        private void EnsureDataLoaded(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext dcontext = context as DynamicLevelReportContext;
            if (dcontext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = dcontext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            List<IMapSection> allSections = hierarchy.AllSections.ToList();
            // The step divides by all sections, but progress is reported only for prologue ones.
            // With 200 sections of which 10 are prologue, the total reported is 10 × 0.005 = 0.05.
            float percentStep = 1.0f / allSections.Count;
            string progressFormat = "Loading {0}";
            foreach (IMapSection section in allSections)
            {
                // Throws OperationCanceledException once cancellation is requested, ending the
                // task before the next section.
                context.Token.ThrowIfCancellationRequested();
                // Only the direct parent is checked, with an exact case-sensitive match on
                // "_prologue". Deeper descendants of such an area are skipped.
                if (section.ParentArea == null || section.ParentArea.Name != "_prologue")
                {
                    continue;
                }

                string progressMsg = String.Format(progressFormat, section.Name);
                progress.Report(new TaskProgress(percentStep, true, progressMsg));
                section.LoadStats(new List<StreamableStat> { StreamableMapSectionStat.Archetypes, StreamableMapSectionStat.Entities });
            }
        }

        /// <summary>
        /// Task method that generates the report.
        /// </summary>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext dcontext = context as DynamicLevelReportContext;
            if (dcontext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = dcontext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            // Creates or overwrites Filename. The header is written even when no section produces
            // rows.
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                writer.WriteLine("Object Name,Section,Parent Area,Grandparent Area,X,Y,Z");

                List<TargetObjectDef> allObjects = new List<TargetObjectDef>();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    if (section.ParentArea == null || section.ParentArea.Name != "_prologue")
                    {
                        continue;
                    }

                    // For example, level "lvl" and section "p01" map to
                    // ExportDir/levels/lvl/_prologue/p01.xml. A section without that file is
                    // skipped and gives no error.
                    string filename = Path.Combine(dcontext.GameView.ExportDir, "levels", dcontext.Level.Name, "_prologue", section.Name + ".xml");
                    if (File.Exists(filename))
                    {
                        Scene scene = new Scene(filename, LoadOptions.Objects, true);

                        int count = -1;
                        
                        // When the first top-level scene object is a container, nodes are taken
                        // from walk index 1 on; otherwise from index 0. Nodes before that index
                        // are skipped. An empty object list yields no rows.
                        int objectIndex = 1;
                        if (scene.Objects.Any() && !scene.Objects[0].IsContainer())
                        {
                            objectIndex = 0;
                        }

                        foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst, null))
                        {
                            // Because count starts at -1, it equals the node's zero-based position
                            // in the depth-first walk after this increment.
                            count++;

                            if (count < objectIndex)
                            {
                                continue;
                            }

                            // Nodes that are not objects, or that are flagged not to export,
                            // produce no row.
                            if (!obj.IsObject() || obj.DontExport())
                            {
                                continue;
                            }

                            // An object that carries an IPL group attribute is left out. Only
                            // objects without one, defined outside the IMAP/IPL groups, are
                            // listed.
                            string iplGroup = obj.GetAttribute<string>(AttrNames.OBJ_IPL_GROUP, null);
                            if (iplGroup != null)
                            {
                                continue;
                            }

                            // The filter at the loop top already dereferenced the section and its
                            // parent area, so only the grandparent can fall back to "n/a" here.
                            IMapArea parentArea = section != null ? section.ParentArea : null;
                            IMapArea grandParentArea = parentArea != null ? parentArea.ParentArea : null;
                            string str = String.Format("{0},{1},{2},{3},", obj.Name,
                                section != null ? section.Name : "n/a",
                                parentArea != null ? parentArea.Name : "n/a",
                                grandParentArea != null ? grandParentArea.Name : "n/a");

                            // The translation of the node's transform supplies the X, Y and Z
                            // columns.
                            Vector3f position = obj.NodeTransform.Translation;
                            str += String.Format("{0},{1},{2}", position.X, position.Y, position.Z);
                            writer.WriteLine(str);

                            allObjects.Add(obj);
                        }
                    }
                }
            }
        }
        #endregion // Task Methods
    }

} // LORVIVIO.Model.Report2.Reports.Map namespace
