/*
 * Builds distributed jobs that place instances over map sections, as a pipeline processor exported
 * through MEF. When Prebuild is called on a process that is still Initialised, it requests each
 * input scene XML and its matching collision zip as sync dependencies and moves the process to
 * Prebuilding. On any later call it adds the placement config XML to sync, marks the process
 * Prebuilt and returns it. Prepare then walks the processes in batches and, for every scene XML,
 * writes a serialiser config that groups the input textures by enabled placement type and builds a
 * TaskJob that runs the placement tool on that config. All jobs go into one task group, which is
 * returned with the single tool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Configuration;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Services.Metadata;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Map.InstancePlacement
{
    /// <summary>
    /// Processor which handles instance placement for map sections.
    /// </summary>
    [ProcessorFlags()]
    [Export(typeof(IProcessor))]
    public class InstancePlacement : ProcessorBase
    {
        #region Constants
        /// <summary>
        /// Processor description
        /// </summary>
        private static readonly string DESCRIPTION = "Instance Placement Processor";
        /// <summary>
        /// Processor logging context.
        /// </summary>
        private static readonly string LOG_CTX = "Instance Placement Processor";

        /// <summary>
        /// Path to the instance placement xml file.
        /// </summary>
        private static readonly string InstancePlacementXmlFilename = "$(assets)/metadata/terrain/InstancePlacement.xml";

        /// <summary>
        /// List of accepted image file extensions.
        /// </summary>
        private static readonly List<String> ACCEPTED_IMAGE_FORMATS = new List<String>
        { 
            ".bmp", ".tif", ".tga"
        };

        /// <summary>
        /// Number of processes handled per batch.
        /// </summary>
        private static readonly int PROCESSES_PER_BATCH = 8;
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public InstancePlacement()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region ProcessorBase Methods
        /// <summary>   
        /// Prebuild function.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            // Nodes returned through syncDependencies; both branches below fill and return this
            // list.
            List<IContentNode> sync = new List<IContentNode>();
            // This list stays empty in the first branch, so the process is only handed back by the
            // later call.
            ICollection<IProcess> resultant = new List<IProcess>();

            // Runs on every call, before the state check, so both branches see the loaded
            // parameters.
            LoadParameters(param);

            // In the Initialised state the scene and collision dependencies are gathered; any
            // other state, including Prebuilding, takes the else branch.
            if (process.State == ProcessState.Initialised)
            {
                // Pull in the processed bounds and scene xml which are created as outputs in the previous step.
                IEnumerable<File> inputs = process.Inputs.OfType<File>().Where(n => n.Extension == ".xml");
                // Each XML input adds two entries to sync: the collision asset first, then the
                // scene itself.
                foreach (File input in inputs)
                {
                    String inputName = Path.GetFileNameWithoutExtension(input.AbsolutePath);
                    // Example: an input at .../section_a.xml gives the name section_a and searches
                    // for section_a_collision.zip anywhere in the owner tree, because only the
                    // file name is compared, not the directory.
                    String collisionFilename = inputName + "_collision.zip";

                    // Matches the whole file name, ignoring case; the first node found wins.
                    Asset procBounds = owner.Nodes.OfType<Asset>().FirstOrDefault(n => Path.GetFileName(n.AbsolutePath).Equals(collisionFilename, StringComparison.OrdinalIgnoreCase));
                    if (procBounds == null)
                    {
                        // Only logs; the null is still added to the sync list below, and Prepare
                        // later logs the same lookup again and skips the scene.
                        param.Log.Error("Processed bound not found in the content tree.");
                    }

                    sync.Add(procBounds);
                    sync.Add(input);
                }

                // Marks the first phase as done, so the next call for this process takes the else
                // branch.
                process.State = ProcessState.Prebuilding;
                resultantProcesses = resultant;
                syncDependencies = sync;
                return (true);
            }
            else
            {
                // We have collected the data we need to process from our input processes.
                // ---- We need to merge our dependencies with the previous step(s) as we are now placing instances directly on top of them.

                // 1) Pass the input files to the main xge process, sync the file and pass it to the prepare step.
                String instancePlacementConfigFilename = param.Branch.Environment.Subst(InstancePlacementXmlFilename);
                // The placement config XML is created as a node in the owner tree and synced.
                // Prepare adds the same substituted path to every job's input files.
                sync.Add(owner.CreateFile(instancePlacementConfigFilename));
                process.State = ProcessState.Prebuilt;
                // The process is returned in resultantProcesses only in this branch, after being
                // marked Prebuilt.
                resultant.Add(process);
                resultantProcesses = resultant;
                syncDependencies = sync;
                return (true);
            }
        }

        /// <summary>
        /// Prepare function.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Fixed to false and passed to the tool factory as its allowRemote argument.
            bool allowRemote = false;

            // A single task group holds every job built below and is the only task returned.
            ITaskJobGroup jobGroup = new TaskGroup(DESCRIPTION);
             
            // Create a tool to run the instance placement processor executable.
            ITool instancePlacementTool = XGEFactory.GetMapProcessorTool(param.Log, param.Branch.Project.Config,
                XGEFactory.MapToolType.InstancePlacementProcessor, DESCRIPTION, allowRemote);
            // Only one tool is returned, and every job refers to it through job.Tool.
            ICollection<ITool> xgeTools = new List<ITool>();
            xgeTools.Add(instancePlacementTool);

            // Get the instance placement configuration file and the instance placement pre process xml.
            String instancePlacementConfigFilename = param.Branch.Environment.Subst(InstancePlacementXmlFilename);
            // This file is resolved under the tools config directory and, together with the
            // placement config, is listed as an input of each job.
            String instancePlacementPreProcessConfigFilename = Path.Combine(param.Branch.Project.Config.ToolsConfigDirectory, "processors",
                "LORVIVIO.Pipeline.Processor.InstancePlacement.PreProcess.xml");

            // Built once from this processor's Parameters and shared by every serialiser config
            // written below.
            InstancePlacementSerialiserOptions serialiserOptions = new InstancePlacementSerialiserOptions(this.Parameters);

            // A running job counter across all batches and scenes, used both in each job name and
            // in each config file name. It is incremented only after a job is fully set up, so a
            // skipped scene uses no number.
            int count = 0;
            List<IProcess> allNonDLCMapPreProcesses = processes.ToList();
            // Batch count, rounded up: 20 processes at 8 per batch give ceil(2.5) = 3 batches. An
            // empty process list gives 0 batches and no jobs.
            int jobCount = (int)Math.Ceiling(allNonDLCMapPreProcesses.Count() / (double)PROCESSES_PER_BATCH);

            ICollection<ITask> metaSerialiserTasks = new List<ITask>();
            
            for (int i = 0; i < jobCount; ++i)
            {
                // Batch i starts at i * 8, and the Min keeps the last batch in range. With 20
                // processes, batch 2 takes GetRange(16, 4).
                int startInput = i * PROCESSES_PER_BATCH;

                // Create a job for the map group.
                List<IProcess> subInstanceGenerationPreProcesses = allNonDLCMapPreProcesses.GetRange(startInput, Math.Min(PROCESSES_PER_BATCH, allNonDLCMapPreProcesses.Count() - startInput));

                // Batching only limits the range being walked; every scene still gets its own job,
                // so the batch size does not change which jobs are created.
                foreach (var instancePlacementPreProcess in subInstanceGenerationPreProcesses)
                {
                    // The extension comparison here is exact and case-sensitive, unlike the image
                    // filter on the next line.
                    List<File> scenexmlFiles = instancePlacementPreProcess.Inputs.OfType<File>().Where(n => n.Extension == ".xml").ToList();

                    // Image inputs are matched case-insensitively against the .bmp/.tif/.tga list,
                    // so a .TGA file also qualifies.
                    List<File> imageFiles = instancePlacementPreProcess.Inputs.OfType<File>().Where(n => ACCEPTED_IMAGE_FORMATS.Contains(n.Extension, StringComparer.OrdinalIgnoreCase)).ToList();

                    // Create a task for each scene xml file this instance placement has been queued for.
                    foreach (File scenexmlFile in scenexmlFiles)
                    {
                        // Holds one serialiser task per enabled placement type, for this scene
                        // only.
                        List<InstancePlacementSerialiserTask> metaSerialiserTaskList = new List<InstancePlacementSerialiserTask>();

                        // Example: the third job built in a call is named "Instance Placement
                        // Processor 2", because count starts at 0.
                        String jobName = String.Format("{0} {1}", DESCRIPTION, count);
                        TaskJob job = new TaskJob(jobName);

                        String scenexmlFileName = Path.GetFileNameWithoutExtension(scenexmlFile.AbsolutePath);
                        String collisionFilename = scenexmlFileName + "_collision.zip";
                        // A collision missing from the content tree is logged and the scene skipped.
                        Asset procBound = instancePlacementPreProcess.Owner.Nodes.OfType<Asset>().FirstOrDefault(n => Path.GetFileName(n.AbsolutePath).Equals(collisionFilename, StringComparison.OrdinalIgnoreCase));
                        if (procBound == null)
                        {
                            param.Log.ErrorCtx(LOG_CTX, String.Format("Processed bound {0} not found in the content tree for input node {1}.", collisionFilename, scenexmlFile.AbsolutePath));
                            continue;
                        }

                        // A file missing on disk is logged only as a message, not an error, and
                        // the job is still built.
                        if (!System.IO.File.Exists(procBound.AbsolutePath))
                        {
                            param.Log.MessageCtx(LOG_CTX, String.Format("Could not find processed bounds {0} for input node {1}. Might be getting built in another process.", procBound, scenexmlFile.AbsolutePath));
                        }

                        #region Metadata Serialiser Inputs

                        File preLoadOutput = null;
                        List<String> additionalSceneXmlDependenciesList = null;
                        
                        // Holds only the current scene XML; the serialiser inputs and the job's
                        // scene input are built from this list.
                        List<IContentNode> containerList = new List<IContentNode>();
                        containerList.Add(scenexmlFile);

                        if (containerList.Any())
                        {
                            // The first output of the pre-process is taken as the preload file,
                            // whose path goes into the serialiser output. The last output supplies
                            // the output directory further down.
                            preLoadOutput = instancePlacementPreProcess.Outputs.First() as File;

                            additionalSceneXmlDependenciesList = new List<String>();
                            // The parameter is cast directly to a node collection. Each entry is
                            // read as a File and its absolute path recorded, and the resulting
                            // list is shared by every task for this scene.
                            ICollection<IContentNode> sceneXmlFileDependencies = (ICollection<IContentNode>)instancePlacementPreProcess.Parameters[Consts.InstancePlacement_AdditionalSceneXMLDependencies];
                            foreach (IContentNode sceneXmlFileDependency in sceneXmlFileDependencies)
                            {
                                File instancePlacementSceneXmlFileDependency = sceneXmlFileDependency as File;
                                additionalSceneXmlDependenciesList.Add(instancePlacementSceneXmlFileDependency.AbsolutePath);
                            }
                        }

                        List<InstancePlacementSerialiserInput> inputList = new List<InstancePlacementSerialiserInput>();

                        // Maps each enabled placement type to the textures it receives. Keys come
                        // only from the enabled list, and that list later decides whether a typed
                        // texture is accepted.
                        var texturesPerPlacementType = new Dictionary<InstancePlacementType, List<InstancePlacementSerialiserInputTexture>>();

                        var enabledPlacementTypesObj = instancePlacementPreProcess.Parameters[Consts.InstancePlacement_EnabledPlacementTypes] as List<object>;
                        // Type names that fail to parse are logged and dropped inside the helper,
                        // so this list can be shorter than the configured one.
                        List<InstancePlacementType> placementTypeList = GetInstancePlacementTypeList(param, enabledPlacementTypesObj);

                        foreach (var placementType in placementTypeList)
                        {
                            texturesPerPlacementType.Add(placementType, new List<InstancePlacementSerialiserInputTexture>());
                        }

                        // Determine the associated placement types for each texture.
                        foreach (var imageFile in imageFiles)
                        {
                            // Starts as INVALID, and only the two marker checks below change it.
                            // The tint check runs second, so a file carrying both markers is
                            // treated as a tint texture.
                            var textureType = InstancePlacementTextureType.INVALID;

                            if (imageFile.Parameters.ContainsKey(Consts.InstancePlacement_GlobalDataTexture))
                            {
                                textureType = InstancePlacementTextureType.GLOBAL_DATA;
                            }

                            if (imageFile.Parameters.ContainsKey(Consts.InstancePlacement_GlobalTintTexture))
                            {
                                textureType = InstancePlacementTextureType.GLOBAL_TINT;
                            }

                            // Created for every image. Typed textures keep INVALID as their
                            // texture type and are told apart only by the placement-type list they
                            // end up in.
                            var texture = new InstancePlacementSerialiserInputTexture(imageFile.AbsolutePath, textureType);

                            // Global tint or data textures are added to every existing placementType list of textures.
                            if (textureType == InstancePlacementTextureType.GLOBAL_DATA ||
                                textureType == InstancePlacementTextureType.GLOBAL_TINT)
                            {
                                // The same texture object goes into each enabled type's list. With
                                // no enabled types it lands in no list, but it still becomes a job
                                // input below.
                                foreach (var enabledPlacementType in placementTypeList)
                                {
                                    texturesPerPlacementType[enabledPlacementType].Add(texture);
                                }
                            }
                            // if it's not a global texture, we require a placement type, if it's not set, we log an error.
                            else if (imageFile.Parameters.ContainsKey(Consts.InstancePlacement_PlacementType))
                            {
                                // The parameter is cast straight to InstancePlacementType, so it
                                // must hold the enum value itself, not a string as the
                                // enabled-types list does.
                                InstancePlacementType inputPlacementType = (InstancePlacementType)imageFile.Parameters[Consts.InstancePlacement_PlacementType];
                                // A texture whose placement type is not among the enabled types is
                                // logged and skipped, because no list was created for it.
                                List<InstancePlacementSerialiserInputTexture> placementTextures;
                                if (!texturesPerPlacementType.TryGetValue(inputPlacementType, out placementTextures))
                                {
                                    param.Log.Error("Placement type {0} is not enabled for texture: {1}", inputPlacementType, imageFile.AbsolutePath);
                                    continue;
                                }
                                placementTextures.Add(texture);
                            }
                            else
                            {
                                param.Log.Error("Could not find placement type for texture: {0}", imageFile.AbsolutePath);
                                continue;
                            }

                            // Reached only for accepted textures; the continue statements above
                            // keep rejected images out of the job's input files.
                            job.InputFiles.Add(imageFile.AbsolutePath);
                        }

                        foreach (IContentNode container in containerList)
                        {
                            File containerFile = container as File;

                            // Pairs the scene path with the path of its collision zip, the same
                            // pairing that Prebuild synced.
                            InstancePlacementSerialiserInput item = new InstancePlacementSerialiserInput(containerFile.AbsolutePath, procBound.AbsolutePath);
                            inputList.Add(item);
                            job.InputFiles.Add(containerFile.AbsolutePath);
                        }

                        #endregion // Metadata Serialiser Inputs                        

                        #region Metadata Serialiser Intersection Checks

                        List<InstancePlacementIntersectionInput> intersectionList = new List<InstancePlacementIntersectionInput>();

                        #endregion // Metadata Serialiser Intersection Checks

                        #region Metadata Serialiser Output

                        // The last output of the pre-process is cast to Directory, and its path
                        // becomes the serialiser's output location.
                        Directory outputDirectory = instancePlacementPreProcess.Outputs.ElementAt(instancePlacementPreProcess.Outputs.Count() - 1) as Directory;

                        List<InstancePlacementSerialiserOutput> outputList = new List<InstancePlacementSerialiserOutput>();

                        // We need to get the output manifest path from our previous step, so that we can append our new manifest dependencies to it.
                        // ---- This is to try and limit the amount of manifests that are firing per map section.
                        String manifestPath = (string)instancePlacementPreProcess.Parameters[Constants.ManifestProcess_InstancePlacementProcessorAdditions];
                        // One output entry, with two fields left null, is shared by every task for
                        // this scene.
                        InstancePlacementSerialiserOutput metaDataSerialiserOutputParam = new InstancePlacementSerialiserOutput(outputDirectory.AbsolutePath, null, null, preLoadOutput.AbsolutePath, manifestPath);
                        outputList.Add(metaDataSerialiserOutputParam);

                        #endregion // Metadata Serialiser Output

                        // Creates one task per enabled type. Each task shares the scene's inputs,
                        // outputs and dependency list but gets only its own texture list. If no
                        // type is enabled, the config holds no tasks, yet the job is still
                        // created.
                        foreach (var placementType in placementTypeList)
                        {
                            String mapName = MapAsset.AppendMapPrefixIfRequired(param.Branch.Project, scenexmlFile.Name);

                            InstancePlacementSerialiserTask task =
                            new InstancePlacementSerialiserTask(
                                mapName,
                                inputList,
                                intersectionList,
                                texturesPerPlacementType[placementType],
                                outputList,
                                additionalSceneXmlDependenciesList,
                                placementType);

                            metaSerialiserTaskList.Add(task);
                        }

                        // Stores this scene's job and job name on the pre-process under the XGE
                        // task keys.
                        instancePlacementPreProcess.SetParameter(Constants.ProcessXGE_Task, job);
                        instancePlacementPreProcess.SetParameter(Constants.ProcessXGE_TaskName, jobName);

                        // Setting up serialised config data.
                        InstancePlacementSerialiserConfig instancePlacementSerialisedConfigData =
                            new InstancePlacementSerialiserConfig(serialiserOptions, metaSerialiserTaskList);

                        // Write out the serialised config file.
                        String instancePlacementCacheDirectory =
                            (String)processes.First().Parameters[Consts.InstancePlacement_ProcessedMapCacheDirectory];
                        instancePlacementCacheDirectory = param.Branch.Environment.Subst(instancePlacementCacheDirectory);
                        // Example: with count 2 the file is instance_placement_2.xml. Because
                        // count is shared across the call, names do not clash within it.
                        String instancePlacementConfigOutputName = String.Format("instance_placement_{0}.xml", count);
                        String instancePlacementSerialisedConfigDataFilename = Path.Combine(instancePlacementCacheDirectory, instancePlacementConfigOutputName);
                        // Made absolute, so the path passed in -config and stored as SourceFile
                        // does not depend on the working directory.
                        instancePlacementSerialisedConfigDataFilename = Path.GetFullPath(instancePlacementSerialisedConfigDataFilename);
                        // The config is written during Prepare, before the job that names it is
                        // returned.
                        instancePlacementSerialisedConfigData.Serialise(param.Log, instancePlacementSerialisedConfigDataFilename);

                        
                        StringBuilder jobParams = new StringBuilder();

                        // -rebuild is added only when the engine flags include Rebuild.
                        if (param.Flags.HasFlag(EngineFlags.Rebuild))
                        {
                            jobParams.Append("-rebuild ");
                        }

                        jobParams.Append("-serialiseManifest ");
                        // The path is quoted so that spaces in it survive. A non-DLC result looks
                        // like: -serialiseManifest -config "X:\cache\instance_placement_0.xml"
                        // --branch dev, with two spaces because the branch text begins with one.
                        jobParams.AppendFormat("-config \"{0}\" ", instancePlacementSerialisedConfigDataFilename);

                        // DLC projects also pass the project name after --dlc.
                        if (param.Branch.Project.IsDLC)
                        {
                            jobParams.AppendFormat(" --branch {0} --dlc {1}", param.Branch.Name, param.Branch.Project.Name);
                        }
                        else
                        {
                            jobParams.AppendFormat(" --branch {0}", param.Branch.Name);
                        }

                        // Incremented only after the job name and config file name are fixed, so
                        // the next scene gets the next number.
                        count++;

                        job.Parameters = jobParams.ToString();
                        // The serialised config is both the job's source file and one of its input
                        // files.
                        job.SourceFile = instancePlacementSerialisedConfigDataFilename;

                        // Core pipeline settings files.
                        job.InputFiles.Add(instancePlacementSerialisedConfigDataFilename);
                        // The same two config files are listed as inputs of every job.
                        job.InputFiles.Add(instancePlacementConfigFilename);
                        job.InputFiles.Add(instancePlacementPreProcessConfigFilename);

                        job.Caption = jobName;
                        job.Tool = instancePlacementTool;
                        // Jobs are collected here and moved into the group only after all batches
                        // are finished.
                        metaSerialiserTasks.Add(job);
                    }
                }
            }

            foreach (var metaSerialiserTask in metaSerialiserTasks)
            {
                jobGroup.Tasks.Add(metaSerialiserTask);
            }

            tools = xgeTools;
            // Exactly one task, the group, is returned. With no processes the group is empty but
            // is still returned with the tool.
            tasks = new List<ITask>(new ITask[] { jobGroup });

            // Always returns true; skipped scenes and textures are reported only through the log.
            return (true);
        }

        /// <summary>
        /// Get's a list of InstancePlacementTypes from a List of persisted config object data.
        /// </summary>
        private static List<InstancePlacementType> GetInstancePlacementTypeList(IEngineParameters param, List<object> enabledPlacementTypes)
        {
            // Converts the configured type names to enum values in their original order, logging
            // and skipping any name that fails to parse. A null list, which the caller's as-cast
            // yields when the parameter is not a List<object>, makes the foreach throw.
            List<InstancePlacementType> placementTypeList = new List<InstancePlacementType>();

            foreach (object enabledPlacementType in enabledPlacementTypes)
            {
                // Each entry is cast to string, so a non-string entry throws InvalidCastException
                // instead of being skipped.
                string placementType = (string)enabledPlacementType;
                InstancePlacementType result = InstancePlacementType.INVALID;

                // This overload of Enum.TryParse is case-sensitive and also accepts numeric
                // strings such as "1", which parse even when no member has that value.
                if (!Enum.TryParse(placementType, out result))
                {
                    param.Log.ErrorCtx(LOG_CTX, String.Format("Unable to resolve instance placement type {0}.", placementType));
                    continue;
                }

                placementTypeList.Add(result);
            }

            return placementTypeList;
        }
        #endregion // ProcessorBase Methods
    }
}
