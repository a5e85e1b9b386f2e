/*
 * Builds a CSV report of files under the branch's art textures folder whose lower-cased base names
 * occur more than once in the Perforce depot. GenerationTask wraps GenerateReport in an
 * ActionTask. GenerateReport maps the local folder to depot paths and lists those files. It groups
 * the non-PSD files by base name in a dictionary, then writes a header and one row per base name
 * counted more than once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Configuration;
using LORVIVIO.SourceControl.Perforce;
using P4API;
using LORVIVIO.Model.Report;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Report listing art source textures that share a base name.
    /// </summary>
    public class DuplicateSourceTextureReport : CSVReport, IDynamicReport
    {
        #region Constants
        private static readonly String NAME = "Duplicate Source Texture Report";
        private static readonly String DESC = "Report for displaying information about duplicate art source textures.";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Holds the generation task once it has been built, so the same instance is handed out on
        /// every later access.
        /// </summary>
        private ITask m_task;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Task that generates the report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // The task is built on first access and reused afterwards.
                if (this.m_task == null)
                {
                    this.m_task = new ActionTask("Generating report", (context, progress) =>
                    {
                        // The context is cast with 'as', so a context of any other type reaches
                        // GenerateReport as null.
                        this.GenerateReport(context as DynamicReportContext, progress);
                    });
                }
                return this.m_task;
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DuplicateSourceTextureReport()
            : base(NAME, DESC)
        {
        }
        #endregion // Constructor(s)

        #region Private Functions

        private void GenerateReport(DynamicReportContext context, IProgress<TaskProgress> progress)
        {
            String art_textures_path = Path.Combine(context.Branch.Art, "textures");

            // When the folder does not exist, nothing is queried and no file is written.
            if (Directory.Exists(art_textures_path))
            {
                // Keyed by lower-cased base name, so each name has exactly one usage entry.
                IDictionary<String, MapSourceTextureUsage> usageStorage =
                    new Dictionary<String, MapSourceTextureUsage>();

                using (P4 p4 = context.Branch.Project.SCMConnect())
                {
                    // The trailing '...' is the Perforce wildcard for every file below the folder
                    // at any depth; only mappings marked Mapped contribute depot paths.
                    FileMapping[] fileMappings = FileMapping.Create(p4, new String[] { art_textures_path + @"\..." });
                    IEnumerable<String> files = fileMappings.Where(fm => fm.Mapped).Select(fm => fm.DepotFilename);

                    P4RecordSet tgaRecords = p4.Run("files", files.ToArray());

                    // Each record advances progress by an equal share; for example, 4 records give
                    // a step of 0.25 each.
                    float step = 1.0f / tgaRecords.Records.Length;

                    foreach (P4Record record in tgaRecords.Records)
                    {
                        String depotFile = record["depotFile"];
                        String message = String.Format("Analysing source texture: {0}", depotFile);
                        progress.Report(new TaskProgress(step, true, message));
                        
                        String depotFileLower = depotFile.ToLower();

                        if (!depotFileLower.EndsWith(".psd", StringComparison.OrdinalIgnoreCase))
                        {
                            // Folder and extension are dropped and case is folded. For example,
                            // '//art/textures/a/Rock.tga' and '//art/textures/b/rock.dds' both
                            // land under 'rock'.
                            String textureBasename = Path.GetFileNameWithoutExtension(depotFile).ToLower();
                            if (!String.IsNullOrWhiteSpace(textureBasename))
                            {
                                if (!usageStorage.ContainsKey(textureBasename))
                                {
                                    MapSourceTextureUsage usage = new MapSourceTextureUsage(textureBasename);
                                    usageStorage.Add(textureBasename, usage);
                                }

                                MapSourceTextureUsage mapSourceTextureUsage = usageStorage[textureBasename];
                                // SourceFiles keeps distinct lower-cased depot paths, while
                                // UsageCount below rises for every record. A path seen twice
                                // therefore raises UsageCount without raising the file count.
                                if (!mapSourceTextureUsage.SourceFiles.Contains(depotFileLower))
                                {
                                    mapSourceTextureUsage.SourceFiles.Add(depotFileLower);
                                }

                                mapSourceTextureUsage.UsageCount++;
                            }
                        }
                    }

                    using (StreamWriter sw = new StreamWriter(this.Filename))
                    {
                        WriteCsvObjectHeader(sw);

                        foreach (MapSourceTextureUsage usage in usageStorage.Values)
                        {
                            // Only base names counted more than once are written, so a name seen
                            // once never appears in the CSV.
                            if (usage.UsageCount > 1)
                            {
                                WriteCsvObjectItem(sw, usage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the header line for the csv object section.
        /// </summary>
        private void WriteCsvObjectHeader(StreamWriter sw)
        {
            String line = "TextureBasename,UsageCount,NumberOfFiles,Files";
            sw.WriteLine(line);
        }

        /// <summary>
        /// Writes a line of information for a specified texture usage.
        /// </summary>
        private void WriteCsvObjectItem(StreamWriter sw, MapSourceTextureUsage usage)
        {
            // The depot paths are joined with '|' so that the whole list fits in the single Files
            // column after the three leading fields.
            String line = String.Format("{0},{1},{2},{3}",
                usage.Basename, usage.UsageCount, usage.SourceFiles.Count, String.Join("|", usage.SourceFiles.ToArray()));
            sw.WriteLine(line);
        }
        #endregion // Private Functions

        #region Private Classes
        /// <summary>
        /// Usage information for a single texture base name.
        /// </summary>
        private class MapSourceTextureUsage
        {
            /// <summary>
            /// Lower-cased base name that keys this entry in the grouping dictionary.
            /// </summary>
            public String Basename;
            /// <summary>
            /// Distinct lower-cased depot paths seen for this base name.
            /// </summary>
            public List<String> SourceFiles;
            /// <summary>
            /// Number of depot records seen with this base name, including repeats of the same
            /// path.
            /// </summary>
            public int UsageCount;

            public MapSourceTextureUsage(String basename)
            {
                Basename = basename;
                SourceFiles = new List<String>();
                UsageCount = 0;
            }
        }
        #endregion // Private Classes
    }
}
