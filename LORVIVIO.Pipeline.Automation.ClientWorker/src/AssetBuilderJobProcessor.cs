/*
 * Runs asset builder jobs on a client worker: it maps a job's triggering files through Perforce,
 * syncs them, builds them with the pipeline engine, and collects the engine's outputs in one
 * pending changelist that is resolved, trimmed of unchanged files and submitted. Process drives a
 * single job: it checks the branch, drops inputs whose depot head is a delete, syncs, then calls
 * EngineBuild. The engine's pre-build callback checks out outputs that lie under the valid
 * submission paths and queues new ones for add. Its post-build callback adds, deletes and submits.
 * Per-job state lives in instance properties, so the callbacks only work while Process has
 * CurrentAssetBuilderJob set. On every exit the monitor log is uploaded when fresh, and the merged
 * logs decide result.Succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Process = System.Diagnostics.Process;
using System.Linq;
using System.Text.RegularExpressions;
using P4API;
using P4API.Exceptions;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Batch;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Notifications;
using LORVIVIO.Pipeline.Automation.Common.Notifications.Alerts;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Engine;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Platform;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Job processor for all asset builder jobs.
    /// </summary>
    internal sealed class AssetBuilderJobProcessor :
        JobProcessorBase,
        IJobProcessor
    {
        #region Constants
        /// <summary>
        /// Parent logging context.
        /// </summary>
        private static readonly String LOG_CTX = "Asset Builder Job Processor";

        /// <summary>
        /// String that needs replaced in any url being sent to the server (perforce doesn't like @).
        /// </summary>
        private static readonly String P4_AT_SYMBOL = "%40";

        /// <summary>
        /// Default name for the binary sub-directory containing the statistics update exe.
        /// </summary>
        private static readonly String DEFAULT_STATISTICS_BINARY_DIRECTORY = "Statistics";
        /// <summary>
        /// Executable launched by SendResourceStatsToDB; the constructor joins it under the tools
        /// bin folder and DbResourceStatUpdateDirectory, so with no override the path is
        /// ToolsBin\Statistics\ followed by this name.
        /// </summary>
        private static readonly String DB_RESOURCE_STAT_UPDATE_EXE = "LORVIVIO.Statistics.PopulateResourcingStats.exe";

        /// <summary>
        /// Filetype to re-apply on files marked for add.
        /// </summary>
        private static readonly String P4_FILETYPE_ON_ADD = "S16w";
        #endregion // Constants

        #region Param Constants
        // These constants are rigged to work alongside the client worker module extension
        // and the Bug star filter.

        // Collection of strings to look for in the queue entry.
        private static readonly String PARAM_FORCE_REBUILD = "Force Rebuild";
        /// <summary>
        /// Each name here is a key into the base class Parameters dictionary read by the
        /// constructor; boolean keys are cast with (bool), and the two list keys, this one and
        /// Valid Submission Paths, are read as object sequences with non-string items dropped.
        /// </summary>
        private static readonly String PARAM_SYNC_RES_DEPS = "Sync Resourcing Dependencies";
        private static readonly String PARAM_COMPUTE_REMOVED_OUTPUT_FILES = "Compute Removed Output Files";
        private static readonly String PARAM_DELETE_REMOVED_OUTPUT_FILES = "Delete Removed Output Files";
        private static readonly String PARAM_SUBMIT = "Submit";
        private static readonly String PARAM_SUBMIT_ON_ERROR = "Submit On Error";
        private static readonly String PARAM_REVERT_UNCHANGED = "Revert Unchanged Files";
        private static readonly String PARAM_CHECKOUT = "Checkout Files";
        /// <summary>
        /// Entries may hold environment tokens; PrebuildOutputCallback substitutes them with the
        /// branch environment and uses each as a case-insensitive prefix that an output file must
        /// start with to be checked out and submitted.
        /// </summary>
        private static readonly String PARAM_VALID_SUBMISSION_PATHS = "Valid Submission Paths";
        private static readonly String PARAM_AUTO_RESOLVE_FILES = "Auto Resolve Files";
        private static readonly String PARAM_SEND_RESOURCE_STATS_TO_DB = "Send Resource Stats To DB";
        /// <summary>
        /// Holds a folder name relative to the tools bin folder, not a full path, because the
        /// constructor combines it with ToolsBin.
        /// </summary>
        private static readonly String PARAM_STATISTICS_BINARY_DIRECTORY = "Statistics Binary Directory";
        #endregion // Param Constants

        #region Job Parameters
        /// <summary>
        /// Force builder job to rebuild everything?
        /// </summary>
        private bool ForceRebuild { get; set; }

        /// <summary>
        /// Should the output deletes be calculated.
        /// </summary>
        private bool ComputeRemovedOutputFiles { get; set; }

        /// <summary>
        /// Should we delete the output files that would be removed.
        /// </summary>
        private bool DeleteRemovedOutputFiles { get; set; }

        /// <summary>
        /// Submit assetbuilder changelist
        /// </summary>
        private bool SubmitConvertedFiles { get; set; }

        /// <summary>
        /// Submit assetbuilder changelist if there is an error..
        /// </summary>
        private bool SubmitConvertedFilesOnError { get; set; }

        /// <summary>
        /// Checkout converted job files
        /// </summary>
        private bool CheckoutConvertedFiles { get; set; }

        /// <summary>
        /// Revert unchanged converted job files
        /// </summary>
        private bool RevertUnchangedFiles { get; set; }

        /// <summary>
        /// Send resource stats to the stats DB.
        /// </summary>
        private bool SendResourceStatsToDatabase { get; set; }

        /// <summary>
        /// Relative sub-folder in the client tools depot 'bin' folder that the
        /// database update exe resides in.
        /// </summary>
        private String DbResourceStatUpdateDirectory { get; set; }

        /// <summary>
        /// Filename of the database update exe.
        /// </summary>
        private String DbResourceStatUpdateExe { get; set; }
        #endregion // Job Parameters

        #region Properties
        /// <summary>
        /// Reference to the current asset builder job.  Only set while processing
        /// an asset builder job.
        /// </summary>
        private AssetBuilderJob CurrentAssetBuilderJob
        {
            // Set by Process after Init and cleared in its finally block; PrebuildOutputCallback
            // returns false when it is null, while CreatePendingChangelist, the append methods and
            // LogStateAtJobProcess dereference it directly.
            get;
            set;
        }

        /// <summary>
        /// Reference to the current asset builder submission being checked out to.
        /// </summary>
        private P4PendingChangelist CurrentPendingChangelist
        {
            // Assigned by CreatePendingChangelist; the append methods read its Number directly,
            // and SubmitPendingFiles logs an error and returns false when it is null.
            get;
            set;
        }

        /// <summary>
        /// Contains all valid paths we can automatically submit to.
        /// </summary>
        private IEnumerable<String> ValidSubmissionPaths
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the paths to other resources that should be synced prior to building.
        /// </summary>
        private IEnumerable<String> SyncResourceDependencies
        {
            get;
            set;
        }

        /// <summary>
        /// Calculated local paths we should add to our converted CL post building.
        /// </summary>
        private IEnumerable<String> LocalPathsScmAdd
        {
            // Replaced wholesale by CheckoutFiles with the outputs that have no depot revision or
            // are deleted at head; AppendAddedFilesToPendingChangelist opens them for add after
            // the build.
            get;
            set;
        }

        /// <summary>
        /// List of output paths that should be deleted as the result of a delete of
        /// an input node
        /// </summary>
        private IEnumerable<String> LocalPathsScmDelete
        {
            // Filled by HandleDeleteOfRemovedOutputFiles with full local output paths whose leaf
            // inputs are all deleted in the depot; AppendDeletedFilesToPendingChangelist either
            // marks them for delete or only reports them, depending on DeleteRemovedOutputFiles.
            get;
            set;
        }

        /// <summary>
        /// When true, SubmitPendingFiles runs 'p4 resolve -am' on the pending changelist before
        /// reverting and submitting, and a resolve that reports any error stops the submission.
        /// </summary>
        private bool AutoResolveFiles
        {
            get;
            set;
        }

        /// <summary>
        /// The changelist number that the job has successfully submitted.
        /// </summary>
        private int SubmittedChangelistNumber
        {
            // Starts at -1 from the constructor and changes only after a submit with no errors;
            // Process copies it into the job result after EngineBuild returns.
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Checkout, revert of unchanged files, submit and submit on error start on, while rebuild
        /// forcing, delete handling, auto-resolve and the statistics upload start off until a job
        /// parameter overrides them. Each present key is read with a direct cast, so a value of the
        /// wrong type throws InvalidCastException here.
        /// </summary>
        public AssetBuilderJobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.RunProcessBuilder, uploadConsumer)
        {
            // Initialise variables
            AutoResolveFiles = false;
            LocalPathsScmAdd = new List<String>();
            LocalPathsScmDelete = new List<String>();
            ForceRebuild = false; 
            SubmitConvertedFiles = true;
            SubmitConvertedFilesOnError = true;
            CheckoutConvertedFiles = true;
            RevertUnchangedFiles = true;
            ValidSubmissionPaths = new List<String>();
            SyncResourceDependencies = new List<String>();
            SendResourceStatsToDatabase = false;
            DbResourceStatUpdateDirectory = DEFAULT_STATISTICS_BINARY_DIRECTORY;

            if (Parameters.ContainsKey(PARAM_COMPUTE_REMOVED_OUTPUT_FILES))
            {
                this.ComputeRemovedOutputFiles = (bool)(this.Parameters[PARAM_COMPUTE_REMOVED_OUTPUT_FILES]);
            }
            if (Parameters.ContainsKey(PARAM_DELETE_REMOVED_OUTPUT_FILES))
            {
                this.DeleteRemovedOutputFiles = (bool)(this.Parameters[PARAM_DELETE_REMOVED_OUTPUT_FILES]);
            }
            if (Parameters.ContainsKey(PARAM_AUTO_RESOLVE_FILES))
            {
                this.AutoResolveFiles = (bool)(this.Parameters[PARAM_AUTO_RESOLVE_FILES]);
            }
            if (Parameters.ContainsKey(PARAM_FORCE_REBUILD))
            {
                ForceRebuild = (bool)(Parameters[PARAM_FORCE_REBUILD]);
            }
            if (Parameters.ContainsKey(PARAM_SUBMIT))
            {
                SubmitConvertedFiles = (bool)(Parameters[PARAM_SUBMIT]);
            }
            if (Parameters.ContainsKey(PARAM_SUBMIT_ON_ERROR))
            {
                SubmitConvertedFilesOnError = (bool)(Parameters[PARAM_SUBMIT_ON_ERROR]);
            }
            if (Parameters.ContainsKey(PARAM_CHECKOUT))
            {
                CheckoutConvertedFiles = (bool)(Parameters[PARAM_CHECKOUT]);
            }
            if (Parameters.ContainsKey(PARAM_REVERT_UNCHANGED))
            {
                RevertUnchangedFiles = (bool)(Parameters[PARAM_REVERT_UNCHANGED]);
            }
            if (Parameters.ContainsKey(PARAM_SEND_RESOURCE_STATS_TO_DB))
            {
                SendResourceStatsToDatabase = (bool)(Parameters[PARAM_SEND_RESOURCE_STATS_TO_DB]);
            }
            if (Parameters.ContainsKey(PARAM_STATISTICS_BINARY_DIRECTORY))
            {
                // Only the folder name changes here; the exe path is built from it further down,
                // so this key has to be read before that Path.Combine.
                DbResourceStatUpdateDirectory = (string)(Parameters[PARAM_STATISTICS_BINARY_DIRECTORY]);
            }
            if (Parameters.ContainsKey(PARAM_VALID_SUBMISSION_PATHS))
            {
                // OfType<String> skips any non-string entry without error, and ToList materialises
                // the result into a new list so later reads do not re-run the query over the
                // parameter object.
                IEnumerable<String> validSubmissionPaths =
                    ((IEnumerable<Object>)Parameters[PARAM_VALID_SUBMISSION_PATHS]).OfType<String>();
                this.ValidSubmissionPaths = validSubmissionPaths.ToList();
            }
            if (Parameters.ContainsKey(PARAM_SYNC_RES_DEPS))
            {
                IEnumerable<String> syncResourceDependencies =
                ((IEnumerable<Object>)Parameters[PARAM_SYNC_RES_DEPS]).OfType<String>();
                this.SyncResourceDependencies = syncResourceDependencies.ToList();
            }

            // Example: a ToolsBin of 'X:\tools\bin' with the default directory gives
            // 'X:\tools\bin\Statistics\' followed by the exe name.
            this.DbResourceStatUpdateExe =
                Path.Combine(Options.Config.Project.Config.ToolsBin,
                             DbResourceStatUpdateDirectory,
                             DB_RESOURCE_STAT_UPDATE_EXE);
            // -1 means that nothing has been submitted; SubmitPendingFiles overwrites it only
            // after a successful submit.
            this.SubmittedChangelistNumber = -1;
        }
        #endregion // Constructor(s)

        #region IJobProcessor Interface Methods
        /// <summary>
        /// Process method.
        /// </summary>
        public override IJobResult Process(IJob job)
        {
            // Check that this job processor is capable of handling the job.
            if (!(job is AssetBuilderJob))
                return (null);

            // Construct result to return.
            AssetBuilderJobResult result = new AssetBuilderJobResult(job.ID, false, -4);
            // Init runs before CurrentAssetBuilderJob is assigned, and LogStateAtJobProcess reads
            // that property, so the logging call has to stay after the assignment; the result
            // starts out as not succeeded.
            Init(job);

            this.CurrentAssetBuilderJob = (AssetBuilderJob)job;
            // Each job gets its own 'process' universal log and a file target named after the job
            // ID; the finally block closes that file and merges it with the application log, and
            // the scan of the merged logs sets result.Succeeded.
            IUniversalLog processLog = LogFactory.CreateUniversalLog("process");
            ILogFileTarget processStream = (LogFactory.CreateUniversalLogFile(String.Format("process_{0}", CurrentAssetBuilderJob.ID), processLog) as ILogFileTarget);
            LogStateAtJobProcess(processLog);
            // These defaults from the worker options are replaced by GetProjectAndBranch; when it
            // returns false, the warning below records that the job is treated as the default
            // branch, and the finally block still needs a branch for the monitor log.
            IBranch branch = Options.Branch;
            IProject project = branch.Project;

            try
            {
                if (!job.GetProjectAndBranch(Options, processLog, out project, out branch))
                {
                    processLog.WarningCtx(LOG_CTX, "Project: {0} Branch: {1} is unknown, assuming it is default branch",
                        job.ProjectName, job.BranchName);
                }

                // A locked branch ends the job before any Perforce work is done; the finally block
                // still runs, so the logs holding these errors are uploaded and scanned.
                if (branch.Locked)
                {
                    processLog.ErrorCtx(LOG_CTX, " ");
                    processLog.ErrorCtx(LOG_CTX, "*********************************************************************************************************");
                    processLog.ErrorCtx(LOG_CTX, "Branch {0} (project={1}) is locked, it will not build this job : {2}", job.BranchName, job.ProjectName, job.ID);
                    processLog.ErrorCtx(LOG_CTX, "*********************************************************************************************************");
                    processLog.ErrorCtx(LOG_CTX, " ");
                    return result;
                }

                // Only triggers that carry file paths are supported, because an empty list leaves
                // nothing to map or build.
                IEnumerable<String> triggeringFiles = CurrentAssetBuilderJob.Trigger.TriggeringFiles();
                if (!triggeringFiles.Any())
                {
                    processLog.ErrorCtx(LOG_CTX, "Unsupported trigger attached to job.  Must contain a FilesTrigger");
                    return result;
                }

                // One Perforce connection serves the whole job, including the engine callbacks,
                // which receive it through EngineCallbackUserData and run before it is disposed.
                using (P4 p4 = project.SCMConnect())
                {
                    // The mappings are turned into a list because HandleDeleteOfRemovedOutputFiles
                    // removes the entries for deleted inputs before PreSync reads them.
                    ICollection<FileMapping> filemappings =
                        FileMapping.Create(p4, triggeringFiles.ToArray()).ToList();

                    ProcessorCollection processors = new ProcessorCollection(Options.Config);
                    IContentTree contentTree = CreateContentTree(processLog, branch);
                    if (contentTree == null)
                    {
                        processLog.ErrorCtx(LOG_CTX, "Content Tree could not be created. This job will no process {0}", job.ID);
                        return result;
                    }

                    // A local copy of the job flags, passed by ref so that delete handling can add
                    // ForceRebuild and ProduceDeleteOutupts for this build alone without changing
                    // the job's own flags.
                    EngineFlags engineFlags = CurrentAssetBuilderJob.EngineFlags; // we will adjust the enginflags based on params and conditions
                    // Runs before PreSync so that removed inputs are neither synced nor built;
                    // when every input is deleted it may create and submit a delete-only
                    // changelist itself, after which inputs stays empty and Process returns below
                    // without a build.
                    HandleDeleteOfRemovedOutputFiles(p4, processLog, branch, filemappings, contentTree, ref engineFlags);

                    List<String> inputs = new List<String>();
                    ISet<String> syncFiles = new HashSet<String>();
                    IEnumerable<IOutput> outputs = new List<IOutput>();
                    TimeSpan buildTime = default(TimeSpan);

                    // PreSync fills inputs with local filenames and syncFiles with depot or
                    // directory sync specs; a failed sync stops the job before the engine runs.
                    if (!PreSync(processLog, p4, filemappings, contentTree, inputs, syncFiles))
                    {
                        processLog.ErrorCtx(LOG_CTX, "PreSync failed. This job will no process {0}", job.ID);
                        return result;
                    }

                    // The parameter is applied to both the job and the local copy, because
                    // EngineBuild receives the local engineFlags.
                    if (this.ForceRebuild)
                    {
                        processLog.WarningCtx(LOG_CTX, "Force Rebuild flag set.");
                        CurrentAssetBuilderJob.EngineFlags |= LORVIVIO.Pipeline.Core.EngineFlags.ForceRebuild;
                        engineFlags |= LORVIVIO.Pipeline.Core.EngineFlags.ForceRebuild;
                    }

                    // Reached when delete handling removed every mapping or when
                    // FileMapping.Create returned no mappings for the triggering files.
                    if (!inputs.Any())
                    {
                        processLog.WarningCtx(LOG_CTX, "No inputs to process for job : {0}", job.ID);
                        return result;
                    }

                    // Writes out everything logged so far before the long engine build starts.
                    LogFactory.FlushApplicationLog();

                    using (ProfileContext eng = new ProfileContext(processLog, LOG_CTX, "Asset Pipeline Engine Starting."))
                    {                        
                        // ProcessedAt is stamped just before the build; it appears in the
                        // changelist description and is compared with the monitor file's write
                        // time in the finally block.
                        CurrentAssetBuilderJob.ProcessedAt = DateTime.UtcNow;
                        try
                        {
                            // The changelist is created, filled and submitted inside the engine
                            // callbacks, so by the time EngineBuild returns,
                            // SubmittedChangelistNumber holds the number of any successful submit.
                            EngineBuild(processLog, project, branch, p4, inputs, ref outputs, ref buildTime, engineFlags);
                            result.SubmittedChangelistNumber = this.SubmittedChangelistNumber;
                            LogFactory.FlushApplicationLog();
                        }
                        catch(Exception e)
                        {
                            // An exception here skips the resource statistics upload; the error
                            // goes into the process log that the finally block merges and scans.
                            processLog.ToolException(e, "An unhandled exception occured during engine creation/build: {0}", e.Message);
                            return result;
                        }

                        // Statistics are sent only after an engine build that did not throw, and
                        // only when the job parameter asks for it.
                        if (this.SendResourceStatsToDatabase)
                        {
                            SendResourceStatsToDB(processLog);
                        }
                    } // Engine Time Profile
                }  // using p4 
            }
            finally
            {
                // Process pipeline monitor log
                LogFactory.FlushApplicationLog();
                // Runs on every exit path, including the early returns above, so a fresh monitor
                // log is uploaded even for jobs that stopped before building.
                ProcessAndUploadMonitorLog(job, branch, processLog);

                // The file target comes from an 'as' cast and can be null; when present it must be
                // flushed and closed before MergeLogsScanErrorAndUpload reads it.
                if (processStream != null)
                {
                    processStream.Flush();
                    LogFactory.CloseUniversalLogFile(processStream);
                }

                LogFactory.CloseUniversalLog(processLog);

                // The outcome comes from the merged logs rather than from the early returns, which
                // leave result as it was built; clearing the current job afterwards makes the
                // pre-build callback return false outside a job.
                result.Succeeded = MergeLogsScanErrorAndUpload(LogFactory.ApplicationLog, processStream, job);
                this.CurrentAssetBuilderJob = null;
            } // try/finally

            return (result);
        }
        #endregion // IJobProcessor Interface Methods
        #region Private Functions
        /// <summary>
        /// Work out what files need to be synced.
        /// </summary>
        /// <returns>
        /// True if the sync was successful, false otherwise.
        /// </returns>
        private bool PreSync(IUniversalLog log, P4 p4, ICollection<FileMapping> filemappings, IContentTree contentTree, List<String> inputs, ISet<String> syncFiles)
        {
            // Process our file-mappings into our SCM and File arrays.
            CalculateSyncFiles(inputs, syncFiles, filemappings, contentTree);

            /// Sync our common files.
            if (syncFiles.Any())
            {
                // An empty syncFiles skips syncing and still counts as success. On failure every
                // requested spec is logged, because the sync runs as one batched command and does
                // not say which spec failed.
                if (!SyncFiles(log, p4, syncFiles))
                {
                    log.ErrorCtx(LOG_CTX,
                                 "Failed to sync 1 or more source files: ");
                    foreach (String file in syncFiles)
                        log.ErrorCtx(LOG_CTX, "\t{0}", file);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Create the content tree for the current branch.
        /// </summary>
        private IContentTree CreateContentTree(IUniversalLog log, IBranch branch)
        {
            try
            {
                // Any exception while building the tree is logged and turned into null, which
                // Process treats as a reason to stop the job.
                return Factory.CreateTree(branch);
            }
            catch(Exception e)
            {
                log.ToolExceptionCtx(LOG_CTX, e, "Failed to create tree.");
                return null;
            }
        }

        /// <summary>
        /// Generates our outputs (Build).
        /// </summary>
        private void EngineBuild(IUniversalLog log, IProject project,
            IBranch branch, P4 p4, List<String> inputs, ref IEnumerable<IOutput> outputs, ref TimeSpan buildTime, EngineFlags engineFlags)
        {
            // Both callbacks receive the same user-data object, and they take this job's log and
            // Perforce connection from it.
            EngineCallbackUserData userData = new EngineCallbackUserData(log, p4);
            IEngineDelegate engineCallbacks = new EngineDelegate();
            engineCallbacks.PreBuildUserData =
                engineCallbacks.PostBuildUserData = userData;
            // Handlers are combined with '+', so any callback already set on the delegate object
            // keeps running alongside these ones.
            engineCallbacks.PreBuildCallback = (engineCallbacks.PreBuildCallback as ContentCollectionDelegate) +
                new ContentCollectionDelegate(PrebuildOutputCallback);
            engineCallbacks.PostBuildCallback = (engineCallbacks.PostBuildCallback as ContentCollectionDelegate) +
                new ContentCollectionDelegate(PostBuildOutputCallback);

            // Create our asset builder engine, and have the processors
            // that create outputs report back to us.
            LORVIVIO.Pipeline.Engine.Engine2 engine = new LORVIVIO.Pipeline.Engine.Engine2(branch, engineFlags, null, engineCallbacks);

            // EngineBuild returns nothing, so Process learns of a failed build only through this
            // error in the log; by then the callbacks may already have checked out or submitted
            // files.
            if (!engine.Build(inputs, out outputs, out buildTime))
                log.ErrorCtx(LOG_CTX, "Asset Pipeline Engine build failed.");

            // Removing with a new delegate instance works because C# delegate equality compares
            // the target and the method, so these lines detach exactly the two handlers added
            // above.
            engineCallbacks.PreBuildCallback = (engineCallbacks.PreBuildCallback as ContentCollectionDelegate) -
                new ContentCollectionDelegate(PrebuildOutputCallback);
            engineCallbacks.PostBuildCallback = (engineCallbacks.PostBuildCallback as ContentCollectionDelegate) -
                new ContentCollectionDelegate(PostBuildOutputCallback);
        }

        /// <summary>
        /// Calculate the sync files.
        /// </summary>
        private void CalculateSyncFiles(List<String> inputs, ISet<String> syncFiles, ICollection<FileMapping> filemappings, IContentTree contentTree)
        {
            // Every mapping's local file becomes an engine input, whichever sync spec is chosen
            // for it below.
            foreach (FileMapping filemapping in filemappings)
            {
                inputs.Add(filemapping.LocalFilename);
                String depotFile = filemapping.DepotFilename;

                // If we are part of of a parent directory content node we want to sync 
                // the parent directory recursively.
                if (contentTree.HasParentDirectory(filemapping.LocalFilename))
                {
                    // Files inside a directory content node are synced through their whole parent
                    // directory rather than one by one, and the per-file changelist pinning below
                    // is skipped for them.
                    IEnumerable<IContentNode> parentDirs = contentTree.GetParentDirectories(filemapping.LocalFilename);
                    foreach (IContentNode directory in parentDirs)
                    {
                        // '@' is escaped as %40 because Perforce reads '@' as a revision marker;
                        // example: 'X:/art/a@b' becomes the spec 'X:/art/a%40b/...'.
                        String abspath = (directory as LORVIVIO.Pipeline.Content.Directory).AbsolutePath.Replace("@", P4_AT_SYMBOL);
                        String syncPath = String.Empty;

                        syncPath = String.Format("{0}/...", abspath);
                        syncFiles.Add(syncPath);
                    }

                    continue;
                }

                // If the trigger included a change list number we want to sync to that 
                // list number so we can avoid problems that are introduced due to 
                // multiple jobs and conversions happening on the same files.
                IEnumerable<uint> changelistNumbers = (this.CurrentAssetBuilderJob.Trigger).ChangelistNumbers();
                // Pins the file to the highest trigger changelist; example: changelists 310 and
                // 325 turn '//depot/a.xml' into '//depot/a.xml@325'. With no changelist numbers
                // the bare depot path is synced to head.
                if (changelistNumbers.Any())
                {
                    uint changelistNumber = changelistNumbers.Max();
                    depotFile = String.Format("{0}@{1}", depotFile, changelistNumber);
                }

                // syncFiles is a set, so files that share a parent directory, or a file listed
                // twice, produce a single sync spec.
                syncFiles.Add(depotFile);
            }
        }

        /// <summary>
        /// Handle the deletion of output files corresponding to removed inputs
        /// </summary>
        private void HandleDeleteOfRemovedOutputFiles(P4 p4, IUniversalLog log, IBranch branch, ICollection<FileMapping> filemappings, IContentTree contentTree, ref EngineFlags engineFlags)
        {
            // Does nothing unless delete computation is enabled. When DeleteRemovedOutputFiles is
            // off, deleted inputs are still found and dropped from the build, but their outputs
            // are only reported by alert later and are not marked for delete.
            if (this.ComputeRemovedOutputFiles)
            {
                log.MessageCtx(LOG_CTX, " ");
                log.MessageCtx(LOG_CTX, "*****************");
                log.MessageCtx(LOG_CTX, "Deletion handling");
                IEnumerable<FileState> deleteFileStates;
                // The same list is kept for the post-build callback, which later marks or reports
                // these deletions after the build.
                this.LocalPathsScmDelete =
                    GetOutputFilesforDeletion(p4, log, filemappings, contentTree, branch, out deleteFileStates);

                if (this.LocalPathsScmDelete.Any())
                {
                    log.MessageCtx(LOG_CTX, "\t{0} deleted files discovered", this.LocalPathsScmDelete.Count());
                    if (this.DeleteRemovedOutputFiles) // only if we want to delete
                    {
                        // The flags are added only to the local copy passed in by ref, so the
                        // job's own EngineFlags stay unchanged.
                        engineFlags |= EngineFlags.ForceRebuild;

                        // processors will generate the delete output content nodes for free if this flag is set
                        engineFlags |= LORVIVIO.Pipeline.Core.EngineFlags.ProduceDeleteOutupts;
                    }

                    // remove the file mappings
                    foreach (FileState deleteFilestate in deleteFileStates)
                    {
                        // Mappings are matched to deleted states by depot filename with case
                        // ignored; ToList below takes a snapshot so that removing from
                        // filemappings does not disturb the lazy query over it.
                        IEnumerable<FileMapping> invalidFileMappings = filemappings.Where(inpFile =>
                            inpFile.DepotFilename.Equals(deleteFilestate.DepotFilename, StringComparison.CurrentCultureIgnoreCase));
                        
                        foreach (FileMapping invalidFileMapping in invalidFileMappings.ToList())
                        {
                            log.MessageCtx(LOG_CTX, "\t\t{0} is removed it will not be built.", invalidFileMapping.DepotFilename);
                            filemappings.Remove(invalidFileMapping);
                        }
                    }

                    // With no inputs left the engine never runs, so the delete-only changelist is
                    // built and submitted here instead of in PostBuildOutputCallback; the submit
                    // is skipped if appending the deletes fails.
                    if (!filemappings.Any())
                    {
                        log.WarningCtx(LOG_CTX, "\tThere are no files to process now, the deletes will take place now and no engine build will occur.");
                        CreatePendingChangelist(log, p4);
                        if (AppendDeletedFilesToPendingChangelist(log, p4))
                        {
                            SubmitPendingFiles(log, p4, this.CurrentAssetBuilderJob);
                        }
                    }
                }

                log.MessageCtx(LOG_CTX, "*****************");
                log.MessageCtx(LOG_CTX, " ");
            }
        }

        /// <summary>
        /// Given a deleted file ,find and valid the output files that would be deleted
        /// </summary>
        private IEnumerable<String> GetOutputFilesforDeletion(P4 p4, IUniversalLog log, ICollection<FileMapping> inputFiles, IContentTree contentTree, IBranch branch, out IEnumerable<FileState> deleteFileStates)
        {
            IEnumerable<uint> changelistNumbers = (this.CurrentAssetBuilderJob.Trigger).ChangelistNumbers();
            // Inputs and leaves are checked at the newest trigger changelist when there is one,
            // otherwise at the revision the workspace has; example: changelists 88 and 93 give
            // '@93', so 'X:\art\tree.xml' is queried as 'X:\art\tree.xml@93'.
            string revisionSpec = changelistNumbers.Any() ? string.Format("@{0}", changelistNumbers.Max()) : "#have";

            IEnumerable<String> inputFilenames = inputFiles.Select(bf => bf.ClientFilename);
            var specifiedInputFiles = inputFilenames.Select(bf => string.Format("{0}{1}", bf, revisionSpec));

            FileState[] inputFileStates = FileState.Create(p4, specifiedInputFiles.ToArray());
            // Only inputs whose head action at that revision is a delete or a move-delete count;
            // ToList fixes the result before it goes out through the out parameter.
            deleteFileStates = inputFileStates.Where(fs => (fs.HeadAction == FileAction.Delete) || (fs.HeadAction == FileAction.MoveDelete)).ToList();
            if (!deleteFileStates.Any())
            {
                log.MessageCtx(LOG_CTX, "There are no deletes to process");
                return new List<String>();
            }

            IEnumerable<String> deleteFileNames = deleteFileStates.Select(bf => bf.ClientFilename);
            {
                IEngineDelegate engineCallbacks = null;
                // The resolver runs with ForceRebuild, no callbacks and BuildType.None, and every
                // output of the processes it returns becomes a candidate for deletion.
                IEngineParameters engineParameters = new EngineParameters(branch, EngineFlags.ForceRebuild, engineCallbacks, BuildType.None, log);
                IEnumerable<IProcess> outputProcesses = ProcessResolver.ResolveProcessRecursive(engineParameters, contentTree, deleteFileNames, true /* this will process parents*/);
                IEnumerable<IContentNode> potentiallyDeletableOutputNodes = outputProcesses.SelectMany(p => p.Outputs);

                if (!potentiallyDeletableOutputNodes.Any())
                {
                    log.Message("There are deleted files but those don't output any files");
                    return new List<String>();
                }

                // actualDeletes is a set, so an output reached through several processes is listed
                // only once.
                ContentTreeHelper helper = new ContentTreeHelper(contentTree);
                ISet<String> actualDeletes = new HashSet<String>();

                // determine the actual outputs/deletes that will occur
                foreach (IContentNode potentiallyDeletableOutputNode in potentiallyDeletableOutputNodes)
                {
                    // We are pruning our content tree at the .res level so now we have to work out what targets
                    // can produce the outputs. Also, in the case of .res, we need to be able to dig in to the file and work out what to check.
                    List<IContentNode> potentiallyDeletableInputs = new List<IContentNode>();
                    // Each candidate output is traced down to its leaf inputs, so an output built
                    // from several sources is deleted only when all of those sources are gone.
                    helper.GetLeavesInputsForAssetBuilderDeletes(
                        new List<IContentNode>() { potentiallyDeletableOutputNode }, potentiallyDeletableInputs);

                    potentiallyDeletableInputs.ForEach(
                        inputNode =>
                            {
                                log.DebugCtx(LOG_CTX, "    {0} is a leaf node of {1}",
                                    inputNode, potentiallyDeletableOutputNode);
                            });

                    ICollection<String> leafInputFilenames = new HashSet<String>();
                    // A leaf that is not a filesystem node cannot be checked in Perforce, so the
                    // whole computation is abandoned and no deletes are returned for any output.
                    foreach (IContentNode inputNode in potentiallyDeletableInputs)
                    {
                        if (inputNode is IFilesystemNode)
                        {
                            String inputFilename = ((IFilesystemNode)inputNode).AbsolutePath;
                            String normalisedInputFilename = Path.GetFullPath(inputFilename);
                            leafInputFilenames.Add(normalisedInputFilename);
                        }
                        else
                        {
                            log.ErrorCtx(LOG_CTX, "unhandled content node! {0}", inputNode);
                            return new List<String>();
                        }
                    }

                    // An output with no leaf inputs is logged as a tool error and kept, not
                    // deleted.
                    if (!leafInputFilenames.Any())
                    {
                        log.ToolErrorCtx(LOG_CTX, "no input filenames");
                        continue;
                    }

                    IEnumerable<String> specifiedLeafInputFiles = leafInputFilenames.Select(inputFilename => string.Format("{0}{1}", inputFilename, revisionSpec));

                    FileState[] leafInputFileStates = FileState.Create(p4, specifiedLeafInputFiles.ToArray());
                    IEnumerable<FileState> deletedInputFileStates = leafInputFileStates.Where(fs => (fs.HeadAction == FileAction.Delete) || (fs.HeadAction == FileAction.MoveDelete)).ToList();
                    IEnumerable<FileState> notDeletedInputFileStates = leafInputFileStates.Except(deletedInputFileStates);
                    // Example: an output built from a.xml (deleted at @93) and b.xml (present)
                    // leaves b.xml in notDeletedInputFileStates and is kept; if a.xml were its
                    // only leaf, the output's full local path would go into actualDeletes.
                    if (!notDeletedInputFileStates.Any()) // all files are deleted
                    {
                        String potentiallyDeletableOutputFilename = ((IFilesystemNode)potentiallyDeletableOutputNode).AbsolutePath;
                        String normalisedOutputFilename = Path.GetFullPath(potentiallyDeletableOutputFilename);

                        // When both lists are empty, Perforce returned no states for the leaves at
                        // all; the method then returns no deletes for any output instead of
                        // deleting on missing data.
                        if (!deletedInputFileStates.Any())	// but its not a delete in perforce !
                        {
                            log.ErrorCtx(
                                LOG_CTX,
                                "Unexpected condition encountered : we were about to delete {0} but we didn't find any deletes in the input files?!",
                                normalisedOutputFilename);

                            return new List<String>();
                        }
                        actualDeletes.Add(normalisedOutputFilename);
                    }
                }

                foreach (String del in actualDeletes)
                {
                    log.MessageCtx(LOG_CTX, "\t{0} would be deleted.", del);
                }

                return actualDeletes;
            }
        } // GetOutputFilesforDeletion

        /// <summary>
        /// given a set of processes return their output files from all targets on a branch
        /// </summary>
        private ISet<String> GetProcessesOutputFiles(IUniversalLog log, IEnumerable<IProcess> processes, IBranch branch)
        {
            // Each output path is expanded once per branch target; example: an unexpanded path and
            // two targets whose environments substitute different values yield two full paths,
            // while the set collapses expansions that come out equal.
            ISet<String> outputFilenames = new HashSet<String>();
            foreach (IProcess p in processes)
            {
                foreach (IContentNode outp in p.Outputs)
                {
                    // Each output is cast straight to IFilesystemNode, so an output that is not a
                    // filesystem node throws InvalidCastException.
                    String unexpandedPath = ((LORVIVIO.Pipeline.Content.IFilesystemNode)outp).AbsolutePath;
                    foreach (ITarget target in branch.Targets.Select(target => target.Value))
                    {
                        String path = Path.GetFullPath(target.Environment.Subst(unexpandedPath));
                        outputFilenames.Add(path);
                    }
                }
            }

            return outputFilenames;
        }

        /// <summary>
        /// Copy monitor file and upload it to file transfer service.
        /// </summary>
        private bool ProcessAndUploadMonitorLog(IJob job, LORVIVIO.Configuration.IBranch branch, IUniversalLog log)
        {
            LORVIVIO.Configuration.IProject project = branch.Project;
            LORVIVIO.Configuration.IConfig config = project.Config;
            // The monitor file is looked for at ToolsTemp\xge\<project>\<branch>\convert.ib_mon.
            String convertMonitor = Path.Combine(config.ToolsTemp, "xge", project.Name, branch.Name);
            String convertMonFile = Path.Combine(convertMonitor, "convert.ib_mon");

            // Check to see if a monitor file exists.
            if (System.IO.File.Exists(convertMonFile))
            {
                // Find out if its the most recently created file.
                FileInfo fInfo = new FileInfo(convertMonFile);
                // Only a file written at or after job.ProcessedAt is uploaded, so a monitor file
                // whose write time is older than that stamp is not sent with this job.
                if (fInfo.LastWriteTime >= job.ProcessedAt)
                {
                    // Set our paths up for the monitor file.
                    String clientCacheDir = FileTransferServiceConsumer.GetClientFileDirectory(job);
                    // The job's client cache folder is created on demand, and the copy overwrites
                    // any file of the same name that is already there.
                    if (!System.IO.Directory.Exists(clientCacheDir))
                        System.IO.Directory.CreateDirectory(clientCacheDir);

                    String convertMonFileFilename = Path.GetFileName(convertMonFile);
                    String clientCacheMonFile = Path.Combine(clientCacheDir, convertMonFileFilename);
                    String serverCacheMonFile = "";

                    log.MessageCtx(LOG_CTX, "Uploading monitor file {0} to client cache", convertMonFile);
                    System.IO.File.Copy(convertMonFile, clientCacheMonFile, true);
                    log.MessageCtx(LOG_CTX, "Uploading monitor file {0} to server cache", convertMonFile);
                    // The upload reads the original temp file rather than the cached copy and
                    // passes an empty server path; its result becomes the method's result.
                    return FileTransferServiceConsumer.UploadFile(job, convertMonFile, serverCacheMonFile);
                }
            }

            // Reached both when the file is missing and when it is older than the job, so the
            // message covers both cases.
            log.MessageCtx(LOG_CTX, "No monitor file found for {0}:{1}", project.Name, branch.Name);
            return false;
        }

        /// <summary>
        /// This is called back after project systems have returned a bunch of nodes
        /// to the engine after a fully/selectively built process.
        /// </summary>
        private bool PrebuildOutputCallback(IBranch branch, IEnumerable<IContentNode> contentList, Object userData)
        {
            // The engine passes back whatever was stored in PreBuildUserData; any other object
            // means the callbacks were wired wrongly, and that is thrown rather than logged.
            if (!(userData is EngineCallbackUserData))
                throw new NotSupportedException("Internal error: Engine callback user-data is invalid.");

            IUniversalLog log = ((EngineCallbackUserData)userData).Log;
            P4 p4 = ((EngineCallbackUserData)userData).P4;

            // Dependencies are synced before the checkout checks, so they are synced even when
            // checkout is disabled or no job is current.
            SyncResourcingDependencies(branch, log, p4);

            // Having an else catch with an immediate if-check within it isn't the
            // best pattern, but it is quite clearly readable at the same time.
            if (this.CheckoutConvertedFiles == false)
            {
                log.WarningCtx(LOG_CTX, "P4 checkout disabled.  Prebuild callback returning.");
                return (true);
            }
            else if (null == this.CurrentAssetBuilderJob)
            {
                log.ErrorCtx(LOG_CTX, "No asset builder job for {0}.", this.ToString());
                return (false);
            }

            // Builds the candidate list: a file node adds its own path, a directory node adds
            // every file under it on disk (nothing if the directory does not exist), other
            // filesystem node kinds are logged as errors, and non-filesystem nodes are skipped;
            // '@' is escaped as %40 in each path.
            List<String> pathsForP4Checkout = new List<String>();
            try
            {
                foreach (IContentNode node in contentList)
                {
                    if (node is IFilesystemNode)
                    {
                        IFilesystemNode filesystemNode = (node as IFilesystemNode);
                        String path = filesystemNode.AbsolutePath.Replace("@", P4_AT_SYMBOL);
                        if (node is LORVIVIO.Pipeline.Content.File)
                        {
                            pathsForP4Checkout.Add(path);
                        }
                        else if (node is LORVIVIO.Pipeline.Content.Directory)
                        {
                            if (System.IO.Directory.Exists(filesystemNode.AbsolutePath))
                            {
                                String[] files = System.IO.Directory.GetFiles(filesystemNode.AbsolutePath,
                                    "*.*", SearchOption.AllDirectories);
                                foreach (String f in files)
                                {
                                    pathsForP4Checkout.Add(f.Replace("@", P4_AT_SYMBOL));
                                }
                            }
                        }
                        else
                        {
                            log.ErrorCtx(LOG_CTX, "Invald content node type {0}::{1}",
                                         node.GetType().ToString(), node.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception generating content list in AssetBuilderJob prebuild callback: {0}",
                    ex.Message);
                return (false);
            }

            try
            {
                // subst environment paths using branch
                IEnumerable<String> submittedFilePaths = new List<String>();
                // Keeps only the files that lie under one of the valid submission paths; with no
                // such paths configured nothing qualifies and no changelist is created.
                foreach (String path in this.ValidSubmissionPaths)
                {
                    String submitPath = branch.Environment.Subst(path);
                    // Both sides are normalised to the platform separator before the comparison,
                    // so 'X:/build/' and 'X:\build\' select the same files.
                    submitPath =
                        submitPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    foreach (String assetFile in pathsForP4Checkout)
                    {
                        String formattedAssetFile =
                            assetFile.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);


                        // Prefix test by length and then a case-insensitive compare; example: the
                        // submit path 'X:\build\' (9 characters) keeps 'X:\build\a.rpf' because
                        // its first 9 characters match. A file under two submission paths is added
                        // twice.
                        if (submitPath.Length < formattedAssetFile.Length)
                        {
                            String truncatedPath =
                                formattedAssetFile.Substring(0, submitPath.Length);

                            if (truncatedPath.Equals(submitPath, StringComparison.OrdinalIgnoreCase))
                            {
                                (submittedFilePaths as List<String>).Add(formattedAssetFile);
                            }
                        }
                        else
                        {
                            log.WarningCtx(LOG_CTX, "Submission path ({0}) is longer than file path name {1}.   Skipping check to see if file should be submitted here.", submitPath ,formattedAssetFile);
                        }
                    }
                }

                // Returning true lets the build go on without a changelist being created or any
                // files checked out.
                if (!submittedFilePaths.Any())
                {
                    log.WarningCtx(LOG_CTX, "No submittable files generated in the prebuild output callback, no CL will be created.");
                    return (true);
                }

                FileMapping[] fileMappings =
                    FileMapping.Create(p4, submittedFilePaths.ToArray());
                // A count mismatch means some paths did not map into the workspace; every
                // requested path is logged because the result does not say which ones failed, and
                // work continues with the mappings that were returned.
                if( fileMappings.Count() != submittedFilePaths.Count() )
                {
                    log.WarningCtx(LOG_CTX, "Filemapping of {0} files returned only {1} files, please check your workspace: files now follow..",
                        submittedFilePaths.Count(), fileMappings.Count());
                    foreach (String filePath in submittedFilePaths)
                    {
                        log.WarningCtx(LOG_CTX, "Check workspace : {0}", filePath);

                    }
                }

                // The changelist is created only once there is something to check out, and
                // CheckoutFiles then opens files into it by number.
                CreatePendingChangelist(log, p4);
                CheckoutFiles(log, p4, fileMappings, this.CurrentPendingChangelist.Number);
            }
            catch (Exception e)
            {
                log.ToolExceptionCtx(LOG_CTX, e, "Exception checking out files in AssetBuilderJob prebuild callback: {0}",
                                   e.Message);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Attempts to create a pending changelist
        /// </summary>
        private void CreatePendingChangelist(IUniversalLog log, P4 p4)
        {
            // Example: trigger changelists 101 and 105 whose last description is 'Tree fixes' give
            // 'Platform data for changelist(s) #101,105 - Tree fixes' followed by the processed-at
            // line and the automated-submission note; a trigger with files but no changelists
            // gives its users and file count instead, e.g. 'User(s) u1,u2 triggering with (3)
            // files - ...'.
            string description = string.Format("Processed at: {0}\nThis is an automated submission [Asset Pipeline 3.0].", CurrentAssetBuilderJob.ProcessedAt);
            IEnumerable<uint> changelistNumbers = CurrentAssetBuilderJob.Trigger.ChangelistNumbers();
            IEnumerable<String> descriptions = CurrentAssetBuilderJob.Trigger.Descriptions();
            IEnumerable<String> triggeringFiles = CurrentAssetBuilderJob.Trigger.TriggeringFiles();
            IEnumerable<String> usernames = CurrentAssetBuilderJob.Trigger.Usernames();
            if (changelistNumbers.Any())
            {
                description = string.Format("Platform data for changelist(s) #{0} - {1}\n{2}",
                    string.Join(",", changelistNumbers),
                    descriptions.Last(),
                    description);
            }
            else if (triggeringFiles.Any())
            {
                description = string.Format("User(s) {0} triggering with ({1}) files - {2}",
                     string.Join(",", usernames),
                     triggeringFiles.Count(),
                    description);
            }

            // A null result is not logged as an error here, yet the append methods later read
            // CurrentPendingChangelist.Number without a check.
            this.CurrentPendingChangelist = p4.CreatePendingChangelist(description);
            if (null != this.CurrentPendingChangelist)
            {
                log.MessageCtx(LOG_CTX, " ");
                log.MessageCtx(LOG_CTX, "*** CL {0} created. ***", CurrentPendingChangelist.Number);
                log.MessageCtx(LOG_CTX, " ");
            }
        }

        /// <summary>
        /// This is called back after project systems have returned a bunch of nodes
        /// to the engine after a fully/selectively built process.
        /// </summary>
        private bool PostBuildOutputCallback(IBranch branch, IEnumerable<IContentNode> contentList, Object userData)
        {
            if (!(userData is EngineCallbackUserData))
                throw new NotSupportedException("Internal error: Engine callback user-data is invalid.");

            // Adds and deletes go into the changelist before SubmitPendingFiles resolves, reverts
            // unchanged files and submits; the first step that fails returns false and skips the
            // rest, leaving the changelist pending.
            IUniversalLog log = ((EngineCallbackUserData)userData).Log;
            P4 p4 = ((EngineCallbackUserData)userData).P4;

            // Add any new files to the assetbuilder CL
            if (!AppendAddedFilesToPendingChangelist(log, p4))
            {
                return false;
            }

            // Add any deleted files to the assetbuilder CL
            if (!AppendDeletedFilesToPendingChangelist(log, p4))
            {
                return false;
            }

            // Submit all of the files
            return SubmitPendingFiles(log, p4, this.CurrentAssetBuilderJob);
        }

        /// <summary>
        /// Submit the current asset builder changelist: resolve it when auto-resolve is set,
        /// revert its unchanged files when asked, and submit it unless submission is disabled
        /// (or the job has errors and submission on error is disabled).
        /// </summary>
        /// <returns>false on failure</returns>
        private bool SubmitPendingFiles(IUniversalLog log, P4 p4, IJob job)
        {
            if (null == this.CurrentPendingChangelist)
            {
                log.ErrorCtx(LOG_CTX, "There is no pending changelist to submit for job {0}.", job.ID);
                return false;
            }

            // Example: for changelist 4512 this runs 'p4 resolve -am -c 4512' when auto-resolve is
            // on, which accepts automatic merges, then 'p4 revert -a -c 4512', which reverts only
            // the files in that changelist whose content did not change.
            String changelist = this.CurrentPendingChangelist.Number.ToString();
            if (this.AutoResolveFiles && !P4Run(log, p4, job, "resolve", "-am", "-c", changelist))
                return false;
            if (this.RevertUnchangedFiles && !P4SilentRun(log, p4, job, "revert", "-a", "-c", changelist))
                return false;

            // With submit disabled the changelist is left pending, yet the call counts as a
            // success, so PostBuildOutputCallback returns true.
            if (!this.SubmitConvertedFiles)
            {
                log.MessageCtx(LOG_CTX, "*** Submit is disabled: CL {0} stays pending. ***", changelist);
                return true;
            }
            // HasErrors covers everything logged to this log, build errors included, not just
            // errors from this method; in that case false is returned and the changelist stays
            // pending.
            if (log.HasErrors && !this.SubmitConvertedFilesOnError)
            {
                log.WarningCtx(LOG_CTX, "*** Submit is disabled upon Error: CL {0} stays pending. ***", changelist);
                return false;
            }

            // Every error line from the submit is logged before the decision, and only an
            // error-free submit records the changelist number for the job result.
            P4UnParsedRecordSet submitResult = this.CurrentPendingChangelist.Submit();
            foreach (String error in submitResult.Errors)
                log.ErrorCtx(LOG_CTX, "{0}", error);
            if (submitResult.HasErrors())
                return false;

            this.SubmittedChangelistNumber = this.CurrentPendingChangelist.Number;
            log.MessageCtx(LOG_CTX, "*** CL {0} submitted. ***", changelist);
            return true;
        }

        /// <summary>
        /// Add any new files to the assetbuilder CL
        /// </summary>
        /// <returns>false on failure</returns>
        private bool AppendAddedFilesToPendingChangelist(IUniversalLog log, P4 p4)
        {
            // Nothing to do when the pre-build checkout found no new files; otherwise a single 'p4
            // add' opens all of them in the current changelist, followed by a single 'p4 reopen'
            // that sets their filetype.
            if (LocalPathsScmAdd.Any())
            {
                // Add any new files to P4 and assign their type
                List<String> op_options = new List<String>();
                op_options.Add(String.Format("-c{0}", this.CurrentPendingChangelist.Number)); // assign to changelist
                op_options.Add("-f"); // set the files to add

                // Add the files_toback to perforce
                foreach (String filetoadd in LocalPathsScmAdd)
                {
                    op_options.Add(filetoadd.Replace(P4_AT_SYMBOL, "@"));
                }

                if (!P4Run(log, p4, this.CurrentAssetBuilderJob, "add", op_options.ToArray()))
                {
                    log.ErrorCtx(LOG_CTX, "P4 failed to ADD files post build. All files will not be sumbitted.");
                    return false;
                }

                // re-apply the filtetype that might not have persisted through the add
                List<String> reopen_options = new List<String>();
                reopen_options.Add(String.Format("-c{0}", this.CurrentPendingChangelist.Number));
                // '-t+' adds the modifiers in P4_FILETYPE_ON_ADD to each file's detected type
                // instead of replacing it, and '-c' keeps the files in the same changelist.
                reopen_options.Add(String.Format("-t+{0}", P4_FILETYPE_ON_ADD));
                foreach (String filetoadd in LocalPathsScmAdd)
                {
                    reopen_options.Add(filetoadd.Replace("@", P4_AT_SYMBOL));
                }

                if (!P4SilentRun(log, p4, this.CurrentAssetBuilderJob, "reopen", reopen_options.ToArray()))
                {
                    log.ErrorCtx(LOG_CTX, "P4 failed to reopen files in the changelist {0}", this.CurrentPendingChangelist.Number);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Add any deleted files to the assetbuilder CL
        /// </summary>
        /// <returns>false on failure</returns>
        private bool AppendDeletedFilesToPendingChangelist(IUniversalLog log, P4 p4)
        {
            if (LocalPathsScmDelete.Any())
            {
                // When deletes are enabled, the listed outputs are reverted first, which drops any
                // edit opened by the pre-build checkout; they are then opened for delete with '-f'
                // and reopened in the current changelist, and any failing step returns false so
                // nothing is submitted.
                if (this.DeleteRemovedOutputFiles) // we check this again because we want to send an email if only one case is hit
                {
                    SendAssetbuilderDeleteEmail(log, "Assetbuilder Deletes *ENABLED* : THE FOLLOWING FILES *WILL* BE MARKED FOR DELETE");
                    List<String> op_options = new List<String>();
                    op_options.Add(String.Format("-c{0}", this.CurrentPendingChangelist.Number)); // assign to changelist
                    op_options.Add("-f"); // set the files to add

                    // Revert the files since P4 assetbuilder	
                    foreach (String fileToDelete in LocalPathsScmDelete)
                    {
                        op_options.Add(fileToDelete.Replace(P4_AT_SYMBOL, "@"));
                    }

                    if (!P4Run(log, p4, this.CurrentAssetBuilderJob, "revert", LocalPathsScmDelete.ToArray()))
                    {
                        log.ErrorCtx(LOG_CTX, "P4 failed to REVERT files. All files will not be sumbitted.");
                        return false;
                    }

                    // Mark the files for delete in perforce
                    if (!P4Run(log, p4, this.CurrentAssetBuilderJob, "delete", op_options.ToArray()))
                    {
                        log.ErrorCtx(LOG_CTX, "P4 failed to DELETE files.");
                        return false;
                    }

                    List<String> reopen_options = new List<String>();
                    reopen_options.Add(String.Format("-c{0}", this.CurrentPendingChangelist.Number));
                    foreach (string filetoadd in LocalPathsScmDelete)
                    {
                        reopen_options.Add(filetoadd.Replace("@", P4_AT_SYMBOL));
                    }

                    if (!P4SilentRun(log, p4, this.CurrentAssetBuilderJob, "reopen", reopen_options.ToArray()))
                    {
                        log.ErrorCtx(LOG_CTX, "P4 failed to reopen files in the changelist {0}", this.CurrentPendingChangelist.Number);
                        return false;
                    }
                }
                else
                {
                    // With deletes disabled the files are only reported by alert, and the method
                    // still returns true, so the build's other changes are submitted without them.
                    SendAssetbuilderDeleteEmail(log, "Assetbuilder Deletes Disabled");
                }
            }
            return true;
        }

        /// <summary>
        /// Sends an alert listing LocalPathsScmDelete. The body starts with the prefix line and
        /// then a header line, both inserted at index 0 in reverse order so the prefix comes first.
        /// Any exception, a failed send included, becomes a warning, so alerting never stops the
        /// delete or submit steps.
        /// </summary>
        private void SendAssetbuilderDeleteEmail(IUniversalLog log, string subject = "Assetbuilder Deletes Disabled")
        {
            try
            {
                // Example: core project 'proj', branch 'dev' and changelists 7 and 9 give
                // 'AssetBuilderDeleteAlert : proj dev: CL(s) : 7,9', which also prefixes the
                // subject.
                string prefix = string.Format("AssetBuilderDeleteAlert : {0} {1}: CL(s) : {2}",
                    Options.Config.CoreProject.Name,
                    Options.Branch.Name,
                    string.Join(",", this.CurrentAssetBuilderJob.Trigger.ChangelistNumbers().ToArray()));

                subject = string.Format("{0} : {1}", prefix, subject);
                IList<string> bodyParagraphs = LocalPathsScmDelete.ToList();
                bodyParagraphs.Insert(0, "The following files would be deleted\n");
                bodyParagraphs.Insert(0, prefix);
                IEnumerable<IEmailRecipient> toAddresses = new List<IEmailRecipient>() { new NotificationRecipient("tools", "*tools@studio.example", NotificationRule.All) };
                // The alert is built from the worker options, the subject and the paragraphs, and
                // is sent to a single group recipient with NotificationRule.All.
                GeneralAlertNotification generalAlertNotification = new GeneralAlertNotification(log, Options, subject, bodyParagraphs);
                generalAlertNotification.Send(toAddresses);
            }
            catch (Exception e)
            {
                log.WarningCtx(LOG_CTX, "Delete Email Failed {0}", e);
            }
        }

        /// <summary>
        /// Give a batch of files found from a tigger, determine the following:
        /// 1. the batch contains the 'delta' files from the last cl and the heads of those files.
        /// 2. Find out if the local perforce client has those files synced to the cl in (1) at head.
        /// </summary>
        private bool ValidateBatchedFiles(IUniversalLog log, IDictionary<ProjectBatchKey, IEnumerable<FileMapping>> filesBatched, IEnumerable<FileMapping> fileMappings)
        {
            // Valid only when the files form exactly one project and branch batch: more than one
            // batch means the files span branches or projects, and none means no file could be
            // placed, in which case each mapping is logged with a zero-based index, e.g. '(0/3)'
            // for the first of three.
            bool valid = true;
            if (filesBatched.Count > 1)
            {
                log.ErrorCtx(LOG_CTX, "Error Assetbuilder job processor cannot process files across branches & projects");
                valid = false;
            }
            else if (filesBatched.Count() == 0)
            {
                log.ErrorCtx(LOG_CTX, "Error Assetbuilder job processor was not able to determine which branch ALL files belong to ( files for creating batch now follow )");
                int i = 0;
                int fileMappingCount = fileMappings.Count();
                foreach (var filemapping in fileMappings)
                {
                    log.ErrorCtx(LOG_CTX, "({0}/{1}) File could not be batched: Mapped?: '{2}' Depot: '{3}' Client: '{4}' Local: '{5}'",
                        i, fileMappingCount, filemapping.Mapped, filemapping.DepotFilename, filemapping.ClientFilename, filemapping.LocalFilename);
                    i++;
                }
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Sync selected files in P4 to head revision that were passed
        /// into the system processor.
        /// </summary>
        /// <returns>
        /// True if the sync was successful, false otherwise.
        /// </returns>
        private bool SyncFiles(IUniversalLog log, P4 p4, IEnumerable<String> files)
        {
            // All files go to a single 'p4 sync' with no revision added beyond what each string
            // already carries; an empty list counts as a failure, not a no-op.
            if (files.Any())
            {
                return P4SilentRun(log, p4, this.CurrentAssetBuilderJob, "sync", files.ToArray());
            }
            else
            {
                log.WarningCtx(LOG_CTX, "Attempted to sync an empty list of files for job {0}", this.CurrentAssetBuilderJob.ID);
                return false;
            }
        }

        /// <summary>
        /// Opens the pre-build outputs in the given changelist: each file is synced, then checked
        /// with fstat, and then either queued for add or opened for edit. The add queue replaces
        /// LocalPathsScmAdd for the post-build callback. Returns false only when the edit or reopen
        /// command reports an error, because the result of the initial sync is not checked.
        /// </summary>
        private bool CheckoutFiles(IUniversalLog log, P4 p4, IEnumerable<FileMapping> files, int changelistNumber)
        {
            List<String> syncArgs = new List<String>();
            List<String> filesToSync = new List<String>();

            foreach (FileMapping file in files)
                filesToSync.Add(file.DepotFilename);

            // we sync a copy first as this will leave the file exsiting in the workspace
            // this also ensures that when we edit the file we have the same context as the last build.
            // so we don't get conflicts between syncing and then editing the files!
            syncArgs.AddRange(filesToSync);
            SyncFiles(log, p4, syncArgs);

            List<String> localFilesToAdd = new List<String>();
            List<String> filesToEdit = new List<String>();
            // filesToEdit starts with the '-c<number>' option, so the file paths follow it and the
            // list always holds one more entry than the number of files to edit.
            filesToEdit.Add(String.Format("-c{0}", changelistNumber));

            String[] depotFilenames =
                files.Select(f => f.DepotFilename).ToArray();
            FileState[] fileStates =
                FileState.Create(p4, depotFilenames);

            foreach (FileMapping filemapping in files)
            {
                // checkout or add the files that are also an input to
                // the build process.
                List<FileState> filelist = fileStates.ToList();
                // A depot file that is missing from the fstat results is not known to the depot,
                // so it is queued for add by its expanded local path.
                if (!filelist.Any(f => string.Compare(f.DepotFilename, filemapping.DepotFilename, true) == 0))
                    localFilesToAdd.Add(filemapping.ExpandedLocalFilename);
                else
                {
                    try
                    {
                        FileState filestate = fileStates.First(fs => string.Compare(fs.DepotFilename, filemapping.DepotFilename, true) == 0);
                        // A file whose head action is a delete, or whose head revision is zero or
                        // less, is added again by client path; any other file is opened for edit
                        // by depot path. Example: a head delete at #4 means add, while a head edit
                        // at #3 means edit.
                        if (filestate.HeadAction == FileAction.Delete || filestate.HeadRevision <= 0)
                            localFilesToAdd.Add(filestate.ClientFilename);
                        else
                            filesToEdit.Add(filestate.DepotFilename);

                    }
                    catch (Exception ex )
                    {
                        // If the lookup throws, the file is logged and left out of both the add
                        // and edit lists.
                        log.ToolExceptionCtx(LOG_CTX, ex, "Exception : The file {0} may have not fstated as expected.", filemapping.DepotFilename);
                    }
                }
            }

            // only edit if there is a file to edit.
            if (filesToEdit.Count > 1)
            {
                /// Edit the rest of the files that we want to be saved out to
                /// their destination folders.
                if (!P4Run(log, p4, this.CurrentAssetBuilderJob, "edit", filesToEdit.ToArray()))
                {
                    return false;
                }

                // Reopening with the same arguments puts files that were already open in another
                // changelist into this one, since 'p4 edit' leaves such files where they are.
                if (!P4SilentRun(log, p4, this.CurrentAssetBuilderJob, "reopen", filesToEdit.ToArray()))
                {
                    return false;
                }
            }

            // Save our new files post-build for adding with the CL.
            LocalPathsScmAdd = localFilesToAdd;
            return true;
        }

        /// <summary>
        /// Method wraps doing work out of a P4 connection and using a RecordSet
        /// inside it.
        /// </summary>
        /// <param name="log">IUniversal log object for logging.</param>
        /// <param name="p4">P4 connection object.</param>
        /// <param name="operation">P4 operation string.</param>
        /// <param name="args">P4 arguments.</param>
        /// <returns>
        /// True if all perforce operations succeeded without error, false otherwise.
        /// </returns>
        private static bool P4SilentRun(IUniversalLog log, P4 p4, IJob currentJob,
            String operation, params String[] args)
        {
            // Both runners log every error line and return false if there was any; P4APIExceptions
            // are logged and turn into false, while other exception types reach the caller. Unlike
            // P4Run, this one does not dispose the record set.
            bool success = true;

            try
            {
                P4RecordSet resultsCS = p4.Run(operation, args);
                foreach (String error in resultsCS.Errors)
                {
                    log.ErrorCtx(LOG_CTX, "{0}", error);
                    success = false;
                }
            }
            catch (P4APIExceptions ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Perforce exceptions running command '{0}'.", operation);
                success = false;
            }
            return (success);
        }

        /// <summary>
        /// Method wraps doing work out of a P4 connection and using a RecordSet
        /// inside it.
        /// </summary>
        private static bool P4Run(IUniversalLog log, P4 p4, IJob currentJob,
            String operation, params String[] args)
        {
            bool success = true;

            try
            {
                // The record set is disposed after its errors have been read.
                using (P4RecordSet resultsCS = p4.Run(operation, args))
                {
                    foreach (String error in resultsCS.Errors)
                    {
                        log.ErrorCtx(LOG_CTX, "{0}", error);
                        success = false;
                    }
                }
            }
            catch (P4APIExceptions ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Perforce exceptions running command '{0}'.", operation);
                success = false;
            }
            return (success);
        }

        /// <summary>
        /// Syncs the configured dependency paths for this branch and for the core project's branch
        /// of the same name. The hash set holds that branch once when both lookups give the same
        /// object, and null entries are skipped. Each path is expanded with every branch's
        /// environment, so one path can give two files.
        /// </summary>
        private void SyncResourcingDependencies(IBranch branch, IUniversalLog log, P4 p4)
        {
            IEnumerable<IBranch> branches =
                new HashSet<IBranch>()
                {
                    branch,
                    branch.Project.Config.CoreProject.Branches[branch.Name]
                };

            ICollection<String> files = new HashSet<String>();
            foreach (IBranch b in branches.Where(b => b != null))
            {
                foreach (String path in this.SyncResourceDependencies)
                {
                    files.Add(b.Environment.Subst(path));
                }
            }

            try
            {
                if (files.Count > 0)
                {
                    log.MessageCtx(LOG_CTX, "--- Syncing assetbuilder dependencies ---");

                    FileMapping[] fms = FileMapping.Create(p4, files.ToArray());
                    IEnumerable<String> deps = fms.Select(f => f.DepotFilename);
                    ICollection<String> ddeps = new HashSet<String>();
                    foreach (String d in deps)
                    {
                        // Decides file or directory from the last depot path segment: an empty
                        // segment, '...', or a name with a dot between two other characters (e.g.
                        // 'data.meta') is synced as given, while a segment like 'shaders' becomes
                        // 'shaders/...' and is synced recursively.
                        String lastBit = d.Split('/').LastOrDefault();
                        if (string.IsNullOrEmpty(lastBit) || lastBit == "..." || Regex.IsMatch(lastBit, @"[^.*]\.[^.*]"))
                        {
                            log.MessageCtx(LOG_CTX, "\tSyncing file {0}", d);
                            ddeps.Add(d);
                        }
                        else
                        {
                            String recursivePath = String.Format("{0}/...", d);
                            log.MessageCtx(LOG_CTX, "\tSyncing directory {0}", recursivePath);
                            ddeps.Add(recursivePath);
                        }
                    }

                    // The sync result is not checked; only an exception is logged, and it never
                    // stops the pre-build callback.
                    if (ddeps.Any())
                        p4.Run("sync", ddeps.ToArray());
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception syncing asset builder dependencies: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Log useful state information about the assetbuilder job.
        /// </summary>
        private void LogStateAtJobProcess(IUniversalLog log)
        {
            // Reads CurrentAssetBuilderJob without a null check, so Process calls it only after
            // setting that property.
            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "******************************************************");
            log.MessageCtx(LOG_CTX, "Preparing asset builder for job: {0}",
                this.CurrentAssetBuilderJob.ID);
            log.MessageCtx(LOG_CTX, "Engine Flags set by job: {0}",
                this.CurrentAssetBuilderJob.EngineFlags);
            
            if (this.CheckoutConvertedFiles == false)
            {
                log.MessageCtx(LOG_CTX, "*** Checkout is disabled. ***");
            }
            if (this.SubmitConvertedFiles == false)
            {
                log.MessageCtx(LOG_CTX, "*** Submit is disabled. ***");
                
            }
            if (this.SubmitConvertedFilesOnError == false)
            {
                log.MessageCtx(LOG_CTX, "*** Submit is disabled upon Error ***");
            }
        }

        /// <summary>
        /// Sends resource stats logs to the statistics database 
        /// via an external console app
        /// </summary>
        private void SendResourceStatsToDB(IUniversalLog log)
        {
            try
            {
                String resourceLogFolder = this.Options.Config.Project.Config.ToolsLogs;
                String wildcard = ResourceStatsLogFile.RESOURCE_STATS_LOGFILE_WILDCARD;
                String resourceLogFileDir = Path.Combine(resourceLogFolder, wildcard);
                // Example: a ToolsLogs folder 'X:\logs' and a wildcard W give '--nosync --wildcard
                // X:\logs\W' as the arguments of the update executable.
                String launchArgs = String.Format("--nosync --wildcard {0}", resourceLogFileDir);

                log.MessageCtx(LOG_CTX, " ");
                log.MessageCtx(LOG_CTX, "*** Sending resource stats to statistics database ***");
                log.MessageCtx(LOG_CTX, " ");
                log.MessageCtx(LOG_CTX, " - Finding resource stat files in {0}", resourceLogFileDir);
                log.MessageCtx(LOG_CTX, " - {0} {1}", DbResourceStatUpdateExe, launchArgs);

                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.UseShellExecute = false;
                processStartInfo.FileName = this.DbResourceStatUpdateExe;
                processStartInfo.Arguments = launchArgs;

                // The executable is started without the shell, and Process waits here until it
                // exits before the logs are closed.
                Process p = new Process();
                p.StartInfo = processStartInfo;
                if (null == p || !p.Start())
                {
                    log.ErrorCtx(LOG_CTX, "Failed to start process {0} for Resource stat Database update.", 
                        this.DbResourceStatUpdateExe);
                    log.ErrorCtx(LOG_CTX, "Command: '{0}'.", p.StartInfo.FileName);
                    log.ErrorCtx(LOG_CTX, "Arguments: '{0}'",
                        string.Join(" ", p.StartInfo.Arguments));
                }
                else
                {
                    log.MessageCtx(LOG_CTX, "{0} launched", DbResourceStatUpdateExe);
                    log.MessageCtx(LOG_CTX, "Command: {0}.", p.StartInfo.FileName);
                    log.MessageCtx(LOG_CTX, "Arguments: {0}.",
                        string.Join(" ", p.StartInfo.Arguments));

                    p.WaitForExit();
                }

                log.MessageCtx(LOG_CTX, "{0} Exit Code: {1}.", DbResourceStatUpdateExe, p.ExitCode);
                // Only a zero exit code deletes the matching statistics files; after a non-zero
                // exit they stay in place for a later run's wildcard to find.
                if (p.ExitCode != 0)
                {
                    log.WarningCtx(LOG_CTX, "{0} failed.", DbResourceStatUpdateExe);
                    log.WarningCtx(LOG_CTX, "Command: '{0}'.", p.StartInfo.FileName);
                    log.WarningCtx(LOG_CTX, "Arguments: '{0}'",
                        string.Join(" ", p.StartInfo.Arguments));
                }
                else
                {
                    log.MessageCtx(LOG_CTX, "Deleting {0}", wildcard);
                    // Matches are searched recursively under the logs folder, and the Contains
                    // check limits deletion to paths that include that folder; TryDeleteFile is
                    // asked to remove each one.
                    string[] files = System.IO.Directory.GetFiles(resourceLogFolder, wildcard, SearchOption.AllDirectories);
                    foreach (string resourceFilenameFullPath in files)
                    {
                        if (resourceFilenameFullPath.Contains(resourceLogFolder))
                        {
                            log.DebugCtx(LOG_CTX, "File Delete {0}", resourceFilenameFullPath);
                            TryDeleteFile(resourceFilenameFullPath, log);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a Win32Exception when the executable cannot be started,
                // is logged only as a warning with its message, stack trace and source.
                if (e.InnerException != null)
                {
                    log.WarningCtx(LOG_CTX, "Inner Exception {0}", e.InnerException);
                }
                log.WarningCtx(LOG_CTX, "Database update of resource stats may not have succeeded. {0}, {1}, {2}", e.Message, e.StackTrace, e.Source);
            }

            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "*** Sending resource stats to database finished ***");
            log.MessageCtx(LOG_CTX, " ");
        }
        #endregion // Private Functions
    } // AssetBuilderJobProcessor
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
