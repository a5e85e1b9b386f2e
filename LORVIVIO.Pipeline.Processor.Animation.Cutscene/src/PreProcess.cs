/*
 * Turns directories of cutscene animation zips into a graph of build processes for a content
 * engine. A Prebuild call made while the process is Prepared only reports fixed output folders and
 * files as sync dependencies. Any later call does the full build. It first queues automatic merge
 * and concatenation jobs, which append their packed zips to the scene list. It then chains
 * per-scene stages through shared cache directory nodes, ending in per-platform compression and
 * post-processing, and packs each dictionary into two archives per target: one with every scene,
 * one without excluded scenes. Shared lookup state lives in the ConcatListManager singleton, which
 * is initialised before the generators query it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;
using ContentTree = LORVIVIO.Pipeline.Content;
using System.Reflection;
using System.Collections;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using System.Security.Cryptography;
using LORVIVIO.Pipeline.Services.AssetPack;
using LORVIVIO.Pipeline.Util.Animation;

namespace LORVIVIO.Pipeline.Processor.Animation.Cutscene
{
    /// <summary>
    /// Cutscene animation pre processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class PreProcess : ProcessorBase
    {
        #region Constants
        /// <summary>
        /// Handed to the base constructor as this processor's description text.
        /// </summary>
        private static readonly string DESCRIPTION = "Cutscene Animation Pre Processor";
        /// <summary>
        /// Context tag passed to the Ctx-suffixed log calls in this class; the validation method
        /// logs through plain Warning and Error calls without it.
        /// </summary>
        private static readonly string LOG_CTX = "Cutscene:PreProcess";
        #endregion

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public PreProcess()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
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
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            // Every process built during the full pass collects here and is returned through
            // resultantProcesses, including the merge, concat, compression and post-process
            // processes that the helper methods append to this same list.
            List<IProcess> processes = new List<IProcess>();
            // Extra sync dependencies; filled only on the Prepared pass, so the full pass hands
            // back an empty list.
            List<IContentNode> additional = new List<IContentNode>();

            bool result = true;

            #region Create output directory based on branch
            // The output nodes below are created on both passes, but only the Prepared pass
            // reports them; on the full pass some of these paths (cutlists, mergelists, mission
            // overload, exclude list) are only used as arguments to ConcatListManager.
            string expressionLibraryPath = Path.Combine(param.Branch.Assets, "anim", "expressions");
            IContentNode expresionLibraryNode = owner.CreateDirectory(expressionLibraryPath);
            #endregion

            #region Create output concat directory
            // Concat cutlist folder; its path goes to ConcatListManager.InitWith together with the
            // merge folder and the two config files.
            string concatCutlistPath = Path.Combine(param.Branch.Assets, "cuts", "!!Cutlists");
            IContentNode concatCutlistNode = owner.CreateDirectory(concatCutlistPath);
            #endregion

            #region Create output merge directory
            string mergeCutlistPath = Path.Combine(param.Branch.Assets, "cuts", "!!Mergelists");
            // Merge cutlist folder, handed to InitWith alongside the concat folder.
            IContentNode mergeCutlistNode = owner.CreateDirectory(mergeCutlistPath);
            #endregion

            #region Create output cut subs directory
            string cutSubsPath = Path.Combine(param.Branch.Assets, "cuts", "!!cutsubs");
            IContentNode cutSubsNode = owner.CreateDirectory(cutSubsPath);
            #endregion

            #region Create output cuts game_data directory
            string cutsRfsBuild = Path.Combine(param.Branch.Assets, "cuts", "!!game_data");
            IContentNode cutsRfsBuildNode = owner.CreateDirectory(cutsRfsBuild);
            #endregion

            #region Create output replay edits directory
            string replayEditsPath = Path.Combine(param.Branch.Assets, "metadata", "animation", "replayedits");
            IContentNode replayEditsPathNode = owner.CreateDirectory(replayEditsPath);
            #endregion

            //outputs: missionoverload.xml
            string missionOverloadPath = Path.Combine(new string[] { param.Branch.Assets, "metadata", "animation", "cutscenes", "config", "missionoverload.xml" });
            // The mission overload file and the exclude list are also passed to InitWith; the
            // exclude list path reappears in the warnings logged when an archive ends up with no
            // inputs.
            IContentNode missionOverloadNode = owner.CreateFile(missionOverloadPath);

            //outputs: excludedscenes.txt
            string excludeListPath = Path.Combine(new string[] { param.Branch.Assets, "metadata", "animation", "cutscenes", "config", "excludedscenes.txt" });
            // Declared as a file node so it can be reported as a sync dependency in the Prepared
            // pass.
            IContentNode excludeListNode = owner.CreateFile(excludeListPath);

            #region Create handling for material config file outputs
            string materialPath = Path.Combine(new string[] { param.Branch.Assets, "metadata", "definitions" });
            IContentNode materialNode = owner.CreateDirectory(materialPath);

            // Unlike the other outputs, this decal file sits under the branch Build root, not the
            // Assets root.
            string decalPath = Path.Combine(new string[] { param.Branch.Build, "common", "data", "effects", "decals_cs.dat" });
            IContentNode decalNode = owner.CreateFile(decalPath);

            // Create output cutscene prop directory.
            string cutscenePropPath = Path.Combine(param.Branch.Export, "levels", "gta5", "props");
            // Prop output folder under the branch Export root, also only reported as a sync
            // dependency.
            IContentNode propDirNode = owner.CreateDirectory(cutscenePropPath);
            #endregion // Create handling for material config file outputs

            // Two-pass contract: a process that arrives Prepared gets only its output locations
            // declared, is moved to Prebuilt and returns with no processes. Any other state falls
            // through to the full build below, which ends by marking the process Completed.
            if (process.State == ProcessState.Prepared)
            {
                // This one isnt autodiscoveryable since it doesnt have an extension and isnt an asset
                additional.Add(materialNode);

                // Only output a list of files which exist in the output of the prebuild as
                // the engine has no way of discovering what files exist in the ercp directories
                // without being shut down.
                additional.Add(concatCutlistNode);
                additional.Add(mergeCutlistNode);
                additional.Add(cutSubsNode);
                additional.Add(cutsRfsBuildNode);
                additional.Add(replayEditsPathNode);
                additional.Add(missionOverloadNode);
                additional.Add(excludeListNode);
                additional.Add(decalNode);
                additional.Add(expresionLibraryNode);
                additional.Add(propDirNode);

                // At this point processes is still empty, so only dependencies are returned.
                syncDependencies = additional;
                resultantProcesses = processes;
                process.State = ProcessState.Prebuilt;
                return (result);
            }

                
            #region Prebuild Implementation

            #region Generate cache directory based on branch
            // Root of all intermediate folders: <project cache>/convert/<branch
            // name>/anim/cutscene. Scene stages live in <cache>/<scene>/<stage> and merge or
            // concat jobs in <cache>/<output name>, so a generated concat shares its cache folder
            // with the scene pipeline later built for it.
            string cache = GetCacheDir(param);
            #endregion 

            #region Set the cutlist directory in the configs centre
            // Must run before the generators and the scene loop, because they all query this same
            // singleton's merge and concat entries, name sets, overloads and exclusions.
            LORVIVIO.Pipeline.Processor.Animation.Common.ConcatListManager.Instance.InitWith(param, concatCutlistPath, mergeCutlistPath, missionOverloadPath, excludeListPath, param.Log);
            #endregion

            #region Generate a map of input content for use when pairing merges and concatenations
            IEnumerable<IContentNode> inputs;
            // Narrows the process inputs to non-empty dictionary directories that are not
            // excluded. A loose file among the inputs makes this fail, and the pass returns false
            // with no sync dependencies and no processes.
            if (!GenerateInputContentMap(param, owner, process.Inputs, out inputs))
            {
                param.Log.ErrorCtx(LOG_CTX, "Error generating input map.");
                syncDependencies = new List<IContentNode>();
                resultantProcesses = processes;
                return (false);
            }
            #endregion

            // Per dictionary, one static directory node collecting every scene's per-platform
            // folders is appended here, and one that skips excluded scenes goes to finalOutputs.
            // Both lists grow in lockstep, so equal indexes mean the same dictionary, which the
            // packing loop below relies on.
            List<IContentNode> facialOutputs = new List<IContentNode>();
            List<IContentNode> finalOutputs = new List<IContentNode>();

            foreach (IContentNode dictInput in inputs)
            {
                // Every kept input is a directory, because GenerateInputContentMap only keeps
                // directories.
                ContentTree.Directory dirDictInput = dictInput as ContentTree.Directory;
                // The evaluated list holds the scene zips; when it is a List, the merge and concat
                // generators append their packed outputs to this very object.
                IEnumerable<IContentNode> dictionaryInputs = dirDictInput.EvaluateInputs();

                #region
                // Parameters are reloaded for every dictionary; the three flags checked next are
                // required, and each must hold a boolean for the casts below to succeed.
                LoadParameters(param);
                object autoGenConcat;
                // A missing required flag aborts the whole pass, but processes already queued for
                // earlier dictionaries are still returned through resultantProcesses.
                if (!Parameters.TryGetValue("AutomaticallyBuildConcat", out autoGenConcat))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Missing Paramater 'AutomaticallyBuildConcat'");
                    syncDependencies = new List<IContentNode>();
                    resultantProcesses = processes;
                    return (false);
                }
                object autoMerge;
                if (!Parameters.TryGetValue("AutomaticallyMerge", out autoMerge))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Missing Paramater 'AutomaticallyMerge'");
                    syncDependencies = new List<IContentNode>();
                    resultantProcesses = processes;
                    return (false);
                }
                object useExcludeList;
                if (!Parameters.TryGetValue("UseExcludeList", out useExcludeList))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Missing Paramater 'UseExcludeList'");
                    syncDependencies = new List<IContentNode>();
                    resultantProcesses = processes;
                    return (false);
                }
                // An out argument is always assigned by the lookup, so the initial value is lost
                // on a miss and the default (true here, false for the next two) has to be set
                // again.
                object mergeLighting = true;
                if (!Parameters.TryGetValue("MergeLighting", out mergeLighting))
                {
                    mergeLighting = true;
                }
                object useClipXml = false;
                if (!Parameters.TryGetValue("UseClipXml", out useClipXml))
                {
                    useClipXml = false;
                }
                object rebuildScene = false;
                if (!Parameters.TryGetValue("RebuildScene", out rebuildScene))
                {
                    rebuildScene = false;
                }

                // Lowercase platform name to compression template path; empty when no
                // CompressionFile parameter or file exists.
                Dictionary<string, string> platformCompression = ProcessPlatformCompressionSettings(param);
                #endregion

                #region Jump table for forced merges
                // Maps a lowercased merge output name to the node of its packed zip. It is filled
                // before the concat step runs, because a concat that lists a merged scene reads
                // its input from this map.
                Dictionary<string, IContentNode> mergeInputContent = new Dictionary<string, IContentNode>();
                if ((bool)autoMerge)
                {
                    // Also appends each new merge pack to dictionaryInputs, so the scene loop
                    // below builds a full pipeline for it.
                    GenerateMergeProcesses(param, cache, owner, processors, processes, dictionaryInputs, mergeInputContent, Path.GetFileName(dirDictInput.AbsolutePath));
                }
                #endregion

                #region Jump table for forced concatenations
                // Maps a lowercased concat output name to its packed zip node, later added as an
                // extra input to that scene's extraction or slicing stage.
                Dictionary<string, IContentNode> concatInputContent = new Dictionary<string, IContentNode>();
                if ((bool)autoGenConcat)
                {
                    // The dictionary directory name acts as the mission that concat RPF overloads
                    // are compared against during validation.
                    GenerateConcatenationProcesses(param, cache, owner, processors, processes, dictionaryInputs, concatInputContent, mergeInputContent, Path.GetFileName(dirDictInput.AbsolutePath), (bool)useClipXml);
                }
                #endregion

                // Two separate static directory nodes for the same dictionary path: the first
                // gathers every scene's outputs, the second only scenes that are not excluded.
                StaticDirectory staticTruncatedDictDir = (owner.CreateStaticDirectory((dictInput as ContentTree.Directory).AbsolutePath)) as StaticDirectory;
                StaticDirectory staticDictDir = (owner.CreateStaticDirectory((dictInput as ContentTree.Directory).AbsolutePath)) as StaticDirectory;
                // Iterates the original scene zips plus any merge or concat packs appended above.
                // Each item must be a ContentTree.File, because the foreach cast throws otherwise.
                foreach (ContentTree.File animScene in dictionaryInputs)
                {
                    // Scene name used for cache subfolders and as the key into ConcatListManager's
                    // name sets and the merge and concat maps.
                    string autoConcatFilename = Filename.GetBasename(Path.GetFileName(animScene.AbsolutePath));
                    string mission = Path.GetFileName(Path.GetDirectoryName(animScene.AbsolutePath));

                    #region FilePath Generation
                    // All because im using a non standard name for the output directory...
                    string processedDictDir = Path.Combine(param.Branch.Processed, "anim", "cutscene", String.Format(@"cuts_{0}\{1}\", dirDictInput.Name, autoConcatFilename));
                    // For a dictionary named 'm1' and scene 'intro' this gives
                    // <processed>/anim/cutscene/cuts_m1\intro\. PerformPlatformCompression creates
                    // one subfolder per platform beneath it.
                    owner.CreateDirectory(processedDictDir, "*.*");

                    // Each stage gets its own folder under <cache>/<scene>/, so scene 'intro'
                    // extracts into <cache>/intro/extraction and sections into
                    // <cache>/intro/section.
                    string extractionDirPath = Path.Combine(cache, autoConcatFilename, "extraction");
                    string rebuildDirPath = Path.Combine(cache, autoConcatFilename, "rebuild");
                    string lightMergeDirPath = Path.Combine(cache, autoConcatFilename, "lightmerge");
                    string facialMergeDirPath = Path.Combine(cache, autoConcatFilename, "facialmerge");
                    string sectionDirPath = Path.Combine(cache, autoConcatFilename, "section");
                    string finaliseDirPath = Path.Combine(cache, autoConcatFilename, "finalise");
                    string groupingDirPath = Path.Combine(cache, autoConcatFilename, "grouping");
                    string compressionDirPath = Path.Combine(cache, autoConcatFilename, "compression");
                    string subtitleDirPath = Path.Combine(cache, autoConcatFilename, "subtitle");
                    string injectDofDirPath = Path.Combine(cache, autoConcatFilename, "injectdof");
                    string injectPrefixDirPath = Path.Combine(cache, autoConcatFilename, "injectprefix");
                    string externalMergeDirPath = Path.Combine(cache, autoConcatFilename, "externalmerge");
                    string clipDictionaryDirPath = Path.Combine(cache, autoConcatFilename, "clipdictionary");
                    string compressionTemplatePath = Path.Combine(param.Branch.Project.Config.ToolsConfig, "config", "anim", "compression_templates");
                    #endregion
                    #region Extract
                    // Extraction is the first stage. Its builder only becomes a process further
                    // down, after the concat or merge pack may have been added to its inputs.
                    IContentNode extractionDirNode = owner.CreateDirectory(extractionDirPath, "*.*");

                    ProcessBuilder extractProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);
                    extractProcessBuilder.Inputs.Add(animScene);
                    extractProcessBuilder.Outputs.Add(extractionDirNode);
                    #endregion

                    #region DoF Animation Merging
                    IContentNode rebuildDirNode = null;
                    ProcessBuilder rebuildProcessBuilder = null;
                    // Slicing runs only when RebuildScene is set and the scene is not itself a
                    // concat output; with that flag on, concat inputs were already sliced shot by
                    // shot inside GenerateConcatenationProcesses.
                    if ((bool)rebuildScene && !ConcatListManager.Instance.ConcatNames.Contains(autoConcatFilename))
                    {
                        // Later stages read from this folder instead of the extraction folder when
                        // slicing is on.
                        rebuildDirNode = owner.CreateDirectory(rebuildDirPath, "*.*");

                        rebuildProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.SliceDice", processors, owner);
                        rebuildProcessBuilder.Inputs.Add(extractionDirNode);
                        rebuildProcessBuilder.Inputs.Add(animScene);
                        rebuildProcessBuilder.Outputs.Add(rebuildDirNode);

                        // If this is a concatenation add in the output of the concat processes as additional data.
                        if (ConcatListManager.Instance.ConcatNames.Contains(autoConcatFilename))
                        {
                            if (concatInputContent.ContainsKey(autoConcatFilename))
                            {
                                rebuildProcessBuilder.Inputs.Add(concatInputContent[autoConcatFilename]);
                            }
                        }
                    }
                    else
                    {
                        // Without slicing, later stages read the extraction folder directly.
                        rebuildDirNode = extractionDirNode;

                        // If this is a concatenation add in the output of the concat processes as additional data.
                        if (ConcatListManager.Instance.ConcatNames.Contains(autoConcatFilename))
                        {
                            if (concatInputContent.ContainsKey(autoConcatFilename))
                            {
                                // A generated concat pack becomes an input of extraction, which
                                // ties this scene's pipeline to the pack process output.
                                extractProcessBuilder.Inputs.Add(concatInputContent[autoConcatFilename]);
                            }
                        }

                        // If this is a merge add in the output of the merge processes as additional data.
                        if (ConcatListManager.Instance.MergeNames.Contains(autoConcatFilename))
                        {
                            if (mergeInputContent.ContainsKey(autoConcatFilename))
                            {
                                // Same for a generated merge pack, looked up under the same
                                // lowercased scene name it was stored with.
                                extractProcessBuilder.Inputs.Add(mergeInputContent[autoConcatFilename]);
                            }
                        }
                    }
                    #endregion

                    #region External Animation Merging
                    // Stage chain from here on: each stage's output directory node is an input of
                    // the next, with the scene zip or the rebuild folder added where a stage needs
                    // the source data too.
                    IContentNode externalMergeDirNode = owner.CreateDirectory(externalMergeDirPath, "*.*");
                    ProcessBuilder externalMergeProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.MergeExternal", processors, owner);
                    externalMergeProcessBuilder.Inputs.Add(rebuildDirNode);
                    externalMergeProcessBuilder.Inputs.Add(animScene);
                    externalMergeProcessBuilder.Outputs.Add(externalMergeDirNode);
                    #endregion

                    #region Subtitle Merging
                    // Subtitles are merged onto the external-merge output.
                    IContentNode subtitleDirNode = owner.CreateDirectory(subtitleDirPath, "*.*");
                    ProcessBuilder subtitleProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.MergeSubtitles", processors, owner);
                    subtitleProcessBuilder.Inputs.Add(externalMergeDirNode);
                    subtitleProcessBuilder.Inputs.Add(animScene);
                    subtitleProcessBuilder.Outputs.Add(subtitleDirNode);
                    #endregion
                    #region (Optional) Light Merging
                    // The light builder is always made, but its process is only queued when
                    // MergeLighting is true, so its output is only consumed in that case.
                    IContentNode lightMergeDirNode = owner.CreateDirectory(lightMergeDirPath, "*.*");
                    ProcessBuilder lightMergeProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.MergeLights", processors, owner);
                    lightMergeProcessBuilder.Inputs.Add(subtitleDirNode);
                    lightMergeProcessBuilder.Inputs.Add(rebuildDirNode);
                    lightMergeProcessBuilder.Outputs.Add(lightMergeDirNode);
                    #endregion

                    #region Facial Animation Merging
                    // Facial merging reads the rebuild folder directly, forming a second branch
                    // beside the external, subtitle and light chain.
                    IContentNode facialMergeDirNode = owner.CreateDirectory(facialMergeDirPath, "*.*");
                    ProcessBuilder facialMergeProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.MergeFacial", processors, owner);
                    facialMergeProcessBuilder.Inputs.Add(rebuildDirNode);
                    facialMergeProcessBuilder.Outputs.Add(facialMergeDirNode);
                    #endregion

                    #region DOF Injection
                    // DOF injection works on the facial branch output.
                    IContentNode injectDofDirNode = owner.CreateDirectory(injectDofDirPath, "*.*");
                    ProcessBuilder injectDofProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.InjectDof", processors, owner);
                    injectDofProcessBuilder.Inputs.Add(facialMergeDirNode);
                    injectDofProcessBuilder.Outputs.Add(injectDofDirNode);
                    #endregion

                    #region Query Result Injection
                    IContentNode injectPrefixDirNode = owner.CreateDirectory(injectPrefixDirPath, "*.*");
                    ProcessBuilder injectPrefixProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.InjectPrefix", processors, owner);
                    injectPrefixProcessBuilder.Inputs.Add(injectDofDirNode);
                    // Prefix injection joins the two branches: the DOF output plus the light-merge
                    // output when lighting is merged, or the subtitle output otherwise, which
                    // matches whether the light process exists.
                    if ((bool)mergeLighting)
                    {
                        injectPrefixProcessBuilder.Inputs.Add(lightMergeDirNode);
                    }
                    else
                    {
                        injectPrefixProcessBuilder.Inputs.Add(subtitleDirNode);
                    }

                    injectPrefixProcessBuilder.Outputs.Add(injectPrefixDirNode);

                    if (param.Branch.Project.IsDLC)
                    {
                        // DLC projects pass their project name to the prefix injector.
                        injectPrefixProcessBuilder.Parameters.Add("DLCName", param.Branch.Project.Name);
                    }
                    #endregion

                    #region File Sectioning
                    // Sectioning reads both the rebuild folder and the injected result.
                    IContentNode sectionDirNode = owner.CreateDirectory(sectionDirPath, "*.*");
                    ProcessBuilder sectionProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.Section", processors, owner);
                    sectionProcessBuilder.Inputs.Add(rebuildDirNode);
                    sectionProcessBuilder.Inputs.Add(injectPrefixDirNode);
                    sectionProcessBuilder.Outputs.Add(sectionDirNode);
                    #endregion

                    #region Finalise
                    // Finalise combines the sectioned data, the scene zip and the rebuild folder.
                    IContentNode finaliseDirNode = owner.CreateDirectory(finaliseDirPath, "*.*");
                    ProcessBuilder finaliseProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.Finalise", processors, owner);
                    finaliseProcessBuilder.Inputs.Add(sectionDirNode);
                    finaliseProcessBuilder.Inputs.Add(animScene);
                    finaliseProcessBuilder.Inputs.Add(rebuildDirNode);
                    finaliseProcessBuilder.Outputs.Add(finaliseDirNode);
                    #endregion

                    #region Grouping
                    // Grouping reuses the clip dictionary processor, switched into grouping mode
                    // by the parameter below, on the sectioned output.
                    IContentNode groupDirNode = owner.CreateDirectory(groupingDirPath, "*.*");
                    ProcessBuilder groupProcessBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);
                    groupProcessBuilder.Inputs.Add(sectionDirNode);
                    groupProcessBuilder.Outputs.Add(groupDirNode);
                    groupProcessBuilder.Parameters.Add("Grouping", true);
                    #endregion

                    #region Compression
                    // Checked per scene; a missing DefaultSkel aborts the pass even midway,
                    // returning the processes built so far. The value is later cast to a string
                    // file path.
                    if (!Parameters.TryGetValue("DefaultSkel", out object defaultSkel))
                    {
                        param.Log.ErrorCtx(LOG_CTX, "Missing Paramater 'DefaultSkel'");
                        syncDependencies = new List<IContentNode>();
                        resultantProcesses = processes;
                        return (false);
                    }

                    // Appends the compression and post-process processes to processes right away,
                    // before this scene's own stage processes, and returns one post-process folder
                    // per enabled target.
                    ICollection<IContentNode> compressionOutputs = PerformPlatformCompression(platformCompression, owner, param, processors, groupDirNode, animScene, finaliseDirNode, processes, cache, autoConcatFilename, processedDictDir, defaultSkel);
                    #endregion

                    #region Standard Config File Writing
                    //// Create the process.
                    IProcess prepareProcess = extractProcessBuilder.ToProcess();
                    // The list order does not follow the data flow (sectioning is added before the
                    // facial and prefix stages it reads from); the links between stages are the
                    // shared directory nodes.
                    processes.Add(prepareProcess);
                    // Same condition as when the slicing builder was created, so it is non-null
                    // here.
                    if ((bool)rebuildScene && !ConcatListManager.Instance.ConcatNames.Contains(autoConcatFilename))
                    {
                        IProcess sliceDiceProcess = rebuildProcessBuilder.ToProcess();
                        processes.Add(sliceDiceProcess);
                    }

                    IProcess externalMergeProcess = externalMergeProcessBuilder.ToProcess();
                    processes.Add(externalMergeProcess);

                    IProcess sectionProcess = sectionProcessBuilder.ToProcess();
                    processes.Add(sectionProcess);

                    IProcess facialMergeProcess = facialMergeProcessBuilder.ToProcess();
                    processes.Add(facialMergeProcess);

                    IProcess injectDofProcess = injectDofProcessBuilder.ToProcess();
                    processes.Add(injectDofProcess);

                    IProcess injectPrefixProcess = injectPrefixProcessBuilder.ToProcess();
                    processes.Add(injectPrefixProcess);

                    //Only if merge lighting is required
                    if ((bool)mergeLighting)
                    {
                        // Only queued when lighting is merged, matching the input chosen for
                        // prefix injection.
                        IProcess lightMergeProcess = lightMergeProcessBuilder.ToProcess();
                        processes.Add(lightMergeProcess);
                    }

                    IProcess subtitleProcess = subtitleProcessBuilder.ToProcess();
                    processes.Add(subtitleProcess);

                    IProcess finaliseProcess = finaliseProcessBuilder.ToProcess();
                    processes.Add(finaliseProcess);

                    IProcess groupProcess = groupProcessBuilder.ToProcess();
                    processes.Add(groupProcess);

                    // Every scene's per-platform folders go into the all-scenes node; the exclude
                    // check below only limits the second node, so excluded scenes are still built
                    // and still packed into the raw archive.
                    staticTruncatedDictDir.StaticFiles.AddRange(compressionOutputs);

                    // Exclusion applies only when UseExcludeList is true and the scene appears in
                    // ConcatListManager.ExcludedNames.
                    if (ConcatListManager.Instance.ExcludedNames.Contains(autoConcatFilename) && (bool)useExcludeList)
                    {
                        param.Log.WarningCtx(LOG_CTX, $"Scene '{autoConcatFilename}' is specified to be excluded from prebuild");
                    }
                    else
                    {
                        staticDictDir.StaticFiles.AddRange(compressionOutputs);
                    }
                    #endregion
                }
                // Appended together with the line below so both lists keep the same index per
                // dictionary.
                finalOutputs.Add(staticDictDir);
                facialOutputs.Add(staticTruncatedDictDir);
            }

            // Packing pass: for each dictionary, resource every per-platform folder, then build
            // the per-target archives.
            foreach (IContentNode content in facialOutputs)
            {
                // Archive names are built from this name, e.g. 'm1' gives cuts_m1.rpf.
                string dictionaryName = Path.GetFileName((content as ContentTree.Directory).AbsolutePath);
                var facialProcesses = new List<IProcess>();

                StaticDirectory treeContent = content as StaticDirectory;
                // Each static file is one per-platform post-process folder from
                // PerformPlatformCompression.
                foreach (IContentNode treeDir in treeContent.StaticFiles)
                {
                    ContentTree.Directory dirContent = treeDir as ContentTree.Directory;

                    // Resource builders for the folder come from the shared platform helper.
                    IEnumerable<ProcessBuilder> dictionaryMetaResources = PlatformProcessBuilder.CreateSimpleResourcesInCacheForDirectory(param, processors, owner, dirContent);

                    foreach (ProcessBuilder processDictionaryMetaResource in dictionaryMetaResources)
                    {
                        // A builder carrying a 'platform' parameter is kept only when the folder
                        // path contains that platform's name, case-insensitively; this works
                        // because the per-platform folders are named after the lowercased
                        // platform.
                        if (processDictionaryMetaResource.Parameters.Count > 0 && processDictionaryMetaResource.Parameters.ContainsKey("platform"))
                        {
                            if (!dirContent.AbsolutePath.ToLower().Contains(processDictionaryMetaResource.Parameters["platform"].ToString().ToLower()))
                            {
                                continue;
                            }
                        }

                        // Ensure this process can run with a leaf build.
                        if (param.Flags.HasFlag(EngineFlags.Preview))
                        {
                            // In preview builds, output is redirected to the branch's preview
                            // folder in place of the helper's outputs.
                            processDictionaryMetaResource.Outputs.Clear();
                            processDictionaryMetaResource.Outputs.Add(owner.CreateDirectory(param.Branch.Project.Config.CoreProject.Branches[param.Branch.Name].Preview, "*.*"));
                        }
                        
                        IProcess processFacial = processDictionaryMetaResource.ToProcess();
                        // Resource processes are handed back already Ready.
                        processFacial.State = ProcessState.Ready;

                        facialProcesses.Add(processFacial);
                    }
                }
                // Queued for every dictionary; the archive processes below also read them through
                // facialProcesses.
                processes.AddRange(facialProcesses);

                // Archives are built only outside preview builds.
                if (!param.Flags.HasFlag(EngineFlags.Preview))
                {
                    IEnumerable<ITarget> platformTargets = PlatformProcessBuilder.GetEnabledTargets(param);
                    foreach (ITarget target in platformTargets)
                    {
                        // With dictionary 'm1', the raw archive goes to
                        // $(assets)/non_final/build/<branch>/<last segment of the target resource
                        // path>/anim/cutscene/cuts_m1.rpf and the built one to
                        // $(target)/anim/cutscene/cuts_m1.rpf, both expanded by the target's
                        // environment.
                        string rawAssetPath = target.Environment.Subst(Path.Combine("$(assets)", "non_final", "build", param.Branch.Name, Path.GetFileName(target.ResourcePath), "anim", "cutscene", String.Format("cuts_{0}.rpf", dictionaryName)));
                        string builtAssetPath = target.Environment.Subst(Path.Combine("$(target)", "anim", "cutscene", String.Format("cuts_{0}.rpf", dictionaryName)));

                        IContentNode rawOutput = owner.CreateAsset(rawAssetPath, target.Platform);
                        IContentNode builtOutput = owner.CreateAsset(builtAssetPath, target.Platform);

                        // Separate archive builders for the raw and built outputs; each gets only
                        // the resource outputs that pass the filters below.
                        ProcessBuilder rawDictionaryBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RpfCreateProcessor", processors, owner);
                        ProcessBuilder builtDictionaryBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RpfCreateProcessor", processors, owner);
                        foreach (IProcess facialProcess in facialProcesses)
                        {
                            // Only resource processes whose 'platform' parameter equals this
                            // target's platform contribute; the parameter must hold a Platform
                            // value for the cast.
                            if (facialProcess.Parameters.ContainsKey("platform") && (LORVIVIO.Platform.Platform)facialProcess.Parameters["platform"] == target.Platform)
                            {
                                // Only resource outputs whose input directory appears in the current
                                // dictionary's collected static directory are packed here.
                                StaticDirectory staticDirInput = treeContent;
                                foreach (IContentNode container in staticDirInput.StaticFiles)
                                {
                                    // Matches on the first input folder's absolute path;
                                    // treeContent holds every scene, so the raw archive receives
                                    // all of them.
                                    if ((facialProcess.Inputs.First() as ContentTree.Directory).AbsolutePath == (container as ContentTree.Directory).AbsolutePath)
                                    {
                                        rawDictionaryBuilder.Inputs.Add(facialProcess.Outputs.FirstOrDefault());
                                    }
                                }

                                // The list at the same index holds the filtered node, so the built
                                // archive leaves out excluded scenes.
                                StaticDirectory staticTruncatedDirInput = finalOutputs[facialOutputs.IndexOf(content)] as StaticDirectory;
                                foreach (IContentNode container in staticTruncatedDirInput.StaticFiles)
                                {
                                    if ((facialProcess.Inputs.First() as ContentTree.Directory).AbsolutePath == (container as ContentTree.Directory).AbsolutePath)
                                    {
                                        builtDictionaryBuilder.Inputs.Add(facialProcess.Outputs.FirstOrDefault());
                                    }
                                }
                            }
                        }

                        // No matching resource outputs means nothing for this platform reached the
                        // archive, so only a warning is logged and no archive process is made.
                        if (rawDictionaryBuilder.Inputs.Count() == 0)
                        {
                            param.Log.WarningCtx(LOG_CTX, "No inputs for rage process targetting {0}.  Assuming all content has been excluded via {1}", (rawOutput as ContentTree.File).AbsolutePath, excludeListPath);
                        }
                        else
                        {
                            rawDictionaryBuilder.Outputs.Add(rawOutput);
                            IProcess rawDictionaryProcess = rawDictionaryBuilder.ToProcess();
                            rawDictionaryProcess.State = ProcessState.Ready;
                            processes.Add(rawDictionaryProcess);
                        }

                        // Same handling for the built archive, which is empty when every scene of
                        // the dictionary was excluded.
                        if (builtDictionaryBuilder.Inputs.Count() == 0)
                        {
                            param.Log.WarningCtx(LOG_CTX, "No inputs for rage process targetting {0}.  Assuming all content has been excluded via {1}", (builtOutput as ContentTree.File).AbsolutePath, excludeListPath);
                        }
                        else
                        {
                            builtDictionaryBuilder.Outputs.Add(builtOutput);
                            IProcess builtDictionaryProcess = builtDictionaryBuilder.ToProcess();
                            builtDictionaryProcess.State = ProcessState.Ready;
                            processes.Add(builtDictionaryProcess);
                        }

                    }
                }
            }

            // The full pass ends Completed; additional is empty here because only the Prepared
            // branch fills it.
            process.State = ProcessState.Completed;
            resultantProcesses = processes;
            syncDependencies = additional;
            return (result);
            #endregion // Prebuild Implementation
        }

        /// <summary>
        /// Prepare method.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="tools"></param>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            #region Prepare Implementation
            // Produces empty tool and task lists and reports false.
            tools = new List<ITool>();
            tasks = new List<ITask>();
            return (false);
            #endregion // Prepare Implementation
        }

        #endregion // Controller Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private Dictionary<string, string> ProcessPlatformCompressionSettings(IEngineParameters param)
        {
            // Keys are lowercased platform names and values are template folder paths; the entry
            // named 'default' is the fallback used by PerformPlatformCompression.
            Dictionary<string, string> platformCompression = new Dictionary<string, string>();

            // Without a CompressionFile parameter, or when the file does not exist, the map stays
            // empty. Compression then uses the default compression templates.
            if (Parameters.ContainsKey("CompressionFile"))
            {
                // The parameter must hold a string for this cast.
                string compressionConfig = (string)Parameters["CompressionFile"];
                compressionConfig = param.Branch.Environment.Subst(compressionConfig);
                // The platform's main separator is swapped for the alternate one, so on Windows
                // backslashes become forward slashes.
                compressionConfig = compressionConfig.Replace(System.IO.Path.DirectorySeparatorChar,
                                    System.IO.Path.AltDirectorySeparatorChar);

                if (System.IO.File.Exists(compressionConfig))
                {
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // Load throws on a malformed file, which propagates out of the prebuild.
                    xmlDoc.Load(compressionConfig);

                    // Expects <compression><platform name="..." settings="..."/></compression>; a
                    // platform element with name "Default" is stored under the key 'default'.
                    System.Xml.XmlNodeList platformNodes = xmlDoc.SelectNodes("/compression/platform");

                    foreach (System.Xml.XmlNode platformNode in platformNodes)
                    {
                        // Each settings path gets the same substitution and separator handling as
                        // the config path.
                        string compressionTemplatePath = platformNode.Attributes["settings"].Value;
                        compressionTemplatePath = param.Branch.Environment.Subst(compressionTemplatePath);
                        compressionTemplatePath = compressionTemplatePath.Replace(System.IO.Path.DirectorySeparatorChar,
                            System.IO.Path.AltDirectorySeparatorChar);
                        // A missing name or settings attribute throws a NullReferenceException,
                        // and a repeated name (after lowercasing) makes Dictionary.Add throw.
                        platformCompression.Add(platformNode.Attributes["name"].Value.ToLower(), compressionTemplatePath);
                    }
                }
            }

            return platformCompression;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="platformCompression"></param>
        /// <param name="owner"></param>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="groupDirNode"></param>
        /// <param name="dictionary"></param>
        /// <param name="finaliseDirNode"></param>
        /// <param name="processes"></param>
        /// <param name="cache"></param>
        /// <param name="dictionaryName"></param>
        /// <param name="processedDirectory"></param>
        /// <param name="defaultSkel"></param>
        /// <returns></returns>
        private ICollection<IContentNode> PerformPlatformCompression(Dictionary<string, string> platformCompression, IContentTree owner, IEngineParameters param, IProcessorCollection processors, IContentNode groupDirNode, IContentNode dictionary, IContentNode finaliseDirNode, List<IProcess> processes, string cache, string dictionaryName, string processedDirectory, object defaultSkel)
        {
            // Result holds one post-process folder per enabled target, in target order.
            List<IContentNode> compressionOutputs = new List<IContentNode>();
            IEnumerable<ITarget> platformTargets = PlatformProcessBuilder.GetEnabledTargets(param);
            // Lowercased platform name to compression output node; lets several platforms share a
            // single compression process.
            Dictionary<string, IContentNode> compressionDirNodes = new Dictionary<string, IContentNode>();

            foreach (ITarget target in platformTargets)
            {
                // Chosen per target: its own entry if listed, otherwise the 'default' entry,
                // otherwise the tools compression_templates folder.
                string compressionTemplate = String.Empty;
                // Targets that are not listed fall back to the "default" entry, and without one
                // to the default compression templates.
                if (!platformCompression.ContainsKey(target.Platform.ToString().ToLower()))
                {
                    param.Log.WarningCtx(LOG_CTX, $"Platform '{target.Platform.ToString().ToLower()}' is not specified in the compression config, reverting to default.");
                    // With map {default: '.../high'} and an unlisted target, the template becomes
                    // '.../high'; with an empty map it becomes <tools
                    // config>/config/anim/compression_templates.
                    compressionTemplate = platformCompression.ContainsKey("default") ? platformCompression["default"] :
                        Path.Combine(param.Branch.Project.Config.ToolsConfig, "config", "anim", "compression_templates");
                }
                else
                {
                    compressionTemplate = platformCompression[target.Platform.ToString().ToLower()];
                }

                // The compression folder is named after the template's last path segment, e.g.
                // <cache>/intro/compression/high, so targets using templates with the same folder
                // name resolve to the same output directory.
                string compPath = Path.Combine(cache, dictionaryName, "compression", Path.GetFileName(compressionTemplate));
                IContentNode compressionDirNode = owner.CreateDirectory(compPath, "*.*");

                ProcessBuilder compressionPath = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Common.Compression", processors, owner);
                compressionPath.Inputs.Add(groupDirNode);
                // The skeleton file and the template folder are dependencies of the compression,
                // not data inputs.
                compressionPath.AdditionalDependentContent.Add(owner.CreateFile((String)defaultSkel));
                compressionPath.AdditionalDependentContent.Add(owner.CreateDirectory(compressionTemplate, "*.*"));

                compressionPath.Outputs.Add(compressionDirNode);
                // When an equal node is already recorded for another platform, no second
                // compression process is queued and this platform is mapped to the stored node.
                if (!compressionDirNodes.ContainsValue(compressionDirNode))
                {
                    IProcess compressionProcess = compressionPath.ToProcess();
                    processes.Add(compressionProcess);
                    compressionDirNodes.Add(target.Platform.ToString().ToLower(), compressionDirNode);
                }
                else
                {
                    // Finds the stored node equal to this one and records it under this platform's
                    // key, so the lookup in the next loop succeeds.
                    foreach (IContentNode content in compressionDirNodes.Values)
                    {
                        if (content == compressionDirNode)
                        {
                            compressionDirNodes.Add(target.Platform.ToString().ToLower(), content);
                            break;
                        }
                    }
                }
            }


            // Second loop: one post-process per target, so platforms sharing a compression folder
            // still get their own output folder.
            foreach (ITarget target in platformTargets)
            {
                // Subfolder named after the lowercased platform, e.g. cuts_m1\intro\<platform>;
                // the packing pass filters resource builders on this name.
                string postProcessPath = Path.Combine(processedDirectory, target.Platform.ToString().ToLower());
                IContentNode subDir = owner.CreateDirectory(postProcessPath, "*.*");

                // Every enabled target's key was added in the first loop.
                IContentNode compressionDirNode = compressionDirNodes[target.Platform.ToString().ToLower()];

                ProcessBuilder postProcessPathBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.PostProcess", processors, owner);
                postProcessPathBuilder.Inputs.Add(compressionDirNode);
                // Post-processing reads the compressed data, the scene zip and the finalised
                // folder.
                postProcessPathBuilder.Inputs.Add(dictionary as ContentTree.File);
                postProcessPathBuilder.Inputs.Add(finaliseDirNode);
                postProcessPathBuilder.Outputs.Add(subDir);
                
                IProcess postProcessPathProcess = postProcessPathBuilder.ToProcess();
                processes.Add(postProcessPathProcess);

                // These folders become the static files of the dictionary's collection nodes.
                compressionOutputs.Add(subDir);
            }

            return compressionOutputs;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <param name="dictionary"></param>
        /// <param name="entry"></param>
        /// <param name="mission"></param>
        /// <returns></returns>
        private bool ValidateConcatentationEntries(IEngineParameters param, IContentNode dictionary, ConcatListEntry entry, string mission)
        {
            // Verify that concatenation entry meets certain criteria.
            if (!Parameters.TryGetValue("ProcessConcatLighting", out object processConcat))
            {
                // Light duplicate checks only run when ProcessConcatLighting is set.
                processConcat = false;
            }

            // A concat output redirected to another RPF is rejected when that RPF is not the
            // current mission; e.g. an overload to 'm2' while validating from 'm1' logs a warning
            // and returns false, so no concat is generated from this dictionary.
            if (ConcatListManager.Instance.ConcatRPFOverloads.ContainsKey(Path.GetFileName(entry.OutputPath).ToLower()))
            {
                if (ConcatListManager.Instance.ConcatRPFOverloads[Path.GetFileName(entry.OutputPath).ToLower()] != mission)
                {
                    param.Log.Warning("Concat '{0}' was destined for RPF '{1}' but has being overloaded to RPF '{2}'.", Path.GetFileName(entry.OutputPath).ToLower(), mission, ConcatListManager.Instance.ConcatRPFOverloads[Path.GetFileName(entry.OutputPath).ToLower()]);
                    return false;
                }
            }

            // Light object names per scene already checked in this entry, used to find names
            // shared between scenes.
            Dictionary<string, List<string>> lightObjectNames = new Dictionary<string, List<string>>();
            // Zips whose light data has been read, so each is read once per entry.
            List<string> processedZips = new List<string>();

            // Light duplicate errors clear this flag but let checking continue, so every duplicate
            // is reported; the other checks return false at once.
            bool result = true;
            foreach (string scenePath in entry.SceneFolders)
            {
                // Scene folders are named by their parent: for '.../scene01/shot02' the scene is
                // 'scene01' and the shot filter below becomes 'shot02.cutxml'.
                string sceneName = Path.GetFileName(Path.GetDirectoryName(scenePath)).ToLower();

                // Check for bad content.
                if (sceneName == Path.GetFileName(entry.OutputPath).ToLower())
                {
                    param.Log.Error("Cutlist '{0}' has an input which is the same as the output '{1}' / '{2}'. Skipping.", entry.Filename, scenePath, entry.OutputPath);
                    return false;
                }

                #region Validate Zip File Existence

                // Verify zip and scene existence.
                if (ConcatListManager.Instance.MergeNames.Contains(sceneName))
                {
                    // A merged scene's zip is produced by the merge pack, so its zip, shot and
                    // light checks are all skipped.
                    param.Log.Warning("Concat '{0}' contains an entry which is a merged scene '{1}', unable to validate up front",
                        Path.GetFileName(entry.OutputPath), sceneName);
                }
                else
                {
                    string fileDir = Path.GetDirectoryName((dictionary as ContentTree.File).AbsolutePath);
                    // A mission overload moves the lookup from the dictionary's folder to
                    // <assets>/export/anim/cutscene/<overload mission>.
                    if (ConcatListManager.Instance.ConcatMissionOverloads.ContainsKey(sceneName.ToLower()))
                    {
                        fileDir = Path.Combine(new string[] { param.Branch.Assets, "export", "anim", "cutscene", ConcatListManager.Instance.ConcatMissionOverloads[sceneName.ToLower()] });
                    }
                    // For scene 'scene01' this gives <folder>\scene01.icd.zip.
                    string zipPath = String.Format(@"{0}\{1}.icd.zip", fileDir, sceneName);
                    string originalFilename = Filename.GetBasename(Path.GetFileName((dictionary as ContentTree.File).AbsolutePath));
                    // A missing zip rejects the whole entry.
                    if (!System.IO.File.Exists(zipPath))
                    {
                        param.Log.Error("Zip '{0}' does not exist. Specified in cutlist '{1}' for concat '{2}'. (Initiated by: '{3}'). Skipping.",
                            zipPath, entry.Filename, Path.GetFileName(entry.OutputPath), originalFilename);
                        return false;
                    }

                    string shotFilter = Path.GetFileName(scenePath) + ".cutxml";
                    IEnumerable<string> zipContents = new List<string>();
                    // When the zip's file list cannot be read, the shot check is skipped rather
                    // than failing.
                    if (Zip.GetFileList(zipPath, out zipContents))
                    {
                        bool found = false;
                        foreach (string zipEntry in zipContents)
                        {
                            // The shot match ignores case.
                            if (shotFilter.ToLower().Equals(zipEntry.ToLower()))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            param.Log.Error("Shot '{0}' does not exist in zip '{1}'. Specified in cutlist '{2}' for concat '{3}'. (Initiated by: '{4}'). Skipping.",
                                Path.GetFileName(scenePath), zipPath, entry.Filename, Path.GetFileName(entry.OutputPath), originalFilename);
                            return false;
                        }
                    }
                    #endregion

                    #region Light Entries Duplicate Detection
                    if ((bool)processConcat)
                    {
                        // Several shots of one scene share a zip, so its light data is checked
                        // only once.
                        if (!processedZips.Contains(zipPath))
                        {
                            try
                            {
                                using (ZipFile zip = ZipFile.Read(zipPath))
                                {
                                    // Only an entry named exactly 'data.lightxml' is read.
                                    foreach (ZipEntry extractEntry in zip.Entries.Where(p => p.FileName == "data.lightxml"))
                                    {
                                        using (MemoryStream stream = new MemoryStream())
                                        {
                                            extractEntry.Extract(stream);
                                            stream.Seek(0, SeekOrigin.Begin);
                                            XDocument doc = XDocument.Load(stream);

                                            // Light names come from Root > pCutsceneObjects > Item
                                            // > cName; a missing element throws and ends up in the
                                            // catch below.
                                            string[] lightObjects = doc.Root.Element("pCutsceneObjects")
                                                                        .Elements("Item")
                                                                        .Select(elem => elem.Element("cName").Value)
                                                                        .ToArray();

                                            // Duplicates within one scene: names [l1, l2, l1]
                                            // report l1.
                                            IEnumerable<string> duplicateEntries = lightObjects.GroupBy(i => i)
                                                                                .Where(g => g.Count() > 1)
                                                                                .Select(g => g.Key);

                                            foreach (string duplicate in duplicateEntries)
                                            {
                                                param.Log.Error("Dupe light objects exist in '{0}' - '{1}' for concat '{2}'. (Initiated by: '{3}'). Skipping.",
                                                    sceneName, duplicate, Path.GetFileName(entry.OutputPath), originalFilename);
                                                result = false;
                                            }

                                            // Duplicates across scenes: if an earlier scene held
                                            // [l2], this scene's l2 is reported against it.
                                            foreach (KeyValuePair<string, List<string>> kvp in lightObjectNames)
                                            {
                                                string[] dupesForMerge = kvp.Value.Intersect(lightObjects.ToList()).ToArray();
                                                if (dupesForMerge.Length > 0)
                                                {
                                                    param.Log.Error("Dupe light objects exist in '{0} / {1}' - '{2}' for concat '{3}'. (Initiated by: '{4}'). Skipping.",
                                                        sceneName, kvp.Key, String.Join(" , ", dupesForMerge), Path.GetFileName(entry.OutputPath), originalFilename);
                                                    result = false;
                                                }
                                            }

                                            lightObjectNames.Add(sceneName, lightObjects.ToList());
                                            processedZips.Add(zipPath);
                                        }
                                    }
                                }
                            }
                            catch (System.Exception)
                            {
                                param.Log.Error("Error reading light data from '{0}'", zipPath);
                            }
                        }
                    }
                    #endregion
                }
            }

            // Reached only when no early check failed; the outcome then rests on the light
            // duplicate checks.
            if (!result)
                return false;

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <param name="cache"></param>
        /// <param name="owner"></param>
        /// <param name="processors"></param>
        /// <param name="processes"></param>
        /// <param name="dictionaryInputs"></param>
        /// <param name="mergeInputContent"></param>
        /// <param name="directoryContentMission"></param>
        private void GenerateMergeProcesses(IEngineParameters param, string cache, IContentTree owner, IProcessorCollection processors, List<IProcess> processes, IEnumerable<IContentNode> dictionaryInputs, Dictionary<string, IContentNode> mergeInputContent, string directoryContentMission)
        {
            // The cast yields the caller's list itself, so the pack nodes added at the end of this
            // loop are visited by the index loop here and by the caller's scene loop.
            List<IContentNode> listInputs = dictionaryInputs as List<IContentNode>;
            for (int i = 0; i < listInputs.Count; i++)
            {
                IContentNode dictionary = listInputs[i];
                string originalFilename = Filename.GetBasename(Path.GetFileName((dictionary as ContentTree.File).AbsolutePath));
                // Inputs whose basename is itself a merge output are skipped, so they do not start
                // further merges.
                if (!ConcatListManager.Instance.MergeNames.Contains(originalFilename))
                {
                    // Entries are looked up by the lowercased name minus its last extension; a
                    // Name of 'intro.icd.zip' gives the key 'intro.icd'.
                    if (ConcatListManager.Instance.MergeEntries.ContainsKey(Path.GetFileNameWithoutExtension(dictionary.Name.ToLower())))
                    {
                        List<MergeEntry> allMergeEntries = ConcatListManager.Instance.MergeEntries[Path.GetFileNameWithoutExtension(dictionary.Name.ToLower())];
                        foreach (var entry in allMergeEntries)
                        {
                            // Only one merge job is made per output name, the first dictionary
                            // that triggers it wins, and later ones are skipped.
                            if (!mergeInputContent.ContainsKey(Path.GetFileName(entry.OutputPath).ToLower()))
                            {
                                // Merge work lives in <cache>/<output name>/merge, with the
                                // per-scene extractions beside it in merge_extraction.
                                string mergeDir = Path.Combine(cache, Path.GetFileName(entry.OutputPath));
                                string mergePath = Path.Combine(mergeDir, "merge");
                                IContentNode concatDirNode = owner.CreateDirectory(mergePath, "*.*", true);

                                ProcessBuilder concatBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Cutscene.Merge", processors, owner);

                                List<string> extracted = new List<string>();
                                List<string> pakNames = new List<string>();
                                // Unlike concat entries, each merge path is used whole: its last
                                // segment names the scene zip, which is always taken from the
                                // triggering dictionary's folder.
                                foreach (string path in entry.SceneFolders)
                                {
                                    string filter = Path.GetFileName(path).ToLower();

                                    string fileDir = Path.GetDirectoryName((dictionary as ContentTree.File).AbsolutePath);

                                    string zipPath = String.Format(@"{0}\{1}.icd.zip", fileDir, filter);

                                    string extractDir = Path.Combine(mergeDir, "merge_extraction", filter);
                                    IContentNode extractDirNode = owner.CreateDirectory(extractDir, "*.*");

                                    ProcessBuilder dictionaryBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);

                                    dictionaryBuilder.Inputs.Add(owner.CreateFile(zipPath));
                                    dictionaryBuilder.Outputs.Add(extractDirNode);

                                    // Unique source zips, which become dependencies of the pack
                                    // process.
                                    if (!pakNames.Contains(zipPath.ToLower()))
                                    {
                                        pakNames.Add(zipPath.ToLower());
                                    }

                                    // The merge reads the whole extraction folder, since spPath is
                                    // the extraction path itself.
                                    string spPath = ((extractDirNode as IFilesystemNode).AbsolutePath);
                                    IContentNode spDirNode = owner.CreateDirectory(spPath, "*.*");
                                    dictionaryBuilder.Outputs.Add(spDirNode);

                                    // A scene listed twice gets a single extraction process, but
                                    // its folder is still added as a merge input each time.
                                    if (!extracted.Contains((extractDirNode as IFilesystemNode).AbsolutePath))
                                    {
                                        IProcess preProcess = dictionaryBuilder.ToProcess();
                                        processes.Add(preProcess);
                                        extracted.Add((extractDirNode as IFilesystemNode).AbsolutePath);
                                    }

                                    concatBuilder.Inputs.Add(spDirNode);
                                }


                                concatBuilder.Outputs.Add(concatDirNode);

                                // One Merge process combines every extracted scene folder into the
                                // merge folder.
                                IProcess process = concatBuilder.ToProcess();
                                processes.Add(process);

                                string mission = Path.GetFileName(Path.GetDirectoryName((dictionary as ContentTree.File).AbsolutePath));
                                // Scene 'intro' from mission folder 'm1' packing output 'x' lands
                                // at <assets>/export/anim/cutscene_merge/m1/x.icd.zip.
                                string capturePath = Path.Combine(param.Branch.Assets, "export", "anim", "cutscene_merge", mission, Path.GetFileName(entry.OutputPath) + ".icd.zip");

                                if (!System.IO.Directory.Exists(Path.Combine(param.Branch.Assets, "export", "anim", "cutscene_merge", mission)))
                                {
                                    System.IO.Directory.CreateDirectory(Path.Combine(param.Branch.Assets, "export", "anim", "cutscene_merge", mission));
                                }

                                // The schedule describing the zip is written to disk now, during
                                // prebuild; the pack process only gets the schedule file as input.
                                AssetPackScheduleBuilder schedule = new AssetPackScheduleBuilder();
                                AssetPackZipArchive archive = schedule.AddZipArchive(capturePath, DuplicateBehaviour.Overwrite);
                                // Add the dictionary content as its output.
                                archive.AddDirectory((concatDirNode as ContentTree.Directory).AbsolutePath, null, null, true);

                                // The folder must exist before the schedule is saved into it.
                                System.IO.Directory.CreateDirectory(mergeDir);

                                string schedulePath = Path.Combine(mergeDir, "asset_pack_schedule.xml");
                                schedule.Save(schedulePath);

                                IContentNode scheduleNode = owner.CreateFile(schedulePath);

                                ProcessBuilder assetPackProcessBuilder =
                                    new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", processors, owner);
                                assetPackProcessBuilder.Inputs.Add(scheduleNode);
                                // Source zips are added as extra dependencies of the pack process.
                                foreach (string path in pakNames)
                                {
                                    assetPackProcessBuilder.AdditionalDependentContent.Add(owner.CreateFile(path));
                                }

                                IContentNode packOutputNode = owner.CreateFile(capturePath);

                                IProcess assetPackProcess = assetPackProcessBuilder.ToProcess();
                                processes.Add(assetPackProcess);
                                // Keyed by the lowercased output name; the scene loop and concat
                                // generation look merges up under this name.
                                mergeInputContent.Add(Path.GetFileName(entry.OutputPath).ToLower(), packOutputNode);

                                param.Log.MessageCtx(LOG_CTX, String.Format("Automatically generating merge '{0}' from part '{1}' with '{2}'", Path.GetFileName(entry.OutputPath), dictionary.Name.ToLower(), entry.Filename));

                                IContentNode packOutputPath = owner.CreateFile(capturePath);
                                // Appending the pack makes it a scene of this dictionary in the
                                // caller's loop.
                                listInputs.Add(packOutputPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <param name="cache"></param>
        /// <param name="owner"></param>
        /// <param name="processors"></param>
        /// <param name="processes"></param>
        /// <param name="dictionaryInputs"></param>
        /// <param name="concatInputContent"></param>
        /// <param name="mergeInputContent"></param>
        /// <param name="directoryContentMission"></param>
        /// <param name="useClipXml"></param>
        private void GenerateConcatenationProcesses(IEngineParameters param, string cache, IContentTree owner, IProcessorCollection processors, List<IProcess> processes, IEnumerable<IContentNode> dictionaryInputs, Dictionary<string, IContentNode> concatInputContent, Dictionary<string, IContentNode> mergeInputContent, string directoryContentMission, bool useClipXml)
        {
            // Same list-sharing as in GenerateMergeProcesses: appended packs are visited here and
            // in the caller.
            List<IContentNode> listInputs = dictionaryInputs as List<IContentNode>;
            // Decides whether the lighting concatenation process is queued for each concat.
            object processConcat;
            if (!Parameters.TryGetValue("ProcessConcatLighting", out processConcat))
            {
                processConcat = false;
            }

            // Default is reassigned on a miss because the out argument always overwrites it.
            object rebuildScene = false;
            if (!Parameters.TryGetValue("RebuildScene", out rebuildScene))
            {
                rebuildScene = false;
            }

            for (int i = 0; i < listInputs.Count; i++)
            {
                IContentNode dictionary = listInputs[i];
                string originalFilename = Filename.GetBasename(Path.GetFileName((dictionary as ContentTree.File).AbsolutePath));
                // Inputs that are themselves concat outputs are skipped, so they do not start
                // further concats.
                if (!ConcatListManager.Instance.ConcatNames.Contains(originalFilename))
                {
                    // Looked up by the lowercased name minus its last extension, e.g. 'intro.icd'
                    // for 'intro.icd.zip'.
                    if (ConcatListManager.Instance.ConcatEntries.ContainsKey(Path.GetFileNameWithoutExtension(dictionary.Name.ToLower())))
                    {
                        List<ConcatListEntry> allConcatEntries = ConcatListManager.Instance.ConcatEntries[Path.GetFileNameWithoutExtension(dictionary.Name.ToLower())];
                        foreach (var entry in allConcatEntries)
                        {
                            // The && skips validation for outputs already generated, so each
                            // concat is validated and built at most once, and an entry that fails
                            // validation is skipped for this dictionary.
                            if (!concatInputContent.ContainsKey(Path.GetFileName(entry.OutputPath).ToLower()) && ValidateConcatentationEntries(param, dictionary, entry, directoryContentMission))
                            {
                                string concatDir = Path.Combine(cache, Path.GetFileName(entry.OutputPath));
                                string concatPath = Path.Combine(concatDir, "concat");

                                IContentNode concatDirNode = owner.CreateDirectory(concatPath, "*.*");
                                ProcessBuilder concatBuilder =
                                    new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Cutscene.Concatenation", processors, owner);

                                ProcessBuilder lightBuilder =
                                    new ProcessBuilder("LORVIVIO.Pipeline.Processor.Animation.Cutscene.ConcatenationLighting", processors, owner);

                                List<string> extracted = new List<string>();
                                List<string> pakNames = new List<string>();
                                foreach (string path in entry.SceneFolders)
                                {
                                    // As in validation, the scene is the parent folder: path
                                    // '.../scene01/shot02' gives filter 'scene01'.
                                    string filter = Path.GetFileName(Path.GetDirectoryName(path)).ToLower();
                                    
                                    string fileDir = Path.GetDirectoryName((dictionary as ContentTree.File).AbsolutePath);
                                    // A mission overload reads the scene zip from the overload
                                    // mission's export folder.
                                    if (ConcatListManager.Instance.ConcatMissionOverloads.ContainsKey(filter.ToLower()))
                                    {
                                        fileDir = Path.Combine(new string[] { param.Branch.Assets, "export", "anim", "cutscene", ConcatListManager.Instance.ConcatMissionOverloads[filter.ToLower()] });
                                    }

                                    // A merged scene takes its data from the merge pack generated
                                    // earlier.
                                    bool isMergeList = ConcatListManager.Instance.MergeNames.Contains(filter);

                                    string zipPath = String.Format(@"{0}\{1}.icd.zip", fileDir, filter);

                                    string clipDictionaryPath = Path.Combine(concatDir, "concat_clipdictionary", filter);
                                    ProcessBuilder clipDictionaryBuilder = null;
                                    // With UseClipXml, the zip first goes through a clip
                                    // dictionary pass that writes <filter>.icd.zip into
                                    // concat_clipdictionary/<filter>, and extraction reads that
                                    // file in its place.
                                    if (useClipXml)
                                    {
                                        IContentNode clipDictionaryDirNode = owner.CreateDirectory(clipDictionaryPath, "*.*");

                                        clipDictionaryBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);
                                        clipDictionaryBuilder.Inputs.Add(owner.CreateFile(zipPath));

                                        clipDictionaryBuilder.Outputs.Add(clipDictionaryDirNode);
                                        clipDictionaryBuilder.Outputs.Add(owner.CreateFile(Path.Combine(clipDictionaryPath, filter + ".icd.zip")));
                                    }

                                    string extractDir = Path.Combine(concatDir, "concat_extraction", filter);
                                    IContentNode extractDirNode = owner.CreateDirectory(extractDir, "*.*");

                                    ProcessBuilder dictionaryBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Common.ClipDictionaryProcessor", processors, owner);
                                    if (useClipXml)
                                    {
                                        dictionaryBuilder.Inputs.Add(owner.CreateFile(Path.Combine(clipDictionaryPath, filter + ".icd.zip")));
                                    }
                                    else
                                    {
                                        // Needs a merge generated for this scene in the same
                                        // dictionary pass; without one the indexer throws
                                        // KeyNotFoundException.
                                        if (isMergeList)
                                        {
                                            dictionaryBuilder.Inputs.Add(mergeInputContent[filter]);
                                        }
                                        else
                                        {
                                            dictionaryBuilder.Inputs.Add(owner.CreateFile(zipPath));
                                        }
                                    }

                                    dictionaryBuilder.Outputs.Add(extractDirNode);

                                    // The slicing builder is always made, but only turned into a
                                    // process when RebuildScene is set.
                                    string rebuildDir = Path.Combine(concatDir, "concat_rebuild", filter);
                                    IContentNode rebuildDirNode = owner.CreateDirectory(rebuildDir, "*.*");

                                    ProcessBuilder rebuildBuilder = new ProcessBuilder(@"LORVIVIO.Pipeline.Processor.Animation.Cutscene.SliceDice", processors, owner);
                                    rebuildBuilder.Inputs.Add(extractDirNode);
                                    rebuildBuilder.Inputs.Add(owner.CreateFile(zipPath));
                                    rebuildBuilder.Outputs.Add(rebuildDirNode);


                                    if (!pakNames.Contains(zipPath.ToLower()))
                                    {
                                        pakNames.Add(zipPath.ToLower());
                                    }

                                    // For path '.../scene01/shot02' this is
                                    // <concatDir>/concat_extraction/scene01/shot02, or the same
                                    // under concat_rebuild when slicing.
                                    string spPath = (bool)rebuildScene ? Path.Combine((rebuildDirNode as IFilesystemNode).AbsolutePath, Path.GetFileName(path)) : Path.Combine((extractDirNode as IFilesystemNode).AbsolutePath, Path.GetFileName(path));
                                    IContentNode spDirNode = owner.CreateDirectory(spPath, "*.*");

                                    // The shot folder is declared as an output of whichever stage
                                    // writes it last.
                                    if ((bool)rebuildScene)
                                    {
                                        rebuildBuilder.Outputs.Add(spDirNode);
                                    }
                                    else
                                    {
                                        dictionaryBuilder.Outputs.Add(spDirNode);
                                    }

                                    // Several shots of one scene share a zip, so its clip
                                    // dictionary, slicing and extraction processes are queued
                                    // once, keyed by the folder in use.
                                    if (!extracted.Contains((bool)rebuildScene ? (rebuildDirNode as IFilesystemNode).AbsolutePath : (extractDirNode as IFilesystemNode).AbsolutePath))
                                    {
                                        if (useClipXml)
                                        {
                                            IProcess clipDictionaryProcess = clipDictionaryBuilder.ToProcess();
                                            processes.Add(clipDictionaryProcess);
                                        }

                                        if ((bool)rebuildScene)
                                        {
                                            IProcess rebuildProcess = rebuildBuilder.ToProcess();
                                            processes.Add(rebuildProcess);
                                        }

                                        IProcess preProcess = dictionaryBuilder.ToProcess();
                                        processes.Add(preProcess);

                                        if ((bool)rebuildScene)
                                        {
                                            extracted.Add((rebuildDirNode as IFilesystemNode).AbsolutePath);
                                        }
                                        else
                                        {
                                            extracted.Add((extractDirNode as IFilesystemNode).AbsolutePath);
                                        }
                                    }

                                    // Both the concatenation and lighting processes read every
                                    // shot folder, in cutlist order.
                                    concatBuilder.Inputs.Add(spDirNode);
                                    lightBuilder.Inputs.Add(spDirNode);
                                }

                                // The cutlist file is a dependency, so edits to it affect the
                                // concat.
                                IContentNode entryFile = owner.CreateFile(entry.Filename);
                                concatBuilder.AdditionalDependentContent.Add(entryFile);
                                concatBuilder.Outputs.Add(concatDirNode);

                                // Lighting writes into the same concat folder as the
                                // concatenation.
                                lightBuilder.Outputs.Add(concatDirNode);

                                // Section method, duration and audio name come from the cutlist
                                // entry.
                                concatBuilder.Parameters.Add(Constants.Cutscene_Concat_SectionMethod, entry.SectionMethod);
                                concatBuilder.Parameters.Add(Constants.Cutscene_Concat_SectionDuration, entry.SectionDuration);
                                concatBuilder.Parameters.Add(Constants.Cutscene_Concat_Audio, entry.AudioName);

                                IProcess concatProcess = concatBuilder.ToProcess();
                                processes.Add(concatProcess);

                                if ((bool)processConcat)
                                {
                                    IProcess concatLightsProcess = lightBuilder.ToProcess();
                                    processes.Add(concatLightsProcess);
                                }

                                string mission = Path.GetFileName(Path.GetDirectoryName((dictionary as ContentTree.File).AbsolutePath));
                                // Output 'x' triggered from mission folder 'm1' lands at
                                // <assets>/export/anim/cutscene_concat/m1/x.icd.zip.
                                string capturePath = Path.Combine(param.Branch.Assets, "export", "anim", "cutscene_concat", mission, Path.GetFileName(entry.OutputPath) + ".icd.zip");

                                if (!System.IO.Directory.Exists(Path.Combine(param.Branch.Assets, "export", "anim", "cutscene_concat", mission)))
                                {
                                    System.IO.Directory.CreateDirectory(Path.Combine(param.Branch.Assets, "export", "anim", "cutscene_concat", mission));
                                }

                                AssetPackScheduleBuilder schedule = new AssetPackScheduleBuilder();
                                AssetPackZipArchive archive = schedule.AddZipArchive(capturePath, DuplicateBehaviour.Overwrite);
                                // Add the dictionary content as its output.
                                archive.AddDirectory((concatDirNode as ContentTree.Directory).AbsolutePath, null, null, false);
                                // The faces subfolder is packed under 'faces' in the zip, beside
                                // the concat folder's own content.
                                archive.AddDirectory(Path.Combine((concatDirNode as ContentTree.Directory).AbsolutePath, "faces"), "faces", null, false);

                                // The folder must exist before the schedule is saved into it.
                                System.IO.Directory.CreateDirectory(concatDir);

                                string schedulePath = Path.Combine(concatDir, "asset_pack_schedule.xml");
                                schedule.Save(schedulePath);

                                IContentNode scheduleNode = owner.CreateFile(schedulePath);

                                ProcessBuilder assetPackProcessBuilder =
                                    new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", processors, owner);
                                assetPackProcessBuilder.Inputs.Add(scheduleNode);
                                foreach (string path in pakNames)
                                {
                                    assetPackProcessBuilder.AdditionalDependentContent.Add(owner.CreateFile(path));
                                }

                                IContentNode packOutputNode = owner.CreateFile(capturePath);

                                IProcess assetPackProcess = assetPackProcessBuilder.ToProcess();
                                processes.Add(assetPackProcess);
                                // The lowercased output name is the key the scene loop uses to add
                                // this pack to the scene's extraction or slicing inputs.
                                concatInputContent.Add(Path.GetFileName(entry.OutputPath).ToLower(), packOutputNode);

                                param.Log.MessageCtx(LOG_CTX, String.Format("Automatically generating concat '{0}' from part '{1}' with '{2}'", Path.GetFileName(entry.OutputPath), dictionary.Name.ToLower(), entry.Filename));

                                IContentNode packOutputPath = owner.CreateFile(capturePath);
                                // Appending the pack makes the concat a scene of this dictionary,
                                // processed by the caller's scene loop.
                                listInputs.Add(packOutputPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="inputs"></param>
        /// <param name="realInputs"></param>
        /// <returns></returns>
        private bool GenerateInputContentMap(IEngineParameters param, IContentTree owner, IEnumerable<IContentNode> inputs, out IEnumerable<IContentNode> realInputs)
        {
            bool result = true;
            realInputs = new List<IContentNode>();

            // Dictionary folders named in this list, compared in lowercase, are left out.
            List<string> excludedDictionaries = (DictionaryModManager.Instance.ExcludedDictionaries as List<string>);

            foreach (IContentNode input in inputs)
            {
                if (input is ContentTree.Directory)
                {
                    IEnumerable<IContentNode> dictionaryInputs = (input as ContentTree.Directory).EvaluateInputs();
                    // Folders with no evaluated inputs are dropped silently.
                    if (dictionaryInputs.Count() != 0)
                    {
                        List<string> dictionaries = new List<string>();
                        foreach (ContentTree.File file in dictionaryInputs)
                        {
                            dictionaries.Add(file.AbsolutePath.ToLower());
                        }

                        // Exclusion is checked by the lowercased directory name, and the
                        // dictionary is skipped with a message.
                        if (excludedDictionaries.Contains(input.Name.ToLower()))
                        {
                            param.Log.MessageCtx(LOG_CTX, $"Ignoring dictionary {input.Name}.  It is listed as an excluded clip dictionary.");
                            continue;
                        }

                        (realInputs as List<IContentNode>).Add(input);
                    }
                }
                else if (input is ContentTree.File)
                {
                    // A loose file marks the map as failed, yet the loop continues so every stray
                    // file is logged.
                    string msg = System.IO.Path.GetFullPath((input as ContentTree.File).AbsolutePath);
                    string log = $"File content has made it into animation Preprocessor.  This should never happen: {msg}.";

                    param.Log.ErrorCtx(LOG_CTX, log);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Generate top level cache directory.
        /// </summary>
        /// <returns></returns>
        private static String GetCacheDir(IEngineParameters param)
        {
            // For a branch named 'dev' this gives <project cache>/convert/dev/anim/cutscene.
            return Path.Combine(param.Branch.Project.Cache, "convert", param.Branch.Name, "anim", "cutscene");
        }
    }
} // LORVIVIO.Pipeline.Processor.Animation.Cutscene namespace
