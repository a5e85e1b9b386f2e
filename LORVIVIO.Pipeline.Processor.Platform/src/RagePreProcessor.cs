/*
 * Turns a preprocess's input files and directories into per-target Ragebuilder conversion
 * processes for the content pipeline. Prebuild first narrows the enabled targets to the process's
 * supported platforms. It then expands directories into files, or keeps them as whole-directory
 * processes when delayed evaluation is requested, and hands the files to PrebuildResources.
 * PrebuildResources uses CollectOverrides so that a node with a platform override replaces the
 * generic node of the same file name for that platform. The per-target lists then go to the RPF
 * packing step outside preview and are flattened, given the parent's parameters, and returned or
 * held back depending on the parent's state.
 */
namespace LORVIVIO.Pipeline.Processor.Platform
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using Incredibuild = LORVIVIO.Interop.Incredibuild;
    using LORVIVIO.Pipeline.Content;
    using LORVIVIO.Pipeline.Core;
    using LORVIVIO.Interop.Incredibuild.XGE;
    using LORVIVIO.Configuration;
    using LORVIVIO.Base.Extensions;
    using LORVIVIO.Pipeline.Core.Attributes;
    using LORVIVIO.Pipeline.Services.Platform;
    using LORVIVIO.Platform;
    using Directory = LORVIVIO.Pipeline.Content.Directory;

    /// <summary>
    /// Exported through MEF as an IProcessor so the composition container can discover it, and
    /// flagged as enabled so the engine will run it.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Enabled)]
    public class RagePreprocessor :
        RagebuilderBaseProcessor,
        IProcessor,
        IHasParameters
    {
        #region Constants
        /// <summary>
        /// Target character as it appears in the export string
        /// </summary>
        public static readonly char EXPORT_TARGET_CHARACTER = 'i';

        /// <summary>
        /// Description string.
        /// </summary>
        private static readonly string DESCRIPTION = "Ragebuilder Preprocessor";

        /// <summary>
        /// Logging context.
        /// </summary>
        private static readonly string LOG_CTX = "RagePreprocessor";

        /// <summary>
        /// Node attribute: targets that this node should be processed for
        /// </summary>
        public static readonly string ATTR_TARGETS = "targets";

        /// <summary>
        /// Rage processor class name.
        /// </summary>
        private static readonly string RAGE_PROCESSOR =
            "LORVIVIO.Pipeline.Processor.Platform.RageProcessor";
        #endregion // Constants

        #region Static Member Data
        /// <summary>
        /// Static, so a single map is shared by every instance of this processor rather than held
        /// per instance.
        /// </summary>
        private static IDictionary<FileType, IEnumerable<String>> m_fileTypeDependencies =
            new Dictionary<FileType, IEnumerable<String>>();
        #endregion // Static Member Data

        #region Constructor(s)
        /// <summary>
        /// Passes the fixed description string to the Ragebuilder base processor.
        /// </summary>
        public RagePreprocessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods
        /// <summary>
        /// Prebuild method.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            // Parameters are loaded before anything else, because the dependency caching and the
            // process builders below rely on them.
            LoadParameters(param);

            // Caches the dependency parameters used later by AddDependenciesFor and
            // AddParameterAllGenericDependencies when processes are built.
            CacheDependencyParameters(param, owner);

            // One set shared by every helper below; deferred directory processes and per-file
            // conversions all add their sync dependencies to it.
            ISet<IContentNode> SyncDependencies = new HashSet<IContentNode>();
            // Keyed by target; every list of child processes produced in this method ends up in
            // one of these per-target lists.
            IDictionary<ITarget, ICollection<IProcess>> Processes =
                new Dictionary<ITarget, ICollection<IProcess>>();

            // Kept as a lazy sequence, so the filter applied below is re-evaluated each time
            // EnabledTargets is enumerated.
            IEnumerable<ITarget> EnabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            // The parameter is a semicolon-separated list such as "A;B", giving one token per
            // entry, each parsed through PlatformFromString; an absent parameter falls back to an
            // empty string.
            IEnumerable<LORVIVIO.Platform.Platform> SupportedPlatforms = process.GetParameter<String>(Constants.Supported_Platforms, "").Split(';').Select(token => PlatformUtils.PlatformFromString(token));
            // Independent is dropped because it names no concrete target; if only Independent (or
            // nothing) remains, no filtering happens.
            ISet<LORVIVIO.Platform.Platform> RelevantSupportedPlatforms = SupportedPlatforms.Where(platform => platform != LORVIVIO.Platform.Platform.Independent).ToSet<LORVIVIO.Platform.Platform>();
            // This runs before the Processes keys are created, so filtered-out targets have no
            // entry. Deferred directory processes are only created for targets that have one.
            if(RelevantSupportedPlatforms.Any())
            {
                // Only filter if supported platforms actually restricts the set.
                EnabledTargets = EnabledTargets.Where(t => RelevantSupportedPlatforms.Contains(t.Platform));
            }

            // Creates an empty list for each surviving target, so later lookups by these targets
            // always find a key.
            foreach (ITarget t in EnabledTargets)
            {
                Processes.Add(t, new List<IProcess>());
            }

            IDictionary<ITarget, ICollection<IContentNode>> Outputs = null;

            bool retval = true;
            IEnumerable<IContentNode> Files = process.Inputs;

            IList<IContentNode> NonDirectoryFiles = new List<IContentNode>();
            IList<Directory> DeferredDirectoryInputs = new List<Directory>();

            // Files are converted directly; directories are either expanded into their files now
            // or kept whole for a deferred process. Inputs of any other node type are ignored.
            foreach (IContentNode input in Files)
            {
                if (input is LORVIVIO.Pipeline.Content.File)
                {
                    NonDirectoryFiles.Add(input);
                }
                else if(input is LORVIVIO.Pipeline.Content.Directory)
                {
                    Directory InputDir = input as Directory;

                    // Without the delayed-evaluation parameter on the process, the directory is
                    // expanded immediately into its contained nodes.
                    if(!process.Parameters.ContainsKey(Constants.RageProcess_DelayedDirectoryEvaluationParameterName))
                    {
                        IEnumerable<IContentNode> DirectoryNodes = InputDir.EvaluateInputs();
                        foreach (IContentNode dirNode in DirectoryNodes)
                        {
                            // A platform override on the directory is copied onto each child node,
                            // so PrebuildResources treats the expanded files as overridden for
                            // that platform.
                            if (input.Parameters.ContainsKey(Constants.Platform_Override))
                            {
                                dirNode.Parameters.Add(Constants.Platform_Override, (LORVIVIO.Platform.Platform)input.Parameters[Constants.Platform_Override]);
                            }
                        }

                        NonDirectoryFiles.AddRange(DirectoryNodes);
                    }
                    else
                    {
                        // Delay attempts to expand out the directory - the node is evaluated at build time instead.
                        DeferredDirectoryInputs.Add(InputDir);
                    }
                }
            }

            if(DeferredDirectoryInputs.Any())
            {
                // Deferred directory processes are added straight into the per-target Processes
                // dictionary and use the same sync dependency set.
                CreateDeferredRageDirectoryProcess(param, owner, processors, Processes, process, SyncDependencies, DeferredDirectoryInputs);
            }

            IDictionary<ITarget, ICollection<IProcess>> ResourceProcesses = null;
            // Called with the resource cache enabled and no root source directory, so the outputs
            // go to the resource cache and no RPF sub-path is prefixed. PrebuildResources always
            // returns true, so retval stays true on this path.
            retval &= PrebuildResources(param, processors, owner,
                NonDirectoryFiles, SyncDependencies, true, String.Empty, out ResourceProcesses, out Outputs);
            
            // Gather processes together.
            foreach (ITarget target in EnabledTargets)
            {
                // ResourceProcesses is keyed by the unfiltered enabled targets, so processes are
                // matched to the filtered targets by platform rather than by target object.
                // Processes for platforms that were filtered out are dropped here.
                Processes[target].AddRange(ResourceProcesses.Where(kvp => kvp.Key.Platform == target.Platform).SelectMany(kvp => kvp.Value));
            }

            // The first RpfCreateProcessor in the collection is used; it is required even in
            // preview mode, where packing is skipped.
            IProcessor rpfProcessor = processors.OfType<RpfCreateProcessor>().FirstOrDefault();
            if (null == rpfProcessor)
            {
                // On failure both outputs are set to empty collections and everything gathered so
                // far is discarded.
                param.Log.ErrorCtx(LOG_CTX, "RPF Create Processor not found in Processor Collection!");
                resultantProcesses = new List<IProcess>();
                syncDependencies = new HashSet<IContentNode>();
                return (false);
            }

            // Preview builds write loose converted files, so the RPF packing processes are only
            // created for full builds.
            if (!param.Flags.HasFlag(EngineFlags.Preview))
            {
                // Add any requisite RPF packing processes.
                RpfCreateProcessor.CreateRpfPackingProcesses(param, owner, process, Processes, rpfProcessor);
            }

            // Flattens every target's list into one array; the order follows the dictionary's
            // enumeration order of targets.
            IProcess[] ResultantProcesses = Processes.SelectMany(kvp => kvp.Value).ToArray<IProcess>();
            
            // Copy all our parameters down to the child processes.
            foreach (IProcess p in ResultantProcesses)
            {
                // A parameter is copied only when the child lacks that key, so a child's own value
                // always wins over the parent's.
                var copyParams = process.Parameters.Where(kvp => !p.Parameters.ContainsKey(kvp.Key));
                p.Parameters.AddRange(copyParams);
            }

            // A parent still in the None state becomes Skipped, and its children are marked
            // Prebuilt but not returned to the caller. Only sync dependencies come back in that
            // case.
            if (ProcessState.None == process.State)
            {
                // We need to skip even if processes are generated because our preprocess are just for dependency only files.
                process.State = ProcessState.Skipped;

                foreach (IProcess resultantProcess in ResultantProcesses)
                {
                    resultantProcess.State = ProcessState.Prebuilt;
                }

                resultantProcesses = new List<IProcess>();
                syncDependencies = SyncDependencies;
            }
            else
            {
                // Otherwise the parent itself is prebuilt and the flattened child processes are
                // handed back for building.
                process.State = ProcessState.Prebuilt;
                resultantProcesses = ResultantProcesses;
                syncDependencies = SyncDependencies;
            }


            return (retval);
        }

        /// <summary>
        /// Prepare method.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="tools"></param>
        /// <param name="tasks"></param>
        /// <returns>True if successful otherwise false.</returns>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<LORVIVIO.Interop.Incredibuild.XGE.ITool> tools, out IEnumerable<LORVIVIO.Interop.Incredibuild.XGE.ITask> tasks)
        {
            // Both dictionaries stay empty, so this processor contributes no XGE tools or tasks;
            // the real work happens in the Ragebuilder processes created during Prebuild.
            IDictionary<ITarget, ITool> xgeTools =
                new Dictionary<ITarget, ITool>();
            IDictionary<ITarget, ITaskJobGroup> xgeTasks =
                new Dictionary<ITarget, ITaskJobGroup>();

            tools = xgeTools.Values;
            tasks = xgeTasks.Values;
            return (true);
        }
        #endregion // IProcessor Interface Methods
        #region Resource Methods
        /// <summary>
        /// Reusable component of Prebuild that does resource building (know thine own limitations)
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="processors"></param>
        /// <param name="fileInputs"></param>
        /// <param name="processes"></param>
        /// <param name="resultantProcesses"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        private bool PrebuildResources(IEngineParameters param, IProcessorCollection processors, IContentTree owner,
            IEnumerable<IContentNode> inputs, ISet<IContentNode> syncDependencies, bool useResourceCache, String rootSourceDir,
            out IDictionary<ITarget, ICollection<IProcess>> resultantProcesses, out IDictionary<ITarget, ICollection<IContentNode>> outputs)
        {
            // Reads the enabled targets itself, without the supported-platform filter, so the
            // result covers every enabled target.
            IEnumerable<ITarget> EnabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);

            // Ragebuilder Processes by configuration.
            resultantProcesses = new Dictionary<ITarget, ICollection<IProcess>>();
            outputs = new Dictionary<ITarget, ICollection<IContentNode>>();
            // Maps a file name (not the full path) to every platform claimed by nodes of that
            // name, with Independent recorded for nodes that carry no override.
            Dictionary<String, List<LORVIVIO.Platform.Platform>> OverriddenOutput = new Dictionary<String, List<LORVIVIO.Platform.Platform>>();
            // Every enabled target gets empty process and output lists up front, so callers can
            // index by any enabled target even when nothing is built for it.
            foreach (ITarget target in EnabledTargets)
            {
                resultantProcesses[target] = new List<IProcess>();
                outputs[target] = new List<IContentNode>();
            }

            // Must run before the loop, because the loop's lookup by file name expects an entry
            // for every convertible input.
            CollectOverrides(param, inputs, OverriddenOutput);

            foreach (IContentNode input in inputs)
            {
                // Directories and other non-file nodes are skipped here; directories are handled
                // by the caller before this method runs.
                if (!(input is Content.File))
                    continue; // Skip to next input.

                // Inputs flagged do-not-convert get no process. CollectOverrides skips the same
                // inputs, so every file reaching the lookup below has a map entry.
                if (input.Parameters.ContainsKey(Constants.RageProcess_DoNotConvert) && (bool)input.Parameters[Constants.RageProcess_DoNotConvert])
                {
                    continue;
                }

                Content.File file = (input as Content.File);

                foreach (ITarget target in EnabledTargets)
                {
                    // Builds for this target when the node's override names this platform, or when
                    // the node has no override and no same-named node overrides this platform.
                    // Example: "a.x" listed once with override P and once plain gives [P,
                    // Independent]. Target P builds only the overridden node; any other target
                    // builds only the plain one.
                    if ((input.Parameters.ContainsKey(Constants.Platform_Override) && (LORVIVIO.Platform.Platform)input.Parameters[Constants.Platform_Override] == target.Platform)
                        || (!input.Parameters.ContainsKey(Constants.Platform_Override)) && !OverriddenOutput[Path.GetFileName(file.AbsolutePath)].Contains(target.Platform))
                    {
                        String PlatformDirectory = String.Empty;
                        String RpfPath = String.Empty;

                        // The output location has three cases: a preview path, a path under the
                        // resource cache root, or the normal platform path.
                        if (param.Flags.HasFlag(EngineFlags.Preview))
                        {
                            PlatformDirectory = PlatformPathConversion.ConvertAndRemapFilenameToPreview(target, file);
                        }
                        else if (useResourceCache)
                        {
                            String ResourceCacheRootDir = PlatformProcessBuilder.GetResourceCacheRootDir(param);
                            PlatformDirectory = PlatformPathConversion.ConvertAndRemapFilenameToDirectory(target, 
                                file.AbsolutePath, ResourceCacheRootDir, true);

                            String InputDirectory = Path.GetDirectoryName(file.AbsolutePath);
                            // The RPF sub-path is the input directory with the root source
                            // directory text removed. For example, a root of "C:\src\" and an
                            // input directory of "C:\src\maps\a" give "maps\a".
                            if (!String.IsNullOrEmpty(rootSourceDir) && InputDirectory.StartsWith(rootSourceDir))
                            {
                                RpfPath = InputDirectory.Replace(rootSourceDir, "");
                            }
                        }
                        else
                        {
                            PlatformDirectory = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(target, file.AbsolutePath);
                        }

                        ProcessBuilder builder = CreateConvertProcess(param, processors, target, owner, syncDependencies, file, PlatformDirectory);
                        IProcess resultantProcess = builder.ToProcess();
                        // Marked skippable so the engine may skip the conversion when its output
                        // is up to date.
                        resultantProcess.State = ProcessState.Skippable;

                        if(!String.IsNullOrEmpty(RpfPath))
                        {
                            // Each output's existing RPF path is placed under the sub-path
                            // computed above, so "x" becomes "maps\a\x" in the example.
                            foreach (IContentNode output in resultantProcess.Outputs)
                            {
                                output.Parameters[Constants.Asset_RPFPath] = Path.Combine(RpfPath, (String)output.Parameters[Constants.Asset_RPFPath]);
                            }
                        }

                        resultantProcesses[target].Add(resultantProcess);
                        outputs[target].AddRange(resultantProcess.Outputs);
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// Collects per platform overrides given a list of nodes (inputs)
        /// </summary>
        /// <param name="param"></param>
        /// <param name="inputs"></param>
        /// <param name="overriddenOutput"></param>
        private static void CollectOverrides(IEngineParameters param, IEnumerable<IContentNode> inputs, IDictionary<String, List<LORVIVIO.Platform.Platform>> overriddenOutput)
        {
            // The param argument is not read; only each node's parameters and file name are.
            foreach (IContentNode input in inputs)
            {
                // Do-not-convert nodes are left out, the same as in PrebuildResources, so they
                // cannot claim a platform for their file name.
                if (input.Parameters.ContainsKey(Constants.RageProcess_DoNotConvert) && (bool)input.Parameters[Constants.RageProcess_DoNotConvert])
                {
                    continue;
                }

                // The node is treated as a filesystem node to obtain its path. Only the file name
                // is used as the key, so same-named nodes in different directories share one
                // entry.
                IFilesystemNode file = (input as IFilesystemNode);

                if (input.Parameters.ContainsKey(Constants.Platform_Override))
                {
                    LORVIVIO.Platform.Platform platform = (LORVIVIO.Platform.Platform)input.Parameters[Constants.Platform_Override];
                    if (overriddenOutput.ContainsKey(Path.GetFileName(file.AbsolutePath)))
                    {
                        // Repeated claims are appended, not merged, so a list may hold the same
                        // platform more than once; only Contains is used on it.
                        overriddenOutput[Path.GetFileName(file.AbsolutePath)].Add(platform);
                    }
                    else
                    {
                        List<LORVIVIO.Platform.Platform> ovrPlatforms = new List<LORVIVIO.Platform.Platform>();
                        ovrPlatforms.Add(platform);
                        overriddenOutput.Add(Path.GetFileName(file.AbsolutePath), ovrPlatforms);
                    }
                }
                else
                {
                    if (overriddenOutput.ContainsKey(Path.GetFileName(file.AbsolutePath)))
                    {
                        // A node without an override records Independent, which never matches a
                        // concrete target platform and therefore never suppresses a build.
                        overriddenOutput[Path.GetFileName(file.AbsolutePath)].Add(LORVIVIO.Platform.Platform.Independent);
                    }
                    else
                    {
                        List<LORVIVIO.Platform.Platform> ovrPlatforms = new List<LORVIVIO.Platform.Platform>();
                        ovrPlatforms.Add(LORVIVIO.Platform.Platform.Independent);
                        overriddenOutput.Add(Path.GetFileName(file.AbsolutePath), ovrPlatforms);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a deferred RAGEBUILDER directory process to build an entire directory.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="processors"></param>
        /// <param name="processes"></param>
        /// <param name="process"></param>
        /// <param name="dependencies"></param>
        /// <param name="deferredDirectoryInputs"></param>
        private void CreateDeferredRageDirectoryProcess(IEngineParameters param, IContentTree owner, IProcessorCollection processors, IDictionary<ITarget, ICollection<IProcess>> processes, IProcess process,
            ISet<IContentNode> dependencies, IEnumerable<Directory> deferredDirectoryInputs)
        {
            // Unlike the override branch below, the no-override branch checks these targets
            // against the dictionary's keys, so only targets that survived Prebuild's
            // supported-platform filter get processes.
            IEnumerable<ITarget> EnabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);

            Dictionary<String, List<LORVIVIO.Platform.Platform>> OverriddenOutput = new Dictionary<String, List<LORVIVIO.Platform.Platform>>();
            // Overrides are collected across the deferred directories only, keyed by directory
            // name.
            CollectOverrides(param, deferredDirectoryInputs, OverriddenOutput);

            foreach (Directory directoryInput in deferredDirectoryInputs)
            {
                if (directoryInput.Parameters.ContainsKey(Constants.Platform_Override))
                {
                    // The override value is read as a Platform, as in the file path, and matched
                    // to a target that has an entry in processes.
                    LORVIVIO.Platform.Platform overridePlatform = (LORVIVIO.Platform.Platform)directoryInput.Parameters[Constants.Platform_Override];
                    // The first key whose platform matches is used, so an overridden directory
                    // gets exactly one process.
                    ITarget target = processes.Keys.FirstOrDefault(t => t.Platform == overridePlatform);
                    if(target == null)
                    {
                        param.Log.ErrorCtx(LOG_CTX, "A platform override parameter has been provided but it is not a valid target!");
                        // Only this directory is skipped; the remaining deferred directories
                        // are still processed.
                        continue;
                    }

                    IProcess deferredProcess = CreateDeferredRageDirectoryProcess(param, owner, processors, target, dependencies, directoryInput);
                    // The target is one of the keys built from the enabled targets in Prebuild.
                    processes[target].Add(deferredProcess);
                }
                else
                {
                    // Within this branch the directory has no override, so only the second half of
                    // the test below can hold. The directory is built for each target unless a
                    // same-named deferred directory overrides that platform.
                    foreach (ITarget target in EnabledTargets.Where(t => processes.ContainsKey(t)))
                    {
                        if ((directoryInput.Parameters.ContainsKey(Constants.Platform_Override) && (LORVIVIO.Platform.Platform)directoryInput.Parameters[Constants.Platform_Override] == target.Platform)
                            || !directoryInput.Parameters.ContainsKey(Constants.Platform_Override) && !OverriddenOutput[Path.GetFileName(directoryInput.AbsolutePath)].Contains(target.Platform))
                        {
                            IProcess deferredProcess = CreateDeferredRageDirectoryProcess(param, owner, processors, target, dependencies, directoryInput);
                            processes[target].Add(deferredProcess);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create a deferred RAGEBUILDER directory process.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="processors"></param>
        /// <param name="target"></param>
        /// <param name="dependencies"></param>
        /// <param name="inputDirectory"></param>
        /// <returns></returns>
        private IProcess CreateDeferredRageDirectoryProcess(IEngineParameters param, IContentTree owner, IProcessorCollection processors, ITarget target, ISet<IContentNode> dependencies, Directory inputDirectory)
        {
            // The process is run by RageProcessor, named by class string, and takes the whole
            // directory as its single input.
            ProcessBuilder builder = new ProcessBuilder(RAGE_PROCESSOR, processors, owner);
            builder.Inputs.Add(inputDirectory);

            String platformDirectory = String.Empty;
            if (param.Flags.HasFlag(EngineFlags.Preview))
            {
                // In preview the output is the branch's preview directory itself, shared by all
                // directories for that target.
                platformDirectory = target.Branch.Preview; // Don't append the notification path.
            }
            else
            {
                // Otherwise the output is a per-platform subfolder of the input directory, e.g.
                // "C:\data\tex" with platform P gives "C:\data\tex\P".
                platformDirectory = Path.Combine(inputDirectory.AbsolutePath, target.Platform.ToString());
            }

            // Adds the generic dependencies to the builder and records them in the shared sync
            // dependency set.
            AddParameterAllGenericDependencies(param, owner, dependencies, ref builder);

            builder.Outputs.Add(owner.CreateDirectory(platformDirectory));
            // The platform is stored as a parameter because the directory input alone does not say
            // which target the process builds for.
            builder.Parameters.Add("platform", target.Platform);

            IProcess process = builder.ToProcess();
            process.State = ProcessState.Skippable; // Our processors create files out of our control, so our content tree can get confused
            return process;
        }

        /// <summary>
        /// Create pre-processing process for a single file conversion step.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="target"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private ProcessBuilder CreateConvertProcess(IEngineParameters param,
            IProcessorCollection processors, ITarget target, IContentTree owner, ISet<IContentNode> syncDependencies, String input, String output, ProcessBuilder parent = null)
        {
            // The input is first looked up as a platform-independent asset node.
            IContentNode AssetNode = owner.CreateAsset(input, LORVIVIO.Platform.Platform.Independent);
            if (null == AssetNode)
            {
                // No asset--use actual file instead.
                AssetNode = owner.CreateFile(input);
            }

            // Delegates to the node overload with the resolved node.
            return CreateConvertProcess(param, processors, target, owner, syncDependencies, AssetNode, output, parent);
        }

        /// <summary>
        /// Create pre-processing process for a single file conversion step.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="target"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private ProcessBuilder CreateConvertProcess(IEngineParameters param,
            IProcessorCollection processors, ITarget target, IContentTree owner, ISet<IContentNode> syncDependencies, IContentNode input, String output, ProcessBuilder parent = null)
        {
            // The flag stops the notification path being appended again, because the caller's
            // output path already includes it.
            String outputPlatform = PlatformPathConversion.ConvertFilenameToPlatform(target, output, false); // We've already added the notification path
            // The output is an asset node tied to the target's platform, unlike the
            // platform-independent input.
            IContentNode outputNode = owner.CreateAsset(outputPlatform, target.Platform);
            IContentNode executable = owner.CreateFile(target.GetRagebuilderExecutable());

            ProcessBuilder builder = new ProcessBuilder(RAGE_PROCESSOR, processors, owner);
            builder.Inputs.Add(input);
            builder.Outputs.Add(outputNode);
            // The target's Ragebuilder executable is recorded as additional dependent content of
            // the process.
            builder.AdditionalDependentContent.Add(executable);
            // Adds per-input dependencies to the builder, filling the shared sync dependency set,
            // and can use the output node.
            AddDependenciesFor(param, owner, syncDependencies, input, outputNode, ref builder);

            // With a parent builder, this conversion's output becomes one of the parent's inputs,
            // chaining the two processes.
            if (null != parent)
            {
                // Attach to our parent
                parent.Inputs.Add(outputNode);
            }

            return (builder);
        }
        #endregion // Resource Methods
    }
} // LORVIVIO.Pipeline.Processor.Platform namespace
