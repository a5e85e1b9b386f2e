/*
 * Builds two CSV files of shader usage for a level, one for exterior (non-interior) archetypes and
 * one for interior archetypes. A lazily built composite task first asks every map section to load
 * its statistics, then generates the report. Each export walks sections, archetypes and entities,
 * and ProcessEntity groups, by lower-cased shader name, the distinct entities, archetypes and
 * sections that use each shader into three dictionaries. WriteCsvFile then writes one row per
 * shader, sorted by name. Both output paths are derived from the report's Filename, so it must be
 * set before generation runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Report;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Model.Report.Reports.Map
{
    public class ShaderReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const string c_name = "Shader Report";
        private const string c_description = "Exports the selected levels shader usage into a .csv file";
        #endregion // Constants

        #region Member Data
        private ITask m_task;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The task is built on first access and cached in m_task, so later reads return the same
        /// instance. The loading step is given a weight of 50.0 and the generation step uses the
        /// default. Both lambdas cast the context to DynamicLevelReportContext, so running the task
        /// with any other context type throws InvalidCastException.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data",
                                (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)), 50.0);
                    task.AddSubTask(new ActionTask("Generating report",
                                (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                    m_task = task;
                }
                return m_task;
            }
        }

        /// <summary>
        /// Returning null declares no stats through this property; EnsureDataLoaded requests each
        /// section's statistics itself instead.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return null; }
        }
        #endregion // Properties

        #region Constructor
        public ShaderReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor

        #region Private Methods
        /// <summary>
        /// Ensures all data that the report is interested in is loaded.
        /// </summary>
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Each section gets an equal share of the progress, so with 4 sections each report
                // adds 0.25. With zero sections the float division gives infinity, but the loop
                // body never runs, so nothing is reported.
                float singleProgress = 1.0f / hierarchy.AllSections.Count();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    // Checking before each section lets a long load stop between sections rather
                    // than only at the end.
                    context.Token.ThrowIfCancellationRequested();

                    string text = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(singleProgress, true, text));
                    section.RequestAllStatistics(false);
                }
            }
        }

        /// <summary>
        /// Generates the CSV file for this report.
        /// </summary>
        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Both outputs sit beside Filename and drop its extension. For example,
                // "shaders.txt" gives "shaders.csv" for exteriors and "shaders_interiors.csv" for
                // interiors in the same directory.
                string directory = Path.GetDirectoryName(this.Filename);
                string filename = Path.GetFileNameWithoutExtension(this.Filename);
                string extFilepath = Path.Combine(directory, filename + ".csv");
                string intFilepath = Path.Combine(directory, filename + "_interiors.csv");

                progress.Report(new TaskProgress(0.0, "Processing exterior entities."));
                this.ExportExteriorShaderCSVReport(extFilepath, hierarchy, context.GameView);

                progress.Report(new TaskProgress(0.5, "Processing interior entities."));
                this.ExportInteriorShaderCSVReport(intFilepath, hierarchy, context.GameView);

                progress.Report(new TaskProgress(1.0, "Complete."));
            }
        }

        /// <summary>
        /// Helper method that actually generates the csv report for the ext archetypes.
        /// </summary>
        private void ExportExteriorShaderCSVReport(String filepath, IMapHierarchy hierarchy,
            LORVIVIO.Base.ConfigParser.ConfigGameView gv)
        {
            // All three maps are keyed by the same lower-cased shader name. Their values are sets,
            // so an entity, archetype or section is counted once per shader no matter how many
            // times it is visited.
            IDictionary<String, ISet<IEntity>> entityMap = new Dictionary<String, ISet<IEntity>>();
            IDictionary<String, ISet<IMapArchetype>> archetypeMap = new Dictionary<String, ISet<IMapArchetype>>();
            IDictionary<String, ISet<IMapSection>> sectionsMap = new Dictionary<String, ISet<IMapSection>>();
            foreach (IMapSection section in hierarchy.AllSections)
            {
                // Only non-interior archetypes are walked here, because interior content goes to
                // the separate interiors file.
                foreach (IMapArchetype archetype in section.NonInteriorArchetypes)
                {
                    foreach (IEntity entity in archetype.Entities)
                    {
                        this.ProcessEntity(entity, section, ref entityMap, ref archetypeMap,
                            ref sectionsMap);
                    }
                }
            }

            this.WriteCsvFile(filepath, entityMap, archetypeMap, sectionsMap);
        }

        /// <summary>
        /// Helper method that actually generates the csv report for the interior archetypes.
        /// </summary>
        private void ExportInteriorShaderCSVReport(String filepath, IMapHierarchy hierarchy,
            LORVIVIO.Base.ConfigParser.ConfigGameView gv)
        {
            IDictionary<String, ISet<IEntity>> entityMap = new Dictionary<String, ISet<IEntity>>();
            IDictionary<String, ISet<IMapArchetype>> archetypeMap = new Dictionary<String, ISet<IMapArchetype>>();
            IDictionary<String, ISet<IMapSection>> sectionsMap = new Dictionary<String, ISet<IMapSection>>();
            foreach (IMapSection section in hierarchy.AllSections)
            {
                foreach (IInteriorArchetype interior in section.InteriorArchetypes)
                {
                    // Entities placed directly in the interior and entities inside each of its
                    // rooms both count toward the interiors file.
                    foreach (IEntity entity in interior.ChildEntities)
                    {
                        this.ProcessEntity(entity, section, ref entityMap, ref archetypeMap,
                            ref sectionsMap);
                    }

                    foreach (IRoom room in interior.Rooms)
                    {
                        foreach (IEntity entity in room.ChildEntities)
                        {
                            this.ProcessEntity(entity, section, ref entityMap, ref archetypeMap,
                            ref sectionsMap);
                        }
                    }
                }
            }

            this.WriteCsvFile(filepath, entityMap, archetypeMap, sectionsMap);
        }

        /// <summary>
        /// Helper method that actually processes the csv report for a entity.
        /// </summary>
        private void ProcessEntity(IEntity entity, IMapSection section,
            ref IDictionary<String, ISet<IEntity>> entityMap,
            ref IDictionary<String, ISet<IMapArchetype>> archetypeMap,
            ref IDictionary<String, ISet<IMapSection>> sectionsMap)
        {
            // An entity whose referenced archetype is null or is not an IMapArchetype is skipped
            // without contributing to any count.
            IMapArchetype archetype = (entity.ReferencedArchetype as IMapArchetype);
            if (archetype != null)
            {
                foreach (IShader shader in archetype.Shaders)
                {
                    // Lower-casing merges shader names that differ only in case into one row.
                    String name = shader.Name.ToLower();
                    // Every shader name is added to all three maps together, so they always share
                    // the same keys. This is what lets WriteCsvFile index entityMap and
                    // sectionsMap by a key taken from archetypeMap.
                    if (!entityMap.ContainsKey(name))
                        entityMap[name] = new HashSet<IEntity>();
                    entityMap[name].Add(entity);

                    if (!archetypeMap.ContainsKey(name))
                        archetypeMap[name] = new HashSet<IMapArchetype>();
                    archetypeMap[name].Add(archetype);

                    if (!sectionsMap.ContainsKey(name))
                        sectionsMap[name] = new HashSet<IMapSection>();
                    sectionsMap[name].Add(section);
                }
            }
        }

        private void WriteCsvFile(String filepath, IDictionary<String, ISet<IEntity>> entityMap,
            IDictionary<String, ISet<IMapArchetype>> archetypeMap,
            IDictionary<String, ISet<IMapSection>> sectionsMap)
        {
            // The StreamWriter overwrites any existing file, and the using block flushes and
            // closes it after the last row.
            using (StreamWriter sw = new StreamWriter(filepath))
            {
                this.WriteCsvHeader(sw);
                
                // Each row is written in shader-name order, which makes the output stable between
                // runs.
                foreach (String shader in archetypeMap.OrderBy(item => item.Key).Select(item => item.Key))
                {
                    int archetypeCount = archetypeMap[shader].Count;
                    int entityCount = entityMap[shader].Count;
                    ISet<String> sectionNames = new HashSet<String>();
                    ISet<String> lastExportUsers = new HashSet<String>();
                    if (sectionsMap.ContainsKey(shader))
                    {
                        // Section names and last export users are lower-cased and collected into
                        // sets, then sorted, so each one appears at most once per row.
                        sectionNames.AddRange(sectionsMap[shader].Select(item => item.Name.ToLower()));
                        lastExportUsers.AddRange(sectionsMap[shader].Select(item => item.LastExportUser.ToLower()));
                    }
                    List<String> sections = sectionNames.ToList();
                    List<String> users = lastExportUsers.ToList();
                    sections.Sort();
                    users.Sort();

                    // For example, a shader used by 2 archetypes and 5 entities, in sections "a"
                    // and "b" both exported by "x", gives "name,2,5,2,a;b,1,x". Lists are joined
                    // with ';' so each stays in a single CSV column, and an empty list prints
                    // "n/a".
                    String line = String.Format("{0},{1},{2},{3},{4},{5},{6}",
                        shader, archetypeCount, entityCount, sections.Count,
                        sections.Any() ? String.Join(";", sections) : "n/a",
                        users.Count,
                        users.Any() ? String.Join(";", users) : "n/a");
                    sw.WriteLine(line);
                }
            }
        }

        private void WriteCsvHeader(StreamWriter sw)
        {
            // The column order here must match the format string used in WriteCsvFile.
            sw.WriteLine("Shader Name,Archetype Usage Count,Entity Usage Count,Section Count,Sections,User Count,Users");
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Model.Report.Reports.Map namespace
