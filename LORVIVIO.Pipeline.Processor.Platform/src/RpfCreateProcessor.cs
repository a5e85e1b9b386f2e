using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;


namespace LORVIVIO.Pipeline.Processor.Platform
{
    /// <summary>
    /// RPF Create Processor; creates an RPF for each platform from a raw file.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    public class RpfCreateProcessor : RagebuilderBaseProcessor,
        IProcessor,
        IHasParameters
    {
        #region Constants
        private static readonly string DESCRIPTION = "RPF7 Creation Processor";
        private static readonly string LOG_CTX = "RPF Create";

        private static readonly string PARAM_DELETE_FILES = "Delete Temp Files";
        #endregion // Constants

        #region Constructor(s)
        public RpfCreateProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods

        /// <summary>
        /// A platform-independent output is split into one synthesized process per enabled target.
        /// A platform-specific output becomes an optional manifest chain followed by the packing
        /// process itself.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, 
            out IEnumerable<IContentNode> syncDependencies, 
            out IEnumerable<IProcess> resultantProcesses)
        {
            if (!process.Inputs.Any())
            {
                param.Log.ErrorCtx(LOG_CTX, "No input specified.");
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return (false);
            }
            // Exactly one output is required; both zero and several are rejected.
            if (1 != process.Outputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Expecting a single output; given: {0}.", process.Outputs.Count());
                resultantProcesses = new List<IProcess>();
                syncDependencies = new List<IContentNode>();
                return (false);
            }
            
            Asset assetOutput = (process.Outputs.First() as Asset);
            List<IProcess> resultProcs = new List<IProcess>();
            // The first output is cast with "as", so a non-Asset output gives null, and
            // dereferencing it here throws.
            if (LORVIVIO.Platform.Platform.Independent == assetOutput.Platform)
            {
                // Platform-independent RPF (pre Nov 2012).

                // Platform-independent RPF asset output so we create one for each platform.
                IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
                foreach (ITarget target in enabledTargets)
                {
                    ProcessBuilder pb = new ProcessBuilder(this, owner);

                    // Subst expands the target's environment variables in the shared output path,
                    // which gives each platform its own RPF location.
                    String subOstOutput = target.Environment.Subst(assetOutput.AbsolutePath);
                    IContentNode subOstOutputAsset = owner.CreateAsset(subOstOutput, target.Platform);

                    pb.Inputs.AddRange(process.Inputs);
                    pb.Outputs.Add(subOstOutputAsset);
                    
                    AddMetadataDirectoryParameter(owner, process, pb);
                    IProcess p = pb.ToProcess();
                    resultProcs.Add(p);                    
                }

                // The original process is marked Synthesized because the per-target processes
                // built above replace it.
                process.State = ProcessState.Synthesized;
            }
            else
            {
                // Platform specific RPF (post Nov 2012).                
                if (!param.Branch.Targets.ContainsKey(assetOutput.Platform))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Branch does not have RPF asset's platform: {0}.", assetOutput.Platform);
                    resultantProcesses = new List<IProcess>();
                    syncDependencies = new List<IContentNode>();
                    return (false);
                }
                ITarget target = param.Branch.Targets[assetOutput.Platform];
                if (!target.Enabled)
                {
                    param.Log.ErrorCtx(LOG_CTX, "Branch does not have RPF asset's platform enabled: {0}.", assetOutput.Platform);
                    resultantProcesses = new List<IProcess>();
                    syncDependencies = new List<IContentNode>();
                    return (false);
                }

                IContentNode manifestOutputNode = null;
                IContentNode manifestFileNode = null;

                // Generate a manifest only if all of the outputs are set to generate one.
                bool generateManifest = true;
                // The manifest is generated only if every output agrees. Any output whose
                // parameter is false turns it off, and an output without the parameter defaults to
                // true.
                foreach (var outputNode in process.Outputs)
                {
                    generateManifest &= outputNode.GetParameter(Constants.RpfCreate_GenerateManifest, true);
                }

                if (generateManifest)
                {
                    // FirstOrDefault returns null if no ManifestCreateProcessor is loaded, and
                    // that null is handed straight to the builder.
                    IProcessor manifestCreateProcessor = processors.OfType<ManifestCreateProcessor>().FirstOrDefault();

                    ProcessBuilder manifestPB = new ProcessBuilder(manifestCreateProcessor, owner);
                    
                    // We need to double up on the address/map directory because packing the pack files removes the manifest file.
                    string manifestSaveDir = Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "manifest");
                    // Each RPF gets its own subdirectory under the branch cache, named after the
                    // asset's basename, so that several RPFs do not mix their manifest inputs.
                    string manifestSaveDirRageBuilderInstance = Path.Combine(manifestSaveDir, assetOutput.Basename);
                    // This flattens the output path relative to the build directory into one file
                    // name. Separators are first normalised to backslashes, the build root is
                    // removed, and the remaining backslashes become underscores. For example,
                    // "X:\build\dev\x64\levels\a.rpf" with build "X:\build\dev" gives
                    // "_x64_levels_a.rpf", and then "_x64_levels_a_<platform>_manifest.imf".
                    string manifestSaveFile = assetOutput.AbsolutePath.Replace("/", @"\").Replace(param.Branch.Build, "").Replace(@"\", "_");
                    string manifestSaveFileRageBuilderInstance = Path.Combine(manifestSaveDir, String.Format("{0}_{1}_manifest.imf", Path.GetFileNameWithoutExtension(manifestSaveFile), target.Platform));

                    IContentNode manifestInputDirectoryNode = owner.CreateDirectory(manifestSaveDirRageBuilderInstance, "*.*", false);
                    // The manifest source asset is Independent. It is converted for the specific
                    // target by the convert process created below.
                    manifestOutputNode = owner.CreateAsset(manifestSaveFileRageBuilderInstance, LORVIVIO.Platform.Platform.Independent);

                    // Add in the manifest directoy as an input.
                    manifestPB.Inputs.Add(manifestInputDirectoryNode);
                    manifestPB.Inputs.AddRange(process.Inputs);
                    manifestPB.Outputs.Add(manifestOutputNode);

                    // Append any additonal files to produce the exports;
                    if (process.Parameters.ContainsKey(Constants.ManifestProcess_MapExportAdditions))
                    {
                        string path = (string)process.Parameters[Constants.ManifestProcess_MapExportAdditions];
                        manifestPB.Parameters.Add(Constants.ManifestProcess_MapExportAdditions, path);
                        IContentNode exportNode = owner.CreateFile(path);
                        manifestPB.Inputs.Add(exportNode);
                    }

                    // Append the additional bounds processing file if it exists so that we can attach the generated collisions into the manifest as bounds
                    if (process.Parameters.ContainsKey(Constants.ManifestProcess_BoundsProcessorAdditions))
                    {
                        string path = (string)process.Parameters[Constants.ManifestProcess_BoundsProcessorAdditions];
                        manifestPB.Parameters.Add(Constants.ManifestProcess_BoundsProcessorAdditions, path);
                        IContentNode boundsNode = owner.CreateFile(path);
                        manifestPB.Inputs.Add(boundsNode);
                    }

                    // Append the additional instance placement files if they exist
                    if (process.Parameters.ContainsKey(Constants.ManifestProcess_InstancePlacementProcessorAdditions))
                    {
                        // A direct cast is used, so this parameter must hold a List<string>. Any
                        // other type throws.
                        List<string> instanceFileList = (List<string>)process.Parameters[Constants.ManifestProcess_InstancePlacementProcessorAdditions];
                        manifestPB.Parameters.Add(Constants.ManifestProcess_InstancePlacementProcessorAdditions, instanceFileList);
                        foreach (string instanceProcessAdditionFile in instanceFileList)
                        {
                            IContentNode instanceNode = owner.CreateFile(instanceProcessAdditionFile);
                            manifestPB.Inputs.Add(instanceNode);
                        }
                    }

                    ProcessBuilder convertManifest = PlatformProcessBuilder.CreateManifestConvertProcessor(
                        param, processors, owner, manifestOutputNode, target);

                    // Grab the generated manifest so that we can stick it into the packfile input array
                    manifestFileNode = convertManifest.Outputs.First();
                    // The converted manifest is flagged DoNotPack, so GetRpfProcessFileMapping
                    // leaves it out of the RPF file list. It is still a regular input of the
                    // packing process, which keeps the dependency.
                    if (!manifestFileNode.Parameters.ContainsKey(Constants.RpfProcess_DoNotPack))
                    {
                        manifestFileNode.Parameters.Add(Constants.RpfProcess_DoNotPack, true);
                    }

                    // Generate our actual manifest process first so that we can then add it as a dependency to the actual rpf packing process 
                    IProcess convertManifestProcess = convertManifest.ToProcess();
                    // The processes are added in dependency order: manifest conversion, then
                    // manifest creation, then RPF packing.
                    convertManifestProcess.State = ProcessState.Prebuilt;
                    resultProcs.Add(convertManifestProcess);
                    resultProcs.Add(manifestPB.ToProcess());
                }


                // Modify our preprocess to output to the local file system.
                process.State = ProcessState.Synthesized;
                // The packing process is rebuilt from the original process, so it keeps the
                // original inputs, outputs and parameters, and only the manifest and metadata
                // dependencies are added.
                ProcessBuilder rpfCreatePb = new ProcessBuilder(process);
                AddMetadataDirectoryParameter(owner, process, rpfCreatePb);
                if (generateManifest)
                {
                    rpfCreatePb.Inputs.Add(manifestFileNode);
                    // The unconverted manifest is also a dependency, so a change to it triggers a
                    // repack.
                    rpfCreatePb.AdditionalDependentContent.Add(manifestOutputNode);
                }

                IProcess rpfCreateProcess = rpfCreatePb.ToProcess();
                rpfCreateProcess.State = ProcessState.Prebuilt;
                resultProcs.Add(rpfCreateProcess);
            }

