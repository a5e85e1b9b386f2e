/*
 * Exports per-character statistics for a level to a CSV file, with one header row and then one row
 * per character. The generation task runs two steps in order. The first asks the level's character
 * collection to load all stats. The second writes the file from the level and the platform
 * collection in the report context. The header and each row's memory block walk the same platform
 * collection in the same order, so each platform gets three aligned columns: physical size,
 * virtual size and their sum. Errors while writing are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Platform;
using System.Linq;
using System.Windows;

namespace LORVIVIO.Model.Report.Reports.Characters
{

    /// <summary>
    /// Report that generates a .csv file about level characters.
    /// </summary>
    public class CharacterStatsReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const string c_name = "Character Stats Report";
        private const string c_description = "Exports the selected level characters into a .csv file";
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Cached generation task, built on the first read of GenerationTask and returned on every
        /// later read.
        /// </summary>
        private ITask m_task;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Built once so every caller shares one task instance. The load step is added
                // before the write step because the row values come from the stats loaded there.
                if (m_task == null)
                {
                    CompositeTask compositeTask = new CompositeTask("Generate Report");
                    // Both steps expect the task context to be a DynamicLevelReportContext; the as
                    // cast gives null for any other context type.
                    compositeTask.AddSubTask(new ActionTask("Loading data", (context, progress) => this.EnsureDataLoaded(context as DynamicLevelReportContext, progress)), 10.0);
                    compositeTask.AddSubTask(new ActionTask("Generating report", (context, progress) => this.GenerateReport(context as DynamicLevelReportContext, progress)));
                    m_task = compositeTask;
                }
                return m_task;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // No stats are declared as required, and the getter yields null rather than an empty
            // sequence.
            get { return null; }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        public CharacterStatsReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor

        #region Private Functions
        /// <summary>
        /// Ensures the level character statistics are fully loaded via the report context.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            ICharacterCollection characterCollection = context.Level.Characters;
            // A level with no character collection skips loading, and the export step then writes
            // only the header row.
            if (characterCollection != null)
            {
                characterCollection.LoadAllStats();
            }
        }

        /// <summary>
        /// Generates the character report using the current report context.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // Progress is not reported during this step.
            ExportCharacterCSVReport(context.Level, context.GameView, context.Platforms);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="level"></param>
        /// <param name="gv"></param>
        /// <param name="platforms"></param>
        private void ExportCharacterCSVReport(ILevel level, ConfigGameView gv, IPlatformCollection platforms)
        {
            try
            {
                // Filename comes from the CSVReport base. StreamWriter creates or overwrites that
                // file, and the using block closes it even when a row throws.
                using (StreamWriter sw = new StreamWriter(Filename))
                {
                    WriteCsvHeader(sw, platforms);

                    ICharacterCollection characterCollection = level.Characters;
                    if (characterCollection != null)
                    {
                        string line;
                        foreach (ICharacter character in characterCollection.AllCharacters)
                        {
                            // Nine fixed columns are followed by the memory block. For example,
                            // with two platforms GenerateMemoryDetails adds six values, which
                            // matches the six platform headings.
                            line = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                                character.Name,
                                character.Category.ToString(),
                                character.PolyCount,
                                character.CollisionCount,
                                character.ClothPolyCount,
                                character.ClothCount,
                                character.Textures.Count(),
                                character.Shaders.Count(),
                                character.BoneCount,
                                GenerateMemoryDetails(character, platforms)
                                );

                            sw.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure opening or writing the file is logged and swallowed, so the task
                // step itself completes normally.
                Log.Log__Exception(ex, "Error creating csv file.");
            }
        }

        /// <summary>
        /// Writes the csv column headers for the platforms provided.
        /// </summary>
        /// <param name="sw"></param>
        /// <param name="platforms"></param>
        private void WriteCsvHeader(StreamWriter sw, IPlatformCollection platforms)
        {
            string header = "Name,Category,Poly Count,Collision Count,Cloth Poly Count,Cloth Count,Texture Count,Shader Count,Bone Count";
            foreach (LORVIVIO.Platform.Platform platform in platforms)
            {
                // Each platform adds three headings named from its string form; for a platform
                // printing as P these are P Physical Size, P Virtual Size and P Total Size.
                header += String.Format(",{0} Physical Size,{0} Virtual Size,{0} Total Size", platform);
            }
            sw.WriteLine(header);
        }

        /// <summary>
        /// Generates the character's platform stat details.
        /// </summary>
        /// <param name="character"></param>
        /// <param name="platforms"></param>
        /// <returns></returns>
        private string GenerateMemoryDetails(ICharacter character, IPlatformCollection platforms)
        {
            StringBuilder memoryDetails = new StringBuilder("");
            foreach (LORVIVIO.Platform.Platform platform in platforms)
            {
                // A character with no stats for a platform gets three n/a cells, so later platform
                // columns stay aligned with the header.
                if (character.PlatformStats.ContainsKey(platform))
                {
                    ICharacterPlatformStat characterStat = character.PlatformStats[platform];
                    // The total is physical plus virtual; for example, 100 and 50 append
                    // "100,50,150,".
                    memoryDetails.Append(String.Format("{0},{1},{2},", characterStat.PhysicalSize, characterStat.VirtualSize, characterStat.PhysicalSize + characterStat.VirtualSize));
                }
                else
                {
                    memoryDetails.Append("n/a,n/a,n/a,");
                }
            }
            // Every group ends with a comma, and TrimEnd removes the final one. With no platforms
            // the result is an empty string.
            return memoryDetails.ToString().TrimEnd(',');
        }
        #endregion // Private Functions
    } // CharacterStatsReport
} // LORVIVIO.Model.Report.Reports.Characters
