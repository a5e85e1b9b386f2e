/*
 * Counts the entries in every .rpf archive under the level's ps3 build folder, per archive, as
 * resources, as plain files and per file type matched by extension. It writes one CSV row per
 * archive to Filename, plus a "_delta" CSV that compares the counts with whatever CSV the previous
 * run left at that same path. GenerationTask runs GenerateReport, which reads the old file through
 * PreviousData before anything is written. It then fills the count dictionaries and calls
 * WriteCsvFile and WriteCsvComparisonFile, which both format their rows through WriteCsvData.
 * Filename must be set before the task runs, and the context must be a DynamicLevelReportContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Attributes;
using LORVIVIO.ManagedRage;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Report;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Report that produces a csv file detailing all the .rpf's with the file breakdowns
    /// </summary>
    public class RpfSizesReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const String NAME = "Rpf Sizes";
        private const String DESCRIPTION = "Exports a csv report that lists all of the rpfs with a break down of the file types inside them with their counts";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Built on first access to GenerationTask and then reused, so every later access returns
        /// the same task instance.
        /// </summary>
        private ITask _generationTask = null;
        #endregion // Member Data

        #region Constructor(s)
        public RpfSizesReport() 
            : base(NAME, DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Single step with no separate loading stage; the counts come straight from the archive
        /// files on disk.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (null == _generationTask)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport(context, progress)));

                    _generationTask = task;
                }

                return _generationTask;
            }
        }

        /// <summary>
        /// Returns null because no map section stats are loaded; the counts come only from the
        /// archives.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return null; }
        }
        #endregion // Properties

        #region Private Methods
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            // Any other context type makes the report return without writing either file.
            DynamicLevelReportContext ctx = context as DynamicLevelReportContext;
            if (null == ctx)
            {
                return;
            }

            IMapHierarchy hierarchy = ctx.Level.MapHierarchy;
            // The hierarchy is only tested here and not read later, so a level without sections
            // produces no output at all.
            if (null == hierarchy || null == hierarchy.AllSections)
            {
                return;
            }

            // This must run before WriteCsvFile, because both read and write this.Filename; the
            // old contents would otherwise already be overwritten.
            Dictionary<String, Dictionary<String, int>> previousData = PreviousData();
            Dictionary<String, Dictionary<String, int>> data = new Dictionary<String, Dictionary<String, int>>();
            // Always reads the ps3 build folder for the level, whatever Platforms holds in the
            // context.
            String path = Path.Combine(ctx.GameView.BuildDir, "ps3", "levels", ctx.Level.Name);
            
            // Rows are keyed by the full path that GetFiles returns, so a match with the previous
            // run needs the same build directory. A missing folder throws
            // DirectoryNotFoundException.
            string[] rpfFiles = Directory.GetFiles(path, "*.rpf", SearchOption.AllDirectories);
            foreach (string file in rpfFiles)
            {
                Dictionary<String, int> fileData = new Dictionary<String, int>();
                fileData.Add("Resource Count", 0);
                fileData.Add("File Count", 0);
                // GetFiles returns each path once, so this Add cannot collide.
                data.Add(file, fileData);
            }

            // Every per-file dictionary gets Resource Count, File Count, then one key per FileType
            // name, in that order; WriteCsvData relies on this insertion order to match the
            // header.
            foreach (String typeName in Enum.GetNames(typeof(FileType)))
            {
                foreach (Dictionary<String, int> files in data.Values)
                {
                    files.Add(typeName, 0);
                }
            }

            String exportExtension, extension;
            Dictionary<String, String> extensionMap = new Dictionary<string, string>();
            // Builds a lookup from a dotted extension to a FileType name, used below to classify
            // each archive entry.
            foreach (FileType type in Enum.GetValues(typeof(FileType)))
            {
                // Types for which no extension comes back are skipped, so entries can only reach
                // their column through another type that shares the extension.
                FileTypeUtils.GetExtensions(type, out exportExtension, out extension);
                if (null == extension)
                    continue;
                    
                // A '?' in an extension is replaced with 'c'. When two types map to the same
                // extension, the first enum value wins.
                extension = "." + extension.Replace('?', 'c');
                // The map uses the default case-sensitive comparer, so an entry whose extension
                // differs only in case is counted as Unknown.
                if (!extensionMap.ContainsKey(extension))
                    extensionMap.Add(extension, type.ToString());
            }

            foreach (string file in rpfFiles)
            {
                using (Packfile rpf = new Packfile())
                {
                    rpf.Load(file);
                    
                    if (null != rpf.Entries)
                    {
                        // Always present, because rpfFiles is the same array the dictionary was
                        // seeded from.
                        Dictionary<String, int> files = data[file];
                        foreach (PackEntry entry in rpf.Entries)
                        {
                            // An entry counts as either a resource or a file, never both, but
                            // every entry also counts once towards its type column.
                            if (entry.IsResource)
                            {
                                files["Resource Count"] = files["Resource Count"] + 1;
                            }
                            else if (entry.IsFile)
                            {
                                files["File Count"] = files["File Count"] + 1;
                            }

                            extension = Path.GetExtension(entry.Name);
                            String typeName;
                            // Extensions not found in the map, including an empty extension, count
                            // as Unknown.
                            if (!extensionMap.TryGetValue(extension, out typeName))
                                typeName = FileType.Unknown.ToString();

                            // Both lookup results are FileType names, so the key is among those
                            // added earlier and the increment cannot throw.
                            files[typeName] = files[typeName] + 1;
                        }
                    }

                    // Close the packfile
                    rpf.Close();
                }
            }

            // The main file is written first and the delta second; both are built from the same
            // data.
            this.WriteCsvFile(data);
            this.WriteCsvComparisonFile(data, previousData);
        }

        private void WriteCsvFile(Dictionary<String, Dictionary<String, int>> data)
        {
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                // Header order is Filename, Resource Count, File Count, then Enum.GetNames order,
                // which matches how GenerateReport inserted the keys.
                String line = "Filename," + "Resource Count,File Count";
                foreach (String typeName in Enum.GetNames(typeof(FileType)))
                {
                    line = line + "," + typeName;
                }

                writer.WriteLine(line);
                this.WriteCsvData(writer, data);
            }
        }

        private void WriteCsvComparisonFile(Dictionary<String, Dictionary<String, int>> data, Dictionary<String, Dictionary<String, int>> previousData)
        {
            // Per archive, each current column becomes the current count minus the previous one.
            // Columns or archives with no previous value keep their current count.
            Dictionary<String, Dictionary<String, int>> deltaData = new Dictionary<String, Dictionary<String, int>>();
            foreach (KeyValuePair<String, Dictionary<String, int>> pair in data)
            {
                deltaData.Add(pair.Key, new Dictionary<String, int>());
                Dictionary<String, int> previous = null;
                // An archive that was absent from the previous run, for example one newly built,
                // keeps its full current counts.
                if (!previousData.TryGetValue(pair.Key, out previous))
                {
                    foreach (KeyValuePair<String, int> secondPair in pair.Value)
                    {
                        deltaData[pair.Key].Add(secondPair.Key, secondPair.Value);
                    }
                    continue;
                }

                foreach (KeyValuePair<String, int> secondPair in pair.Value)
                {
                    // A column missing from the old header, such as a FileType added since that
                    // run, is written as the current value. Old columns with no current
                    // counterpart are dropped.
                    if (!previous.ContainsKey(secondPair.Key))
                    {
                        deltaData[pair.Key].Add(secondPair.Key, secondPair.Value);
                    }
                    else
                    {
                        // For example, 12 textures now against 9 before writes 3.
                        deltaData[pair.Key].Add(secondPair.Key, secondPair.Value - previous[secondPair.Key]);
                    }
                }
            }

            foreach (KeyValuePair<String, Dictionary<String, int>> pair in previousData)
            {
                if (!deltaData.ContainsKey(pair.Key))
                {
                    // For a removed archive, the columns follow the old file's header order rather
                    // than the current enum order.
                    deltaData.Add(pair.Key, new Dictionary<string, int>());
                    foreach (KeyValuePair<String, int> newPair in pair.Value)
                    {
                        // Archives that are gone are written with negated counts, so removals show
                        // as negative numbers.
                        deltaData[pair.Key].Add(newPair.Key, -newPair.Value);
                    }
                }
            }

            // For example, C:\out\rpf.csv gives C:\out\rpf_delta.csv. If Filename has no directory
            // part, GetDirectoryName returns an empty string and the delta file is written
            // relative to the current directory.
            String deltaFilePath = Path.Combine(Path.GetDirectoryName(this.Filename), Path.GetFileNameWithoutExtension(this.Filename) + "_delta" + Path.GetExtension(this.Filename));
            using (StreamWriter writer = new StreamWriter(deltaFilePath))
            {
                String line = "Filename," + "Resource Count,File Count";
                foreach (String typeName in Enum.GetNames(typeof(FileType)))
                {
                    line = line + "," + typeName;
                }
                writer.WriteLine(line);

                this.WriteCsvData(writer, deltaData);
            }
        }

        private void WriteCsvData(StreamWriter writer, Dictionary<String, Dictionary<String, int>> data)
        {
            String line;
            // Each row is the key followed by one comma-separated value per dictionary entry. The
            // path is not quoted, so a comma in it shifts the columns when the file is read back.
            foreach (KeyValuePair<String, Dictionary<String, int>> pair in data)
            {
                line = pair.Key;
                // Writes the values in dictionary enumeration order with no key lookup, so columns
                // line up with the header only while the insertion order matches it.
                foreach (int value in pair.Value.Values)
                {
                    line = line + "," + value.ToString();
                }
                writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Parses the previous output into archive path, then column name, then count. Columns are
        /// matched by header name, not by position, and a missing file gives an empty result.
        /// </summary>
        private Dictionary<String, Dictionary<String, int>> PreviousData()
        {
            Dictionary<String, Dictionary<String, int>> data = new Dictionary<String, Dictionary<String, int>>();
            if (!File.Exists(this.Filename))
            {
                return data;
            }

            Dictionary<int, String> names = new Dictionary<int, String>();
            int lineCount = 0;

            // Read the file
            using (StreamReader reader = new StreamReader(this.Filename))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (lineCount == 0)
                    {
                        // The header is split on plain commas, so column index i maps to the i-th
                        // header name.
                        string[] names_line = line.Split(new char[] { ',' });
                        for (int i = 0; i < names_line.Length; ++i)
                        {
                            names.Add(i, names_line[i]);
                        }
                    }
                    else
                    {
                        string[] line_split = line.Split(new char[] { ',' });
                        String filename = null;
                        for (int i = 0; i < line_split.Length; ++i)
                        {
                            // A data line with more fields than the header throws
                            // KeyNotFoundException here.
                            String name = names[i];
                            if (name == "Filename")
                            {
                                filename = line_split[i];
                                // A path repeated in the old file throws ArgumentException. A
                                // blank line splits into one empty field, which is stored as an
                                // archive with an empty name and no counts.
                                data.Add(line_split[i], new Dictionary<String, int>());
                                break;
                            }
                        }

                        // A line that has no Filename column is ignored.
                        if (null != filename)
                        {
                            for (int i = 0; i < line_split.Length; ++i)
                            {
                                String name = names[i];
                                if (name != "Filename")
                                {
                                    // Values must parse as integers; an empty or non-numeric field
                                    // throws FormatException.
                                    data[filename].Add(name, int.Parse(line_split[i]));
                                }
                            }
                        }
                    }

                    ++lineCount;
                }
            }
            return data;
        }
        #endregion // Private Methods
    } // RpfSizesReport
} // LORVIVIO.Model.Report2.Reports.Map