            resultantProcesses = resultProcs;
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        /// <summary>
        /// Helper that adds the directory from the metadata processor to the RPF process as a dependant content node if it exists.
        /// </summary>
        private void AddMetadataDirectoryParameter(IContentTree tree, IProcess inputProcess, ProcessBuilder outputProcess)
        {
            // An existing metadata directory on the output builder is never overwritten. The
            // directory is added both as a parameter and as dependent content, so that changes to
            // it trigger a rebuild.
            if (inputProcess.Parameters.ContainsKey(Constants.RpfProcess_MetadataDirectory) &&
                !outputProcess.Parameters.ContainsKey(Constants.RpfProcess_MetadataDirectory))
            {
                string metadataDirectory = (String)inputProcess.Parameters[Constants.RpfProcess_MetadataDirectory];
                outputProcess.Parameters.Add(Constants.RpfProcess_MetadataDirectory, metadataDirectory);
                outputProcess.AdditionalDependentContent.Add(tree.CreateDirectory(metadataDirectory));
            }
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            // Unlike RageProcessor, this passes false as the default for allowing remote XGE
            // execution.
            bool xgeRemote = base.GetXGEAllowRemote(param, false);
            ITool xgeRpfTool = XGEFactory.GetRpfTool(param.Log, param.Branch.Project.Config,
                "RPF Create", XGEFactory.RpfToolType.RpfCreate, xgeRemote);

            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            IDictionary<ITarget, ITaskJobGroup> tasksByTarget = new Dictionary<ITarget, ITaskJobGroup>();
            foreach (ITarget target in enabledTargets)
            {
                String taskJobGroupName = String.Format("RpfCreate [{0}]", target.Platform);
                tasksByTarget.Add(target, new TaskGroup(taskJobGroupName, null, null, null, null));
            }

            bool result = true;
            // Processes whose platform is missing or disabled are logged and skipped, but result
            // stays true. This means Prepare never reports failure.
            foreach (IProcess process in processes)
            {                
                Asset asset = (process.Outputs.First() as Asset);
                if (!param.Branch.Targets.ContainsKey(asset.Platform))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Branch does not have RPF asset's platform: {0}.  Skipping packet.", asset.Platform);
                    continue;
                }
                ITarget target = param.Branch.Targets[asset.Platform];

                if (!param.Branch.Targets[asset.Platform].Enabled)
                {
                    param.Log.ErrorCtx(LOG_CTX, "Branch does not have RPF asset's platform enabled: {0}.  Skipping packet.", asset.Platform);
                    continue;
                }

                // Calculate our process to file list mapping so that we can construct 
                // our .rpf task with this information.
                ICollection<Pair<String, String>> processToFileMapping = 
                    GetRpfProcessFileMapping(param, process);
                
                // Create our .rpf creation task for this process.
                ITask task = Rpf.GetXgeRpfPackTask(param.Log,
                    process, target, asset.AbsolutePath, processToFileMapping, xgeRpfTool);
                // A process whose target is not among the enabled targets would throw here. The
                // Enabled check above only covers targets present in the branch.
                tasksByTarget[target].Tasks.Add(task);
            }

