/*
 * Turns map collision processes into bounds-processor jobs that run through XGE. Prebuild passes
 * each incoming process through unchanged and marks it Ready. Prepare then handles each process in
 * turn: BuildBoundsProcessorConfig writes an XML config into the parent of the process's first
 * output directory, and Prepare wraps that config in one task job carrying the process's inputs
 * and outputs. BuildBoundsProcessorConfig reads numbered process parameters starting at index 0
 * and groups them into bounds tasks. GetUnprocessedCollisionPathname is a standalone helper that
 * picks an unprocessed collision path out of a list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.BoundsProcessor;
using LORVIVIO.Platform;
using LORVIVIO.SceneXml;
using ContentConstants = LORVIVIO.Pipeline.Core.Constants;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Map
{
    /// <summary>
    /// Map collision (bounds) processor stage.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class Collision : ProcessorBase
    {
        #region Constants
        private const string CollisionDescription = "Map Collision Processor";

        /// <summary>
        /// Transformed directory name.
        /// </summary>
        private const string TransformedDirectory = "transformed_drawables";

        /// <summary>
        /// List of unprocessed collision file suffixes.
        /// </summary>
        private static readonly string[] unprocessedFilenameSuffixes_ = new string[]
        {
            "_collision.zip",
            ".ibr.zip",
            "_static_bounds.ibn.zip"
        };
        #endregion // Constants
        
        #region Constructor
        public Collision()
            : base(CollisionDescription)
        {
        }
        #endregion // Constructor

        #region Static Methods
        /// <summary>
        /// Try to get the pathanme of the unprocessed collision in the process inputs.
        /// </summary>
        /// <param name="pathnames"></param>
        /// <param name="unprocessedCollisionPathname"></param>
        /// <returns></returns>
        internal static bool GetUnprocessedCollisionPathname(IEnumerable<String> pathnames, 
            out String unprocessedCollisionPathname)
        {
            // The out value is cleared first, so a false result always leaves it null.
            unprocessedCollisionPathname = null;
            // The first pathname in input order that ends with any listed suffix wins. The match
            // ignores case, so "a/b_COLLISION.zip" matches "_collision.zip".
            foreach (String pathname in pathnames)
            {
                foreach (String suffix in unprocessedFilenameSuffixes_)
                {
                    if (pathname.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        unprocessedCollisionPathname = pathname;
                        return (true);
                    }
                }
            }
            // Reached when the sequence is empty or no pathname matches.
            return (false);
        }
        #endregion // Static Methods

        #region Controller Methods (IProcessor)
        /// <summary>
        /// No new processes are created here. The incoming process is marked Ready and returned as
        /// the only resultant process, with no sync dependencies.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, 
            out IEnumerable<IProcess> resultantProcesses)
        {
            ICollection<IProcess> processes = new List<IProcess>();
            process.State = ProcessState.Ready;
            processes.Add(process);
            syncDependencies = new List<IContentNode>();
            resultantProcesses = processes;
            return (true);
        }

        /// <summary>
        /// Create Process Tasks.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Runs once per Prepare call, before any config is built or task created.
            PreProcess.ResetStaticData();

            bool allowRemote = GetXGEAllowRemote(param, true);
                        
            // One tool instance is shared by every task in the group, so the remote-execution
            // choice applies to all processes in this call.
            ITool tool = XGEFactory.GetMapProcessorTool(param.Log, param.Branch.Project.Config, LORVIVIO.Pipeline.Services.XGEFactory.MapToolType.BoundsProcessor, "Bounds Processor", allowRemote);
            
            // All processes share this group, and it is the only task returned to the caller.
            ITaskJobGroup group = new TaskGroup("Bounds Processor");
            int taskCounter = 0;
            foreach (IProcess process in processes)
            {
                // The config file is written to disk here, during Prepare, and its path is passed
                // to the task through --config.
                String configFilename = BuildBoundsProcessorConfig(process);
                Directory cacheDir = (Directory)process.Outputs.First();
                // The process ID is the name of the output directory's parent, which is the same
                // directory BuildBoundsProcessorConfig writes into. For example, output
                // ".../mapsectionA/intermediate" gives ID "mapsectionA" and log file
                // "bounds_processor_mapsectionA.ulog".
                String processID = System.IO.Directory.GetParent(cacheDir.AbsolutePath).Name;
                String logFilename = Path.Combine(param.Branch.Project.Config.ToolsLogsDirectory, String.Format("bounds_processor_{0}.ulog", processID));

                // These queries are lazy and run each time they are enumerated; cmdArgsInputs is
                // enumerated twice, by AddRange and by First.
                IEnumerable<String> cmdArgsInputs = 
                    process.Inputs.OfType<File>().Select(input => input.AbsolutePath);

                IEnumerable<String> cmdArgsDrawableInputs =
                    process.Inputs.OfType<Asset>().Select(inputDrawable => inputDrawable.AbsolutePath);

                IEnumerable<String> cmdArgsOutputs =
                    process.Outputs.OfType<Asset>().Select(outputDrawable => outputDrawable.AbsolutePath);

                // The counter makes names unique even when two processes share a process ID, e.g.
                // "Bounds Processor 0 [mapsectionA]" and "Bounds Processor 1 [mapsectionA]".
                String taskName = String.Format("Bounds Processor {0} [{1}]", taskCounter++, processID);
                ITaskJob xgeBoundsTask = new TaskJob(taskName);
                xgeBoundsTask.Tool = tool;
                xgeBoundsTask.Caption = taskName;
                xgeBoundsTask.InputFiles.AddRange(cmdArgsInputs);
                xgeBoundsTask.InputFiles.AddRange(cmdArgsDrawableInputs);
                xgeBoundsTask.OutputFiles.AddRange(cmdArgsOutputs);
                // First throws InvalidOperationException when the process has no File inputs.
                xgeBoundsTask.SourceFile = cmdArgsInputs.First();

                // DLC projects add a --dlc argument carrying the project name. All other arguments
                // are the same in both branches.
                if (param.Branch.Project.IsDLC)
                {
                    xgeBoundsTask.Parameters = String.Format("--config \"{0}\" --branch \"{1}\" --dlc \"{2}\" --logdir \"{3}\"", configFilename, param.Branch.Name, param.Branch.Project.Name, LogFactory.ParentProcessLogDirectory);
                }
                else
                {
                    xgeBoundsTask.Parameters = String.Format("--config \"{0}\" --branch \"{1}\" --logdir \"{2}\"", configFilename, param.Branch.Name, LogFactory.ParentProcessLogDirectory);
                }

                // The task and a space-free form of its name, e.g.
                // "Bounds_Processor_0_[mapsectionA]", are stored on the process.
                process.Parameters.Add(ContentConstants.ProcessXGE_Task, xgeBoundsTask);
                process.Parameters.Add(ContentConstants.ProcessXGE_TaskName, taskName.Replace(" ", "_"));

                group.Tasks.Add(xgeBoundsTask);
            }

            tools = new List<ITool> { tool };
            tasks = new List<ITask> { group };
            return (true);
        }

        /// <summary>
        /// Builds the bounds processor configuration file for a process.
        /// </summary>
        /// <param name="process"></param>
        /// <returns>Configuration file pathname.</returns>
        private String BuildBoundsProcessorConfig(IProcess process)
        {
            #region Bounds Inputs
            // Find additional IMAP files in the input assets. These are diverted IMAPs that map
            // to a container.
            List<String> additionalImaps = new List<String>();
            // Every input Asset of type IntermediateMap is collected. The same list instance is
            // then passed to every BoundsProcessorInput built below.
            process.Inputs.ForEach(input =>
            {
                Asset asset = (input as Asset);
                if (null != asset && FileType.IntermediateMap == asset.AssetType)
                {
                    additionalImaps.Add(asset.AbsolutePath);
                }
            });
            #endregion // Bounds Inputs

            #region Bounds Outputs
            // Retrieve the output process field; this will be an intermediate directory.
            Directory outputDir = (Directory)process.Outputs.First();
            String outputDirPath = outputDir.AbsolutePath;

            // We process a .ibd file for a specific map section, should output it to
            // exported/mapsection directory.
            DirectoryInfo rawMapSectionDir = System.IO.Directory.GetParent(outputDirPath);
            #endregion // Bounds Outputs

            #region Configuration
            List<BoundsProcessorTask> tasks = new List<BoundsProcessorTask>();
            // One manifest path is shared by every output this method builds.
            String overrideManifest = (String)process.Parameters[LORVIVIO.Pipeline.Processor.Map.Consts.Collision_ManifestAdditionsPathnameParameterName];

            BoundsProcessorOutput taskOutput = null;
            // Decides grouping: with props, each numbered input becomes its own task; otherwise
            // all inputs share one task.
            bool allInputsAreProps = (bool)process.Parameters[LORVIVIO.Pipeline.Processor.Map.Consts.Collision_AllInputsAreProps];
            List<BoundsProcessorInput> boundsInputs = new List<BoundsProcessorInput>();

            // Reads the indexed parameter sets 0, 1, 2 and so on, and stops at the first index
            // with no scene XML parameter. A gap in numbering therefore ends the loop, and later
            // indices are ignored.
            bool finished = false;
            int pairCount = 0;
            while (!finished)
            {
                // These defaults are reset on every pass. Only the props grouping below uses the
                // possibly changed values.
                String taskDescriptionName = rawMapSectionDir.Name;
                String taskOutDirPath = outputDirPath;

                // With pairCount 2, the key is the scene XML prefix followed by "2".
                String sceneXmlInputPathParam = String.Format("{0}{1}", LORVIVIO.Pipeline.Processor.Map.Consts.Collision_SceneXmlParameterPrefix, pairCount);
                if (process.Parameters.ContainsKey(sceneXmlInputPathParam))
                {
                    String sceneXmlPathname = (String)process.Parameters[sceneXmlInputPathParam];

                    String sceneTypeParam = String.Format("{0}{1}", LORVIVIO.Pipeline.Processor.Map.Consts.Collision_SceneTypeParameterPrefix, pairCount);
                    // The scene type is read without a key check, so it is required whenever the
                    // scene XML parameter for the same index exists.
                    String sceneType = (String)process.Parameters[sceneTypeParam];

                    String unprocessedBoundsParam = String.Format("{0}{1}",
                        LORVIVIO.Pipeline.Processor.Map.Consts.Collision_UnprocessedBoundsZipParameterPrefix, pairCount);

                    String drawableListParam = String.Format("{0}{1}", LORVIVIO.Pipeline.Processor.Map.Consts.Collision_DrawableListParameterPrefix, pairCount);

                    // We process a .ibd file for a specific map section, should output it to
                    // exported/mapsection directory.
                    DirectoryInfo mapContainerDir = null;
                    String boundsOutputDirPath = String.Empty;
                    String boundsDrawableListPath = String.Empty;
                    
                    String unprocessedBoundsPath = "";
                    // If we have a ibd path then use that lets get its name and ouput path.
                    if (process.Parameters.ContainsKey(drawableListParam))
                    {
                        // A drawable list sends bounds output to the map section directory.
                        boundsDrawableListPath = (String)process.Parameters[drawableListParam];
                        boundsOutputDirPath = rawMapSectionDir.FullName;
                    }

                    // The unprocessed bounds path is recorded whenever the parameter exists. It
                    // changes the output directory and task name only when a drawable list was
                    // also given.
                    if (process.Parameters.ContainsKey(unprocessedBoundsParam))
                    {
                        String drawableRpfPath = (String)process.Parameters[unprocessedBoundsParam];
                        unprocessedBoundsPath = drawableRpfPath;

                        if (boundsDrawableListPath != "")
                        {
                            // For example, ".../containerX/foo.ibr.zip" gives output directory
                            // ".../containerX" and task name "containerX". Without a drawable
                            // list, the output path stays empty.
                            mapContainerDir = System.IO.Directory.GetParent(drawableRpfPath);
                            boundsOutputDirPath = mapContainerDir.FullName;
                            taskDescriptionName = mapContainerDir.Name;
                        }
                    }

                    boundsInputs.Add(new BoundsProcessorInput(sceneXmlPathname, sceneType, unprocessedBoundsPath, boundsOutputDirPath, boundsDrawableListPath, additionalImaps));
                    ++pairCount;
                }
                else
                {
                    // The props check below still runs on this final pass. By then boundsInputs is
                    // already empty in props mode, so no extra task is added.
                    finished = true;
                }

                // Flushes after every input, giving one task per input. Each task is named after
                // the map container when one was set, otherwise after the map section, and always
                // writes to outputDirPath.
                if (allInputsAreProps && boundsInputs.Any())
                {
                    taskOutput = new BoundsProcessorOutput(taskDescriptionName, taskOutDirPath, overrideManifest);
                    tasks.Add(new BoundsProcessorTask(boundsInputs, taskOutput));
                    boundsInputs = new List<BoundsProcessorInput>();
                }
            }

            // In non-props mode, every input collected goes into a single task named after the map
            // section. When no index 0 scene XML exists, no task is added.
            if (!allInputsAreProps && boundsInputs.Any())
            {
                taskOutput = new BoundsProcessorOutput(rawMapSectionDir.Name, outputDirPath, overrideManifest);
                tasks.Add(new BoundsProcessorTask(boundsInputs, taskOutput));
            }
            #endregion // Configuration

            #region Bounds Config File
            // Build up the process configuration.
            BoundsProcessorOptions boundsConfignOptions = new BoundsProcessorOptions();
            // The config sits in the map section directory, beside the intermediate output
            // directory, and is rewritten each time this runs.
            String boundsConfigFilename = Path.Combine(rawMapSectionDir.FullName, "bounds_processor.xml");
            BoundsProcessorConfig boundsProcessorConfig =
                new BoundsProcessorConfig(boundsConfignOptions, tasks);
            boundsProcessorConfig.Save(boundsConfigFilename);
            #endregion // Bounds Config File

            return (boundsConfigFilename);
        }
        #endregion // Controller Methods (IProcessor)
    }
}
