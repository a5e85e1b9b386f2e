/*
 * Expands one in-game animation request into a chain of child processes and does no conversion
 * work itself. Prebuild runs in two passes. The first pass only returns the dictionary mods config
 * file as a sync dependency. A later pass reads the target-group folders and, for each clip
 * dictionary, chains ClipDictionaryProcessor, Coalesce, one Compression process per distinct
 * compression setting, and one PostProcess per enabled platform. Per-dictionary scratch data lives
 * under the branch cache. All per-platform results of a group feed one RagePreprocessor aimed at
 * the request's first output. The request's own process ends up discarded, so Prepare has nothing
 * to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Services;
using System.IO;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Base.IO;
using LORVIVIO.Pipeline.Util.Animation;
using Directory = LORVIVIO.Pipeline.Content.Directory;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Pipeline.Processor.Animation.InGame
{
    /// <summary>
    /// In-Game Animation Pre Processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Default)]
    public class PreProcess : BaseAnimationProcessor
    {
        #region Constants
        private static readonly String DESCRIPTION = "Pre-processor for in-game Animation";
        private static readonly String LOG_CTX = "Animation:PreProcess";
        private static readonly String CLIP_EXT = ".clip";
        private static readonly String ANIM_EXT = ".anim";
        /// <summary>
        /// Names of the modlists kept in each dictionary's mf cache folder; both are deleted on
        /// every full pass and rewritten only for dictionaries that have a mods entry.
        /// </summary>
        private static readonly String INCLUSION_FILE = "inclusions.modlist";
        private static readonly String EXCLUSION_FILE = "exclusions.modlist";
        #endregion // Constants
        
        public PreProcess()
            : base(DESCRIPTION)
        {
        }

        /// <summary>
        /// Driven by process.State. In Created it only registers the sync dependency and switches
        /// to Prebuilding; in any other state it builds the child processes and marks this process
        /// Discard. It returns false when the input map fails or a group's RagePreprocessor has no
        /// inputs, and in the second case it still returns all the processes it built.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            // Loaded first because DefaultSkel and CompressionFile are read from this.Parameters
            // later in the pass.
            LoadParameters(param);

            List<IProcess> prebuildResultProcesses = new List<IProcess>();
            List<IContentNode> sync = new List<IContentNode>();
            bool result = true;
            
            XGEUtil.ResetTaskCounter();

            // Parse the input dictionary mods file to prepare a list of mods to apply to the input clip dictionaries.
            string dictionaryModsFile = param.Branch.Environment.Subst("$(toolsconfig)/config/anim/ingame/dictionary_mods.xml");

            // We need to depend on this file to ensure we retrigger the build when this file changes.
            IContentNode dictionaryModsFileNode = owner.CreateFile(dictionaryModsFile);

            // return the instructions file node to make sure the file
            // doesn't get build in parallel 
            if (process.State == ProcessState.Created)
            {
                // First pass: only the mods file node is returned and no processes are produced;
                // the switch to Prebuilding lets a later call fall through to the full build.
                sync.Add(dictionaryModsFileNode);
                syncDependencies = sync;
                resultantProcesses = (prebuildResultProcesses);

                process.State = ProcessState.Prebuilding;

                return (result);
            }

            String cache = GetCacheDir(param);

            // Load our input dictionary mods if we have not already.
            DictionaryModManager.Instance.InitWith(param.CoreBranch, dictionaryModsFile, param.Log);

            // IDs target group inputs.
            IEnumerable<IContentNode> targetGroupInputs;
            // Only non-empty, non-excluded target-group folders come back; a File among the inputs
            // fails the whole pass, and no processes are returned.
            if (!GenerateInputContentMap(param, owner, process.Inputs, out targetGroupInputs))
            {
                param.Log.ErrorCtx(LOG_CTX, "Error generating input map.");
                syncDependencies = new List<IContentNode>();
                resultantProcesses = prebuildResultProcesses;
                return (false);
            }

            //import the platform compression settings
            Dictionary<String, String> platformCompression = ProcessPlatformCompressionSettings(param);

            //specific output directories per platform
            List<IContentNode> groupOutputs = new List<IContentNode>();
            // One iteration per target group; each group gathers its per-platform .icd.zip outputs
            // in a StaticDirectory created at the group's own path.
            foreach (IContentNode t_groupInput in targetGroupInputs)
            {
                //Build a list of inputs for each target group.
                Directory groupInput = (t_groupInput as Directory);
                // Mod-defined dictionaries are appended to this list in place below, through a
                // cast to List<IContentNode>.
                IEnumerable<IContentNode> inputs = groupInput.EvaluateInputs();

                //Add optional Source DictionaryUnits
                StaticDirectory groupOutput = owner.CreateStaticDirectory((t_groupInput as Directory).AbsolutePath) as StaticDirectory;

                DictionaryUnitCollection dictionaryModifications = null;
                // With IgnoreConfigState set, the dictionary mods are ignored entirely: no
                // mod-defined sources are added here and no modlists are written below.
                if (!param.Flags.HasFlag(EngineFlags.IgnoreConfigState))
                {
                    if (DictionaryModManager.Instance.DictionaryUnits.ContainsKey(groupInput.Name))
                    {
                        dictionaryModifications = DictionaryModManager.Instance.DictionaryUnits[groupInput.Name];
                    }

                    if (dictionaryModifications != null)
                    {
                        foreach (IDictionaryUnit unit in dictionaryModifications)
                        {
                            // Example: a unit named Foo in group folder D adds D/foo.icd.zip as an
                            // input even when that file was not among the evaluated inputs; a node
                            // equal to one already listed is not added twice.
                            String source = Path.Combine(groupInput.AbsolutePath, unit.DictionaryName.ToLower() + ".icd.zip");
                            var sourceNode = owner.CreateFile(source);

                            if (!inputs.Contains(sourceNode))
                                (inputs as List<IContentNode>).Add(sourceNode);
                        }
                    }
                }

                // Create a process for each input.
                String targetDirectory = Path.Combine(param.Branch.Processed, "anim", "ingame", string.Format("clip_{0}{1}", groupInput.Name, Path.DirectorySeparatorChar));
                // Each clip dictionary gets its own chain of processes; baseName keys both its
                // cache folders and its mods lookup.
                foreach (IContentNode input in inputs)
                {
                    // Setup a few path variables to make our lives easier.
                    string baseName = LORVIVIO.Platform.Filename.GetBasename(Path.GetFileName((input as File).AbsolutePath));

                    // Per-dictionary cache layout under cache/baseName: mf holds the modlists, wr
                    // receives the ClipDictionaryProcessor output, cp the Coalesce output, and cmp
                    // the compression outputs made in PerformPlatformCompression.
                    string formatedDir = Path.Combine(cache, baseName, "mf" + Path.DirectorySeparatorChar);
                    string rageDir = Path.Combine(cache, baseName, "wr" + Path.DirectorySeparatorChar);
                    string processedDir = Path.Combine(cache, baseName, "cp" + Path.DirectorySeparatorChar);
                    string cmpDir = Path.Combine(cache, baseName, "cmp" + Path.DirectorySeparatorChar);
                    string compressionTemplatesDir = Path.Combine(param.Branch.Project.Config.ToolsConfig, "config", "anim", "compression_templates");
                    string childOutputDir = Path.Combine(targetDirectory, Path.GetFileName((input as File).AbsolutePath));

                    // Delete inclusion/exclusion files
                    if (!System.IO.Directory.Exists(formatedDir))
                    {
                        // The mf folder has to exist before the modlists can be written into it.
                        System.IO.Directory.CreateDirectory(formatedDir);
                    }

                    IDictionaryUnit dictionaryMl = null;
                    if (!param.Flags.HasFlag(EngineFlags.IgnoreConfigState) && dictionaryModifications != null)
                    {
                        // Only a unit whose name matches this dictionary's baseName causes
                        // modlists to be written; the group's other units only contributed source
                        // files above.
                        dictionaryMl = dictionaryModifications.FindDictionaryNamed(baseName);
                    }

                    string inclusionFile = Path.Combine(formatedDir, INCLUSION_FILE);
                    string exclusionFile = Path.Combine(formatedDir, EXCLUSION_FILE);
                    try
                    {
                        // Old modlists are cleared on every pass, so lists from an earlier pass do
                        // not survive for a dictionary that no longer has a mods entry; a failed
                        // delete is logged and the build continues.
                        if (System.IO.File.Exists(inclusionFile))
                        {
                            System.IO.File.Delete(inclusionFile);
                        }

                        if (System.IO.File.Exists(exclusionFile))
                        {
                            System.IO.File.Delete(exclusionFile);
                        }
                    }
                    catch (Exception e)
                    {
                        param.Log.ExceptionCtx(LOG_CTX, e, "Exception deleteing inclusion/exclusion files: {0}, {1}: {2}", 
                            inclusionFile, exclusionFile, e.Message);
                    }

                    IContentNode rageOutput = owner.CreateDirectory(rageDir, "*.*", false);

                    // Setup clip dictionary processor.
                    ProcessBuilder builder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);
                    builder.Inputs.Add(input);

                    // The mf folder holding the modlists is added as dependent content of the clip
                    // dictionary process.
                    builder.AdditionalDependentContent.Add(owner.CreateFile(formatedDir));
                    
                    if (dictionaryMl != null)
                    {
                        // The mods config file becomes an input only for dictionaries that
                        // actually have mods.
                        builder.Inputs.Add(dictionaryModsFileNode);

                        //If the clip has dictionary mods, serialise to the defined input directory and add to the pipeline.
                        SerialiseDictionaryEdits(param, dictionaryMl, rageDir, inclusionFile, exclusionFile);
                    }

                    object defaultSkel;
                    // The default skeleton is optional here and in PerformPlatformCompression.
                    if (this.Parameters.TryGetValue("DefaultSkel", out defaultSkel))
                    {
                        // TryGetValue leaves defaultSkel null when the parameter is missing, which
                        // is the value PerformPlatformCompression checks.
                        builder.AdditionalDependentContent.Add(owner.CreateFile((String)defaultSkel));
                    }

                    builder.Outputs.Add(rageOutput);
                    builder.Parameters.Add("Grouping", true);

                    IContentNode processedOutput = owner.CreateDirectory(processedDir, "*.*", true);

                    // Setup coalesce processor.
                    ProcessBuilder coalesceBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.InGame.Coalesce", processors, owner);
                    // Coalesce reads the wr folder the clip dictionary process writes and writes
                    // cp, which PerformPlatformCompression uses as the Compression input.
                    coalesceBuilder.Inputs.Add(rageOutput);
                    coalesceBuilder.Outputs.Add(processedOutput);

                    //handle the compression platform processing
                    ICollection<IContentNode> postProcessOutputs = PerformPlatformCompression(platformCompression, owner, param, processors, processedOutput, (input as File), prebuildResultProcesses, cache, baseName, targetDirectory, defaultSkel);

                    //finalize the processes                    
                    IProcess builderProcess = builder.ToProcess();
                    // The Compression and PostProcess processes were already appended inside
                    // PerformPlatformCompression, so they precede these two in the result list.
                    prebuildResultProcesses.Add(builderProcess);

                    // Add the coalesce process to the process list.
                    IProcess coalesceBuilderProcess = coalesceBuilder.ToProcess();
                    prebuildResultProcesses.Add(coalesceBuilderProcess);

                    // Add direct output for the file
                    groupOutput.StaticFiles.AddRange(postProcessOutputs);
                }

                // Add this content to the process list.
                groupOutputs.Add(groupOutput);
            }

            //create the clip rpf directory per platform + content node
            foreach (IContentNode g_output in groupOutputs)
            {
                // One RagePreprocessor per group takes every per-platform .icd.zip of that group;
                // each group's process writes to the first output of the original process.
                StaticDirectory staticOutput = (g_output as StaticDirectory);

                // Setup platform preprocessor.
                ProcessBuilder processBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RagePreprocessor", processors, owner);
                processBuilder.Inputs.AddRange(staticOutput.StaticFiles);
                processBuilder.Outputs.Add(process.Outputs.First());

                IProcess builderProcess = processBuilder.ToProcess();
                // A group with no static files logs an error and makes Prebuild return false, yet
                // its process is still added to the results.
                if (builderProcess.Inputs.Count() == 0)
                {
                    param.Log.ErrorCtx(LOG_CTX, "No inputs for rage process...");
                    result = false;
                }

                prebuildResultProcesses.Add(builderProcess);
            }


            // The original process is replaced by the children built above.
            process.State = ProcessState.Discard;

            resultantProcesses = (prebuildResultProcesses);
            syncDependencies = sync;
            return (result);
        }

        /// <summary>
        /// Prebuild discards this processor's own process, so nothing is prepared: the tool and
        /// task lists are empty and the result is false.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes, out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            tools = new List<ITool>();
            tasks = new List<ITask>();

            // No processes this should never be called
            return (false);
        }

        #region Private Methods
        /// <summary>
        /// Overwrites both modlist files from the unit. Each inclusion line is "basename,
        /// substituted path, override name", and each exclusion line is one basename. prepDirectory
        /// appears only in the log message. An exception from either writer is logged, not thrown,
        /// and leaves whatever was written up to that point.
        /// </summary>
        private bool SerialiseDictionaryEdits(IEngineParameters param, IDictionaryUnit dictionaryUnit, String prepDirectory, String inclusionFile, String exclusionFile)
        {
            bool serialisationResult = true;
            try
            {
                using (StreamWriter writer = new StreamWriter(inclusionFile))
                {
                    foreach (DictionaryItem item in dictionaryUnit.Inclusions)
                    {
                        String absFilename = Path.Combine(param.Branch.Environment.Subst(item.Path), item.Basename);

                        // [basename], [absolute path], [output clip name]
                        string line = String.Format("{0}, {1}, {2}", item.Basename, param.Branch.Environment.Subst(item.Path), item.OverrideName);
                        writer.WriteLine(line);
                    }
                    writer.Close();
                }
                using (StreamWriter writer = new StreamWriter(exclusionFile, false))
                {
                    foreach (String item in dictionaryUnit.Exclusions)
                    {
                        // [basename]
                        string line = String.Format("{0}", item);
                        writer.WriteLine(line);
                    }
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                param.Log.ExceptionCtx(LOG_CTX, ex,"Exception serialising inclusion/exclusion files to: {0}.", prepDirectory);
            }

            return serialisationResult;
        }

        /// <summary>
        /// Keeps a directory only if EvaluateInputs yields at least one file and its lowercased
        /// name is not in the excluded list. Empty directories are dropped silently, and excluded
        /// ones with a log message. A File input logs an error and sets the result to false, but
        /// the loop continues, so every such file is reported.
        /// </summary>
        private bool GenerateInputContentMap(IEngineParameters param, IContentTree owner, IEnumerable<IContentNode> inputs, out IEnumerable<IContentNode> realInputs)
        {
            bool success = true;
            realInputs = new List<IContentNode>();
            
            //Exclusion list
            List<String> excludedDictionaries;

            // List<String>.Contains is case-sensitive, so with the name lowercased below only
            // lowercase entries of this list can match.
            excludedDictionaries = DictionaryModManager.Instance.ExcludedDictionaries as List<String>;

            foreach (IContentNode input in inputs)
            {
                //Expect inputs to be directories (target groups)
                if (input is Directory)
                {
                    //Collate the input files from these directories.
                    var inputFiles = (input as Directory).EvaluateInputs();

                    if (inputFiles.Count() != 0)
                    {
                        List<String> infiles = new List<string>();
                        foreach (IContentNode infile in inputFiles)
                        {
                            infiles.Add((infile as File).AbsolutePath.ToLower());
                        }

                        if (excludedDictionaries.Contains(input.Name.ToLower()))
                        {
                            String message = String.Format("Ignoring dictionary {0}.  It is listed as an excluded clip dictionary.", input.Name);
                            param.Log.MessageCtx(LOG_CTX, message);
                        }
                        else
                        {
                            (realInputs as List<IContentNode>).Add(input);
                        }
                    }
                }
                else if (input is File)
                {
                    string doh = System.IO.Path.GetFullPath((input as File).AbsolutePath);
                    string err = String.Format("File content has made it into animation Preprocessor.  This should never happen: {0}.", doh);
                    param.Log.ErrorCtx(LOG_CTX, err);
                    success = false;
                }
            }
            return success;
        }
        
        /// <summary>
        /// Maps lowercased platform names to settings paths read from the XML named by the
        /// CompressionFile parameter, and returns an empty map when the parameter is missing or the
        /// file does not exist. Example: &lt;platform name="Default" settings="$(x)/a"/&gt; yields
        /// the key "default" with $(x) expanded and separators swapped to the alternate one. A
        /// repeated platform name makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<String, String> ProcessPlatformCompressionSettings(IEngineParameters param)
        {
            Dictionary<String, String> result = new Dictionary<String, String>();
            if (this.Parameters.ContainsKey("CompressionFile"))
            {
                String compFile = (String)this.Parameters["CompressionFile"];
                compFile = param.Branch.Environment.Subst(compFile);
                compFile = compFile.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (System.IO.File.Exists(compFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(compFile);

                    XmlNodeList platformNodes = doc.SelectNodes("/compression/platform");

                    foreach (XmlNode node in platformNodes)
                    {
                        String target = node.Attributes["settings"].Value;
                        target = param.Branch.Environment.Subst(target);
                        target = target.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        result.Add(node.Attributes["name"].Value.ToLower(), target);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Prepare the processes to generate the platform specific compression data
        /// </summary>
        /// <returns></returns>
        private ICollection<IContentNode> PerformPlatformCompression(Dictionary<String, String> platformCompression, 
                IContentTree owner, IEngineParameters param, IProcessorCollection processors, IContentNode groupDirNode,
                IContentNode dictionary, List<IProcess> processes, String cache, String dictionaryName, String processedDirectory, object defaultSkel)
        {
            List<IContentNode> result = new List<IContentNode>();

            //set the enabled platforms
            IEnumerable<ITarget> enabledTargets = PlatformProcessBuilder.GetEnabledTargets(param);

            // Maps each lowercased platform name to the compression output folder it will read, so
            // targets sharing a settings file share one node.
            Dictionary<String, IContentNode> setContent = new Dictionary<string, IContentNode>();
            //generate and set the platform process node
            foreach (ITarget cur_target in enabledTargets)
            {
                String platformCompressionDir = String.Empty;
                String platformCompressionFile = String.Empty;

                //get the compression file specific to this platform.  Otherwise use the default
                if (platformCompression.ContainsKey(cur_target.Platform.ToString().ToLower()))
                { 
                    // Lowercased to match the keys built in ProcessPlatformCompressionSettings.
                    platformCompressionFile = platformCompression[cur_target.Platform.ToString().ToLower()];
                    platformCompressionDir = Path.Combine(cache, dictionaryName, "cmp", Path.GetFileName(platformCompressionFile));
                }
                else
                {
                    // Without a "default" entry (no settings file) the default compression templates are used.
                    platformCompressionFile = platformCompression.ContainsKey("default") ? platformCompression["default"] :
                        Path.Combine(param.Branch.Project.Config.ToolsConfig, "config", "anim", "compression_templates");
                    // The output folder is named after the settings path's last segment, so
                    // targets resolving to the same name share one cmp folder. Example: with no
                    // CompressionFile entries, every target falls back to compression_templates
                    // and maps to cache/dictionaryName/cmp/compression_templates.
                    platformCompressionDir = Path.Combine(cache, dictionaryName, "cmp", Path.GetFileName(platformCompressionFile));
                }

                IContentNode platformCompressionOutput = owner.CreateDirectory(platformCompressionDir, "*.*", false);

                //  Setup content processor for initial compression
                ProcessBuilder platformCompressionBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Common.Compression", processors, owner);
                // The input is the Coalesce output folder; the settings path is added as dependent
                // content next to the optional default skeleton.
                platformCompressionBuilder.Inputs.Add(groupDirNode);
                if (defaultSkel != null)
                    platformCompressionBuilder.AdditionalDependentContent.Add(owner.CreateFile((String)defaultSkel));
                platformCompressionBuilder.AdditionalDependentContent.Add(owner.CreateDirectory(platformCompressionFile, "*.*", false));
                platformCompressionBuilder.Outputs.Add(platformCompressionOutput);

                 
                // A Compression process is created only for the first target that produces an
                // equal output node; later targets reuse that node, so one compression run serves
                // every platform sharing the settings, and their builders never become processes.
                if (!setContent.ContainsValue(platformCompressionOutput))
                {
                    IProcess platformCompressionProcess = platformCompressionBuilder.ToProcess();
                    processes.Add(platformCompressionProcess);
                    setContent.Add(cur_target.Platform.ToString().ToLower(), platformCompressionOutput);
                }
                else
                {
                    foreach (IContentNode node in setContent.Values)
                    {
                        if (node == platformCompressionOutput)
                        {
                            setContent.Add(cur_target.Platform.ToString().ToLower(), node);
                            break;
                        }
                    }
                }
            }

            //start the post processing
            foreach (ITarget cur_target in enabledTargets)
            {

                // Example: with processedDirectory .../clip_G/, a target whose platform prints as
                // P, and dictionaryName d, the output is .../clip_G/p/d.icd.zip.
                string childOutputDir = Path.Combine(processedDirectory, cur_target.Platform.ToString().ToLower());

                IContentNode outputFile = owner.CreateFile(Path.Combine(childOutputDir, dictionaryName + ".icd.zip"));
                // The first loop gave every enabled target a key in setContent, so this lookup
                // finds its compression folder.
                IContentNode platformCompressionFile = setContent[cur_target.Platform.ToString().ToLower()];

                // Setup post processor.
                ProcessBuilder postProcessBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.InGame.PostProcess", processors, owner);
                postProcessBuilder.Inputs.Add(platformCompressionFile);
                postProcessBuilder.Outputs.Add(outputFile);

                // Tags the output with its target platform unless the node already carries a
                // Platform_Override, in which case the existing value is kept.
                if (!outputFile.Parameters.ContainsKey(Constants.Platform_Override))
                {
                    outputFile.Parameters.Add(Constants.Platform_Override, cur_target.Platform);
                }

                //finalize the processes
                IProcess postProcessProcess = postProcessBuilder.ToProcess();
                processes.Add(postProcessProcess);

                // One output file per enabled target; PreProcess adds them to the group's static
                // files.
                result.Add(outputFile);
            }

            return result;
        }

        /// <summary>
        /// Cache root is Project.Cache/branch name/iga, and the per-dictionary folders are made
        /// beneath it.
        /// </summary>
        private static String GetCacheDir(IEngineParameters param)
        {
            return Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "iga");
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Processor.Animation.InGame namespace
