/*
 * Finds which props named in a prop replacement list still have placed entities in the current
 * level and renders them as an HTML report. GenerationTask chains four steps in a fixed order:
 * request statistics for every section, read the replacement list into PropNames, scan each
 * section's archetypes into PropsEncountered, then render. The two sets are shared between steps,
 * so the scan must follow the file read and rendering must follow the scan. The finished HTML is
 * left in the inherited Stream, rewound to the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.UI;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Report.Reports.Map
{
    /// <summary>
    /// Reports where props listed in the prop replacement file are still in use.
    /// </summary>
    public class PropReplacementReport : HTMLReport, IDynamicLevelReport
    {
        #region Properties
        /// <summary>
        /// Gets the task object useful to generating this report, outlining the
        /// steps that need taking.
        /// </summary>
        public LORVIVIO.Base.Tasks.ITask GenerationTask
        {
            get
            {
                // The composite is built once and cached in m_task, so every get returns the same
                // task object. The numbers passed to AddSubTask weight the steps against each
                // other (50, 1, 5); the render step is added without a weight.
                if (this.m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data", (context, progress) => this.EnsureDataLoaded(context as DynamicLevelReportContext, progress)), 50.0);
                    task.AddSubTask(new ActionTask("Process prop replacement file", (context, progress) => this.ProcessPropReplacementFile(context as DynamicLevelReportContext, progress)), 1.0);
                    task.AddSubTask(new ActionTask("Process level", (context, progress) => this.LookForPropsInLevel(context as DynamicLevelReportContext, progress)), 5.0);
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => this.GenerateReport(context as DynamicLevelReportContext, progress)));
                    this.m_task = task;
                }

                return this.m_task;
            }
        }

        /// <summary>
        /// Returns the stats that are required by this report.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null; the loading step requests all statistics itself instead.
            get { return null; }
        }
        #endregion Properties

        #region Members
        private const string c_name = "Prop Replacements Report";
        private const string c_description = "Generate and display a report of where props in the prop replacement file are still in use.";
        /// <summary>
        /// Read on every run of ProcessPropReplacementFile; if StreamReader cannot open it the
        /// exception ends the task before the level is scanned.
        /// </summary>
        private const string c_propReplacementFile = @"x:\gta5\assets\maps\PropSwap.txt";

        private LORVIVIO.Base.Tasks.ITask m_task;

        /// <summary>
        /// Built with the default string comparer, so a listed name only matches an archetype name
        /// with exactly the same case.
        /// </summary>
        private ISet<String> PropNames { get; set; }
        /// <summary>
        /// Both sets are cleared at the start of the step that fills them, so running the task
        /// again does not carry over results from an earlier run.
        /// </summary>
        private ISet<LORVIVIO.Model.Common.Map.IArchetype> PropsEncountered { get; set; }
        #endregion Members

        #region Constructor
        public PropReplacementReport()
            : base(c_name, c_description)
        {
            this.PropNames = new HashSet<string>();
            this.PropsEncountered = new HashSet<LORVIVIO.Model.Common.Map.IArchetype>();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Ensures that all the data we need to generate the report is loaded in ready for
        /// generation
        /// </summary>
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // When the level has no map hierarchy nothing is loaded, and the later scan step also
            // finds nothing.
            LORVIVIO.Model.Common.Map.IMapHierarchy hierarchy = context.Level.MapHierarchy;

            // only do this if we have a level.
            if (hierarchy != null)
            {
                // Each section reports an equal share of this step; with 4 sections every report
                // carries 0.25.
                float step = 1.0f / hierarchy.AllSections.Count();
                foreach (LORVIVIO.Model.Common.Map.IMapSection section in hierarchy.AllSections)
                {
                    // Checked once per section, so a cancel request stops the loop before the next
                    // section is loaded.
                    context.Token.ThrowIfCancellationRequested();
                    string msg = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(step, true, msg));
                    section.RequestAllStatistics(false);
                }
            }
        }

        /// <summary>
        /// Reads the names of the props to be replaced from the prop replacement file.
        /// </summary>
        private void ProcessPropReplacementFile(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // Starts from an empty set so names from an earlier run are not kept.
            this.PropNames.Clear();

            using (StreamReader sr = new StreamReader(c_propReplacementFile))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Just trim off the whitespace
                    line = line.Trim();

                    // Sort out the comments/blank lines
                    if (line.Length > 0 && line[0] != '#')
                    {
                        // Only the text before the first colon is kept: "prop_a:prop_b" gives
                        // "prop_a". A line ":x" adds an empty name.
                        int colonIndex = line.IndexOf(':');
                        if (colonIndex != -1)
                        {
                            string propName = line.Substring(0, colonIndex);
                            // A name listed on several lines is stored once, since the set ignores
                            // duplicates.
                            this.PropNames.Add(propName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the archetypes of the level that are listed props and have entities.
        /// </summary>
        private void LookForPropsInLevel(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            this.PropsEncountered.Clear();
            LORVIVIO.Model.Common.Map.IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Same progress split as loading: 1/N of this step per section.
                float step = 1.0f / hierarchy.AllSections.Count();
                foreach (LORVIVIO.Model.Common.Map.IMapSection section in hierarchy.AllSections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    string msg = String.Format("Processing {0}", section.Name);
                    progress.Report(new TaskProgress(step, true, msg));
                    foreach (LORVIVIO.Model.Common.Map.IMapArchetype arch in section.Archetypes)
                    {
                        // An archetype counts only if it has at least one entity and its name is
                        // in PropNames, so listed props that are no longer placed never reach the
                        // report.
                        if (arch.Entities.Any() && this.PropNames.Contains(arch.Name))
                        {
                            this.PropsEncountered.Add(arch);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the report using the data that is currently loaded.
        /// </summary>
        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // The rendered HTML replaces whatever Stream held before; nothing is written to disk
            // here.
            this.Stream = this.WriteReport();
        }

        /// <summary>
        /// Generates the actual report
        /// </summary>
        private MemoryStream WriteReport()
        {
            MemoryStream stream = new MemoryStream();
            // The writer is flushed but not disposed; disposing a StreamWriter closes its
            // underlying stream, which would make the returned MemoryStream unreadable.
            StreamWriter writer = new System.IO.StreamWriter(stream);

            // Copies the set into a list and sorts it with the archetypes' default comparer, so
            // the summary links appear in that sorted order.
            List<LORVIVIO.Model.Common.Map.IArchetype> props = new List<Common.Map.IArchetype>(this.PropsEncountered.Count);
            props.AddRange(this.PropsEncountered);
            props.Sort();

            HtmlTextWriter html = new HtmlTextWriter(writer);
            html.RenderBeginTag(HtmlTextWriterTag.Html);
            html.RenderBeginTag(HtmlTextWriterTag.Head);
            html.RenderEndTag();

            html.RenderBeginTag(HtmlTextWriterTag.Body);

            this.WriteHeader(html, "Prop Replacement Report");

            this.WriteSubHeader(html, "Summary");
            this.OutputSummary(html, props);

            // With no matches the page holds only the header and the congratulation paragraph.
            if (props.Count > 0)
            {
                this.WriteSubHeader(html, "Detailed Information");
                // One detail block is written per encountered prop, each giving the anchor that
                // the matching summary link jumps to.
                foreach (LORVIVIO.Model.Common.Map.IArchetype prop in this.PropsEncountered)
                {
                    this.OutputPropInformation(html, prop);
                }
            }

            // These two calls close the Body and then the Html tag opened above, in reverse order
            // of opening.
            html.RenderEndTag();
            html.RenderEndTag();

            // Pushes the buffered text through the HtmlTextWriter and StreamWriter into the
            // MemoryStream before it is rewound.
            html.Flush();

            // Rewound so a reader of the returned stream starts at the first byte, not at the end
            // where writing stopped.
            stream.Position = 0L;
            return stream;
        }

        private void OutputSummary(HtmlTextWriter writer, List<LORVIVIO.Model.Common.Map.IArchetype> props)
        {
            int instanceCount = 0;
            // Sums entity counts across all listed props: props with 3 and 5 entities give
            // instanceCount 8 and the text "2 of the props ... a total of 8 times".
            props.ForEach(item => instanceCount += item.Entities.Count);
            // Since the scan only keeps archetypes that have entities, a zero total here comes
            // from an empty list.
            if (instanceCount == 0)
            {
                WriteParagraph(writer, "Congratulations, none of the props in the prop replacement file where found in the map data.");
                return;
            }

            string str = String.Format("{0} of the props in the prop replacement file are still in use.  They are being used a total of {1} times in the map data.  Click on one of the links below to see more information about where it is in use.", props.Count, instanceCount);
            WriteParagraph(writer, str);
            foreach (LORVIVIO.Model.Common.Map.IArchetype prop in props)
            {

                // The href "#name" points at the named anchor that OutputPropInformation writes
                // for the same prop.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, String.Format("#{0}", prop.Name));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(String.Format("{0} ({1} entities)", prop.Name, prop.Entities.Count));
                writer.RenderEndTag();
                writer.WriteBreak();
            }
        }

        private void OutputPropInformation(HtmlTextWriter writer, LORVIVIO.Model.Common.Map.IArchetype prop)
        {
            // First write out the prop name as the anchor point
            writer.AddAttribute(HtmlTextWriterAttribute.Name, prop.Name);
            writer.RenderBeginTag(HtmlTextWriterTag.A);

            writer.RenderBeginTag(HtmlTextWriterTag.B);
            writer.Write(prop.Name);
            writer.RenderEndTag(); // </B>
            writer.RenderEndTag(); // </A>

            // then the table that lists where it is being used
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            // One table row per entity: the first cell holds the entity's parent name, the second
            // its position as formatted by ToString.
            foreach (LORVIVIO.Model.Common.Map.IEntity entity in prop.Entities)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(entity.Parent.Name);
                writer.RenderEndTag();

                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(String.Format("Position: {0}", entity.Position));
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            // A line break separates this prop's table from the next prop's anchor.
            writer.WriteBreak();
        }
        #endregion Methods
    } // PropReplacementReport
} // LORVIVIO.Model.Report.Reports.Map
