/*
 * Processes a cutscene RPF build job from start to finish. It syncs to the triggering changelist
 * and finds the project and branch that own the triggering files. It then gathers zipped cutscene
 * data into the branch export folder, either by zipping the directory that holds the cutscene part
 * file or by copying the triggering zips directly. The asset pipeline engine builds those zips,
 * and the resulting .rpf files are published with a changelist description built from the job's
 * build tokens. Before the build, the engine calls BuildOutputCallback, which fills the shared
 * OutputFiles state that Process later narrows to .rpf files. Log, CurrentJob and OutputFiles are
 * instance state set during Process, so one processor instance handles one job at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Batch;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Notifications;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Engine;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.SourceControl.Perforce;

using LORVIVIO.Pipeline.Automation.Common;

using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Job processor for the CutSceneRPFBuilder capability; its folder, path and platform settings
    /// come from the Parameters dictionary supplied through the base class.
    /// </summary>
    internal sealed class CutSceneRPFBuilderJobProcessor : JobProcessorBase, IJobProcessor
    {
        private static readonly String LOG_CTX = "Cutscene RPF Builder Job Processor";  
        /// <summary>
        /// Percent-encoded form of the '@' character.
        /// </summary>
        private static readonly String P4_AT_SYMBOL = "%40";


        /// <summary>
        /// Only the presence of this key matters: Process treats the run as a dev run whenever
        /// Parameters contains it, whatever its value.
        /// </summary>
        private const String PARAM_DEV = "dev";
        /// <summary>
        /// Keys into Parameters; the values for these four are read in the constructor or in
        /// Process.
        /// </summary>
        private static readonly String PARAM_VALID_SUBMISSION_PATHS = "Valid Submission Paths";
        private static readonly String PARAM_TARGET_FOLDER = "Target Folder";
        private static readonly String PARAM_PUBLISH_FOLDER = "Publish Folder";
        private static readonly String PARAM_PLATFORMS = "Platforms";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CutSceneRPFBuilderJobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.CutSceneRPFBuilder, uploadConsumer, null, null, null, true)
        {
            // The parameter is read as a sequence of objects, and OfType silently drops any entry
            // that is not a string.
            this.ValidSubmissionPaths = ((IEnumerable<Object>)Parameters[PARAM_VALID_SUBMISSION_PATHS]).OfType<String>().ToList();
            // Target and publish folders are stored unexpanded; Process substitutes their
            // environment variables against the matched branch just before publishing.
            this.TargetFolder = (String)Parameters[PARAM_TARGET_FOLDER];
            this.PublishFolder = (String)Parameters[PARAM_PUBLISH_FOLDER];
        }
   


        private String BuildContext
        {
            get;
            set;
        }

        private IDictionary<String, String> BuildEnvironment
        {
            get;
            set;
        }

        /// <summary>
        /// Set at the start of Process and cleared in its finally block; SyncFiles reads its ID for
        /// its warning message.
        /// </summary>
        private CutSceneRPFBuilderJob CurrentJob
        {
            get;
            set;
        }

        private IEnumerable<String> LocalPathsScmAdd
        {
            get;
            set;
        }

        /// <summary>
        /// Per-job universal log assigned in Process; P4SilentRun and BuildOutputCallback write to
        /// this property.
        /// </summary>
        private IUniversalLog Log
        {
            get;
            set;
        }

        /// <summary>
        /// Each entry is expanded against the branch environment in BuildOutputCallback and then
        /// used as a case-insensitive path prefix.
        /// </summary>
        private IEnumerable<String> ValidSubmissionPaths
        {
            get;
            set;
        }
        /// <summary>
        /// Filled by BuildOutputCallback with engine outputs that fall under a valid submission
        /// path, then reduced by Process to .rpf files before publishing.
        /// </summary>
        private IEnumerable<String> OutputFiles
        {
            get;
            set;
        }
        private string TargetFolder
        {
            get;
            set;
        }

        private string PublishFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Runs one job and returns a SubmittedChangelistJobResult, or null when the job is not a
        /// CutSceneRPFBuilderJob, has no files trigger, or its files do not form exactly one batch.
        /// </summary>
        public override IJobResult Process(IJob job)
        {
            // Starts as failed with changelist -1; the number is overwritten only when Publish
            // runs.
            SubmittedChangelistJobResult result = new SubmittedChangelistJobResult(
                job.ID, false, -1);

            // bSuccess is the final verdict: it is ANDed with the engine build result, cleared
            // when no .rpf remains, and cleared when the merged log file contains errors.
            bool bSuccess = true;
            bool isDev = this.Parameters.ContainsKey(PARAM_DEV);            
            // The Perforce connection is disposed when the using block exits, including on the
            // early returns inside it.
            using (P4 p4 = this.Options.Config.Project.SCMConnect())
            {
                if (!(job is CutSceneRPFBuilderJob))
                    return (null);

                this.CurrentJob = (CutSceneRPFBuilderJob)job;
                Init(job);
                // A per-job log file named after the job ID is attached; the finally block flushes
                // and closes it before the logs are merged and uploaded.
                IUniversalLog assetPackLog = LogFactory.CreateUniversalLog("cutscene_rpf_builder_process");
                IUniversalLogTarget target = LogFactory.CreateUniversalLogFile(String.Format("process_{0}", CurrentJob.ID), assetPackLog);
                this.Log = assetPackLog;
                // exportPath stays empty until a scene folder is chosen, so the finally block
                // reverts nothing for jobs that fail before that point.
                String exportPath = String.Empty;
                try
                {
                    List<String> configsToBuild = new List<String>();
                    IEnumerable<IOutput> outputs = new List<IOutput>();
                    TimeSpan duration = new TimeSpan();

                    IEnumerable<String> triggeringFiles = TriggerHelper.TriggeringFiles(this.CurrentJob.Trigger);
                    if (!triggeringFiles.Any())
                    {
                        Log.ErrorCtx(LOG_CTX, "Unsupported trigger attached to job.  Must contain a FilesTrigger");
                        return (null);
                    }
                    // Sync happens before the file mappings are created, so the local files read
                    // below match the triggering changelist.
                    SyncToCL(assetPackLog, p4, CurrentJob, isDev);

                    // Only the first triggering file's local path is used to pick the project and
                    // branch.
                    IEnumerable<FileMapping> assetFiles = FileMapping.Create(p4, triggeringFiles.ToArray());
                    // Zip mode is chosen if any triggering file ends in ".zip", with a
                    // case-sensitive match; for example, a trigger of a.cutxml and b.zip takes the
                    // zip branch.
                    bool isZipped = TriggerHelper.TriggeringFiles(job.Trigger).Any(f => f.EndsWith(".zip"));
                    List<String> zipsToCopy = new List<string>();
                    String animName = string.Empty;
                    string assetPath = System.IO.Path.GetFullPath(assetFiles.First().LocalFilename);
                    IProject theProject = null;
                    IBranch theBranch = null;                
                    // Picks the first project that has a branch of the configured name whose asset
                    // root prefixes the asset path, ignoring case; the iteration order of
                    // AllProjects decides between several matches.
                    foreach (KeyValuePair<String, IProject> project in this.Options.Config.AllProjects())
                    {
                        if (project.Value.Branches.ContainsKey(this.Options.Branch.Name))
                        {
                            Log.Message(project.Value.Branches[this.Options.Branch.Name].Assets);
                        }
                        if (project.Value.Branches.ContainsKey(this.Options.Branch.Name) && assetPath.StartsWith(project.Value.Branches[this.Options.Branch.Name].Assets,StringComparison.InvariantCultureIgnoreCase))
                        {
                            theProject = project.Value;
                            theBranch = theProject.Branches[this.Options.Branch.Name];
                            break;
                        }
                    }
                    if (theProject == null || theBranch == null)
                    {
                        Log.ErrorCtx(LOG_CTX, "Can't find a project or branch");
                        result.Succeeded = false;
                        return result;
                    }
                    IEnumerable<String> animBuildTokens = FindBuildTokens(Log, job, BuildToken.AnimationName);
                    if (animBuildTokens == null || !animBuildTokens.Any())
                    {
                        Log.ErrorCtx(LOG_CTX, "No animation name specified");
                        result.Succeeded = false;
                        return result;
                    }
                    // Only the first token value is used; a null or empty first value fails the
                    // job.
                    animName = animBuildTokens.FirstOrDefault();

                    if (string.IsNullOrEmpty(animName))
                    {
                        result.Succeeded = false;
                        Log.ToolErrorCtx(LOG_CTX, "No animation name found");
                        return result;
                    }
                    if (!isZipped)
                    {
                        // Takes the first mapping whose name ends in "cutpart" or "cutxml"; the
                        // match is case-sensitive and needs no dot.
                        FileMapping partFile = assetFiles.Where(f => f.LocalFilename.EndsWith("cutpart") || f.LocalFilename.EndsWith("cutxml")).FirstOrDefault();
                        String partFilename = string.Empty;
                        if (partFile == null)
                        {
                            result.Succeeded = false;
                            Log.ToolErrorCtx(LOG_CTX, "Couldn't find .cutpart file");
                            return result;
                        }
                        partFilename = partFile.LocalFilename;
                        if (string.IsNullOrEmpty(animName))
                        {
                            result.Succeeded = false;
                            Log.ToolErrorCtx(LOG_CTX, "No animation name found");
                            return result;
                        }
                        String authoringScene = FindBuildTokens(Log, job, BuildToken.CutSceneName).FirstOrDefault();

                        // Export folder is $(export)\anim\cutscene\<scene>, expanded against the
                        // matched branch; for example, with $(export) = X:\export and scene intro
                        // it becomes X:\export\anim\cutscene\intro.
                        exportPath = Path.Combine(theBranch.Environment.Subst("$(export)"), "anim", "cutscene", authoringScene);
                        
                        // Clearing the folder first keeps zips from earlier runs out of this
                        // build; a failed delete only logs a warning and the job carries on.
                        if(System.IO.Directory.Exists(exportPath))
                        {
                            try
                            {
                                System.IO.Directory.Delete(exportPath, true);
                            }
                            catch(Exception ex)
                            {
                                Log.WarningCtx(LOG_CTX, "Failed to delete {0} - {1}", exportPath, ex.ToString());
                            }
                        }
                        // The destination name is <anim>.icd.zip; for example, animation intro_a
                        // gives intro_a.icd.zip inside the export folder.
                        String zipFileName = Path.Combine(exportPath, String.Format("{0}.icd.zip", animName));
                        // ZipDirectory zips the whole directory that holds the part file; an empty
                        // return skips the copy, which leaves zipsToCopy empty and fails the job
                        // below.
                        String zipFilePath = ZipDirectory(Log, animName, Path.GetDirectoryName(partFilename));
                        if (!string.IsNullOrEmpty(zipFilePath))
                        {
                            // Recreates the folder deleted above so that the copy target exists.
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(zipFileName));
                            Log.MessageCtx(LOG_CTX, "Copying zip {0} => {1}", zipFilePath, zipFileName);
                            System.IO.File.Copy(zipFilePath, zipFileName, true);
                            zipsToCopy.Add(zipFileName);
                        }
                    }
                    else
                    {
                        IEnumerable<FileMapping> fileMappings = FileMapping.Create(p4, TriggerHelper.TriggeringFiles(job.Trigger).ToArray());
                        foreach (FileMapping fileMapping in fileMappings)
                        {
                            string assetFile = fileMapping.LocalFilename;
                            String authoringScene = FindBuildTokens(Log, job, BuildToken.CutSceneName).FirstOrDefault();

                            exportPath = Path.Combine(theBranch.Environment.Subst("$(export)"), "anim", "cutscene", authoringScene);
                            // The folder is cleared only before the first zip is copied, so zips
                            // already copied in this loop survive; every iteration uses the same
                            // scene token and therefore the same folder.
                            if (zipsToCopy.Count == 0 && System.IO.Directory.Exists(exportPath))
                            {
                                try
                                {
                                    System.IO.Directory.Delete(exportPath, true);
                                }
                                catch (Exception ex)
                                {
                                    Log.WarningCtx(LOG_CTX, "Failed to delete {0} - {1}", exportPath, ex.ToString());
                                }
                            }
                            // Each copy keeps its source base name; for example, trigger file
                            // scene.zip becomes scene.icd.zip.
                            String zipFileName = Path.Combine(exportPath, String.Format("{0}.icd.zip", Path.GetFileNameWithoutExtension(assetFile)));
                            Log.MessageCtx(LOG_CTX, "Copying zip {0} => {1}", assetFile, zipFileName);
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(zipFileName));
                            System.IO.File.Copy(assetFile, zipFileName, true);
                            zipsToCopy.Add(zipFileName);
                        }
                    }
                    // With nothing to build, the job fails and the export folder is reverted at
                    // once; the finally block then reverts it again.
                    if (zipsToCopy.Count == 0)
                    {
                        result.Succeeded = false;
                        Log.ToolErrorCtx(LOG_CTX, "No zip files specified");
                        RevertFiles(Log, p4, exportPath);
                        return result;
                    }
                    // The build runs on the zip copies in the export folder, not on the triggering
                    // files themselves.
                    assetFiles = FileMapping.Create(p4, zipsToCopy.ToArray());
                    ProcessorCollection pc = new ProcessorCollection(this.Options.Config);

                    // Switches the configuration's DLC context to match the project; the call
                    // after the using block resets it to null.
                    if (theProject.IsDLC)
                    {
                        this.Options.Config.SwitchDLC(theProject.Name);
                    }
                    else
                    {
                        this.Options.Config.SwitchDLC(null);
                    }

                    IDictionary<ProjectBatchKey, IEnumerable<FileMapping>> batchedFiles;
                    batchedFiles = ProjectBatcher.Batch(assetFiles, this.Options, assetPackLog);
                    ProjectBatcher.DisplayBatched(assetFiles, batchedFiles, assetPackLog);
                    // Returns null rather than a failed result when validation rejects the
                    // batching.
                    if (!this.ValidateBatchedFiles(assetPackLog, batchedFiles, assetFiles))
                    {
                        RevertFiles(Log, p4, exportPath);
                        return null;
                    }               
                    // Validation guarantees exactly one batch, so the first key and the first
                    // value belong to that batch.
                    ProjectBatchKey firstKey = batchedFiles.Keys.First();
                    IEnumerable<FileMapping> filesForKey = batchedFiles.Values.First();
                    IContentTree tree = Factory.CreateTree(firstKey.Branch);
                    foreach (FileMapping mapping in filesForKey)
                    {
                        configsToBuild.Add(mapping.LocalFilename);
                        string depotPath = mapping.DepotFilename;
                    }

                    Log.ProfileCtx(LOG_CTX, "Asset Pipeline Engine Starting.");
                    // ProcessedAt marks the build start; ProcessAndUploadMonitorLog compares the
                    // monitor file's write time against it.
                    CurrentJob.ProcessedAt = DateTime.UtcNow;
                    try
                    {
                        // The platforms value is split on commas and semicolons; for example,
                        // "A,B;C" gives three entries, and a trailing separator adds an empty
                        // entry that is also passed to PlatformFromString.
                        string[] strings = ((string)Parameters[PARAM_PLATFORMS]).Split(new Char[] { ',', ';' });
                        IEnumerable<LORVIVIO.Platform.Platform> platforms = strings.Select(s => PlatformUtils.PlatformFromString(s));
                        EngineCallbackUserData userData = new EngineCallbackUserData(assetPackLog, p4);
                        IEngineDelegate engineDelegate = new EngineDelegate();
                        // The same user data object, carrying the job log and the Perforce
                        // connection, is given to both the pre-build and post-build stages.
                        engineDelegate.PreBuildUserData = userData;
                        engineDelegate.PostBuildUserData = userData;
                        // BuildOutputCallback runs before the build and replaces OutputFiles with
                        // the outputs that pass the submission path filter.
                        engineDelegate.PreBuildCallback += BuildOutputCallback;
                        Engine.Engine2 assetBuilder = new Engine.Engine2(firstKey.Branch, this.CurrentJob.EngineFlags, platforms, engineDelegate);
                        bSuccess = bSuccess && assetBuilder.Build(configsToBuild, out outputs, out duration);
                        engineDelegate.PostBuildCallback -= BuildOutputCallback;
                    }
                    catch (Exception ex)
                    {
                        Log.ToolException(ex, "An unhandled exception occured during engine creation/build: {0}", ex.Message);
                        bSuccess = false;
                    }
                    Log.ProfileEnd();
                    if (OutputFiles.Count() > 0)
                    {
                        List<String> toDel = OutputFiles.ToList();
                        // Walks from the end so that RemoveAt does not shift entries not yet
                        // visited, keeping only .rpf paths matched case-insensitively; for
                        // example, [a.rpf, b.xml] becomes [a.rpf].
                        for(int i = toDel.Count() - 1; i >= 0; --i)
                        {
                            if (!(Path.GetExtension(toDel.ElementAt(i)).Equals(".rpf", StringComparison.OrdinalIgnoreCase)))
                            {
                                toDel.RemoveAt(i);
                            }

                            // If the list empties during the walk, no .rpf was produced for this
                            // scene, so the error is logged and the job is marked failed.
                            if(toDel.Count() == 0)
                            {
                                Log.ErrorCtx(LOG_CTX, "Content Tree not set up correctly for this scene ({0}), no rpf generated.", animName);
                                bSuccess = false;
                            }                        
                        }
                        OutputFiles = toDel;
                    }
                    // Publishing happens only when .rpf outputs remain and nothing so far has
                    // failed.
                    if (OutputFiles.Count() > 0 && bSuccess!=false )
                    {
                        // Expands the configured folders against the matched branch environment.
                        String publishFolder = theBranch.Environment.Subst(PublishFolder);
                        String targetFolder = theBranch.Environment.Subst(TargetFolder);

                        Log.MessageCtx(LOG_CTX, "Target Folder {0}", targetFolder);
                        Log.MessageCtx(LOG_CTX, "Publish Folder {0}", publishFolder);
                        
                        string cutSceneName = string.Empty;
                        string branchCL = string.Empty;
                        string sceneXMLPath = string.Empty;
                        string animDictionary = string.Empty;
                        string vglFile = string.Empty;
                        string sceneScriptData = string.Empty;
                        string ccsData = string.Empty;
                        IEnumerable<String> buildTokensCutSceneName = FindBuildTokens(Log, job, BuildToken.CutSceneNameForShotgun);
                        IEnumerable<String> buildTokensBranchChangelist = FindBuildTokens(Log, job, BuildToken.BranchChangelist);
                        IEnumerable<String> buildVGLFile = FindBuildTokens(Log, job, BuildToken.SceneVGLFileChangelist);
                        IEnumerable<String> buildSceneXMLPath = FindBuildTokens(Log, job, BuildToken.SceneXMLPathVersionChangelist);
                        IEnumerable<String> buildAnimDictionary = FindBuildTokens(Log, job, BuildToken.SceneAnimDictionaryChangelist);
                        IEnumerable<String> buildSceneScriptData = FindBuildTokens(Log, job, BuildToken.SceneSceneScriptDataChangelist);

                        // Each optional token contributes only its first value; an absent token
                        // leaves an empty string.
                        if (buildTokensCutSceneName != null && buildTokensCutSceneName.Any())
                        {
                            cutSceneName = buildTokensCutSceneName.FirstOrDefault();
                        }
                        if (buildTokensBranchChangelist != null && buildTokensBranchChangelist.Any())
                        {
                            branchCL = buildTokensBranchChangelist.FirstOrDefault();
                        }
                        if (buildVGLFile != null && buildVGLFile.Any())
                        {
                            vglFile = buildVGLFile.FirstOrDefault();
                        }
                        if (buildSceneXMLPath != null && buildSceneXMLPath.Any())
                        {
                            sceneXMLPath = buildSceneXMLPath.FirstOrDefault();
                        }
                        if (buildAnimDictionary != null && buildAnimDictionary.Any())
                        {
                            animDictionary = buildAnimDictionary.FirstOrDefault();
                        }
                        if (buildSceneScriptData != null && buildSceneScriptData.Any())
                        {
                            sceneScriptData = buildSceneScriptData.FirstOrDefault();
                        }
                                         
                        // Builds the changelist description: a header line, then
                        // "#<token>=<value>" lines; for example, animation intro_a gives a line
                        // "#AnimationName=intro_a".
                        ccsData = "Exported Cutscene RPF from Cutscene Scripter Data \n";
                        ccsData += string.Format("#{0}={1}\n", BuildToken.AnimationName.ToString(), animName);
                        ccsData += string.Format("#{0}={1}\n", BuildToken.CutSceneNameForShotgun.ToString(), cutSceneName);
                        // The branch changelist line is omitted when its token was absent.
                        if (branchCL != string.Empty)
                        {
                            ccsData += string.Format("#{0}={1}\n", BuildToken.BranchChangelist.ToString(), branchCL);
                        }
                        // The first trigger changelist is always written; if the trigger has no
                        // changelists, First throws and the outer handler catches it.
                        ccsData += string.Format("#{0}={1}\n", BuildToken.ChangelistNumber.ToString(), TriggerHelper.ChangelistNumbers(job.Trigger).First());
                        // Later entries begin with Environment.NewLine followed by a space; the
                        // VGL entry is written even when empty, while the next three are written
                        // only when set.
                        ccsData += string.Format("{0} #{1}={2}", System.Environment.NewLine, BuildToken.SceneVGLFileChangelist.ToString(), vglFile);
                        if (animDictionary != string.Empty)
                        {
                            ccsData += string.Format("{0} #{1}={2}", System.Environment.NewLine, BuildToken.SceneAnimDictionaryChangelist, animDictionary);
                        }
                        if (sceneXMLPath != string.Empty)
                        {
                            ccsData += string.Format("{0} #{1}={2}", System.Environment.NewLine, BuildToken.SceneXMLPathVersionChangelist, sceneXMLPath);
                        }
                        if (sceneScriptData != string.Empty)
                        {
                            ccsData += string.Format("{0} #{1}={2}", System.Environment.NewLine, BuildToken.SceneSceneScriptDataChangelist, sceneScriptData);
                        }
                        int changelist = 0;
                        bool commitOnSuccess = true;
                        bool bProcessedLocalPathCSAdd = false;
                        // Publish receives the filtered .rpf paths and returns the submitted
                        // changelist number through its out parameter, which becomes the result's
                        // changelist.
                        Publish(assetPackLog, CurrentJob, targetFolder, publishFolder, OutputFiles, p4, "cutscenerpfbuilder",
                                ccsData, out changelist, isDev, commitOnSuccess, bProcessedLocalPathCSAdd);
                        result.SubmittedChangelistNumber = changelist;
                    }
                    else
                    {
                        // Nothing is published in this case, and the result keeps changelist -1.
                        Log.ErrorCtx(LOG_CTX, "Cutscene RPF Builder failed, no output files generated.");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged, not rethrown; result.Succeeded is then set from
                    // bSuccess in the finally block.
                    if (assetPackLog != null)
                    {
                        assetPackLog.ToolExceptionCtx(LOG_CTX, ex, "Cutscene RPF Builder Failed");
                    }
                }
                finally
                {
                    // Order matters: the file target and the log are flushed and closed before
                    // CopyMergeAndCleanLogFiles reads them.
                    target.Flush();
                    LogFactory.FlushApplicationLog();
                    LogFactory.CloseUniversalLogFile(target);
                    LogFactory.CloseUniversalLog(assetPackLog);
                    String logFile = CopyMergeAndCleanLogFiles(assetPackLog, job, true);
                    if (!String.IsNullOrEmpty(logFile))
                    {
                        // A merged log containing errors turns the job into a failure even when
                        // the build and publish succeeded.
                        bSuccess &= !UniversalLogFile.ContainsErrors(logFile);
                        FileTransferServiceConsumer.UploadFile(job, logFile, "");
                    }
                    // Runs p4 revert over the export folder whenever one was chosen, on success
                    // and failure alike.
                    if (!String.IsNullOrEmpty(exportPath))
                    {
                        RevertFiles(assetPackLog, p4, exportPath);
                    }
                    result.Succeeded = bSuccess;
                    this.CurrentJob = null;
                }
            }
            Options.Config.SwitchDLC(null);
            // Reached only when the try block completes or its exception was caught, since the
            // early returns leave from inside the using block.
            result.Succeeded = bSuccess;
            return (result);
        }

        /// <summary>
        /// Reverts the given local folder path in Perforce; errors are logged by P4SilentRun and
        /// its boolean result is discarded.
        /// </summary>
        private void RevertFiles(IUniversalLog log, P4 p4, string cutsceneFolder)
        {
            P4SilentRun(log, p4, "revert", cutsceneFolder);
        }

        #region Event Callbacks
        /// <summary>
        /// Engine pre-build hook. It gathers the absolute path of every file node and, recursively,
        /// every file under directory nodes that exist on disk, then keeps those under a valid
        /// submission path in OutputFiles. It returns false on any exception.
        /// </summary>
        public bool BuildOutputCallback(IBranch branch, IEnumerable<IContentNode> contentList, object userData)
        {
            List<string> outputs = new List<string>();
            try
            {
                foreach (IContentNode node in contentList)
                {
                    // Content nodes that are not filesystem nodes are skipped without a message.
                    if (node is IFilesystemNode)
                    {
                        IFilesystemNode filesystemNode = node as IFilesystemNode;
                        if (node is Content.File)
                        {
                            outputs.Add(filesystemNode.AbsolutePath);
                        }
                        else if (node is Content.Directory)
                        {
                            // A directory node missing on disk contributes no files.
                            if (System.IO.Directory.Exists(filesystemNode.AbsolutePath))
                            {
                                string[] files =
                                    System.IO.Directory.GetFiles(filesystemNode.AbsolutePath,
                                                                 "*.*", System.IO.SearchOption.AllDirectories);
                                foreach (string file in files)
                                    outputs.Add(file);
                            }
                        }
                        else
                        {
                            Log.ErrorCtx(LOG_CTX, "Invald content node type {0}::{1}", node.GetType().ToString(), node.Name);
                        }
                    }
                }

                // OutputFiles is replaced on each call, so only the most recent callback's outputs
                // are kept.
                OutputFiles = new List<string>();
                foreach (string otherPath in this.ValidSubmissionPaths)
                {
                    string validPath = branch.Environment.Subst(otherPath);
                    // Both sides use the platform separator before the case-insensitive prefix
                    // test; for example, "x:/build/a.rpf" matches the valid path "X:\build".
                    validPath = validPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    // An output under two valid paths is added once for each match, because the
                    // lists are not de-duplicated.
                    foreach (string output in outputs)
                    {
                        string outputNormalized = output.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        if (outputNormalized.StartsWith(validPath, StringComparison.OrdinalIgnoreCase))
                            (this.OutputFiles as List<String>).Add(outputNormalized);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolExceptionCtx(LOG_CTX, ex, "Exception generating content list in AssetBuilderJob prebuild callback: {0}", ex.Message);
                return (false);
            }

            return (true);
        }
        #endregion // Event Callbacks
        #region Helper Functions

        /// <summary>
        /// Runs p4 sync over the given files, prepending -f when forceSync is set; an empty list
        /// only logs a warning and returns false.
        /// </summary>
        private bool SyncFiles(IUniversalLog log, P4 p4, IEnumerable<String> files, bool forceSync = false)
        {
            List<String> filesToSync = new List<string>();
            if (forceSync)
            {
                filesToSync.Add("-f");
            }

            filesToSync.AddRange(files);

            if (files.Count() != 0)
            {
                return P4SilentRun(log, p4, "sync", filesToSync.ToArray());
            }

            log.WarningCtx(LOG_CTX, "Attempted to sync an empty list of files for job {0}", this.CurrentJob.ID);
            return false;
        }

        /// <summary>
        /// Returns true only for exactly one batch: more than one means the files span branches or
        /// projects, and none means no file could be batched, in which case each mapping is logged.
        /// </summary>
        private bool ValidateBatchedFiles(IUniversalLog log, IDictionary<ProjectBatchKey, IEnumerable<FileMapping>> filesBatched, IEnumerable<FileMapping> fileMappings)
        {
            bool result = true;

            if (filesBatched.Count > 1)
            {
                log.ErrorCtx(LOG_CTX, "Error Cutscene RPF Builder job processor cannot process files across branches & projects");
                result = false;
            }
            else if (filesBatched.Count == 0)
            {
                log.ErrorCtx(LOG_CTX, "Error Cutscene RPF Builder job processor was not able to determine which branch ALL files belong to ( files for creating batch now follow )");

                // Indexes start at 0, so three files are logged as (0/3), (1/3) and (2/3).
                int mappingIndex = 0;
                int numFileMappings = fileMappings.Count();
                foreach (FileMapping mapping in fileMappings)
                {
                    log.ErrorCtx(LOG_CTX, "({0}/{1}) File could not be batched: Mapped?: '{2}' Depot: '{3}' Client: '{4}' Local: '{5}'",
                                              mappingIndex, numFileMappings, mapping.Mapped, mapping.DepotFilename, mapping.ClientFilename, mapping.LocalFilename);
                    ++mappingIndex;
                }

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs a Perforce command and returns false if it throws or reports any error, logging
        /// each error; a null record set counts as success.
        /// </summary>
        private bool P4SilentRun(IUniversalLog log, P4 p4, String operation, params string[] args)
        {
            bool retval = true;
            P4RecordSet rs = null;
            try
            {
                rs = p4.Run(operation, args);
                if (rs != null)
                {
                    foreach (string error in rs.Errors)
                    {
                        Log.ErrorCtx(LOG_CTX, "{0}", error);
                        retval = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolExceptionCtx(LOG_CTX, ex, "Exception running {0}: {1}", operation, ex.Message);
                return false;
            }
            return retval;
        }

        /// <summary>
        /// Copies the monitoring log to the client file cache and uploads it to the server
        /// </summary>
        private bool ProcessAndUploadMonitorLog(IUniversalLog log, IJob job, IBranch branch)
        {
            IProject proj = branch.Project;
            IConfig config = proj.Config;

            // The monitor log is read from <ToolsTemp>\xge\<project>\<branch>\convert.ib_mon.
            String consolidatedLogPath = Path.Combine(config.ToolsTemp, "xge", proj.Name, branch.Name);
            String consolidatedLog = Path.Combine(consolidatedLogPath, "convert.ib_mon");
            if (System.IO.File.Exists(consolidatedLog))
            {
                FileInfo fileInfo = new FileInfo(consolidatedLog);
                // Only a file written at or after the job's ProcessedAt counts, so a monitor file
                // from an earlier build is not uploaded.
                if (fileInfo.LastWriteTime >= job.ProcessedAt)
                {
                    String dir = FileTransferServiceConsumer.GetClientFileDirectory(job);
                    if (!System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    String filename = Path.GetFileName(consolidatedLog);
                    String tempLocation = Path.Combine(dir, filename);
                    log.MessageCtx(LOG_CTX, "Uploading monitor file {0} to client cache", consolidatedLog);
                    // The copy goes to the job's client file directory, while the upload below
                    // sends the original path and returns its result.
                    System.IO.File.Copy(consolidatedLog, tempLocation, true);
                    log.MessageCtx(LOG_CTX, "Uploading monitor file {0} to server cache", consolidatedLog);
                    return FileTransferServiceConsumer.UploadFile(job, consolidatedLog);
                }
            }
            // Reached both when the file is missing and when it is older than the job's processing
            // start.
            log.MessageCtx(LOG_CTX, "No monitor file found for {0}:{1}", proj.Name, branch.Name);
            return false;
        }
        
        #endregion // Helper Functions
    } // CutSceneRPFBuilderJobProcessor
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
