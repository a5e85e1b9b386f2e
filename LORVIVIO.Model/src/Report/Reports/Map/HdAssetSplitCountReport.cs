/*
 * Builds a CSV that counts, for each map section and each platform, the pack file entries whose
 * names end in "+hidr", "+hifr" or "+hi". A two-step composite task does the work. GatherData
 * resolves one zip path per section from its content node outputs and converts that path to a file
 * path for each platform. It then opens each file as a Packfile, tallies the matching entries and
 * stores one SectionCsvData per section in AllCsvData. OutputReport then writes a header and one
 * line per stored section to Filename. It reads AllCsvData, so it must run after GatherData.
 */
namespace LORVIVIO.Model.Report.Reports.Map
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LORVIVIO.Base.Attributes;
    using LORVIVIO.Base.ConfigParser;
    using LORVIVIO.Configuration;
    using LORVIVIO.Base.Tasks;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Model.Common;
    using LORVIVIO.Model.Common.Extensions;
    using LORVIVIO.Model.Common.Map;
    using LORVIVIO.ManagedRage;
    using LORVIVIO.Platform;
    using LORVIVIO.Pipeline.Services.Platform;

    /// <summary>
    /// Report that outputs HD split counts for all map sections.
    /// </summary>
    public class HdAssetSplitCountReport : CSVReport, IDynamicLevelReport
    {
        #region Constants

        /// <summary>
        /// Report name.
        /// </summary>
        private const String c_name = "HD Asset Split Count Report";

        /// <summary>
        /// Report description.
        /// </summary>
        private const String c_description = "Report that outputs HD split counts for all map sections.";

        #endregion // Constants

        #region Private members
        private ITask m_task;
        #endregion // Private members

        #region ICSVReport Properties
        /// <summary>
        /// Returns the task that needs to have been run before exports can take place.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (null == m_task)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    // The gathering step is added with an extra argument of 50, and the writing
                    // step is added without one. Both lambdas hard-cast the context to
                    // DynamicLevelReportContext, so any other context type throws
                    // InvalidCastException when the task runs.
                    task.AddSubTask(new ActionTask("Gathering data", (context, progress) => this.GatherData((DynamicLevelReportContext)context, progress)), 50);
                    task.AddSubTask(new ActionTask("Writing report", (context, progress) => this.OutputReport((DynamicLevelReportContext)context, progress)));
                    m_task = task;
                }
                // The composite is built on the first read and the same instance is returned
                // afterwards.
                return m_task;
            }
        }
        #endregion // ICSVReport Properties

        #region IDynamicLevelStatReport implementation
        /// <summary>
        /// Gets the stats that will need to be loaded on a per section basis
        /// before the export can occur.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null rather than an empty sequence; the counts come from reading pack files
            // directly, not from per-section stats.
            get { return null; }
        }
        #endregion // IDynamicLevelStatReport implementation
        #region Properties
        /// <summary>
        /// Stays null until GatherData runs. It is replaced with a new list on each gather and is
        /// only read by OutputReport.
        /// </summary>
        private List<SectionCsvData> AllCsvData
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="HdAssetSplitCountReport"/> class.
        /// </summary>
        public HdAssetSplitCountReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)
        
        #region Task Methods
        
        /// <summary>
        /// Task method that gathers all required data before we output to Csv.
        /// </summary>
        private void GatherData(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // A fresh list on every run stops a second generation from appending to the previous
            // run's rows.
            this.AllCsvData = new List<SectionCsvData>();
            IMapHierarchy hierarchy = context.Level.MapHierarchy;

            // With no hierarchy the list stays empty, and OutputReport writes only the header.
            if (hierarchy != null)
            {
                // Sections whose zip path resolves to null or empty are never added here, so they
                // get no row in the CSV at all.
                IDictionary<IMapSection, String> processedZipPaths = new Dictionary<IMapSection, String>();
                
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    String path = GetProcessedZipPaths(section, context.GameView);

                    if (!String.IsNullOrEmpty(path))
                    {
                        processedZipPaths.Add(section, path);
                    }
                }

                // Progress is shared evenly across the resolved sections; for example, 4 sections
                // report 0.25 each. With none, the float division gives infinity, but the loop
                // then never reports it.
                float percentStep = 1.0f / processedZipPaths.Count();
                foreach (KeyValuePair<IMapSection, String> data in processedZipPaths)
                {
                    String progressMsg = String.Format("Processing {0}", 
                        data.Key.Name);
                    progress.Report(new TaskProgress(percentStep, true, progressMsg));

                    IMapArea parent = data.Key.ParentArea;
                    // The grandparent is reached only through the parent. A missing level at
                    // either step is written as "n/a".
                    IMapArea grandParent = (parent != null ? parent.ParentArea : null);

                    SectionCsvData sectionData = new SectionCsvData();
                    sectionData.Name = data.Key.Name;
                    sectionData.ParentArea = parent != null ? parent.Name : "n/a";
                    sectionData.GrandParentArea = grandParent != null ? grandParent.Name : "n/a";
                    sectionData.PerPlatformData = new Dictionary<Platform, PlatformCsvData>();

                    // Only platforms whose converted path is non-null get an entry. The rest show
                    // as "n/a" in WriteCsvLine.
                    IDictionary<Platform, String> rpfFilePaths = GetRpfFilePathsForProcessedZipPath(data.Value, context.Platforms);

                    foreach (KeyValuePair<Platform, String> rpfFilePath in rpfFilePaths)
                    {
                        // Each pack file is loaded, counted and closed before the next platform's
                        // file is opened.
                        Packfile rpf = new Packfile();
                        rpf.Load(rpfFilePath.Value);


                        sectionData.PerPlatformData.Add(rpfFilePath.Key, GatherPlatformCsvData(rpf));

                        rpf.Close();
                    }

                    this.AllCsvData.Add(sectionData);
                }
            }
        }

        /// <summary>
        /// Returns one full path despite the plural name. It visits every output of the section's
        /// map node and overwrites zip on each match, so the last matching output wins, and null is
        /// returned when none match. An output with no outputs of its own counts if it is a
        /// ContentNodeMapZip. Otherwise only its first downstream node is checked.
        /// </summary>
        private String GetProcessedZipPaths(IMapSection section, ConfigGameView gv)
        {
            String zip = null;

            ContentNodeMap mapNode = section.GetConfigMapNode(gv);
            foreach (ContentNode output in mapNode.Outputs)
            {
                if (!output.Outputs.Any())
                {
                    ContentNodeMapZip mapZip = output as ContentNodeMapZip;

                    if (mapZip != null)
                    {
                        zip = Path.GetFullPath(mapZip.Filename);
                    }
                }
                else
                {
                    ContentNodeMapProcessedZip procZip = output.Outputs.First() as ContentNodeMapProcessedZip;
                    // The processed zip is taken only when this output is its first input, which
                    // ties the processed zip back to this section's own output.
                    if (procZip != null && procZip.Inputs.First() == output)
                    {
                        zip = Path.GetFullPath(procZip.Filename);
                    }
                }
            }

            return zip;
        }

        /// <summary>
        /// A null path yields an empty dictionary. Otherwise each platform's default-branch target
        /// converts and remaps the path, and platforms that give null are left out.
        /// </summary>
        private IDictionary<Platform, String> GetRpfFilePathsForProcessedZipPath(String processedZipPath, IPlatformCollection platforms)
        {
            IDictionary<Platform, String> paths = new Dictionary<Platform, String>();

            if (processedZipPath != null)
            {
                IConfig config = ConfigFactory.CreateConfig();

                foreach (Platform platform in platforms)
                {
                    ITarget platformTarget = config.Project.DefaultBranch.Targets[platform];
                    String path = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(platformTarget, processedZipPath);
                    if (path != null)
                    {
                        paths[platform] = path;
                    }
                }
            }

            return paths;
        }

        /// <summary>
        /// Tests each entry name without its extension, ignoring case. For example, "rock+HIDR.ydr"
        /// becomes "rock+HIDR" and raises HiDrawableCount. The else-if chain counts each entry at
        /// most once, and names with none of the suffixes are ignored.
        /// </summary>
        private PlatformCsvData GatherPlatformCsvData(Packfile rpfFile)
        {
            PlatformCsvData csvData = new PlatformCsvData();
            foreach (PackEntry packEntry in rpfFile.Entries)
            {
                String filename = Path.GetFileNameWithoutExtension(packEntry.Name);

                if (filename.EndsWith("+hidr", true, null))
                {
                    ++csvData.HiDrawableCount;
                }
                else if (filename.EndsWith("+hifr", true, null))
                {
                    ++csvData.HiFragmentCount;
                }
                else if (filename.EndsWith("+hi", true, null))
                {
                    ++csvData.HiTxdCount;
                }
            }

            return csvData;
        }

        /// <summary>
        /// Creates or overwrites Filename. The header is written even when AllCsvData is empty.
        /// Rows follow the order in which GatherData added the sections.
        /// </summary>
        private void OutputReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            using (StreamWriter stream = new StreamWriter(this.Filename))
            {
                WriteCsvHeader(stream, context.Platforms);

                foreach (SectionCsvData sectionData in AllCsvData)
                {
                    WriteCsvLine(stream, sectionData, context.Platforms);
                }
            }
        }

        /// <summary>
        /// Three fixed columns, plus three per platform that use the platform's string form. Two
        /// platforms, for example, give nine columns.
        /// </summary>
        private void WriteCsvHeader(StreamWriter writer, IPlatformCollection platforms)
        {
            String csvHeader = "Map Section,Parent Area,Grandparent Area";

            foreach (Platform platform in platforms)
            {
                csvHeader += String.Format(",{0} Hi Drawable Count,{0} Hi Fragment Count,{0} Hi TXD Count",
                    platform);
            }

            writer.WriteLine(csvHeader);
        }

        /// <summary>
        /// Walks the same platforms collection as the header, so each group of three values sits
        /// under that platform's headings. A platform with no data still fills its three columns
        /// with "n/a", which keeps the column count fixed.
        /// </summary>
        private void WriteCsvLine(StreamWriter writer, SectionCsvData csvData, IPlatformCollection platforms)
        {
            String csvLine = String.Format("{0},{1},{2}",
                csvData.Name, csvData.ParentArea, csvData.GrandParentArea);

            foreach (Platform platform in platforms)
            {
                if (csvData.PerPlatformData.ContainsKey(platform))
                {
                    PlatformCsvData platformCsvData = csvData.PerPlatformData[platform];
                    csvLine += String.Format(",{0},{1},{2}", platformCsvData.HiDrawableCount,
                        platformCsvData.HiFragmentCount, platformCsvData.HiTxdCount);
                }
                else
                {
                    csvLine += ",n/a,n/a,n/a";
                }
            }

            writer.WriteLine(csvLine);
        }

        #endregion // Task Methods

        #region Private Classes
        /// <summary>
        /// Holds one CSV row: the section's name, its two ancestor area names and the counts for
        /// each platform.
        /// </summary>
        private class SectionCsvData
        {
            [FriendlyName("Name")]
            public String Name { get; set; }

            [FriendlyName("Parent Area")]
            public String ParentArea { get; set; }

            [FriendlyName("Grandparent Area")]
            public String GrandParentArea { get; set; }

            /// <summary>
            /// Only platforms that had a pack file path get an entry in this dictionary.
            /// </summary>
            public IDictionary<Platform, Model.Report.Reports.Map.HdAssetSplitCountReport.PlatformCsvData> PerPlatformData { get; set; }
        }

        /// <summary>
        /// The counts start at zero and are only ever incremented by GatherPlatformCsvData.
        /// </summary>
        private class PlatformCsvData
        {
            [FriendlyName("Hi Drawable Count")]
            public uint HiDrawableCount { get; set; }

            [FriendlyName("Hi Fragment Count")]
            public uint HiFragmentCount { get; set; }

            [FriendlyName("Hi TXD Count")]
            public uint HiTxdCount { get; set; }
        }
        #endregion // Private Classes

    } // HdAssetSplitCountReport
}