            // Create XGE convert packets
            ICollection<ITool> xgeTools = new List<ITool>();
            xgeTools.Add(xgeRpfTool);
            tools = xgeTools;
            tasks = tasksByTarget.Values;

            return (result);
        }

        /// <summary>
        /// RPF cleanup.
        /// </summary>
        public override void Finished(IEngineParameters param)
        {
            LoadParameters(param);

            // Temporary files are removed either when the log has any errors or when the "Delete
            // Temp Files" parameter is true. A missing parameter counts as false.
            if ((param.Log.HasErrors) ||
                (Parameters.ContainsKey(PARAM_DELETE_FILES) &&
                 (bool)Parameters[PARAM_DELETE_FILES]))
            {
                // This is a process for locally deleting normal RPF files that stay on
                // disk (that the RPF create process generates so that they can then be
                // built into the best package file for disk locations.

                var rpfCreateTempDir = Rpf.GetRpfCreateTempDir(param.Branch);
                if (System.IO.Directory.Exists(rpfCreateTempDir))
                {
                    // Files are deleted first because Directory.Delete without recursion fails on
                    // any directory that is not empty. A failure on one file is logged, and
                    // deletion continues with the rest.
                    string[] files = System.IO.Directory.GetFiles(rpfCreateTempDir, "*.*", SearchOption.AllDirectories);
                    foreach (string file in files)
                    {
                        try
                        {
                            System.IO.File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            param.Log.ExceptionCtx(LOG_CTX, ex, "Error deleting temporary RPF data file: {0}.", file);
                        }
                    }

                    string[] directories = System.IO.Directory.GetDirectories(rpfCreateTempDir, "*.*", SearchOption.AllDirectories);
                    // Sorting by descending path length deletes the deepest directories before
                    // their parents. Any directory that still holds an undeletable file fails and
                    // is logged, and its ancestors then fail in turn.
                    foreach (string directory in directories.OrderByDescending(d => d.Length))
                    {
                        try
                        {
                            System.IO.Directory.Delete(directory);
                        }
                        catch (Exception ex)
                        {
                            param.Log.ExceptionCtx(LOG_CTX, ex, "Error deleting temporary RPF data file: {0}.", directory);
                        }
                    }
                }
            }
        }

        #endregion // IProcessor Interface Methods

        #region Private Methods
        
        private ICollection<Pair<String, String>> GetRpfProcessFileMapping(IEngineParameters param,
            IProcess process)
        {
            ICollection<Pair<String, String>> fileMapping = new List<Pair<String, String>>();

            // Inputs flagged DoNotPack with a value of true are excluded. An input without the
            // flag, or with false, is packed.
            foreach (IContentNode input in process.Inputs.Where(n => !n.Parameters.ContainsKey(Constants.RpfProcess_DoNotPack) || !((bool)n.Parameters[Constants.RpfProcess_DoNotPack])))
            {
                if (input is LORVIVIO.Pipeline.Content.File)
                {
                    LORVIVIO.Pipeline.Content.File file = (input as LORVIVIO.Pipeline.Content.File);
                    String from = file.AbsolutePath;
                    String to = String.Empty;

                    if (file.Parameters.ContainsKey(Constants.Asset_RPFPath))
                    {
                        // Asset_RPFPath gives the destination path inside the archive. Without it,
                        // the file lands in the archive root under its own file name.
                        to = (string)file.Parameters[Constants.Asset_RPFPath];
                    }
                    else
                    {
                        // We need to be careful with files as if they have no RPF Path defined we just
                        // add them into the root without a folder.  This is intentional.
                        // We probably don't want to throw up errors here as some files legitamitly won't have
                        // an RPF path as they like in the root of the pack file.
                        to = Path.GetFileName(file.AbsolutePath);
                    }
                    fileMapping.Add(new Pair<String, String>(from, to));
                }
                else if (input is LORVIVIO.Pipeline.Content.Directory)
                {
                    LORVIVIO.Pipeline.Content.Directory directory = (input as LORVIVIO.Pipeline.Content.Directory);
                    // A directory is packed by wildcard, with "*" as the destination, so matching
                    // files keep their names under the archive root. For example, "C:\dir" with
                    // "*.*" gives "C:\dir\*.*".
                    String from = String.Format(@"{0}\{1}", directory.AbsolutePath, directory.Wildcard);
                    String to = "*";
                    fileMapping.Add(new Pair<String, String>(from, to));
                }
                else
                {
                    param.Log.WarningCtx(LOG_CTX, "Attempting to pack an input that is neither File nor Directory: '{0}'.", input.Name);
                }
            }

            return fileMapping;
        }
        #endregion // Private Methods

        #region Static Controller Methods

        /// <summary>
        /// Add a dependency to an potential .ityp file if one exists for our current process.
        /// </summary>
        /// <param name="owner">The content tree the process will be added to</param>
        /// <param name="files">List of files that may or may not contain an ityp file</param>
        /// <param name="process">the process builder we want to add the dependency to</param>
        public static void AddDependencyITYP(IEngineParameters param, IContentTree owner, IEnumerable<string> files, ref ProcessBuilder process)
        {
            // This only acts on builders for a processor whose class name contains
            // "RpfCreateProcessor". For any other processor it does nothing.
            if (!process.ProcessorClassName.Contains("RpfCreateProcessor"))
            {
                return;
            }

            // Only the first .ityp is used. The match is case-sensitive, so ".ITYP" is not picked
            // up.
            string ityp = files.FirstOrDefault(f => ".ityp".Equals(Path.GetExtension(f)));
            if (!String.IsNullOrEmpty(ityp))
            {
                process.AdditionalDependentContent.Add(owner.CreateFile(ityp));
            }
        }

        /// <summary>
        /// Add a dependency to an potential .ityp file if one exists for our current process.
        /// </summary>
        /// <param name="owner">The content tree the process will be added to</param>
        /// <param name="files">List of files that may or may not contain an ityp file</param>
        /// <param name="process">the process builder we want to add the dependency to</param>
        public static void AddDependencyITYP(IEngineParameters param, IContentTree owner, IEnumerable<IContentNode> files, ref ProcessBuilder process)
        {
            // Only filesystem nodes contribute paths. Other content nodes are ignored.
            IEnumerable<string> filenames = 
                from f in files.OfType<IFilesystemNode>()
                select f.AbsolutePath;

            AddDependencyITYP(param, owner, filenames, ref process);
        }

        /// <summary>
        /// This appends one packing process per enabled target to processes. Its inputs are all
        /// outputs of that target's existing processes. The dictionary must already contain an
        /// entry for every enabled target, or the indexer throws.
        /// </summary>
        public static void CreateRpfPackingProcesses(IEngineParameters param, IContentTree owner, IProcess process,
            IDictionary<ITarget, ICollection<IProcess>> processes, IProcessor rpfCreateProcessor)
        {
            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            Asset outputAsset = (process.Outputs.First() as Asset);
            foreach (ITarget target in enabledTargets.Where(t => processes.ContainsKey(t)))
            {
                // Determine the inputs and outputs for the XGE rpf packing task.
                IEnumerable<IContentNode> inputs = processes[target].SelectMany(p => p.Outputs);

                // We actually need to create the full APath that the output should be packed into as
                // the RPF create process that needs to take place beforehand put each platform output
                // into a folder pertaining to that platform.
                String output = outputAsset.AbsolutePath;

                ProcessBuilder pb = CreateRpfProcess(param, target, owner, rpfCreateProcessor,
                    inputs, output, outputAsset);

                AddDependencyITYP(param, owner, process.Inputs, ref pb);

                // Create our XGE process for the RPF packing.
                IProcess p = pb.ToProcess();
                processes[target].Add(p);
            }
        }

        public static ProcessBuilder CreateRpfProcess(IEngineParameters param, ITarget target,
            IContentTree owner, IProcessor processor, IEnumerable<IContentNode> inputs, String output,
            IContentNode originalOutputNode = null)
        {
            // We actually need to create the full APath that the output should be packed into as
            // the RPF create process that needs to take place beforehand put each platform output 
            // into a folder pertaining to that platform.
            String pathToOutput = param.Branch.Targets[target.Platform].Environment.Subst(output);
            IContentNode assetOutput = owner.CreateAsset(pathToOutput, target.Platform);

            if (originalOutputNode != null)
            {
                // Copying parameters from the original output carries over settings such as
                // manifest generation to the new per-platform asset.
                assetOutput.CopyParametersFrom(originalOutputNode);
            }

            IContentNode ragebuilderExecutable = owner.CreateFile(target.GetRagebuilderExecutable());
            ProcessBuilder processBuilder = new ProcessBuilder(processor, owner);
            processBuilder.Inputs.AddRange(inputs);
            processBuilder.Outputs.Add(assetOutput);
            // The Ragebuilder executable is a dependency, so a changed tool triggers a rebuild.
            processBuilder.AdditionalDependentContent.Add(ragebuilderExecutable);

            return processBuilder;
        }

        #endregion // Static Controller Methods
    } // RpfCreateProcessor
}
