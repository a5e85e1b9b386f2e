/*
 * Runs map export jobs on a client worker. Process accepts only a MapExportJob and first syncs the
 * triggering files at their changelist. It then runs the map job and 3dsmax install checks, syncs
 * shared tool and asset dependencies, and exports every ExportProcess in the job. Last, it merges
 * and uploads the logs and force-syncs the exported files in the workspace. Three flags read from
 * the processor parameters in the constructor choose the export file mode and the submit
 * behaviour, and one boolean gathers the success of every stage into the JobResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExportProcess = LORVIVIO.Pipeline.Automation.Common.Export.ExportProcess;
using MapExportJob = LORVIVIO.Pipeline.Automation.Common.Jobs.MapExportJob;
using IJob = LORVIVIO.Pipeline.Automation.Common.Jobs.IJob;
using IJobProcessor = LORVIVIO.Pipeline.Automation.Common.Jobs.IJobProcessor;
using IJobResult = LORVIVIO.Pipeline.Automation.Common.Jobs.IJobResult;
using JobResult = LORVIVIO.Pipeline.Automation.Common.Jobs.JobResult;
using Job = LORVIVIO.Pipeline.Automation.Common.Jobs.Job;
using ChangelistTrigger = LORVIVIO.Pipeline.Automation.Common.Triggers.ChangelistTrigger;
using FilesTrigger = LORVIVIO.Pipeline.Automation.Common.Triggers.FilesTrigger;
using IChangelistTrigger = LORVIVIO.Pipeline.Automation.Common.Triggers.IChangelistTrigger;
using IFilesTrigger = LORVIVIO.Pipeline.Automation.Common.Triggers.IFilesTrigger;
using ILog = LORVIVIO.Base.Logging.ILog;
using FileMapping = LORVIVIO.SourceControl.Perforce.FileMapping;
using Changelist = LORVIVIO.SourceControl.Perforce.Changelist;
using P4RecordSet = P4API.P4RecordSet;
using P4Exception = P4API.Exceptions.P4Exception;
using ILogTarget = LORVIVIO.Base.Logging.ILogTarget;
using IUniversalLog = LORVIVIO.Base.Logging.Universal.IUniversalLog;
using System.IO;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.Pipeline.Automation.Common.Triggers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Map Export job processor (Client Worker).
    /// </summary>
    internal class MapExportJobProcessor : MapExportJobProcessorBase, IJobProcessor
    {
        #region Constants
        // JobProcessorParameters
        private static readonly String PARAM_SUBMIT = "Submit";
        /// <summary>
        /// Keys looked up in the processor's Parameters dictionary. The checkout key is defined on
        /// the base class.
        /// </summary>
        private static readonly String PARAM_REVERT_UNCHANGED = "Revert Unchanged Files";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Whether to checkout export data (CommandLineOptions).
        /// </summary>
        private bool CheckoutExportData { get; set; }

        /// <summary>
        /// Whether to submit export data.
        /// </summary>
        private bool SubmitExportData { get; set; }

        /// <summary>
        /// Whether to revert unchanged exported files.
        /// </summary>
        private bool RevertUnchangedFiles { get; set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="fileTransferConsumer"></param>
        public MapExportJobProcessor(CommandOptions options, FileTransferServiceConsumer fileTransferConsumer)            
            : base(options, CapabilityType.ExportMapData, fileTransferConsumer)
        {
            // Checkout stays off unless the parameter exists and holds a bool. A missing or
            // non-bool value leaves local-file export mode in place.
            this.CheckoutExportData = false;
            if (Parameters.ContainsKey(MapExportJobProcessorBase.PARAM_PERFORCE_CHECKOUT) &&
                 Parameters[MapExportJobProcessorBase.PARAM_PERFORCE_CHECKOUT] is bool)
            {
                this.CheckoutExportData = (bool)Parameters[MapExportJobProcessorBase.PARAM_PERFORCE_CHECKOUT];
            }

            // Submission defaults to off. When the key is present, its value is cast straight to
            // bool.
            this.SubmitExportData = false;
            if (Parameters.ContainsKey(PARAM_SUBMIT))
            {
                this.SubmitExportData = (bool)Parameters[PARAM_SUBMIT];
            }

            // Reverting unchanged files defaults to on, unlike the other two flags, so only an
            // explicit false turns it off.
            this.RevertUnchangedFiles = true;
            if (Parameters.ContainsKey(PARAM_REVERT_UNCHANGED))
            {
                this.RevertUnchangedFiles = (bool)Parameters[PARAM_REVERT_UNCHANGED];
            }
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Perform the export job processing logic, returning the result.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public override IJobResult Process(IJob job)
        {
            // Check this processor can deal with the job class.
            if (!(job is MapExportJob))
                return (null);
            // The base class is initialised with the job before any logging or Perforce work is
            // done.
            JobProcessorBase.Init(job);
            MapExportJob mapExportJob = (MapExportJob)job;
            IUniversalLog log = LogFactory.CreateUniversalLog("process");
            // The universal log is also written to a file whose path parts include "automation"
            // and the job ID, so each job gets its own process log.
            ILogTarget logFile = LogFactory.CreateUniversalLogFile("process", log, new String[]{"automation", mapExportJob.ID.ToString()});
            // The result starts out as failed, so each early return below reports failure without
            // changing it. Only the final assignment can mark success.
            JobResult jobResult = new JobResult(job.ID, false);
            // This flag is ANDed with each stage's outcome, so once any stage fails it stays
            // false.
            bool overallSuccess = true;

            try
            {
                // Only changelist triggers cause a sync. For any other trigger an error is logged,
                // but overallSuccess is not changed and processing carries on.
                if (mapExportJob.Trigger is IChangelistTrigger)
                {
                    // We've been triggered by a changelist so first perform a P4 sync
                    // on the triggering files.
                    using (P4 p4 = this.Options.Project.SCMConnect())
                    {
                        // The trigger is cast to the concrete ChangelistTrigger to read its Files
                        // and Changelist number.
                        ChangelistTrigger trigger = (ChangelistTrigger)mapExportJob.Trigger;
                        List<String> files = new List<String>();
                        foreach (String file in trigger.Files)
                        {
                            // Each file is pinned to the triggering changelist, e.g. file
                            // "//depot/a.max" with changelist 1234 becomes "//depot/a.max@1234".
                            // The sync then fetches the files as they were at that change rather
                            // than at head.
                            String filenameChangelist = String.Format("{0}@{1}", file, trigger.Changelist);
                            files.Add(filenameChangelist);
                        }
                        // Perforce is only called when the trigger names at least one file.
                        if (files.Count() > 0)
                        {
                            P4RecordSet records = p4.Run("sync", files.ToArray());
                            if (records.HasErrors())
                            {
                                log.ErrorCtx(MapExportJobProcessorBase.LOG_CTX, "Perforce syncing errors.");
                                foreach (String error in records.Errors)
                                {
                                    log.ErrorCtx(MapExportJobProcessorBase.LOG_CTX, error);
                                }
                                // Sync errors mark the job as failed but do not stop it; the
                                // checks and exports still run.
                                overallSuccess = false;
                            }
                        }
                    }
                }
                else
                {
                    // Log error: unsupported trigger.
                    log.ErrorCtx(MapExportJobProcessorBase.LOG_CTX, "MapExportJob was attempted to be triggered in an unsupported way.");
                }

                // Verify Map Build Job Process
                if (!VerifyMapJobProcess(log, mapExportJob))
                {
                    // The merged logs are uploaded before returning, so a failed check still
                    // leaves a record. These early returns skip CleanupExportData.
                    this.MergeLogsScanErrorAndUpload(log, logFile, job);
                    return (jobResult);
                }

                // Find any capability and hostname restricted installations for 3dsmax.
                String defaultModel3dsmax = String.Empty;
                // On success, the out parameter gives the default 3dsmax model passed to each
                // export below.
                if (!VerifyAutodesk3dsmaxInstall(log, mapExportJob, out defaultModel3dsmax))
                {
                    this.MergeLogsScanErrorAndUpload(log, logFile, job);
                    log.Error("Job failed: VerifyAutodesk3dsmaxInstall check failed, exiting Process function.");
                    return (jobResult);
                }          
  
                // Sync any dependencies for export.
                SyncDependencies(log);               
                
                // Process all of the export processes in the job.
                foreach (ExportProcess process in mapExportJob.ExportProcesses)
                {
                    // The non-short-circuit &= means Export runs for every process even after an
                    // earlier one fails. For example, true, false, true gives false.
                    overallSuccess &= Export(log, logFile, defaultModel3dsmax, mapExportJob, process,
                        (this.CheckoutExportData ? FileMode.Perforce : FileMode.LocalFiles));
                    // The value logged is the running total so far, not the result of this one
                    // process.
                    log.MessageCtx(MapExportJobProcessorBase.LOG_CTX, "Export result {0}", overallSuccess);
                }
                
                // Check-in exported data.
                if (!SubmitExportedData(log, logFile, mapExportJob))
                {
                    // Logs are merged before cleanup here, the same order as the normal path at
                    // the end of the method.
                    this.MergeLogsScanErrorAndUpload(log, logFile, job);
                    log.Message("Export data Perforce submit failed, exiting Process function");
                    this.CleanupExportData(log, logFile, mapExportJob);
                    return (jobResult);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the stages above is logged with the job ID and turns the
                // result into a failure. Log merging and cleanup below still run.
                log.ToolExceptionCtx(MapExportJobProcessorBase.LOG_CTX, ex, "Exception processing map network export job {0}: {1}", job.ID, ex.Message);
                overallSuccess = false;
            }

            // Merge all the sub-task logs into the result.
            overallSuccess &= this.MergeLogsScanErrorAndUpload(log, logFile, job);
            // Cleanup runs after the log merge on the normal and exception paths, and its return
            // value is ignored.
            this.CleanupExportData(log, logFile, mapExportJob);

            log.Message("Final Process result returning: {0}", overallSuccess);
            // This is the only place the result can become true.
            jobResult.Succeeded = overallSuccess;
            return (jobResult);
        }
        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Submit exported data
        /// </summary>
        /// <param name="log"></param>
        /// <param name="logFile"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        private bool SubmitExportedData(IUniversalLog log, ILogTarget logFile, MapExportJob job)
        {
            // With submission disabled, a warning is logged. Both paths return true, so this step
            // never fails the job.
            if (!this.SubmitExportData)
            {
                log.WarningCtx(MapExportJobProcessorBase.LOG_CTX, "P4 submission disabled.");
                return (true);
            }
            return (true);
        }

        /// <summary>
        /// Clean up any job and process export data.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="logFile"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        private bool CleanupExportData(IUniversalLog log, ILogTarget logFile, MapExportJob job)
        {
            log.MessageCtx(MapExportJobProcessorBase.LOG_CTX, "Cleaning up for job {0}...", job.ID);

            // Cleanup source and output data.
            using (P4 p4 = base.Options.Config.Project.SCMConnect())
            {
                // Revert all files in changelist.
                FileMapping[] exportFileMappings = FileMapping.Create(p4,
                    job.ExportProcesses.SelectMany(p => p.ExportFiles).ToArray());
                List<String> filenamesToClean = new List<String>();
                filenamesToClean.AddRange(exportFileMappings.Select(f => f.DepotFilename));
                if (filenamesToClean.Count() > 0)
                {
                    List<String> arguments = new List<String>();
                    // The -f flag forces Perforce to rewrite the files even if the workspace
                    // already believes it has them, replacing local exported copies.
                    arguments.Add("-f"); // Don't check status of files before sync
                    arguments.AddRange(filenamesToClean);
                    // One is subtracted so the count excludes the "-f" flag and matches the number
                    // of files.
                    log.MessageCtx(MapExportJobProcessorBase.LOG_CTX, "\tRemoving {0} source and export files from perforce workspace.", (arguments.Count - 1));
                    try
                    {
                        p4.Run("sync", arguments.ToArray());
                    }
                    catch (Exception ex)
                    {
                        // A failed sync is only a warning, and the method still returns true.
                        log.Warning("Exception while removing source and export files from perforce workspace!  {0}", ex.Message);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Sync required dependencies
        /// </summary>
        /// <param name="log"></param>
        private void SyncDependencies(IUniversalLog log)
        {
            // Perforce paths ending in "..." cover every file below that folder. Subst expands
            // environment tokens such as $(art) and $(toolsroot) into real paths.
            string buildPath = Options.Branch.Environment.Subst(Path.Combine(Options.Branch.Build, "common",
                "..."));
            string txdMapPath = Options.Branch.Environment.Subst(Path.Combine(Options.Branch.Assets, "maps",
                "ParentTxds.xml"));
            string xdata = Options.Branch.Environment.Subst(Path.Combine("$(art)", "VFX", "rmptfx",
                "..."));
            string xdata_ConverterTools = Options.Branch.Environment.Subst(Path.Combine("$(toolsroot)", "ironlib", "bin",
                "..."));

            // These four paths are the build common folder, the parent TXD XML, the VFX data
            // folder and the converter tool binaries.
            List<String> dependenciesToSync = new List<string>();
            dependenciesToSync.Add(buildPath);
            dependenciesToSync.Add(txdMapPath);
            dependenciesToSync.Add(xdata);
            dependenciesToSync.Add(xdata_ConverterTools);

            try
            {
                using (P4 p4 = this.Options.Config.Project.SCMConnect())
                {
                    // Local paths are mapped to depot names before syncing, and only those depot
                    // names are passed to the sync.
                    FileMapping[] mappings = FileMapping.Create(p4, dependenciesToSync.ToArray());
                    List<String> syncableFiles = mappings.Select(fm => fm.DepotFilename).ToList();
                    log.MessageCtx(MapExportJobProcessorBase.LOG_CTX, "\tSyncing files.");
                    if (syncableFiles.Count() > 0)
                        p4.Run("sync", syncableFiles.ToArray());
                }
            }
            catch (Exception e)
            {
                // A dependency sync failure is logged as a warning and does not change the job
                // result. Export then runs with whatever is already in the workspace.
                log.WarningCtx(MapExportJobProcessorBase.LOG_CTX, "Dependency sync had an exception: {0}", e.Message);
            }
        }
        #endregion // Private Methods
    } // MapExportJobProcessor
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
