using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Platform;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Platform
{

    /// <summary>
    /// Rage Processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Slow)]
    public class Rage : RagebuilderBaseProcessor
    {
        #region Constants
        public static readonly char EXPORT_TARGET_CHARACTER = 'i';

        /// <summary>
        /// Rage processor description.
        /// </summary>
        private static readonly String DESCRIPTION = "Ragebuilder Platform Conversion Processor";

        /// <summary>
        /// Log context for this processor.
        /// </summary>
        private static readonly String LOG_CTX = "Rage";

        /// <summary>
        /// Attribute name to control what platforms are converted.  Currently unused.
        /// </summary>
        public static readonly String ATTR_TARGETS = "targets";

        /// <summary>
        /// Default packet size.
        /// </summary>
        public static readonly int DEFAULT_PACKET_SIZE = 8 * 1024;

        /// <summary>
        /// Default packet maximum file count.
        /// </summary>
        public static readonly int DEFAULT_PACKET_MAX_FILES = 10;
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public Rage()
                : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Copies the metadata directory parameter from the input process to a single output
        /// process and makes that directory a dependency, so changes inside it cause a rebuild.
        /// </summary>
        private void AddMetadataDirectoryParameter(
            IContentTree tree, IProcess inputProcess,
            ProcessBuilder outputProcess)
        {
            // Without the parameter the output is left untouched.
            if (inputProcess.Parameters.ContainsKey(Constants.RpfProcess_MetadataDirectory))
            {
                String metadataDirectory = (String)inputProcess.Parameters[Constants.RpfProcess_MetadataDirectory];
                // Parameters.Add throws if the key is already present, so this must run at most
                // once per builder.
                outputProcess.Parameters.Add(Constants.RpfProcess_MetadataDirectory, metadataDirectory);
                outputProcess.AdditionalDependentContent.Add(tree.CreateDirectory(metadataDirectory));
            }
        }

        /// <summary>
        /// Adds the metadata directory parameter and dependency to each output process.
        /// </summary>
        private void AddMetadataDirectoryParameter(
            IContentTree tree, IProcess inputProcess,
            IEnumerable<ProcessBuilder> outputProcesses)
        {
            // Uses the same rule as the single-builder overload; each builder must not already
            // carry the key.
            if (inputProcess.Parameters.ContainsKey(Constants.RpfProcess_MetadataDirectory))
            {
                String metadataDirectory = (String)inputProcess.Parameters[Constants.RpfProcess_MetadataDirectory];
                outputProcesses.ForEach(p =>
                    {
                        p.Parameters.Add(Constants.RpfProcess_MetadataDirectory, metadataDirectory);
                        p.AdditionalDependentContent.Add(tree.CreateDirectory(metadataDirectory));
                    });
            }
        }
        #endregion // Private Methods

        #region Controller Methods
        /// <summary>
        /// Prebuild method.
        /// </summary>
        /// <param name="param">Engine parameters.</param>
        /// <param name="process">Process that we want to prebuild.</param>
        /// <param name="processors">Processors.</param>
        /// <param name="owner">Owning content tree.</param>
        /// <param name="syncDependencies">Synchronous dependencies.</param>
        /// <param name="resultantProcesses">Resultant processes.</param>
        /// <returns>true iff successful.</returns>
        public override bool Prebuild(IEngineParameters param,
            IProcess process, IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            LoadParameters(param);
            CacheDependencyParameters(param, owner);

            ISet<IContentNode> dependencies = new HashSet<IContentNode>();
            ICollection<IProcess> toProcess = new List<IProcess>();
            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            bool result = true;

            String resourcePrefix = String.Empty;
            if (process.Parameters.ContainsKey(Constants.RageProcess_ResourcePrefix))
            {
                resourcePrefix = (String)process.Parameters[Constants.RageProcess_ResourcePrefix];
            }

            // Process each output node of the Process; handling the different types
            // of input more simply.
            foreach (IContentNode outputNode in process.Outputs)
            {
                if (!(outputNode is Asset))
                {
                    param.Log.ErrorCtx(LOG_CTX, "RAGE Process requires an Asset output.  Skipping.");
                    continue;
                }
                
                // The is-check above guarantees the cast succeeds, so asset is never null here.
                Asset asset = (Asset)outputNode;
                switch (asset.AssetType)
                {
                    case FileType.RagePackFile:
                        // We support two approaches to linear RPF creation; the multi-platform
                        // mode and single-platform mode.
                        if (param.Flags.HasFlag(EngineFlags.Preview))
                        {
                            // This is our multi-platform mode; where we convert given RPF inputs
                            // to the different input platform files.  This is currently used by
                            // MapXml.cs
                            IEnumerable<IContentNode> inputs = process.Inputs;
                            IDictionary<ITarget, ICollection<IProcess>> subProcesses = null;
                            IDictionary<ITarget, ICollection<IContentNode>> subEvaluatedInputs = null;

                            // We need to handle directories and files separately to we can handle multiple files in the
                            // same directory more efficiently.
                            List<IContentNode> evaluatedInputNodes = new List<IContentNode>();
                            foreach (IContentNode node in inputs)
                            {
                                if (node is File)
                                {
                                    evaluatedInputNodes.Add(node);
                                }
                                else if (node is Directory)
                                {
                                    Directory directory = node as Directory;

                                    // If we are part of a delayed directory evaluation process don't evaluate the directories that
                                    // we contain until resources have been resolved.  Prebuild this process instead with the expectation
                                    // that it is updated later on once the pre and post resource dependencies have been resolved.
                                    if (process.Parameters.ContainsKey(Constants.RageProcess_DelayedDirectoryEvaluationParameterName))
                                    {
                                        // Create the processes for each of the targets
                                        foreach (ITarget target in enabledTargets)
                                        {
                                            IProcess deferredProcess = CreateDeferredRageDirectoryProcess(param, owner, dependencies, target, directory, true);
                                            toProcess.Add(deferredProcess);
                                        }
                                        // Skips only the EvaluateInputs call for this directory;
                                        // other inputs in the loop are still visited.
                                        continue;
                                    }
                                    evaluatedInputNodes.AddRange(directory.EvaluateInputs());
                                }
                            }

                            // Matches the check inside the loop: with delayed evaluation the
                            // deferred processes already cover the directories, and any plain
                            // files collected are not converted here.
                            if (!process.Parameters.ContainsKey(Constants.RageProcess_DelayedDirectoryEvaluationParameterName))
                            {
                                result &= PrebuildResources(param, process, owner,
                                evaluatedInputNodes, dependencies, false, String.Empty, resourcePrefix, out subProcesses, out subEvaluatedInputs);

                                // PrebuildResources creates one list per enabled target, so
                                // flattening gives every target's conversions.
                                IEnumerable<IProcess> convertProcesses = subProcesses.SelectMany(kvp => kvp.Value);
                                toProcess.AddRange(convertProcesses);
                            }
                        }
                        else
                        {
                            // This is our single-platform mode; where we are given an entire RPF and
                            // we then convert it to the correct platform file as it was created
                            // during processing.
                            IEnumerable<IProcess> resultantConvertProcesses = null;
                            result &= PrebuildPackFile(param, process, processors, owner,
                                dependencies, resourcePrefix, out resultantConvertProcesses);
                            toProcess.AddRange(resultantConvertProcesses);
                        }
                        break;
                    
                    default:
                        // Non-RPF output just passed through to PrebuildResources directly.
                        IEnumerable<IContentNode> inputNodes = process.Inputs;
                        IDictionary<ITarget, ICollection<IProcess>> processes = null;
                        IDictionary<ITarget, ICollection<IContentNode>> nodes = null;
                        result &= PrebuildResources(param, process, owner,
                            inputNodes, dependencies, false, String.Empty, resourcePrefix, out processes, out nodes);
                        
                        toProcess.AddRange(processes.SelectMany(kvp => kvp.Value));
                        break;
                }
            }

            // If we are the Asset Builder process check that the required data is also available 
            bool warnForMissingTuneFiles = (base.Parameters.ContainsKey(Constants.RageProcess_WarnForMissingTuneFiles)
                && (bool)base.Parameters[Constants.RageProcess_WarnForMissingTuneFiles]);

            if (IsAssetBuildProcess(param))
            {
                // The tune check runs only when the process arrived already Prebuilt, that is, on
                // the path that does not discard it.
                if (warnForMissingTuneFiles && process.State == ProcessState.Prebuilt)
                {
                    foreach (IContentNode node in process.Inputs)
                    {
                        string ctx = null;
                        string fileName = null;
                        string filePath = null;

                        if (node.HasParameter(Constants.ParamMap_NeedsTuning))
                        {
                            // Assumes every input flagged as needing tuning is a filesystem node;
                            // otherwise the cast yields null and AbsolutePath throws.
                            fileName = Path.GetFileNameWithoutExtension((node as IFilesystemNode).AbsolutePath);
                            // Strips a second extension, so "rock.frag.xml" gives a fileName of
                            // "rock.frag" and a ctx of "rock".
                            ctx = Path.GetFileNameWithoutExtension(fileName);
                            // For "rock.frag" the tune path is "<assets>/fragments/rock.tune",
                            // because ChangeExtension replaces the last extension.
                            filePath = Path.Combine(param.Branch.Assets, "fragments", Path.ChangeExtension(fileName, "tune"));

                            if (!System.IO.File.Exists(filePath))
                            {
                                param.Log.ErrorCtx(ctx, "[Assetbuilder only check] Map fragment {0}'s tune file {1} does not exist. Please contact the creator of the fragment.", ctx, filePath);
                            }
                        }
                    }
                }
            }

            // Copies the parent's parameters onto each generated process without overwriting keys
            // the process already set, so values like "platform" or the resource prefix set
            // earlier win.
            foreach (IProcess p in toProcess)
                p.Parameters.AddRange(process.Parameters.Where(kvp => !p.Parameters.ContainsKey(kvp.Key)));

            // An Initialised process was prebuilt elsewhere; marking it Prebuilt and discarding
            // every generated process keeps this graph from scheduling them a second time.
            if (process.State == ProcessState.Initialised)
            {
                // Hack; specifically for the Map Processor.  We have pre-prebuilt the
                // processes in the Level leaf processor; however we do not have all
                // other dependencies yet.  The Level leaf processor is therefore an
                // unknown process to this dependency graph.  We therefore mark this
                // process as Prebuilt and return no resultant processes; so that the
                // downstream build works.

                process.State = ProcessState.Prebuilt;
                foreach (IProcess p in toProcess)
                    p.State = ProcessState.Discard;
                resultantProcesses = new List<IProcess>();
                syncDependencies = dependencies;
            }
            else
            {
                // On the normal path the input process is replaced by the generated processes, so
                // it is discarded and they are returned instead.
                process.State = ProcessState.Discard;
                resultantProcesses = toProcess;
                syncDependencies = dependencies;
            }

            // Always returns true even when a step set result to false or logged an error; callers
            // cannot detect a failed prebuild from this value.
            return (true);
        }

        /// <summary>
        /// Prebuild method for processing multiple processes.
        /// </summary> 
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param, IEnumerable<IProcess> processes, IProcessorCollection processors, IContentTree owner,
            out IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;
            using (new ProfileContext(param.Log, LOG_CTX, "LORVIVIO.Pipeline.Processor.Platform.Rage Prebuild."))
            {
                result = base.Prebuild(param, processes, processors, owner, out syncDependencies, out resultantProcesses);
            }
            return result;

        }

        /// <summary>
        /// Prepare method; for Incredibuild builds.
        /// </summary>
        /// <param name="param">Engine parameters.</param>
        /// <param name="processes">Processes to consider.</param>
        /// <param name="tools">Tools collection.</param>
        /// <param name="tasks">Tasks collection.</param>
        /// <returns></returns>
        public override bool Prepare(IEngineParameters param,
            IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools,
            out IEnumerable<ITask> tasks)
        {
            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);

            IDictionary<ITarget, ITool> toolsByTarget = new Dictionary<ITarget, ITool>();
            IDictionary<ITarget, ITaskJobGroup> tasksByTarget = new Dictionary<ITarget, ITaskJobGroup>();
            ICollection<RagePacket> packets = new List<RagePacket>();

            foreach (ITarget target in enabledTargets)
            {
                List<IProcess> convertProcesses = new List<IProcess>();
                List<IProcess> convertManifestProcesses = new List<IProcess>();
                foreach (IProcess process in processes)
                {
                    // Only the first input and first output decide the kind of conversion, so each
                    // process is expected to have at least one of each; First throws on an empty
                    // collection.
                    IContentNode input = process.Inputs.First();
                    IContentNode output = process.Outputs.First();

                    if ((input is File) && (output is Asset))
                    {
                        // Asset Conversion Process
                        if (((Asset)output).Platform.Equals(target.Platform))
                        {
                            // Manifest conversions are packed separately from ordinary
                            // conversions, so the two kinds never share a packet.
                            if (process.Parameters.ContainsKey(Constants.ProcessXGE_ManifestConvert))
                                convertManifestProcesses.Add(process);
                            else
                                convertProcesses.Add(process);
                        }
                    }
                    else if ((input is Directory) && (output is Directory))
                    {
                        // Directory Conversion Process
                        if (process.Parameters.ContainsKey("platform") &&
                            ((LORVIVIO.Platform.Platform)process.Parameters["platform"]) == target.Platform)
                        {
                            convertProcesses.Add(process);
                        }
                    }
                    else
                    {
                        param.Log.WarningCtx(LOG_CTX, "Unsupported conversion type: {0} => {1}.",
                            input.GetType().ToString(), output.GetType().ToString());
                    }
                }

                // Both calls add to the shared packets list, which gathers packets for all targets
                // before tasks are made.
                Ragebuilder.CreateXGEPacketsForRagebuilderProcesses(
                    param, this, convertProcesses, target, packets);
                Ragebuilder.CreateXGEPacketsForRagebuilderProcesses(
                    param, this, convertManifestProcesses, target, packets);

                String name = String.Format("Rage [{0}]", target.Platform);
                bool allowRemote = GetXGEAllowRemote(param, true);
                ITool ragebuilderTool = XGEFactory.GetRagebuilderTool(target, allowRemote);

                // Dictionary.Add throws on a duplicate key, so enabled targets must be distinct.
                toolsByTarget.Add(target, ragebuilderTool);
                // A group is created for every target even when it has no packets, so empty task
                // groups can be returned.
                tasksByTarget.Add(target, new TaskGroup(name, null, null, null, null));
            }

            param.Log.MessageCtx(LOG_CTX, "Creating {0} XGE packets for Rage processor.", packets.Count());
            // Generate the task list.
            bool result = true;
            foreach (RagePacket packet in packets)
            {
                // Every packet's target must be one of the enabled targets registered above, or
                // the dictionary lookup throws.
                ITask task = Ragebuilder.GetXgeConvertTask(param.Log, packet.Target, packet.Processes, toolsByTarget[packet.Target]);
                tasksByTarget[packet.Target].Tasks.Add(task);
            }

            tools = toolsByTarget.Values;
            tasks = tasksByTarget.Values;
            return (result);
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Create a Process for a platform file conversion; including
        /// platform file paths, Process and Process dependencies.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="target"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="parent">Parent Process (e.g. RageZipProcess)</param>
        /// <returns></returns>
        private ProcessBuilder CreateConvertProcess(IEngineParameters param,
            ITarget target, IContentTree owner, ISet<IContentNode> syncDependencies,
            String input, String output, ProcessBuilder parent = null)
        {
            // Tries a platform-independent asset first and falls back to a plain file node only
            // when CreateAsset returns null.
            IContentNode inputNode = owner.CreateAsset(input, LORVIVIO.Platform.Platform.Independent);
            if (null == inputNode)
                inputNode = owner.CreateFile(input);
            return CreateConvertProcess(param, target, owner, syncDependencies, inputNode, output, parent);
        }

        /// <summary>
        /// Create a Process for a platform file conversion; including
        /// platform file paths, Process and Process dependencies.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="target"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param> 
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="parent">Parent Process (e.g. RageZipProcess)</param>
        /// <returns></returns>
        private ProcessBuilder CreateConvertProcess(IEngineParameters param,
            ITarget target, IContentTree owner, ISet<IContentNode> syncDependencies,
            IContentNode input, String output, ProcessBuilder parent = null)
        {
            // The output path is converted to the target's platform naming before its asset node
            // is created for that platform.
            String outputPlatform = PlatformPathConversion.ConvertFilenameToPlatform(target, output, false);
            IContentNode outputNode = owner.CreateAsset(outputPlatform, target.Platform);
            IContentNode ragebuilder = owner.CreateFile(target.GetRagebuilderExecutable());

            ProcessBuilder builder = new ProcessBuilder(this, owner);
            builder.Inputs.Add(input);
            builder.Outputs.Add(outputNode);
            // Making the target's ragebuilder executable a dependency means that replacing the
            // tool changes what this conversion depends on.
            builder.AdditionalDependentContent.Add(ragebuilder);

            AddDependenciesFor(param, owner, syncDependencies, input, outputNode, ref builder);

            // When a parent is given, this conversion's output becomes one of the parent's inputs,
            // so the parent runs after it.
            if (null != parent)
                parent.Inputs.Add(outputNode);

            return (builder);
        }

        /// <summary>
        /// Prebuild a single-platform to multi-platform .rpf conversion.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="dependencies"></param>
        /// <param name="resourcePrefix"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        private bool PrebuildPackFile(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner, ISet<IContentNode> dependencies,
            String resourcePrefix, out IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;

            // Preview builds go through the multi-platform path in Prebuild, so packing in preview
            // mode is treated as an error.
            if (param.Flags.HasFlag(EngineFlags.Preview))
            {
                param.Log.ErrorCtx(LOG_CTX, "RAGE Processor: building RPF for preview build.  Not supported.");
                resultantProcesses = new List<IProcess>();
                return (false);
            }

            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            // Supported platforms are given as a list separated by ';'. An empty value gives one
            // empty entry, which is expected to parse to Independent and be filtered out, leaving
            // every enabled target.
            string supportedPlatformsValue = process.GetParameter(Constants.Supported_Platforms, "");
            IEnumerable<LORVIVIO.Platform.Platform> supportedPlatforms =
                    supportedPlatformsValue.Split(';').Select(LORVIVIO.Platform.PlatformUtils.PlatformFromString);
            ISet<LORVIVIO.Platform.Platform> uniqueSupportedPlatforms =
                    supportedPlatforms.Where(p => p != LORVIVIO.Platform.Platform.Independent)
                        .ToSet();

            // The filter only narrows the targets when at least one specific platform is listed.
            if (uniqueSupportedPlatforms.Any())
                enabledTargets = enabledTargets.Where(t => uniqueSupportedPlatforms.Contains(t.Platform));

            // One list per remaining target; later indexing by target relies on enabledTargets not
            // changing between here and the final loop.
            IDictionary<ITarget, ICollection<IProcess>> allConvertnProcesses = new Dictionary<ITarget, ICollection<IProcess>>();
            foreach (ITarget target in enabledTargets)
                allConvertnProcesses.Add(target, new List<IProcess>());

            // Each of the inputs to this RPF create is an output of some sort (e.g checksum result, zip file extract, resource package etc...).
            foreach (IContentNode node in process.Inputs)
            {
                //Ignore nodes which are configured to have no converter.
                if (node.Parameters.ContainsKey(Constants.RageProcess_DoNotConvert) && (bool)node.Parameters[Constants.RageProcess_DoNotConvert] == true)
                {
                    continue;
                }

                if (node is Asset)
                {
                    Asset asset = (node as Asset);

                    switch (asset.AssetType)
                    {
                        case FileType.ZipArchive:
                            {
                                // The cache directory is worked out before the existence check, so
                                // a missing resource cache parameter throws even for a missing
                                // zip.
                                String extractPath = GetZipAssetCacheDir(param, asset);

                                if (!asset.Exists())
                                {
                                    param.Log.ErrorCtx(LOG_CTX, "Cannot extract '{0}', as the file does not exist.", asset.AbsolutePath);
                                    // A missing zip is logged but result stays true, so the pack
                                    // goes on without its contents.
                                    break;
                                }

                                // If the XML has been modified since the last time its generated
                                // content was rebuilt, then its probable we should remove the cache 
                                // first to ensure old entries are no longer around.
                                RemoveDeletedEntriesFromCache(asset.AbsolutePath, extractPath);

                                // Extract the zip file to its designated cache directory only if the zip 
                                // file is more recent than the current cache directory contents
                                // Don't extract if we are running a clean so we extract the newest version
                                bool extractSuccess;
                                IEnumerable<String> extractedFilenames = null;
                                // A clean or full rebuild extracts everything with overwrite;
                                // otherwise only entries newer than the cache are extracted.
                                if (process.Rebuild == RebuildType.Clean || param.Flags.HasFlag(EngineFlags.Rebuild))
                                {
                                    extractSuccess = Services.Zip.ExtractAll(asset.AbsolutePath, extractPath, true, null, out extractedFilenames);
                                }
                                else
                                {
                                    extractSuccess = Services.Zip.ExtractNewer(asset.AbsolutePath, extractPath, null, out extractedFilenames);
                                }

                                if (extractSuccess)
                                {
                                    // Construct Content tree nodes for extracted files
                                    IEnumerable<IContentNode> localNodes = extractedFilenames.Select(f => owner.CreateFile(f));

                                    // Construct a Process for each extract file.  We have to use the
                                    // resource cache here so we know where they went.
                                    IDictionary<ITarget, ICollection<IProcess>> subProcesses = null;
                                    IDictionary<ITarget, ICollection<IContentNode>> subEvaluatedInputs = null;
                                    // useResourceCache is true with the extract path as the root,
                                    // so outputs land in the resource cache and keep their path
                                    // relative to the zip.
                                    result &= PrebuildResources(param, process, owner,
                                        localNodes, dependencies, true, extractPath, resourcePrefix, out subProcesses, out subEvaluatedInputs);

                                    // Indexing by target is valid because PrebuildResources
                                    // applies the same supported-platform filter and so fills the
                                    // same targets.
                                    foreach (ITarget target in enabledTargets)
                                        allConvertnProcesses[target].AddRange(subProcesses[target]);
                                }
                                else
                                {
                                    // Extraction failure is logged without clearing result.
                                    param.Log.ErrorCtx(LOG_CTX, "Extracting '{0}' to '{1}' failed.", asset.AbsolutePath, extractPath);
                                }
                                break;
                            }
                        default:
                            {
                                IEnumerable<IContentNode> inputNodes = new IContentNode[] { node };
                                IDictionary<ITarget, ICollection<IProcess>> convertProcesses = null;
                                IDictionary<ITarget, ICollection<IContentNode>> evaluatedInputs = null;
                                result &= PrebuildResources(param, process, owner,
                                    inputNodes, dependencies, false, String.Empty, resourcePrefix, out convertProcesses, out evaluatedInputs);

                                foreach (ITarget target in enabledTargets)
                                    allConvertnProcesses[target].AddRange(convertProcesses[target]);
                                break;
                            }
                    }
                }
                else if (node is Directory)
                {
                    Directory directory = (node as Directory);

                    // If we are part of a delayed directory evaluation process don't evaluate the directories that
                    // we contain until resources have been resolved.  Prebuild this process instead with the expectation
                    // that it is updated later on once the pre and post resource dependencies have been resolved.
                    if (process.Parameters.ContainsKey(Constants.RageProcess_DelayedDirectoryEvaluationParameterName))
                    {
                        // Create the processes for each of the targets
                        foreach (ITarget target in enabledTargets)
                        {
                            IProcess deferredProcess = CreateDeferredRageDirectoryProcess(param, owner, dependencies, target, directory);
                            // The prefix is passed on explicitly because deferred processes are
                            // built later, apart from this call's prefix handling.
                            if (!String.IsNullOrEmpty(resourcePrefix))
                            {
                                deferredProcess.Parameters.Add(Constants.RageProcess_ResourcePrefix, resourcePrefix);
                            }
                            allConvertnProcesses[target].Add(deferredProcess);
                        }
                        continue;
                    }

                    // Get the inputs for the current directory
                    IEnumerable<IContentNode> directoryInputNodes = directory.EvaluateInputs();
                    
                    // If the directory has no inputs then give the user a warning.
                    if (!directoryInputNodes.Any())
                    {
                        // An empty directory is treated as a failure, though the directory is
                        // still passed on below.
                        param.Log.ErrorCtx(LOG_CTX,
                            "Directory {0} has no inputs; did you mean to use StaticDirectory?",
                            directory.AbsolutePath);
                        result = false;
                    }

                    // Pass down the "No BVH Generation" parameter to the children processes.
                    if (directory.GetParameter(Constants.No_BVH_Generation, false))
                    {
                        foreach (IContentNode directoryInputNode in directoryInputNodes)
                        {
                            directoryInputNode.SetParameter(Constants.No_BVH_Generation, true);
                        }
                    }
                    
                    // Cache out any parameters that are attached to the directory.
                    IDictionary<ITarget, ICollection<IProcess>> convertProcesses = null;
                    IDictionary<ITarget, ICollection<IContentNode>> evaluatedInputs = null;
                    result &= PrebuildResources(param, process, owner,
                        directoryInputNodes, dependencies, true, directory.AbsolutePath, resourcePrefix, out convertProcesses, out evaluatedInputs);

                    foreach (ITarget target in enabledTargets)
                        allConvertnProcesses[target].AddRange(convertProcesses[target]);
                }
                else
                {
                    param.Log.WarningCtx(LOG_CTX, "Input node type: {0} not supported.  Ignoring.", node.GetType());
                }
            }

            // Find an RPF Create processor from the prebuilt processors...
            IProcessor rpfCreateProcessor = processors.OfType<RpfCreateProcessor>().FirstOrDefault();
            // Returned conversion processes would be dropped here, so the method fails with no
            // results rather than building conversions with no archive.
            if (null == rpfCreateProcessor)
            {
                param.Log.ErrorCtx(LOG_CTX, "RPF Create Processor not found in Processor Collection!");
                resultantProcesses = new List<IProcess>();
                return (false);
            }

            // Create the linear RPF process and dependencies...
            Asset output = process.Outputs.First() as Asset;
            foreach (ITarget target in enabledTargets)
            {
                // Every output of this target's conversions, including deferred directory outputs,
                // becomes an input of the target's RPF.
                IEnumerable<IContentNode> nodes = allConvertnProcesses[target].SelectMany(p => p.Outputs);
                ProcessBuilder rpfCreateProcess = RpfCreateProcessor.CreateRpfProcess(
                    param, target, owner, rpfCreateProcessor, nodes, output.AbsolutePath, output);
                RpfCreateProcessor.AddDependencyITYP(param, owner, process.Inputs, ref rpfCreateProcess);
                AddMetadataDirectoryParameter(owner, process, rpfCreateProcess);
                IProcess rpfProcess = rpfCreateProcess.ToProcess();
                allConvertnProcesses[target].Add(rpfProcess);
            }

            // Get our resultant processes...
            resultantProcesses = allConvertnProcesses.SelectMany(kvp => kvp.Value).ToArray();
            return (result);
        }

        /// <summary>
        /// Prebuild conversion of a collection of input nodes.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="owner"></param>
        /// <param name="inputs"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="useResourceCache"></param>
        /// <param name="rootSourceDir"></param>
        /// <param name="resourcePrefix"></param>
        /// <param name="resultantProcesses"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        private bool PrebuildResources(IEngineParameters param, IProcess process,
            IContentTree owner, IEnumerable<IContentNode> inputs, ISet<IContentNode> syncDependencies,
            bool useResourceCache, String rootSourceDir, String resourcePrefix, 
			out IDictionary<ITarget, ICollection<IProcess>> resultantProcesses,
            out IDictionary<ITarget, ICollection<IContentNode>> outputs)
        {
            // Platform conversion; for each of our dependent platforms create a
            // platform conversion Process.
            bool result = true;
            // Applies the same supported-platform filtering as PrebuildPackFile, so both produce
            // the same target keys.
            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);

            string supportedPlatformsValue = process.GetParameter(Constants.Supported_Platforms, "");
            IEnumerable<LORVIVIO.Platform.Platform> supportedPlatforms =
                supportedPlatformsValue.Split(';').Select(LORVIVIO.Platform.PlatformUtils.PlatformFromString);
            ISet<LORVIVIO.Platform.Platform> uniqueSupportedPlatforms =
                supportedPlatforms.Where(platform => platform != LORVIVIO.Platform.Platform.Independent)
                    .ToSet();

            if (uniqueSupportedPlatforms.Any())
                enabledTargets = enabledTargets.Where(t => uniqueSupportedPlatforms.Contains(t.Platform));

            resultantProcesses = new Dictionary<ITarget, ICollection<IProcess>>();
            outputs = new Dictionary<ITarget, ICollection<IContentNode>>();

            // Initialise our resultant processes and output dictionaries.
            foreach (ITarget target in enabledTargets)
            {
                resultantProcesses[target] = new List<IProcess>();
                outputs[target] = new List<IContentNode>();
            }

            // Process each of our inputs into a set of conversion processes.
            foreach (IContentNode input in inputs)
            {
                // Only File inputs are converted; any other node type is silently skipped.
                if (input is File)
                {
                    //Ignore nodes which are configured to have no converter.
                    if (input.Parameters.ContainsKey(Constants.RageProcess_DoNotConvert) && (bool)input.Parameters[Constants.RageProcess_DoNotConvert] == true)
                    {
                        continue;
                    }

                    File file = (input as File);

                    foreach (ITarget target in enabledTargets)
                    {
                        String output = String.Empty;
                        String rpfPath = String.Empty;

                        // The output location is chosen in a fixed order: preview remapping first,
                        // then the resource cache layout, then the normal platform path. In each
                        // case the resource prefix is added to the file name.
                        if (param.Flags.HasFlag(EngineFlags.Preview))
                        {
                            output = PlatformPathConversion.ConvertAndRemapFilenameToPreview(target, file);
                            if (!String.IsNullOrEmpty(resourcePrefix))
                            {
                                output = PlatformPathConversion.PrependResourcePrefixToFilename(output, resourcePrefix);
                            }
                        }
                        else if (useResourceCache)
                        {
                            String resourceCache = PlatformProcessBuilder.GetResourceCacheRootDir(param);
                            output = PlatformPathConversion.ConvertAndRemapFilenameToDirectory(
                                target, file.AbsolutePath, resourceCache, true);
                            if (!String.IsNullOrEmpty(resourcePrefix))
                            {
                                output = PlatformPathConversion.PrependResourcePrefixToFilename(output, resourcePrefix);
                            }

                            // Determine what the rpf file should be within its actual context (not the cache layout).
                            // This is only needed by the Asset Builder (for now) which needs to treat the rpf file dependencies
                            // as individual files rather than a local prefix resource folder.
                            string fileDirectoryPath = Path.GetDirectoryName(file.AbsolutePath);
                            // rootSourceDir is an empty string on the non-cache calls.
                            // StartsWith("") is always true, but this branch is reached only when
                            // useResourceCache is set.
                            if (fileDirectoryPath.StartsWith(rootSourceDir))
                            {
                                // Replace removes every occurrence of the root, not just the
                                // leading one. For example "C:\\cache\\x\\models" with root
                                // "C:\\cache\\x" gives "\\models".
                                rpfPath = fileDirectoryPath.Replace(rootSourceDir, "");
                            }
                        }
                        else
                        {
                            output = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(target, file.AbsolutePath);
                            if (!String.IsNullOrEmpty(resourcePrefix))
                            {
                                output = PlatformPathConversion.PrependResourcePrefixToFilename(output, resourcePrefix);
                            }
                        }
                        
                        // Create our builder and set the state to required so that it gets built first (and only)...
                        ProcessBuilder convertProcessBuilder = CreateConvertProcess(
                            param, target, owner, syncDependencies, file, output, null);
                        IProcess convertProcess = convertProcessBuilder.ToProcess();
                        // RequiredPrebuild: the prebuild is done, the engine builds this
                        // conversion (Prepare) before anything that depends on it.
                        convertProcess.State = ProcessState.RequiredPrebuild;

                        // Now modify its RPF path if we need too
                        if (!String.IsNullOrEmpty(rpfPath))
                        {
                            foreach (IContentNode node in convertProcess.Outputs)
                            {
                                // Assumes each output already carries an RPF path parameter. The
                                // directory part is put in front of it, and Path.Combine returns
                                // the second part alone if that part is rooted.
                                node.Parameters[Constants.Asset_RPFPath] = Path.Combine(rpfPath, (string)node.Parameters[Constants.Asset_RPFPath]);
                            }
                        }

                        resultantProcesses[target].Add(convertProcess);
                        outputs[target].AddRange(convertProcess.Outputs);
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// Removes files that no longer exist from a cache dir; checks against a 
        /// custom data zipdict for a list of files. Used when converting zipdict files
        /// which are a source .zip file to individual files and parameters.
        /// </summary>
        /// <param name="assetPath"></param>
        /// <param name="cachePath"></param>
        private void RemoveDeletedEntriesFromCache(String assetPath, String cachePath)
        {
            IEnumerable<String> fileList;
            Services.Zip.GetFileList(assetPath, out fileList);

            // Files are compared by name only, so entries in different zip folders with the same
            // name count as one, and only the top level of the cache is checked.
            List<String> validFilenames = fileList.Select(fl => Path.GetFileName(fl)).ToList();

            // The zip list is read before this check, so a missing cache directory still costs one
            // read of the zip.
            if (!System.IO.Directory.Exists(cachePath))
            {
                // If the directory does not exist, then let's not do anything but exit.
                return;
            }

            foreach (String cachedFile in System.IO.Directory.EnumerateFiles(cachePath, "*.*", SearchOption.TopDirectoryOnly))
            {
                if (!validFilenames.Contains(Path.GetFileName(cachedFile)))
                {
                    try
                    {
                        // Deletion failures are ignored; at worst a stale file stays in the cache
                        // and may be packed.
                        System.IO.File.Delete(cachedFile);
                    }
                    catch (Exception)
                    {
                        // Do nothing; its not TOO catastrophic if we can't remove the old cached
                        // files.
                    }
                }
            }
        }

        /// <summary>
        /// Gets the resource cache directory associated with the specified asset.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="asset"></param>
        /// <returns></returns>
        private string GetZipAssetCacheDir(IEngineParameters param, File asset)
        {
            // Parameters must be defined!
            if (!Parameters.ContainsKey(Constants.RageProcess_ResourceCache))
            {
                param.Log.ErrorCtx(LOG_CTX,
                    "Cache directory not found in parameters!  Internal error.");
                // Throws instead of returning a default, because the extract location cannot be
                // worked out without the cache parameter.
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }

            // If so, evaluate $(target) from environment which will most
            // likely be defined.
            String cache = (String)Parameters[Constants.RageProcess_ResourceCache];
            // The cache parameter may hold environment variables; they are substituted and the
            // result made absolute.
            String cacheResolved = Path.GetFullPath(param.Branch.Environment.Subst(cache));

            // Construct the sub-directory where the zipfile is extracted; named
            // after the zip file without its extension.
            String filenameWithoutExtension = Path.GetFileNameWithoutExtension(asset.AbsolutePath)
                .Replace(param.Branch.Export, "", StringComparison.OrdinalIgnoreCase)
                .Replace(param.Branch.Processed, "", StringComparison.OrdinalIgnoreCase);
            return (Path.Combine(cacheResolved, filenameWithoutExtension));
        }

        /// <summary>
        /// Gets the resource cache directory associated with the specified directory.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        private string GetDirectoryAssetCacheDir(IEngineParameters param, Directory directory)
        {
            string resourceCache = PlatformProcessBuilder.GetResourceCacheRootDir(param);

            // Remove the input/output roots so we can get a sub path based on the project.
            String subPath = directory.AbsolutePath.Replace(param.Branch.Export, "", StringComparison.OrdinalIgnoreCase)
                .Replace(param.Branch.Processed, "", StringComparison.OrdinalIgnoreCase);

            return Path.Combine(resourceCache, subPath);
        }

        /// <summary>
        /// Determines whether the current user is an asset builder client or server.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool IsAssetBuildProcess(IEngineParameters param)
        {
            IConfig config = param.Branch.Project.Config;
            // A usertype missing from the config counts as not matching, so a config without these
            // usertypes never reports an asset build.
            IUsertype assetBuilderClientUsertype = config.Usertypes.FirstOrDefault(usertype => "builder_client".Equals(usertype.Name, StringComparison.OrdinalIgnoreCase));
            IUsertype assetBuilderServerUsertype = config.Usertypes.FirstOrDefault(usertype => "builder_server".Equals(usertype.Name, StringComparison.OrdinalIgnoreCase));
            return ((assetBuilderClientUsertype != null && (config.Usertype & assetBuilderClientUsertype.Flags) != 0) || (assetBuilderServerUsertype != null && (config.Usertype & assetBuilderServerUsertype.Flags) != 0));
        }

        /// <summary>
        /// Builds a directory-to-directory process for one target, whose contents are evaluated
        /// later, once resource dependencies are resolved.
        /// </summary>
        private IProcess CreateDeferredRageDirectoryProcess(IEngineParameters param, IContentTree owner, ISet<IContentNode> syncDependencies,
            ITarget target, Directory inputDirectory, bool isPreview = false)
        {
            ProcessBuilder builder = new ProcessBuilder(this, owner);
            builder.Inputs.Add(inputDirectory);
            
            String resourceCacheDirectoryPath = String.Empty;
            if (isPreview)
            {
                // In preview the output is the branch's preview directory, which all such
                // directories share. Otherwise it is a subfolder of the input named after the
                // platform.
                resourceCacheDirectoryPath = target.Branch.Preview;
            }
            else
            {
                resourceCacheDirectoryPath = Path.Combine(inputDirectory.AbsolutePath, target.Platform.ToString());
            }

            AddParameterAllGenericDependencies(param, owner, syncDependencies, ref builder);
            builder.Outputs.Add(owner.CreateDirectory(resourceCacheDirectoryPath));
            // Prepare relies on this parameter to assign directory conversions to a target.
            builder.Parameters.Add("platform", target.Platform);
            IProcess deferredRageDirectoryProcess = builder.ToProcess();
            // Marked RequiredPrebuild so that it is built (a directory conversion in Prepare) once
            // its contents can be evaluated.
            deferredRageDirectoryProcess.State = ProcessState.RequiredPrebuild;
            return deferredRageDirectoryProcess;
        }
        #endregion // Private Methods
    } // Rage
} // LORVIVIO.Pipeline.Processor.Platform namespace
