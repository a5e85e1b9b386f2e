/*
 * Finds the map archetypes in the level's map hierarchy that have no placed entities and writes
 * them as CSV rows to the report's Filename. GenerationTask builds, once, a composite of two
 * action tasks. EnsureDataLoaded loads the Archetypes and Entities stats of every section, and
 * GenerateReport then reads those stats to collect archetypes with an empty entity list, adding
 * the component archetypes of stated-anim ones. WriteCsvFile and WriteCsvData drop archetypes
 * carrying a ShadowMesh scene link and write one row per remaining archetype, giving its section
 * and two ancestor areas. Both steps take their data from a DynamicLevelReportContext and do
 * nothing when given any other context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Report.Reports.Map
{
    /// <summary>
    /// Report listing the map archetypes that have no entities placed in the world.
    /// </summary>
    public class MapArchetypeUsageReport : Model.Report.CSVReport, IDynamicLevelReport
    {
        #region Constants

        /// <summary>
        /// The name of this report
        /// </summary>
        private const string ReportName = "Map Asset Usage";

        /// <summary>
        /// The description of this report
        /// </summary>
        private const string ReportDescription = "Provides lists detailing the map asset usage in the game.";
        #endregion

        #region Member Data
       
        /// <summary>
        /// Composite task built on the first read of GenerationTask and returned unchanged on every
        /// later read.
        /// </summary>
        private ITask _generationTask;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapArchetypeUsageReport()
        {
            Name = ReportName;
            Description = ReportDescription;
        }
        #endregion

        #region ReportBase
        /// <summary>
        /// A task to send to the engine so he can generate the report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (_generationTask == null)
                {
                    // GenerateReport reads the Archetypes and Entities stats that EnsureDataLoaded
                    // loads, so the loading step is added as the first sub-task.
                    CompositeTask generationTask = new CompositeTask("Generate Report");
                    generationTask.AddSubTask(
                        new ActionTask("Loading data", EnsureDataLoaded));
                    generationTask.AddSubTask(
                        new ActionTask("Generating report", GenerateReport));
                    _generationTask = generationTask;
                }
                return _generationTask;
            }
        }

        /// <summary>
        /// The streams that are required to generate the report.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Empty because EnsureDataLoaded loads the section stats it needs itself, as part of
            // the generation task.
            get { return Enumerable.Empty<StreamableStat>(); }
        }
        #endregion // ReportBase

        #region MapArchetypeUsageReport Specific Methods

        /// <summary>
        /// Loads the stats GenerateReport reads for each section of the level's hierarchy and
        /// reports progress per section; it returns without loading anything when the context is
        /// not a DynamicLevelReportContext or the hierarchy or its section list is null.
        /// </summary>
        private void EnsureDataLoaded(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext realContext = context as DynamicLevelReportContext;
            if (realContext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = realContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            List<IMapSection> mapSections = hierarchy.AllSections.ToList();
            // Each section reports an equal share of the step, e.g. 4 sections give 0.25 per
            // report.
            float increment = 1.0f / mapSections.Count;

            string count = mapSections.Count.ToString();
            // Only the section name and index vary per message; the index is zero-based and read
            // before it is incremented, so with 4 sections the last message ends in "3 of 4".
            string msgTemplate = "Loading {0} {1} of " + count;

            int sectionIndex = 0;
            foreach (IMapSection section in mapSections)
            {
                // Cancellation is checked only between sections, so a section that is already
                // loading finishes first.
                context.Token.ThrowIfCancellationRequested();

                string progressMsg = String.Format(msgTemplate, section.Name, sectionIndex.ToString());
                progress.Report(new TaskProgress(increment, true, progressMsg));

                // Only the two stats read by GenerateReport are requested for each section.
                section.LoadStats(
                    new List<StreamableStat>()
                    {
                        StreamableMapSectionStat.Archetypes,
                        StreamableMapSectionStat.Entities
                    });

                sectionIndex++;
            }
        }

        /// <summary>
        /// Collects archetypes with zero placed entities and writes them to the CSV; any exception
        /// while collecting, including cancellation, is rethrown and no file is written.
        /// </summary>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext realContext = context as DynamicLevelReportContext;
            if (realContext == null)
            {
                return;
            }

            IMapHierarchy hierarchy = realContext.Level.MapHierarchy;
            if (hierarchy == null || hierarchy.AllSections == null)
            {
                return;
            }

            // Accumulates unused archetypes in section order, each followed immediately by its
            // components when it has any.
            List<IMapArchetype> validArchetypes = new List<IMapArchetype>();
            try
            {
                List<IMapSection> mapSections = hierarchy.AllSections.ToList();
                float increment = 1.0f / mapSections.Count;

                string msgTemplate = "Processing {0}";

                foreach (IMapSection section in mapSections)
                {
                    context.Token.ThrowIfCancellationRequested();

                    string progressMsg = String.Format(msgTemplate, section.Name);
                    progress.Report(new TaskProgress(increment, true, progressMsg));

                    // Sections with no archetype list contribute nothing but still count toward
                    // progress.
                    if (section == null || section.Archetypes == null)
                    {
                        continue;
                    }

                    foreach (IMapArchetype arch in section.Archetypes)
                    {
                        // An archetype whose Entities is null is skipped rather than treated as
                        // unused.
                        if (arch == null || arch.Entities == null)
                        {
                            continue;
                        }

                        // Unused means the entity collection is empty: a count of 0 adds the
                        // archetype, and a count of 1 or more does not.
                        if (arch.Entities.Count <1)
                        {
                            validArchetypes.Add(arch);
                            // All components of an unused stated-anim archetype are added without
                            // checking their own entity counts.
                            if (arch is IStatedAnimArchetype)
                            {
                                foreach (IMapArchetype childarch in (arch as IStatedAnimArchetype).ComponentArchetypes)
                                {
                                    validArchetypes.Add(childarch);
                                }

                            }
                        }
                    }
                }
            }
            catch
            {
                Trace.Write("fdsfadsafd");
                // throw; rethrows the caught exception with its original stack trace, so
                // WriteCsvFile is never reached.
                throw;
            }
           
            // Runs only when collection completes without an exception or cancellation.
            WriteCsvFile(validArchetypes, realContext.GameView, realContext.Level.Name);
        }
        #endregion

        /// <summary>
        /// The StreamWriter creates or overwrites the file at Filename, and the using block closes
        /// it even if writing the rows throws.
        /// </summary>
        private void WriteCsvFile(List<IMapArchetype> validArchetypes, ConfigGameView gv, string levelName)
        {
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                // Six column headings; every data row ends with a trailing comma after the
                // Permanent value.
                writer.WriteLine("Archetype Name,Section,Parent Area,Grandparent Area,Dont Add To IPL,Permanent");
                WriteCsvData(writer, validArchetypes, gv, levelName);
            }
        }


        private void WriteCsvData(StreamWriter writer, List<IMapArchetype> validArchetypes, ConfigGameView gv, string levelName)
        {
            // Archetypes with a "ShadowMesh" scene link are left out of the output; a null
            // SceneLinks counts as having no such link, and null entries are dropped.
            List<IMapArchetype> nonshadowmesharchs = new List<IMapArchetype>();

            foreach (IMapArchetype arch in validArchetypes)
            {
                if (arch != null)
                {
                    if (arch.SceneLinks == null || !arch.SceneLinks.ContainsKey("ShadowMesh"))
                    {
                        nonshadowmesharchs.Add(arch);
                    }
                }
            }

            foreach (IMapArchetype arch in nonshadowmesharchs)
            {

                IMapSection section = arch.ParentSection;
                if (section == null)
                {
                    IRoom rm = arch.ParentSection as IRoom;
                    if (rm != null)
                    {
                        if (rm.ParentArchetype != null)
                        {
                            section = rm.ParentArchetype.ParentSection;
                        }
                    }
                }
                
                // Each missing level of the section, parent area and grandparent area chain is
                // written as n/a; e.g. a section with no parent area gives
                // "ArchName,SectionName,n/a,n/a,".
                IMapArea parentArea = (section != null) ? section.ParentArea : null;
                IMapArea secondParentArea = (parentArea != null) ? parentArea.ParentArea : null;
               
                string line = String.Format("{0},{1},{2},{3},", arch.Name,
                    (section != null) ? section.Name : ("n/a"),
                    (parentArea != null) ? parentArea.Name : ("n/a"),
                    (secondParentArea != null) ? secondParentArea.Name : ("n/a")
                    );


                // The two flags are appended using their default string formatting, each followed
                // by a comma.
                line += String.Format("{0},{1},", arch.DontAddToIpl, arch.IsPermanentArchetype);
                   
                
                writer.WriteLine(line);
            }
        }
        /// <summary>
        /// Resolves a map name to a path by following the content tree: the first "map" node found
        /// under that name, its first output as a zip node, and that node's first output as a
        /// processed zip node. It returns null when any link or the filename is missing. The
        /// explicit cast at the start throws if the first node found is not a ContentNodeMap.
        /// </summary>
        private String GetProcessedRpfPath(ConfigGameView gv, string name)
        {
            ContentNodeMap node = (ContentNodeMap)gv.Content.Root.FindAll(name, "map").FirstOrDefault();

            if (node == null)
            {
                return null;
            }

            ContentNodeMapZip zipNode = node.Outputs.FirstOrDefault() as ContentNodeMapZip;
            if (zipNode == null)
            {
                return null;
            }

            ContentNodeMapProcessedZip processedZipNode = zipNode.Outputs.FirstOrDefault() as ContentNodeMapProcessedZip;
            if (processedZipNode == null)
            {
                return null;
            }

            string filename = processedZipNode.Filename;
            if (filename == null)
            {
                return null;
            }


            // The processed file's extension becomes .rpf and the path is made absolute before the
            // directory swap; e.g. ProcessedDir\maps\a.zip becomes BuildDir\ps3\maps\a.rpf.
            filename = Path.ChangeExtension(filename, ".rpf");
            filename = Path.GetFullPath(filename);
            // string.Replace is ordinal and case-sensitive and replaces every occurrence, so the
            // absolute path must contain ProcessedDir spelled exactly as it is in gv.
            return filename.Replace(gv.ProcessedDir, Path.Combine(gv.BuildDir, "ps3"));
        }

        /// <summary>
        /// Groups virtual and physical geometry and texture sizes as unsigned 64-bit values.
        /// </summary>
        private struct ArchetypeSizes
        {
            public UInt64 VirtualGeometry { get; set; }

            public UInt64 VirtualTexture { get; set; }

            public UInt64 PhysicalGeometry { get; set; }

            public UInt64 PhysicalTexture { get; set; }
        }
	}
}
