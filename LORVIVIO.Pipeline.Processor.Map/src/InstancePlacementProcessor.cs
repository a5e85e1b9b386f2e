/*
 * Runs the instance placement step as distributed XGE jobs. Prebuild passes each process through
 * unchanged and marks it prepared. Prepare splits the processes into batches of up to eight. For
 * each process in a batch it collects the collision file from the source cache, the texture
 * inputs, the manifest inputs and dependencies, and collision from any overlapping containers, and
 * turns them into one serialiser task entry. Each batch's entries are written as one XML config in
 * the processed map cache directory. That config is wrapped in a task job that runs the single
 * shared map processor tool, and all the jobs are returned inside one task group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Configuration;
using XGE = LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Processor.Map
{
    /// <summary>
    /// Instance placement content-tree processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class InstancePlacementProcessor : ProcessorBase, IProcessor
    {
        #region Constants
        private static readonly String DESCRIPTION = "Instance Placement Processor";
        private static readonly String LOG_CTX = "Instance Placement Processor";
        /// <summary>
        /// Batch size for the XML configs. For example, 17 processes give Ceiling(17/8) = 3 configs
        /// holding 8, 8 and 1 processes.
        /// </summary>
        private const int PROCESSES_PER_XML = 8;
        /// <summary>
        /// The {0} is filled with xmlFileID, so configs are named instance_placement_0.xml,
        /// instance_placement_1.xml and so on, one per batch.
        /// </summary>
        private const String INSTANCE_PLACEMENT_SERIALISER_XML_FILENAME_FORMAT = "instance_placement_{0}.xml";
        #endregion // Constants

        #region Controller Methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InstancePlacementProcessor()
        : base(DESCRIPTION)
        {
        }

        /// <summary>
        /// Entry point for pre-build dependency determination phase.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            LoadParameters(param);

            bool success = true;
            ICollection<IProcess> resultantProcess = new List<IProcess>();

            // No work is split or added here: the incoming process becomes the only resultant
            // process, and it reports no sync dependencies.
            process.State = ProcessState.Prepared;
            resultantProcess.Add(process);

            syncDependencies = new List<IContentNode>();
            resultantProcesses = resultantProcess;
            return (success);
        }

        /// <summary>
        /// Entry point for build prepare phase.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="tools"></param>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public override bool Prepare(IEngineParameters param,
            IEnumerable<IProcess> processes, out IEnumerable<ITool> tools,
            out IEnumerable<ITask> tasks)
        {
            bool success = true;

            bool allowRemote = this.GetXGEAllowRemote(param, true);
            ITaskJobGroup job = new TaskGroup(DESCRIPTION);

            // Every batch's task job uses this one tool instance, assigned at the end of each
            // batch.
            ITool tool = XGEFactory.GetMapProcessorTool(param.Log, param.Branch.Project.Config, 
                XGEFactory.MapToolType.InstancePlacementProcessor, DESCRIPTION, allowRemote);

            ICollection<ITool> outTools = new List<ITool>();
            outTools.Add(tool);

            // One options object is shared by every batch's config.
            InstancePlacementSerialiserOptions serialiserOptions = new InstancePlacementSerialiserOptions();
            int xmlFileID = 0;

            List<IProcess> processList = processes.ToList();
            // With no processes this is 0, so the loop never runs and processes.First() below is
            // never reached. The method then returns one task group with no jobs.
            int numXmlFiles = (int)Math.Ceiling(processes.Count() / (double)PROCESSES_PER_XML);
            ICollection<ITask> xmlFileTasks = new List<ITask>();

            for (int i = 0; i < numXmlFiles; ++i)
            {
                int startIndex = i * PROCESSES_PER_XML;
                // The count is trimmed for the last batch. With 17 processes, i = 2 gives
                // startIndex 16 and Min(8, 1) = 1.
                List<IProcess> xmlProc = processList.GetRange(startIndex, Math.Min(PROCESSES_PER_XML, processes.Count() - startIndex));

                // xmlFileID is incremented once per batch, so it always equals i, and the task
                // name matches the config file number.
                string currTaskName = String.Format("{0} {1}", DESCRIPTION, xmlFileID);
                LORVIVIO.Interop.Incredibuild.XGE.TaskJob xmlFileTask = new LORVIVIO.Interop.Incredibuild.XGE.TaskJob(currTaskName);

                ICollection<InstancePlacementSerialiserTask> xmlTaskOutputList = new List<InstancePlacementSerialiserTask>();
                foreach (IProcess proc in xmlProc)
                {
                    // Only the first input is used. Its Name sets the source cache subdirectory
                    // and names the serialiser task entry.
                    File currInput = proc.Inputs.First() as File;
                    IEnumerable<IContentNode> currTextureInputs = (IEnumerable<IContentNode>)proc.Parameters[Consts.InstancePlacement_InputTextures];

                    List<InstancePlacementSerialiserInputTexture> tasksTexInputs = new List<InstancePlacementSerialiserInputTexture>();

                    // Grab collision data from previous process
                    string sourceZipAssetCacheDir = GetSourceZipAssetCacheDir(param, proc, currInput);

                    string collidableTextureInputPathname;
                    // Directory.GetFiles throws if the asset's cache directory does not exist,
                    // which aborts Prepare.
                    IEnumerable<string> collidableTextureFolder = System.IO.Directory.GetFiles(sourceZipAssetCacheDir, "*");
                    // A process without a usable collision file is logged as an error and skipped.
                    // It gets no config entry and no task parameters, yet Prepare still returns
                    // true.
                    if (!Collision.GetUnprocessedCollisionPathname(collidableTextureFolder, out collidableTextureInputPathname))
                    {
                        param.Log.ErrorCtx(LOG_CTX, "Unable to determine collision input path for process {0}.", currInput.Name);
                        continue;
                    }

                    // The collision file is listed as an input file of the batch job, next to the
                    // textures, manifests and config added later.
                    xmlFileTask.InputFiles.Add(collidableTextureInputPathname);

                    // Grab manifest dependency data from previous process
                    File manifestOutput = null;
                    List<string> manifestDependencies = null;
                    // Manifest inputs are optional. When present, output 0 is taken as the
                    // manifest output and the additional scene XML dependencies become path
                    // strings. When absent, both stay null.
                    IList<IContentNode> inputToProcessParameter = (IList<IContentNode>)proc.Parameters[Consts.MetadataSerialiser_InputToProcessParameterPrefix];
                    if (inputToProcessParameter.Count() > 0)
                    {
                        manifestOutput = proc.Outputs.ElementAt(0) as File;
                        manifestDependencies = new List<string>();

                        ICollection<IContentNode> additionalSceneDeps = (ICollection<IContentNode>)proc.Parameters[Consts.InstancePlacement_AdditionalSceneXMLDependencies];
                        foreach (IContentNode depNode in additionalSceneDeps)
                        {
                            File fileDep = depNode as File;
                            manifestDependencies.Add(fileDep.AbsolutePath);
                        }
                    }

                    InstancePlacementType placementType = (InstancePlacementType)(proc.Parameters[Consts.InstancePlacement_PlacementType]);

                    List<InstancePlacementSerialiserInput> tasksInputs = new List<InstancePlacementSerialiserInput>();
                    foreach (IContentNode textureInput in currTextureInputs)
                    {
                        File currTexInput = textureInput as File;
                        xmlFileTask.InputFiles.Add(currTexInput.AbsolutePath);

                        // Each texture defaults to Default. If both the data and tint keys are
                        // present, Tint wins because it is checked last.
                        InstancePlacementTextureType textureType = InstancePlacementTextureType.Default;
                        if (currTexInput.Parameters.ContainsKey(Consts.InstancePlacement_GlobalDataTexture))
                        {
                            textureType = InstancePlacementTextureType.Data;
                        }

                        if (currTexInput.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTintTexture))
                        {
                            textureType = InstancePlacementTextureType.Tint;
                        }

                        InstancePlacementSerialiserInputTexture serialiserInput = new InstancePlacementSerialiserInputTexture(currTexInput.AbsolutePath, textureType);
                        tasksTexInputs.Add(serialiserInput);
                    }

                    // Generate manifest dependency outputs (if any exist)
                    foreach (IContentNode manifestNode in inputToProcessParameter)
                    {
                        File manifestFile = manifestNode as File;
                        xmlFileTask.InputFiles.Add(manifestFile.AbsolutePath);
                        // Every manifest input is paired with the same collision pathname found
                        // for this process.
                        InstancePlacementSerialiserInput serialiserInput = new InstancePlacementSerialiserInput(manifestFile.AbsolutePath, collidableTextureInputPathname);
                        tasksInputs.Add(serialiserInput);
                    }

                    List<InstancePlacementIntersectionInput> tasksIntersectionInputs = new List<InstancePlacementIntersectionInput>();
                    // Overlapping containers are optional. Each entry is a directory path whose
                    // last segment is used as the container name.
                    if (proc.Parameters.ContainsKey(Consts.InstancePlacement_OverlappingContainerDependencies))
                    {
                        IList<string> overlappedContainerProcessParameter = (IList<string>)proc.Parameters[Consts.InstancePlacement_OverlappingContainerDependencies];

                        foreach (string fullContainerPath in overlappedContainerProcessParameter)
                        {
                            string containerName = System.IO.Path.GetFileName(fullContainerPath);
                            IEnumerable<string> containerFolder = System.IO.Directory.GetFiles(fullContainerPath, "*");
                            string collisionPathname;
                            // Unlike the process's own collision file, a missing container
                            // collision file only raises a warning, and only that container is
                            // skipped.
                            if (!Collision.GetUnprocessedCollisionPathname(containerFolder, out collisionPathname))
                            {
                                param.Log.WarningCtx(LOG_CTX, "Unable to determine collision input path for overlapped container {0}.", containerName);
                                continue;
                            }

                            string collisionInputPathname = collisionPathname;
                            InstancePlacementIntersectionInput intersectionInput = new InstancePlacementIntersectionInput(containerName, collisionInputPathname);
                            tasksIntersectionInputs.Add(intersectionInput);
                        }
                    }

                    // Output 1 is expected to be the directory the serialiser writes into.
                    Directory outdir = proc.Outputs.ElementAt(1) as Directory;

                    List<InstancePlacementSerialiserOutput> tasksOutputs = new List<InstancePlacementSerialiserOutput>();
                    // manifestOutput is only assigned when the process has manifest inputs; a
                    // process without them gets an output without that path.
                    InstancePlacementSerialiserOutput serialiserOutput = new InstancePlacementSerialiserOutput(outdir.AbsolutePath,
                        null, null, manifestOutput != null ? manifestOutput.AbsolutePath : null);
                    tasksOutputs.Add(serialiserOutput);

                    // Collects everything gathered for this process into its entry in the batch
                    // config.
                    InstancePlacementSerialiserTask task = new InstancePlacementSerialiserTask(currInput.Name, tasksInputs, tasksIntersectionInputs, tasksTexInputs, tasksOutputs, manifestDependencies, placementType);
                    xmlTaskOutputList.Add(task);

                    // Every process in the batch is given the same task job object and task name.
                    proc.Parameters.Add(Constants.ProcessXGE_Task, xmlFileTask);
                    proc.Parameters.Add(Constants.ProcessXGE_TaskName, currTaskName);
                }

                // Outputting the serialiser file to disk
                InstancePlacementSerialiserConfig conf = new InstancePlacementSerialiserConfig(
                    serialiserOptions, xmlTaskOutputList);

                // The cache directory always comes from the first process of the whole collection,
                // not of the batch, so every batch's config lands in the same directory.
                string processedMapCacheDir = (string)processes.First().Parameters[Consts.MapProcess_ProcessedMapCacheDirectory];
                // Environment tokens in the stored path are expanded before it is combined with
                // the file name.
                processedMapCacheDir = param.Branch.Environment.Subst(processedMapCacheDir);
                string serialiserXMLFileName = String.Format(INSTANCE_PLACEMENT_SERIALISER_XML_FILENAME_FORMAT, xmlFileID);
                string serialiserXMLPath = System.IO.Path.Combine(processedMapCacheDir, serialiserXMLFileName);
                serialiserXMLPath = System.IO.Path.GetFullPath(serialiserXMLPath);
                // The config is written to disk now, during Prepare, so it exists before the tool
                // is started with -config.
                conf.Serialise(param.Log, serialiserXMLPath);

                StringBuilder commandArguments = new StringBuilder();

                // A rebuild build passes -rebuild ahead of the config argument.
                if (param.Flags.HasFlag(EngineFlags.Rebuild))
                {
                    commandArguments.Append("-rebuild ");
                }

                // The path is quoted so spaces in the cache directory do not split the argument.
                commandArguments.AppendFormat("-config \"{0}\" ", serialiserXMLPath);

                // Incremented only after the task name and file name for this batch have been
                // built from the current value.
                ++xmlFileID;

                xmlFileTask.Parameters = commandArguments.ToString();
                xmlFileTask.SourceFile = serialiserXMLPath;
                // The config file itself is added as an input file of the job, and it is also set
                // as the source file.
                xmlFileTask.InputFiles.Add(serialiserXMLPath);
                xmlFileTask.Caption = currTaskName;
                xmlFileTask.Tool = tool;
                xmlFileTasks.Add(xmlFileTask);
            }

            // All batch jobs go into one task group, which is returned as the only task.
            foreach (ITaskJob xmlFileTaskJob in xmlFileTasks)
                job.Tasks.Add(xmlFileTaskJob);

            tools = outTools;
            tasks = new List<LORVIVIO.Interop.Incredibuild.XGE.ITask> { job };

            return (success);
        }

        /// <summary>
        /// Builds the asset's folder inside the source map cache. The stored cache directory is
        /// expanded with the branch environment, made absolute, and then the asset name is
        /// appended. If the process has no cache directory parameter, an error is logged and
        /// NotSupportedException is thrown, which aborts Prepare.
        /// </summary>
        private string GetSourceZipAssetCacheDir(IEngineParameters param, IProcess process, File asset)
        {
            if (!process.Parameters.ContainsKey(Consts.MapProcess_SourceMapCacheDirectory))
            {
                param.Log.ErrorCtx(LOG_CTX, "Cache directory not found in parameters!  Internal error.");
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }

            string sourceCacheDir = (string)process.Parameters[Consts.MapProcess_SourceMapCacheDirectory];
            string cacheDirFullPath = System.IO.Path.GetFullPath(param.Branch.Environment.Subst(sourceCacheDir));
            return System.IO.Path.Combine(cacheDirFullPath, asset.Name);
        }
        #endregion
    }
}
