/*
 * Builds and runs a distributed collision-coverage job for one level, then turns the job's output
 * into a PNG at the chosen Filename. The cached GenerationTask calls GenerateXGEConfig. That
 * method takes the level name from the report context and collects every processed map zip whose
 * path contains that name. It makes one XGE task per zip, each running ColReliefGen.exe with an
 * output folder beside Filename and the current StepValue. The XML build set is written under the
 * tools temp directory and handed to XGE.Start, and only if that returns true is ColReliefGen.exe
 * run again to assemble the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using System.Diagnostics;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Interop.Incredibuild.XGE;
using ITask = LORVIVIO.Base.Tasks.ITask;
using System.IO;

namespace LORVIVIO.Model.Report.Reports.Map
{
    /// <summary>
    /// Report that shows which areas of a level have no collision.
    /// </summary>
    public class CollisionHoleAnalysisReport : Report, IReportFileProvider, IDynamicLevelReport
    {
        #region Fields
        /// <summary>
        /// Default amount of space between cells
        /// </summary>
        private static readonly float DEFAULT_STEP_VALUE = 0.1f;

        /// <summary>
        /// Forty five degrees
        /// </summary>
        private static readonly float FORTY_FIVE_DEGREES = (float)Math.Atan(1.0);

        /// <summary>
        /// Size of cells in image
        /// </summary>
        private float m_stepValue;

        /// <summary>
        /// Generation task
        /// </summary>
        private ITask m_task;

        /// <summary>
        /// Name of the game level
        /// </summary>
        private string m_gameLevel;
        #endregion // Fields

        #region Properties
		/// <summary>
        /// Size of the cells in the image
		/// </summary>
		public float StepValue
		{
			// Read by GenerateXGEConfig each time the task runs, not when the task is created, so
			// a change made after GenerationTask was first read still affects the next run.
			get { return this.m_stepValue; }
			set { this.m_stepValue = value; }
		}
        #endregion

        #region IReportFileProvider Implementation
        /// <summary>
        /// Filter for SaveAs dialog box
        /// </summary>
        public string Filter
        {
            get
            {
                // Filter and SupportedExtension only describe the save dialog; the PNG itself is
                // written to Filename by the tool's --makeimage step.
                return "Portable Network Graphic (PNG)|*.png";
            }
        }

        /// <summary>
        /// Extension to ensure gets appended when showing SaveAs box
        /// </summary>
        public string SupportedExtension
        {
            get
            {
                return ".png";
            }
        }

        /// <summary>
        /// Filename that has been selected for saving
        /// </summary>
        public string Filename
        {
            // Must hold a path before the task runs: its directory gets the collisionreliefdata
            // working folder and the full path is the image target. If it is null,
            // Path.GetDirectoryName returns null and Path.Combine throws.
            get;
            set;
        }
        #endregion

        #region IReport Implementation
        /// <summary>
        /// Object representing the work to do to generate the report
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Built once and cached, so every read returns the same task. The context is cast
                // when the task runs: another context type raises InvalidCastException there,
                // while a null context reaches GenerateXGEConfig and is logged as an error.
                if (m_task == null)
                {
                    m_task = new ActionTask("Collision Hole Analysis",(context, progress) =>
                        GenerateXGEConfig((DynamicLevelReportContext)context, progress));
                }
                return m_task;
            }
        }
        #endregion // IReport Implementation

        #region IDynamicReport Implementation
        /// <summary>
        /// Enumerable collection of stats used by this report
        /// </summary>
        public System.Collections.Generic.IEnumerable<StreamableStat> RequiredStats
        {
            get
            {
                // No streamable stats are requested; the report works from the content tree and
                // the tool's own output.
                return null;
            }
        }
        #endregion // IDynamicReport Implementation

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public CollisionHoleAnalysisReport()
            : base("Collision Hole Analysis",
                   "Analysis of collision mesh coverage for each map section")
        {
            // Only the step is initialised here; Filename stays null until a caller sets it.
            this.m_stepValue = DEFAULT_STEP_VALUE;
        }
        #endregion // Constructor(s)
        #region Helper
        
        /// <summary>
        /// Generates the XGE config for the collision relief tool and starts XGE
        /// </summary>
        private void GenerateXGEConfig(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // A missing context, level or name yields an empty string, which stops the run below
            // before any folder or file is touched.
            String gameLevel = (context != null && context.Level != null) ? context.Level.Name : String.Empty;

            if (String.IsNullOrEmpty(gameLevel))
            {
                // The method returns without throwing, so the task ends with no output and only
                // this log entry.
                Log.Log__Error("Game level must be specified for collision coverage report.");
                return;
            }

            // Supplies the tools temp dir, tools bin dir and content tree used below, and is
            // disposed when generation ends, including on the early return for a missing tool.
            using (LORVIVIO.Base.ConfigParser.ConfigGameView gv = new LORVIVIO.Base.ConfigParser.ConfigGameView())
            {
                LORVIVIO.Base.Logging.Log.Log__Message("Processing collision coverage...");

                // For Filename C:\out\map.png this is C:\out\collisionreliefdata; each section
                // task writes there and the image step is given the same folder.
                string outDir = Path.Combine(Path.GetDirectoryName(this.Filename), "collisionreliefdata");

                // Plain concatenation, so for level x the folder is
                // <ToolsTempDir>\xge\x\dev\collision_relief; CreateDirectory does nothing if it
                // already exists.
                string taskDir = gv.ToolsTempDir + String.Format("\\xge\\{0}\\dev\\collision_relief", gameLevel);
                Directory.CreateDirectory(taskDir);

                #region Build The TaskGroups and TaskItems

                TaskGroup firstTaskGroup = new TaskGroup("Processing Map Files");

                // OfType below drops any returned node that is not a ContentNodeMapProcessedZip.
                List<ContentNode> nodes = gv.Content.Root.FindAll("processedmapzip");
                // For each processed map file
                foreach (ContentNodeMapProcessedZip node in nodes.OfType<ContentNodeMapProcessedZip>())
                {
                    string nodeFilename = node.Filename;
                    // A case-sensitive substring test on the whole path, so level x takes every
                    // zip whose path contains x anywhere, folder names included. If none match,
                    // the group stays empty and an empty build set is still written and started.
                    if (nodeFilename.Contains(gameLevel))
                    {
                        // With step 0.1 this gives --outdir "<outDir>" --section "<zip path>"
                        // --step 0.1; the float is formatted with the current culture.
                        string generatedParams = String.Format("--outdir \"{0}\" --section \"{1}\" --step {2}", outDir, nodeFilename, this.m_stepValue);
                        firstTaskGroup.Items.Add(new TaskItem(nodeFilename, generatedParams));
                    }
                }
                
                // Only this one group is built, and the XML below emits one TaskGroup element per
                // entry in this list.
                List<TaskGroup> groups = new List<TaskGroup> { firstTaskGroup };

                #endregion // Build The TaskGroups and TaskItems

                #region DoWork
                // Checked after the task list is built but before the clean run and config write,
                // so a missing tool leaves earlier generated output in place.
                string binVar = Path.Combine(gv.ToolsBinDir, "CollisionRelief\\ColReliefGen.exe");
                if (!File.Exists(binVar))
                {
                    LORVIVIO.Base.Logging.Log.Log__Warning("Collision coverage report requires ColReliefGen.exe to be available. Check tools\\bin\\CollisionRelief\\colReliefGen.exe.");
                    return;
                }

                // Remove all generated files.
                RunProcess(binVar, "--clean");

                #region Generate Config File
                // Generate Config File
                XDocument xmlDoc =
                    new XDocument(
                        new XElement("BuildSet",
                            new XAttribute("FormatVersion", 1),

                            new XElement("Environments",
                                new XElement("Environment",
                                    new XAttribute("Name", "Environment"),

                                    new XElement("Tools",

                                        // Normal Tool
                                        new XElement("Tool",
                                             new XAttribute("OutputPrefix", "Generating collision relief map..."),
                                        
                                             new XAttribute("Name", "Collision_Relief_Builder"),
                                             new XAttribute("OutputFileMasks", "*.csv"),
                                             new XAttribute("AllowRemote", "false"),
                                             new XAttribute("TimeLimit", "3600"),
                                             new XAttribute("Path", binVar),
                                             new XAttribute("AllowRestartOnLocal", "false"),
                                             new XAttribute("Params", ""),
                                             new XAttribute("GroupPrefix", "Serialising remotely...")
                                        )
                                    ),

                                    new XElement("Variables",
                                        new XElement("Variable",
                                            new XAttribute("Name", "BinVar"),
                                            new XAttribute("Value", gv.ToolsBinDir)
                                        )
                                    )
                                )
                            ),

                            new XElement("Project",
                                new XAttribute("Name", "Collision Relief Map Generation"),
                                new XAttribute("Env", "Environment"),

                                from grp in groups
                                    select new XElement("TaskGroup",

                                        new XAttribute("Name", grp.Name),
                                        new XAttribute("Env", "Environment"),
                                        new XAttribute("Tool", "Collision_Relief_Builder"),
                                        new XAttribute("WorkingDir", "$(BinVar)"),

                                        from task in grp.Items
                                        select new XElement("Task",
                                            new XAttribute("SourceFile", ""),
                                            new XAttribute("Params", task.Params),
                                            new XAttribute("Caption", Path.GetFileNameWithoutExtension(task.FileToProcess))
                                         )
                                    )
                            )
                        )
                    );
                #endregion // Generate Config File

                // The build set defines one tool, Collision_Relief_Builder, with empty Params, so
                // each Task's Params carries the whole command line. WorkingDir $(BinVar) resolves
                // to the ToolsBinDir variable, and each Caption is the zip name without its
                // extension. Save overwrites any file from a previous run.
                string fileName = Path.Combine(taskDir, "collision_relief.xml");
                xmlDoc.Save(fileName);
                string log = Path.Combine(taskDir, "collision_relief.log");
                // The image is built only when XGE.Start returns true; on false whatever the
                // section tasks produced stays in outDir and no PNG is made.
                if (XGE.Start("Collision Relief Map Generation", fileName,
                    log, false, true, true))
                {
                    #region Finish Report
                    // Scales the cell size by 2·sin(45°) = √2, so the default 0.1 becomes about
                    // 0.1414 for the image step.
                    float step = m_stepValue * (float)(Math.Sin(FORTY_FIVE_DEGREES) * 2);
                    RunProcess(binVar, string.Format("--makeimage \"{0}\" --outdir \"{1}\" --step {2}", this.Filename,outDir,step));
                    #endregion // Finish Report
                }
                #endregion // DoWork
            }
        }

        /// <summary>
        /// Starts the executable with the given argument string and blocks until it exits. Any
        /// exception from starting or waiting ends the method quietly, and the exit code is not
        /// read.
        /// </summary>
        private void RunProcess(string executable, string arguments)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = executable;
                process.StartInfo.Arguments = arguments;
                process.Start();
                process.WaitForExit();
            }
            catch 
            {
                return;
            }
        }

        #endregion // Helper

        /// <summary>
        /// One XGE task: the zip path, used only for the caption, and the parameters passed to
        /// ColReliefGen.exe.
        /// </summary>
        private class TaskItem
        {
            public string FileToProcess { get; set; }

            public string Params { get; set; }

            public TaskItem(string file, string parameters)
            {
                FileToProcess = file;
                Params = parameters;
            }
        }

        /// <summary>
        /// A named list of TaskItem entries that becomes one TaskGroup element, with every task run
        /// by the Collision_Relief_Builder tool.
        /// </summary>
        private class TaskGroup
        {
            public string Name { get; set; }
            public List<TaskItem> Items { get; set; }

            public TaskGroup(string name)
            {
                Name = name;
                Items = new List<TaskItem>();
            }
        }
    }
}
