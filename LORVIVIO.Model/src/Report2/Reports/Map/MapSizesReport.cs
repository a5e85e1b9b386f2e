/*
 * Export a CSV listing every map section in a level with its parent and grandparent area names and
 * its archetype and entity counts, then a second "_delta" CSV comparing those counts with the
 * previous contents of the same output file. GenerationTask runs two steps in order: requesting
 * each section's archetype and entity stats, then building rows and writing both files. The
 * previous data is read from Filename before that file is overwritten, so the delta is always
 * against the last run's output. Both steps expect a DynamicLevelReportContext and silently do
 * nothing with any other context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base;
using LORVIVIO.Platform;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Report;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Report that produces a csv file detailing all the map sections with the
    /// archetype and entity counts.
    /// </summary>
    public class MapSizesReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const String NAME = "Map Sizes";
        private const String DESCRIPTION = "Exports a csv report that lists all of the map sections with the archetype and entity counts.";
        #endregion // Constants
        
        #region Member Data
        /// <summary>
        /// Built lazily on first access and then reused, so every caller gets the same composite
        /// task instance.
        /// </summary>
        private ITask _generationTask = null;
        #endregion // Member Data

        #region Constructor(s)

        public MapSizesReport()
            : base(NAME, DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public ITask GenerationTask
        {
            get
            {
                if (null == _generationTask)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    // Order matters: the generating step reads section.Archetypes and
                    // ChildEntities, whose stats the loading step requests through LoadStats.
                    task.AddSubTask(new ActionTask("Loading data", (context, progress) => EnsureDataLoaded(context, progress)));
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport(context, progress)));

                    _generationTask = task;
                }

                return _generationTask;
            }
        }

        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null rather than an empty sequence; the needed stats are loaded by the
            // task's own loading step.
            get { return null; }
        }
        #endregion // Properties

        #region Private Methods

        private void EnsureDataLoaded(ITaskContext context, IProgress<TaskProgress> progress)
        {
            // An as-cast, so a context of any other type makes this step a no-op rather than an
            // error.
            DynamicLevelReportContext ctx = context as DynamicLevelReportContext;
            if (null == ctx)
            {
                return;
            }

            IMapHierarchy hierarchy = ctx.Level.MapHierarchy;
            if (null == hierarchy || null == hierarchy.AllSections)
            {
                return;
            }

            List<IMapSection> sections = hierarchy.AllSections.ToList();
            // With 4 sections each step reports 0.25 progress; with none the float division yields
            // infinity, but the loop then reports nothing.
            float increment = 1.0f / sections.Count;

            string formatString = "Loading {0}";
            foreach (IMapSection section in sections)
            {
                // Checked before each section, so cancellation stops between sections and the
                // thrown OperationCanceledException propagates out of the task.
                context.Token.ThrowIfCancellationRequested();

                string message = String.Format(formatString, section.Name);
                progress.Report(new TaskProgress(increment, true, message));

                section.LoadStats(new List<StreamableStat>() { StreamableMapSectionStat.Archetypes, StreamableMapSectionStat.Entities });
            }
        }

        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext ctx = context as DynamicLevelReportContext;
            if (null == ctx)
            {
                return;
            }

            IMapHierarchy hierarchy = ctx.Level.MapHierarchy;
            if ((null == hierarchy) || (null == hierarchy.AllSections))
            {
                return;
            }

            // Must run before the StreamWriter below recreates this.Filename, since opening it
            // truncates the file holding the last run's rows.
            Dictionary<String, Dictionary<String, String>> previousData = PreviousData();
            Dictionary<String, Dictionary<String, String>> data = new Dictionary<String, Dictionary<String, String>>();

            // Work out the increment value
            List<IMapSection> sections = hierarchy.AllSections.ToList();
            float increment = 1.0f / sections.Count;

            string formatString = "Processing {0}";
            foreach (IMapSection section in sections)
            {
                context.Token.ThrowIfCancellationRequested();

                String message = String.Format(formatString, section.Name);
                progress.Report(new TaskProgress(increment, true, message));

                if (null != section)
                {
                    IMapArea parentArea = section.ParentArea;
                    IMapArea grandParentArea = (null != parentArea ? parentArea.ParentArea : null);
                    Dictionary<String, String> sectionData = new Dictionary<String, String>();
                    sectionData.Add("Parent Area", (null != parentArea ? parentArea.Name : "n/a"));
                    sectionData.Add("Grandparent Area", (null != grandParentArea ? grandParentArea.Name : "n/a"));
                    // Null collections count as "0", so each row always has all four keys the
                    // writing code indexes.
                    sectionData.Add("Archetype Count", (null != section.Archetypes ? section.Archetypes.Count.ToString() : "0"));
                    sectionData.Add("Entity Count", (null != section.ChildEntities ? section.ChildEntities.Count.ToString() : "0"));
                    // Sections are keyed by name, so two sections with the same name make Add
                    // throw ArgumentException.
                    data.Add(section.Name, sectionData);
                }
            }
            
            // Write the data to disk
            using (StreamWriter sw = new StreamWriter(this.Filename))
            {
                // These header names become the dictionary keys PreviousData reads back on the
                // next run, so they must match the keys the delta code looks up.
                sw.WriteLine("Section Name,Parent Area,Grandparent Area,Archetype Count,Entity Count");
                foreach (KeyValuePair<String, Dictionary<String, String>> pair in data)
                {
                    String line = String.Format("{0},{1},{2},", pair.Key, pair.Value["Parent Area"], pair.Value["Grandparent Area"]);
                    line += String.Format("{0},{1}", pair.Value["Archetype Count"], pair.Value["Entity Count"]);
                    sw.WriteLine(line);
                }
            }

            // For example, "C:\out\sizes.csv" gives "C:\out\sizes_delta.csv", written beside the
            // main report.
            String dataFilename = Path.Combine(Path.GetDirectoryName(this.Filename), Path.GetFileNameWithoutExtension(this.Filename) + "_delta" + Path.GetExtension(this.Filename));
            using (StreamWriter sw = new StreamWriter(dataFilename))
            {
                sw.WriteLine("Section Name,Parent Area,Grandparent Area,Archetype Count,Entity Count");
                Dictionary<String, Dictionary<String, String>> delta = new Dictionary<String, Dictionary<String, String>>();
                
                foreach (KeyValuePair<String, Dictionary<String, String>> pair in data)
                {
                    delta.Add(pair.Key, new Dictionary<String, String>());
                    Dictionary<String, String> previous = null;
                    // A section absent from the previous file is new, so its current values are
                    // copied unchanged as its delta.
                    if (!previousData.TryGetValue(pair.Key, out previous))
                    {
                        foreach (KeyValuePair<String, String> secondPair in pair.Value)
                        {
                            delta[pair.Key].Add(secondPair.Key, secondPair.Value);
                        }
                        continue;
                    }

                    foreach (KeyValuePair<String, String> secondPair in pair.Value)
                    {
                        // Area names are not numeric, so they are copied from the current row;
                        // only the count columns are subtracted.
                        if (secondPair.Key == "Parent Area" || secondPair.Key == "Grandparent Area")
                        {
                            delta[pair.Key].Add(secondPair.Key, secondPair.Value);
                        }
                        else
                        {
                            String previousString = null;
                            if (!previous.TryGetValue(secondPair.Key, out previousString))
                            {
                                delta[pair.Key].Add(secondPair.Key, secondPair.Value);
                                continue;
                            }

                            int currentInt = Int32.Parse(secondPair.Value);
                            int previousInt = Int32.Parse(previousString);
                            // Example: 120 archetypes now against 100 last time gives "20", and
                            // entities dropping from 50 to 45 give "-5". Int32.Parse throws
                            // FormatException if either count is not an integer.
                            int diff = currentInt - previousInt;
                            delta[pair.Key].Add(secondPair.Key, diff.ToString());
                        }
                    }
                }

                // Sections present only in the previous file were removed; their counts are
                // negated, so a removed section that had 30 entities shows -30, while its area
                // names are kept.
                foreach (KeyValuePair<String, Dictionary<String, String>> pair in previousData)
                {
                    if (!delta.ContainsKey(pair.Key))
                    {
                        delta.Add(pair.Key, new Dictionary<String, String>());
                        foreach (KeyValuePair<String, String> secondPair in pair.Value)
                        {
                            if (secondPair.Key == "Parent Area" || secondPair.Key == "Grandparent Area")
                            {
                                delta[pair.Key].Add(secondPair.Key, secondPair.Value);
                            }
                            else
                            {
                                int negatedCount = -Int32.Parse(secondPair.Value);
                                delta[pair.Key].Add(secondPair.Key, negatedCount.ToString());
                            }
                        }
                    }
                }

                foreach (KeyValuePair<String, Dictionary<String, String>> pair in delta)
                {
                    // Every delta row needs all four column keys; a removed section whose previous
                    // row lacked one of them throws KeyNotFoundException here.
                    String line = String.Format("{0},{1},{2},", pair.Key, pair.Value["Parent Area"], pair.Value["Grandparent Area"]);
                    line += String.Format("{0},{1}", pair.Value["Archetype Count"], pair.Value["Entity Count"]);
                    sw.WriteLine(line);
                }
            }
            
        }

        private Dictionary<String, Dictionary<String, String>> PreviousData()
        {
            Dictionary<String, Dictionary<String, String>> data = new Dictionary<String, Dictionary<String, String>>();
            // With no earlier output every section counts as new, so the delta file repeats the
            // full data.
            if (!File.Exists(this.Filename))
            {
                return data;
            }

            Dictionary<int, String> names = new Dictionary<int, String>();
            
            // Read the file
            int lineCount = 0;
            using ( StreamReader reader = new StreamReader(this.Filename) )
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (lineCount == 0)
                    {
                        // The first line is the header; mapping column positions to names lets
                        // data rows be read by name rather than by fixed position.
                        string[] names_line = line.Split(new char[] { ',' });
                        for (int i = 0; i < names_line.Length; ++i)
                        {
                            names.Add(i, names_line[i]);
                        }
                    }
                    else
                    {
                        string[] line_split = line.Split(new char[] { ',' });
                        String sectionName = null;
                        for (int i = 0; i < line_split.Length; ++i)
                        {
                            // names[i] throws KeyNotFoundException if a data row has more fields
                            // than the header; once "Section Name" is found the row is registered,
                            // and a repeated name makes data.Add throw.
                            String name = names[i];
                            if (name == "Section Name")
                            {
                                sectionName = line_split[i];
                                data.Add(line_split[i], new Dictionary<String, String>());
                                break;
                            }
                        }

                        // Rows with no "Section Name" column are skipped; all other columns, area
                        // names included, are stored as strings under their header name.
                        if (null != sectionName)
                        {
                            for (int i = 0; i < line_split.Length; ++i)
                            {
                                String name = names[i];
                                if (name != "Section Name")
                                {
                                    data[sectionName].Add(name, line_split[i]);
                                }
                            }
                        }
                    }

                    // lineCount only serves to tell the header line apart from data lines.
                    ++lineCount;
                }
            }
            
            return data;
        }
        #endregion // Private Methods
    } // MapSizesReport
} // LORVIVIO.Model.Report2.Reports.Map
