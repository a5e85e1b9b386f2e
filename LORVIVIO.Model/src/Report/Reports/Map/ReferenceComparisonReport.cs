/*
 * Builds a CSV that counts, per section, how many entities reference each archetype name. The task
 * loads statistics for every section in the context, then walks each section's child entities,
 * tallying referenced names into one row per lower-cased name with one column per section. Columns
 * follow the order of context.Sections in both the header and the data, and the result is written
 * straight to the report's file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Report.Reports.Map
{
    /// <summary>
    /// Exports the reference counts per section into a .csv file.
    /// </summary>
    public class ReferenceComparisonReport : CSVReport, IDynamicSectionReport
    {
        #region Properties
        /// <summary>
        /// Gets the task object useful to generating this report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Built once and cached, so later gets return the same two-step task: loading must
                // finish before the table is built.
                if (this.m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data", 
                        (context, progress) => this.EnsureDataLoaded(context as DynamicSectionReportContext, progress)));
                    task.AddSubTask(new ActionTask("Generating report",
                        (context, progress) => this.GenerateReport(context as DynamicSectionReportContext, progress)));
                    this.m_task = task;                    
                }

                return this.m_task;
            }
        }
        #endregion Properties

        #region Members
        private const string c_name = "Reference Comparison Report";
        private const string c_description = "Exports a reference comparison into a .csv file";

        private ITask m_task;
        #endregion Members

        #region Constructor
        public ReferenceComparisonReport()
            : base(c_name, c_description)
        {
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Ensures that all the data we need to generate the report is loaded in ready for
        /// generation
        /// </summary>
        private void EnsureDataLoaded(DynamicSectionReportContext context, IProgress<TaskProgress> progress)
        {
            // Each section adds 1/N of the loading step; with 5 sections each report carries 0.2.
            float p = 1.0f / context.Sections.Count();
            foreach (IMapSection section in context.Sections)
            {
                context.Token.ThrowIfCancellationRequested();
                string msg = String.Format("Loading {0}", section.Name);
                progress.Report(new TaskProgress(p, true, msg));
                section.RequestAllStatistics(false);
            }
        }

        /// <summary>
        /// Generates the report as a table of reference counts per section.
        /// </summary>
        private void GenerateReport(DynamicSectionReportContext context, IProgress<TaskProgress> progress)
        {
            // Writes directly to the report's Filename, replacing an existing file; the using
            // block closes it even if counting throws.
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                String header = "Reference Name,";
                // Header columns follow the same order as the section loop below, so column k of
                // every row belongs to the k-th section.
                header += String.Join(",", context.Sections.Select(item => item.Name));
                writer.WriteLine(header);
                
                IDictionary<String, IList<int>> referenceToSectionCountTable = new Dictionary<String, IList<int>>();
                int i = 0;
                foreach (IMapSection section in context.Sections)
                {                    
                    foreach (IEntity entity in section.ChildEntities)
                    {
                        // Only entities flagged as references whose referenced archetype is set
                        // are counted; all others are ignored.
                        if (entity.IsReference && entity.ReferencedArchetype != null)
                        {
                            // Keys are lower-cased, so "Tree" and "tree" share one row.
                            if (!referenceToSectionCountTable.ContainsKey(entity.Name.ToLower()))
                            {
                                referenceToSectionCountTable.Add(entity.Name.ToLower(), new List<int>(context.Sections.Count));
                                // A new row starts with one zero per section, so sections without
                                // the name still print a 0 in their column.
                                for (int j = 0; j < context.Sections.Count; j++)
                                {
                                    referenceToSectionCountTable[entity.Name.ToLower()].Add(0);
                                }
                            }

                            // i is the index of the current section: with sections A and B and two
                            // "Tree" references in B, the row becomes tree,0,2.
                            referenceToSectionCountTable[entity.Name.ToLower()][i]++;                            
                        }
                    }

                    // Advances once per section, including sections with no counted entities,
                    // keeping columns aligned with the header.
                    i++;
                }

                foreach (KeyValuePair<String, IList<int>> kvpPair in referenceToSectionCountTable)
                {
                    // Row text is the lower-cased name followed by the section counts joined with
                    // commas.
                    String lineOfData = String.Format("{0},", kvpPair.Key);
                    lineOfData += String.Join(",", kvpPair.Value);
                    writer.WriteLine(lineOfData);
                }
            }
        }
        #endregion
    } // ReferenceComparisonReport
} // LORVIVIO.Model.Report.Reports.Map
