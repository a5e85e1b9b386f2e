/*
 * Builds a CSV table counting how often each texture is used in each map section of a report
 * context. GenerationTask gives callers a two-step composite task. The first step requests
 * statistics from each section. The second walks each section's entities, their archetypes and
 * those archetypes' textures, and writes one row per lowercased texture name with one count column
 * per section. Both steps receive the same context, cast to DynamicSectionReportContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;


namespace LORVIVIO.Model.Report.Reports.Map
{
    public class TextureComparisonReport : CSVReport, IDynamicSectionReport
    {
        #region Constants
        private const string c_name = "Texture Comparison Report";
        private const string c_description = "Exports a texture comparison into a .csv file";
        #endregion // Constants

        #region Constructor(s)
        public TextureComparisonReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The task is built on first access and cached, so every later read returns the same
        /// instance. Loading is added as the first subtask and generating as the second. A context
        /// of any other type fails the cast inside each step.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (m_task == null)
                {
                    m_task = new CompositeTask("Generate Report");
                    (m_task as CompositeTask).AddSubTask(new ActionTask("Loading data", (context, progress) => EnsureDataLoaded((DynamicSectionReportContext)context, progress)));
                    (m_task as CompositeTask).AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicSectionReportContext)context, progress)));
                }
                return (m_task);
            }
        }
        private ITask m_task;
        #endregion // Properties

        #region Private Methods
        private void EnsureDataLoaded(DynamicSectionReportContext context, IProgress<TaskProgress> progress)
        {
            // Each section gets an equal share of progress; four sections report 0.25 each. With
            // no sections the float division gives infinity, but the loop never runs, so it is
            // never reported.
            float percentPerLevel = 1.0f / context.Sections.Count();
            String message;
            foreach (IMapSection item in context.Sections)
            {
                // Cancellation is checked once per section, before its statistics are requested.
                context.Token.ThrowIfCancellationRequested();
                message = String.Format("Loading {0}", item.Name);
                progress.Report(new TaskProgress(percentPerLevel, true, message));
                item.RequestAllStatistics(false);
            }
        }

        private void GenerateReport(DynamicSectionReportContext context, IProgress<TaskProgress> progress)
        {
            // Header columns follow the enumeration order of context.Sections, which the counting
            // loop below must match.
            using (System.IO.StreamWriter w = new System.IO.StreamWriter(Filename))
            {
                String header = "Texture Name,";
                header += String.Join(",", context.Sections.Select(item => item.Name));
                w.WriteLine(header);

                // Maps each lowercased texture name to one count per section. index is the column
                // of the current section and advances once per section, in the same order the
                // header was written.
                IDictionary<String, IList<System.Int32>> container = new Dictionary<string, IList<int>>();
                System.Int32 index = 0;
                foreach (IMapSection section in context.Sections)
                {
                    foreach (IEntity entity in section.ChildEntities)
                    {
                        IMapArchetype archetype = entity.ReferencedArchetype as IMapArchetype;
                        // Entities whose referenced archetype is not an IMapArchetype add nothing
                        // to any count.
                        if (archetype != null)
                        {
                            foreach (ITexture texture in archetype.Textures)
                            {
                                // Lowercasing merges names that differ only in case. A new name
                                // gets a zero-filled list sized to all sections, so any column can
                                // be incremented. Each entity adds one per texture of its
                                // archetype, so placements count separately: one placement in the
                                // first section and two in the second gives the row "brick,1,2".
                                if (!container.ContainsKey(texture.Name.ToLower()))
                                {
                                    container.Add(texture.Name.ToLower(), new List<System.Int32>(context.Sections.Count));
                                    for (int n = 0; n < context.Sections.Count; ++n)
                                        container[texture.Name.ToLower()].Add(0);
                                }
                                container[texture.Name.ToLower()][index]++;
                            }
                        }
                    }

                    index++;
                }
                // Rows come out in dictionary enumeration order, not sorted by name.
                foreach (var pair in container)
                {
                    String line = String.Format("{0},",pair.Key);
                    line += String.Join(",", pair.Value);
                    w.WriteLine(line);
                }
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Model.Report.Reports.Map namespace
