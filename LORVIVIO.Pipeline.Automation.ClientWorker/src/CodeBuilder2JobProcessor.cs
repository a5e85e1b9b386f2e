/*
 * Builds a Visual Studio or IncrediBuild solution for a CodeBuilder2Job in stages: prebuild
 * scripts, the main build, upload and publish of changed target files, and postbuild scripts. At
 * the end it rolls per-stage error and warning counts into the job result. Process drives the run,
 * and the stages share instance state: BuildContext names the build, BuildEnvironment feeds
 * variables to every child process, and BuildStage indexes the per-stage counters. Child process
 * output comes back through ReadStandardOutput and ReadStandardError, which classify each line and
 * add to the current stage's counters. For a user request whose command carries a shelveqa token,
 * the shelved change is unshelved into a new local changelist. After the build that changelist is
 * reverted and a status row is written to SQL Server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using SqlConnection = System.Data.SqlClient.SqlConnection;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using SqlDataReader = System.Data.SqlClient.SqlDataReader;


namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// The Job Processor that handles Code builds using windows build environments vs2008, vs2010, vs2012, vs2015, vs2017, vs2019, vsi2008, vsi2010, vsi2011 and incredibuild.
    /// </summary>
    /// 
    internal sealed class CodeBuilder2JobProcessor : JobProcessorBase, IJobProcessor
    {
        #region Constants

        /// <summary>
        /// Log context for messages about the processor itself; build output lines are logged under
        /// the stage and BuildContext instead.
        /// </summary>
        private const String LOG_CTX = "Code Builder 2 Job Processor";

        /// <summary>
        /// Only the presence of this key matters: it marks the run as a dev build and prefixes the
        /// log context with "dev.".
        /// </summary>
        private const String PARAM_DEV = "dev";
        /// <summary>
        /// Tool names serve two roles: as keys into Parameters that hold the tool's executable
        /// path, and as switch labels in CreateProcess that pick the command-line layout.
        /// </summary>
        private const String PARAM_INCREDIBUILD = "incredibuild";
        private const String PARAM_INCREDIBUILD_NEW = "incredibuild_new";
        private const String PARAM_VSI2008 = "vsi2008";
        private const String PARAM_VSI2010 = "vsi2010";
        private const String PARAM_VSI2011 = "vsi2011";
        private const String PARAM_VS2008 = "vs2008";
        private const String PARAM_VS2010 = "vs2010";
        private const String PARAM_VS2012 = "vs2012";
        private const String PARAM_VS2015 = "vs2015";
        private const String PARAM_VS2017 = "vs2017";
        private const String PARAM_VS2019 = "vs2019";
        /// <summary>
        /// Parameter key for a list of "NAME=value" strings that seed BuildEnvironment for every
        /// job.
        /// </summary>
        private const String PARAM_BUILD_ENVIRONMENT = "BuildEnvironment";

        /// <summary>
        /// Parameter keys for the case-insensitive patterns ParseLine uses to classify stdout
        /// lines, and for the filter passed to FilesModified.
        /// </summary>
        private const String PARAM_REGEX_ERROR = "error regex";
        private const String PARAM_REGEX_WARNING = "warning regex";
        private const String PARAM_REGEX_TARGET  = "target filter regex";

        /// <summary>
        /// Names of variables this processor adds to BuildEnvironment, so prebuild, build and
        /// postbuild processes can read the job's changelist, context, counts and published files.
        /// </summary>
        private const String EnvironmentSrcCL = "LORVIVIO_AUTOMATION_CODEBUILDER_SRC_CL";
        private const String EnvironmentContext = "LORVIVIO_AUTOMATION_CODEBUILDER_CONTEXT";
        private const String EnvironmentNumErrors = "LORVIVIO_AUTOMATION_CODEBUILDER_NUM_ERRORS";
        private const String EnvironmentNumWarnings = "LORVIVIO_AUTOMATION_CODEBUILDER_NUM_WARNINGS";
        private const String EnvironmentBuildSuceeded = "LORVIVIO_AUTOMATION_CODEBUILDER_BUILD_SUCCEEDED";
        private const String EnvironmentPublishedFiles = "LORVIVIO_AUTOMATION_CODEBUILDER_FILES_PUBLISHED";

        /// <summary>
        /// Parameter keys read only by PublishDBResults to reach the shelve QA status table.
        /// </summary>
        private const String PARAM_SHELVE_QA_DB_SERVER = "Shelve QA DB Server";
        private const String PARAM_SHELVE_QA_DB = "Shelve QA Database";
        private const String PARAM_SHELVE_QA_DB_MAIN_TABLE = "Shelve QA DB Main Table";

        #endregion // Constants
        #region Members

        /// <summary>
        /// Build context used to differenciate builds with similar CLs.
        /// Note: this is a build step that can contain many CLs. 
        /// </summary>
        private String BuildContext { get; set; }

        /// <summary>
        /// The environment variables that have been set for this build
        /// </summary>
        private IDictionary<String, String> BuildEnvironment { get; set; }

        /// <summary>
        /// Current Stage of build
        /// Note: usefull for stage failure / error communication
        /// </summary>
        private BuildStage BuildStage { get; set; }

        /// <summary>
        /// Number of warnings per stage
        /// </summary>
        private Int32[] NumWarnings { get; set; }

        /// <summary>
        /// Number of errors per stage
        /// </summary>
        private Int32[] NumErrors { get; set; }

        /// <summary>
        /// The regular expression used to try and get errors in the build log
        /// </summary>
        private Regex ErrorRegex { get; set; }

        /// <summary>
        /// The regular expression used to try and get warnings in the build log
        /// </summary>
        private Regex WarningRegex { get; set; }

        /// <summary>
        /// Casts the current stage to an index into the five-slot NumErrors, NumWarnings and
        /// stageSucceeded arrays, so it is valid only while BuildStage holds a value from 0 to 4.
        /// </summary>
        private Int32 CurrentBuildStage { get { return (int)BuildStage; } }

        #endregion // Members

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="CodeBuilder2JobProcessor"/> class.
        /// </summary>
        public CodeBuilder2JobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.CodeBuilder2, uploadConsumer, null, null, null, true)
        {
            // Allocates the counters here so they exist before the first Process call; Process
            // resets them again for each job.
            this.ResetErrorsAndWarnings();
            this.BuildStage = BuildStage.Invalid;

            // The regexes are built once per processor instance; without the parameter the
            // property stays null.
            if (this.Parameters.ContainsKey(PARAM_REGEX_ERROR))
            {
                String regErr = this.Parameters[PARAM_REGEX_ERROR].ToString();
                this.ErrorRegex = new Regex(regErr, RegexOptions.IgnoreCase);
            }

            if (this.Parameters.ContainsKey(PARAM_REGEX_WARNING))
            {
                String regWarn = this.Parameters[PARAM_REGEX_WARNING].ToString();
                this.WarningRegex = new Regex(regWarn, RegexOptions.IgnoreCase);
            }

            if (this.Parameters.ContainsKey(PARAM_BUILD_ENVIRONMENT))
            {
                // Passing a null log makes the parse run silently; Process rebuilds the dictionary
                // with logging for each job.
                this.InitialiseBuildEnvironment(null);
            }
        }
        #endregion // Constructor(s)

        

        #region Job Processor Interface Methods
        /// <summary>
        /// Process the job
        /// </summary>
        /// <returns>The job result.</returns>
        /// 
        public override IJobResult Process(IJob job)
        {
            // Resets the stage and counters so counts from a previous job never carry into this
            // one.
            this.BuildStage = BuildStage.Invalid;

            this.ResetErrorsAndWarnings();
            // The result starts as failed, so every early return below reports failure.
            LORVIVIO.Pipeline.Automation.Common.Jobs.JobResult jobResult = new LORVIVIO.Pipeline.Automation.Common.Jobs.JobResult(
                job.ID, false);

            // Other job types get null rather than a failed result.
            if (!(job is LORVIVIO.Pipeline.Automation.Common.Jobs.CodeBuilder2Job))
                return (null);

            // SETUP: Initialise Job, validate JobProcessor Options -------------
            LORVIVIO.Pipeline.Automation.Common.Jobs.CodeBuilder2Job currentJob = (LORVIVIO.Pipeline.Automation.Common.Jobs.
                CodeBuilder2Job)job;
            JobProcessorBase.Init(job);

            // SETUP: Creation of Logging
            IUniversalLog log = LogFactory.CreateUniversalLog("codebuilder_process");
            // One log file per job, named after the job ID, which UploadLog sends once the run
            // ends.
            ILogFileTarget logFile = LogFactory.CreateUniversalLogFile(
                String.Format("process_{0}", currentJob.ID), log) as ILogFileTarget;
            // Builds a dotted tag of solution name, platform, configuration, tool and build kind,
            // e.g. "game.x64.Release.vs2019.inc" for C:\src\game.sln built incrementally.
            string LOG_CTX_FULL = (String.Format("{0}.{1}.{2}.{3}.{4}",
                        Path.GetFileNameWithoutExtension(currentJob.SolutionFilename),
                        currentJob.Platform,
                        currentJob.BuildConfig,
                        currentJob.Tool,
                        currentJob.Rebuild ? "reb" : "inc")
                        );
            log.MessageCtx(LOG_CTX, "*** LOG HAS BEEN CREATED : {0} : {1}", logFile.Filename, LOG_CTX_FULL);

            // SETUP:  Validate valid external states for Build: Sln -----------
            if (!File.Exists(currentJob.SolutionFilename))
            {
                // Returns the failed result before any sync, build or upload takes place.
                log.ErrorCtx(LOG_CTX, "Unable to find solution {0}.", currentJob.SolutionFilename);
                return (jobResult);
            }
            // SETUP: Initialise Job Context: always CL### even for dev/latest 
            // or CL###-### when there are more than 1 CL

            bool isDev = this.Parameters.ContainsKey(PARAM_DEV);
            // E.g. "game.x64.Release.vs2019.inc" becomes "dev.game.x64.Release.vs2019.inc".
            if (isDev)
                LOG_CTX_FULL = String.Format("dev.{0}", LOG_CTX_FULL);

            // SETUP: BuildContext determination: what is build context (based upon job CL trigger)
            UInt32 changelistNumber = 0;
            // Non-user triggers must yield at least one changelist, because Enumerable.Max throws
            // InvalidOperationException on an empty sequence.
            if (!(job.Trigger is IUserRequestTrigger))
            {
                IEnumerable<UInt32> changelistNumbers = TriggerHelper.ChangelistNumbers(job.Trigger);
                changelistNumber = changelistNumbers.Max();

                // With changelists 100, 103 and 105 the context ends in ".CL100-105"; with only
                // 105 it ends in ".CL105". The highest number is also exported as the source
                // changelist.
                if (changelistNumbers.HasAtLeast(2))
                    this.BuildContext = String.Format("{0}.CL{1}-{2}",
                                                     LOG_CTX_FULL,
                                                     changelistNumbers.Min(),
                                                     changelistNumber);
                else if (changelistNumbers.Any())
                    this.BuildContext = String.Format("{0}.CL{1}", LOG_CTX_FULL, changelistNumber);
            }
            else
            {
                // User requests carry no changelist, so changelistNumber stays 0. The context is
                // built from the user name and the raw command, e.g.
                // "UserRequest_jdoe_shelveqa=4567".
                BuildContext = String.Format("UserRequest_{0}_{1}",
                                             ((IUserRequestTrigger)job.Trigger).Username,
                                             ((IUserRequestTrigger)job.Trigger).Command);

            }
            
            // Must follow the context assignment, because it appends build-token parts to whatever
            // BuildContext holds.
            TestProcessBuildToken(job, jobResult, log);
            LogFactory.FlushApplicationLog();

            // One flag per stage, indexed by CurrentBuildStage. A stage that never runs stays
            // false, and HandleErrorsAndWarnings then fails the job.
            bool[] stageSucceeded = new bool[5];

            // Rebuilds the dictionary for each job. The Set*Environment methods use
            // Dictionary.Add, which throws ArgumentException if a key from a previous job were
            // still present.
            InitialiseBuildEnvironment(log);

            // BUILD BEGIN -------------------------------------------------------
            using (P4 p4 = Options.Project.SCMConnect())
            {
                // Prebuild counters start counting from here; sync and unshelve errors are not
                // counted.
                BuildStage = BuildStage.PreBuild;

                // 1. Pre-job (setup) tasks:  Perforce Sync, Execution of scripts
                SyncToCL(log, p4, currentJob, isDev);
                // Acts only for user-request triggers. It may append ShelveCL, BuildCL and LocalCL
                // parts to BuildContext, which RevertChangelist and PublishDBResults later parse.
                SyncToShelveQACLs(log, p4, currentJob);
                // Runs after every change to BuildContext, so the exported context variable holds
                // its final value.
                SetPrebuildEnvironment(log, changelistNumber, job.Trigger);

                // Snapshots the error count so errors seen while the prebuild processes run can be
                // isolated. E.g. 0 before and 3 after, with Prebuild returning true, produces a
                // warning about 3 errors.
                int preBuildErrors = NumErrors[CurrentBuildStage];
                stageSucceeded[CurrentBuildStage] = Prebuild(log, currentJob, BuildEnvironment, ReadStandardOutput, ReadStandardError);
                ShowStageSuccess(log, stageSucceeded);

                int postBuildErrors = NumErrors[CurrentBuildStage];
                // These errors do not mark the stage as failed, but TotalErrors stays above zero,
                // so HandleErrorsAndWarnings still fails the job.
                if (postBuildErrors > preBuildErrors)
                {
                    if (stageSucceeded[CurrentBuildStage] == true)
                    {
                        log.WarningCtx(LOG_CTX, "Prebuild process(es) returned true giving a notion of success. " +
                            "However, {0} errors were encountered, one of the prebuild process(es) should be reviewed.",
                            postBuildErrors - preBuildErrors);
                    }
                }
                LogFactory.FlushApplicationLog();

                // 2. Dev or Latest run code builder
                if (stageSucceeded[CurrentBuildStage])
                {
                    // From here on, CurrentBuildStage indexes the MainBuild slot, so build output
                    // is counted separately from prebuild output.
                    BuildStage = BuildStage.MainBuild;

                    EnableWriteInArtefactDirectories(log, p4, currentJob.TargetDir);

                    // Get the file information for the target dir prior to the build so that we can detect
                    // build artifacts later.
                    IEnumerable<FileInfo> preBuildFileInfo = null;
                    // Records the files directly in TargetDir before the build; GetFiles without
                    // options does not look into subdirectories. FilesModified compares against
                    // this snapshot, and it stays null when there is no target dir.
                    if (!String.IsNullOrEmpty(currentJob.TargetDir))
                    {
                        DirectoryInfo prebuildDir = new DirectoryInfo(currentJob.TargetDir);
                        preBuildFileInfo = prebuildDir.GetFiles();
                    }

                    // The result depends only on the tool's exit code. Regex-matched errors still
                    // fail the job later through TotalErrors.
                    stageSucceeded[CurrentBuildStage] = BuildCode(log, p4, currentJob);
                    ShowStageSuccess(log, stageSucceeded);
                    // The totals include prebuild errors and warnings as well as build ones. This
                    // runs once per job, so the three Add calls cannot collide.
                    SetPostBuildEnvironment(log, stageSucceeded[CurrentBuildStage]);
                    LogFactory.FlushApplicationLog();

                    if (stageSucceeded[CurrentBuildStage])
                    {
                        BuildStage = BuildStage.Publish;
                        // When no filter parameter is configured, an empty string is passed to
                        // FilesModified.
                        String targetRegex = Parameters.ContainsKey(PARAM_REGEX_TARGET) ?
                            Parameters[PARAM_REGEX_TARGET].ToString() : String.Empty;
                        
                        IEnumerable<String> filesModified = FilesModified(log, currentJob.TargetDir, targetRegex, preBuildFileInfo);

                        // Upload all of our build artifacts to the UploadService.
                        this.Upload(log, currentJob, currentJob.TargetDir, filesModified);

                        // Publish step
                        String buildContextID = String.Format("{0}.{1}",
                            this.BuildContext, job.ID);

                        int unused;
                        // Binds to the inherited twelve-argument Publish, not this class's
                        // seven-argument overload. The returned count is discarded.
                        IEnumerable<String> filesPublished = Publish(log, currentJob,
                            currentJob.TargetDir, currentJob.PublishDir, filesModified, p4, LOG_CTX_FULL,
                            buildContextID, out unused, isDev, false, true);
                        SetPublishEnvironment(log, filesPublished);

                        // Once publishing is reached, the stage is recorded as succeeded whatever
                        // Publish returned.
                        stageSucceeded[CurrentBuildStage] = true;
                        LogFactory.FlushApplicationLog();
                    }

                }

            } // P4 life-time controlled by `using` statement

            // 4. Post-build steps (optional)
            if (stageSucceeded[CurrentBuildStage])
            {
                BuildStage = BuildStage.PostBuild;
                // Postbuild processes get the full BuildEnvironment, including error and warning
                // counts, success and published files, when the publish stage was reached.
                stageSucceeded[CurrentBuildStage] = Postbuild(log, currentJob, BuildEnvironment, ReadStandardOutput, ReadStandardError);
                ShowStageSuccess(log, stageSucceeded);
                LogFactory.FlushApplicationLog();
            }

            // The Finalise slot is always true, so it never fails the result table on its own.
            BuildStage = BuildStage.Finalise;
            stageSucceeded[CurrentBuildStage] = true;
            // Sets jobResult.Succeeded; the returned copy of that flag is not needed here.
            HandleErrorsAndWarnings(log, jobResult, stageSucceeded);

            // The file is flushed and closed before UploadLog so the uploaded copy holds every
            // line.
            logFile.Flush();
            LogFactory.FlushApplicationLog();
            LogFactory.CloseUniversalLogFile(logFile);
            LogFactory.CloseUniversalLog(log);
            UploadLog(job, log, logFile, false);

            return (jobResult);
        }
        #endregion // Job Processor Interface Methods

        #region Controller Methods
        /// <summary>
        /// Appends ".BuildToken" and then each non-empty token to BuildContext, registering each
        /// token on the job result. E.g. tokens "a" and "" turn "X.CL105" into
        /// "X.CL105.BuildToken.a". An empty but non-null list still appends ".BuildToken".
        /// </summary>
        private void TestProcessBuildToken(IJob job, JobResult jobResult, IUniversalLog log)
        {
            BuildToken type = BuildToken.Buildtokentesting;
            IEnumerable<String> btValues = FindBuildTokens(log, job, type);

            if (btValues != null)
            {
                BuildContext = String.Format("{0}.BuildToken", BuildContext);
                foreach (String bt in btValues.Where(bt => !String.IsNullOrEmpty(bt)))
                {
                    BuildContext = String.Format("{0}.{1}", BuildContext, bt);
                    jobResult.RegisterBuildTokenProcessed(type, bt);
                }
            }
        }

        /// <summary>
        /// Publish build artifacts
        /// </summary>
        private void Publish(IUniversalLog log, CodeBuilder2Job currentJob, String publishContext, bool isDev,
            bool[] stageSucceeded, P4 p4, IEnumerable<String> filesModified)
        {
            log.ProfileCtx(LOG_CTX, "--- Publish ---");
            String buildContextID = String.Format("{0}.{1}",
                this.BuildContext, currentJob.ID);
            IEnumerable<String> filesPublished = null;

            // If either the TargetDir or PublishDir are null/empty we won't publish anything
            // and just say that the stage was a success.
            if (String.IsNullOrEmpty(currentJob.PublishDir))
            {
                log.MessageCtx(LOG_CTX, "Publishing stage is not enabled as there is no publish dir: {0}",
                    buildContextID);
                stageSucceeded[CurrentBuildStage] = true;
            }
            else if (String.IsNullOrEmpty(currentJob.TargetDir))
            {
                log.WarningCtx(LOG_CTX, "Publishing stage is not enabled as there is no target dir: {0}",
                    buildContextID);
                stageSucceeded[CurrentBuildStage] = true;
            }
            else
            {
                // Determine publish contextual relative target path:
                // PublishDir and TargetDir contain token for "codebuild_context" to be substituted
                String publicDir = currentJob.PublishDir.Replace("$(codebuild_context)", publishContext);
                String buildDir = currentJob.TargetDir.Replace("$(codebuild_context)", publishContext);

                int notUsed;
                filesPublished = base.Publish(log, currentJob, buildDir, publicDir,
                    filesModified, p4, publishContext, buildContextID, out notUsed, isDev, false, true);
                // A null file list from the base Publish marks the stage failed; an empty list
                // still counts as success.
                stageSucceeded[CurrentBuildStage] = (filesPublished != null);
            }
            SetPublishEnvironment(log, filesPublished);

            log.ProfileEnd();
        }

        /// <summary>
        /// Reports only the slot of the current stage, so it must be called after that slot is set
        /// and before BuildStage moves on.
        /// </summary>
        private void ShowStageSuccess(IUniversalLog log, bool[] stageSucceeded)
        {
            if (stageSucceeded[CurrentBuildStage])
                log.MessageCtx(LOG_CTX, "{0} succeeded.", this.BuildStage);
            else
                log.ToolErrorCtx(LOG_CTX, "{0} failed.", this.BuildStage);
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Reset the stored errors and warnings so that new ones can be counted
        /// </summary>
        private void ResetErrorsAndWarnings()
        {
            // Five slots, one per stage from 0 to 4, matching the stageSucceeded array and the
            // rows of the result table.
            this.NumWarnings = new int[5];
            this.NumErrors = new int[5];
        }

        /// <summary>
        /// Sums every stage, so prebuild and postbuild errors count toward the totals as much as
        /// build errors do.
        /// </summary>
        private Int32 TotalErrors()
        {
            return this.NumErrors.Sum();
        }

        private Int32 TotalWarnings()
        {
            return this.NumWarnings.Sum();
        }

        /// <summary>
        /// The parameter must enumerate objects, and entries that are not strings are dropped by
        /// OfType.
        /// </summary>
        private void InitialiseBuildEnvironment(IUniversalLog log)
        {
            this.BuildEnvironment = new Dictionary<String, String>();
            if (!Parameters.ContainsKey(PARAM_BUILD_ENVIRONMENT))
                return;
            IEnumerable<String> envVars = ((IEnumerable<Object>)Parameters[PARAM_BUILD_ENVIRONMENT]).OfType<String>();
            foreach (String keyValueStr in envVars)
            {
                // Splits on every '=' and trims each part. "A = b" yields A=b, and "A=" yields A
                // with an empty value. "A=b=c" yields three parts, so it is ignored with a
                // warning.
                String[] pair = keyValueStr.Split(new char[1] { '=' });
                IEnumerable<String> keyValue = pair.Select(e => e.Trim());
                if (keyValue.Count() == 2)
                {
                    if (log != null)
                    {
                        log.MessageCtx(LOG_CTX, "Read param driven build environment ({0}={1})",
                            keyValue.ElementAt(0), keyValue.ElementAt(1));
                    }
                    // Dictionary.Add throws ArgumentException if the parameter list repeats a
                    // name.
                    this.BuildEnvironment.Add(keyValue.ElementAt(0), keyValue.ElementAt(1));
                }
                else if (log != null)
                {
                    log.WarningCtx(LOG_CTX, "Unusual build environment ignored : {0}", keyValueStr);
                }
            }
        }

        /// <summary>
        /// Set the build environment variables for the prebuild stage
        /// </summary>
        /// <param name="log"></param>
        /// <param name="changelistNumber"></param>
        /// <param name="trigger"></param>
        private void SetPrebuildEnvironment(IUniversalLog log, UInt32 changelistNumber, ITrigger trigger)
        {
            // Exports the highest trigger changelist, or "0" for user requests, together with the
            // finished BuildContext.
            BuildEnvironment.Add(EnvironmentSrcCL, changelistNumber.ToString());
            BuildEnvironment.Add(EnvironmentContext, this.BuildContext);

            if ((trigger is IHasCommand) && (!String.IsNullOrWhiteSpace(((IHasCommand)trigger).Command)))
            {
                // Split the string by ' ', that will separate each different named/valued option.
                String[] splitCommandList = ((IHasCommand)trigger).Command.Split(new char[1] { ' ' });
                // Options are separated by single spaces, so values cannot contain spaces. A token
                // without '=' is skipped. The pattern splits at the first '=', so "A=b=c" gives
                // name A and value "b=c".
                foreach (String split in splitCommandList)
                {
                    Regex reg = new Regex("(^[^=]+)=(.*)", RegexOptions.IgnoreCase);
                    Match regMatch = reg.Match(split);
                    if ((regMatch.Success) && (regMatch.Groups.Count == 3))
                    {
                        String name = regMatch.Groups[1].Value;
                        String value = regMatch.Groups[2].Value;
                        // Add throws ArgumentException if a command option has the same name as a
                        // parameter-driven variable or one of the
                        // LORVIVIO_AUTOMATION_CODEBUILDER_* keys already added.
                        BuildEnvironment.Add(name, value);
                    }
                }
            }
        }

        /// <summary>
        /// E.g. 2 prebuild errors and 1 build error export "3"; success exports bool.ToString(),
        /// "True" or "False". The log parameter is not used.
        /// </summary>
        private void SetPostBuildEnvironment(IUniversalLog log, bool buildSucceeded)
        {
            this.BuildEnvironment.Add(EnvironmentNumErrors, TotalErrors().ToString());
            this.BuildEnvironment.Add(EnvironmentNumWarnings, TotalWarnings().ToString());
            this.BuildEnvironment.Add(EnvironmentBuildSuceeded, buildSucceeded.ToString());
        }

        /// <summary>
        /// Files are comma-joined, e.g. "a.exe,a.pdb". Null or no files still adds the key with an
        /// empty value, so later stages always find it.
        /// </summary>
        private void SetPublishEnvironment(IUniversalLog log, IEnumerable<String> filesPublish)
        {
            if ((filesPublish != null) && (filesPublish.Count() > 0))
            {
                String publishedFiles = String.Join(",", filesPublish);
                this.BuildEnvironment.Add(EnvironmentPublishedFiles, publishedFiles);
            }
            else
            {
                this.BuildEnvironment.Add(EnvironmentPublishedFiles, "");
            }
        }

        private bool HandleErrorsAndWarnings(IUniversalLog log, LORVIVIO.Pipeline.Automation.Common.Jobs.JobResult jobResult, bool[] stageSucceeded)
        {
            // All five slots must be true. Finalise is always set to true before this call, while
            // a stage that was skipped leaves its slot false.
            bool stagesSucceeded = stageSucceeded[0] && stageSucceeded[1] && stageSucceeded[2] && stageSucceeded[3] && stageSucceeded[4];
            // Any error in any stage fails the job even when every stage reported success.
            // Warnings alone still succeed, but the summary is logged as a warning. E.g. 0 errors
            // and 4 warnings gives success with a warning line.
            if ((TotalErrors() > 0) || (!stagesSucceeded))
            {
                bool showAsError = true;
                ShowBuildStageResultTable(log, stageSucceeded, showAsError);
                log.ToolErrorCtx(LOG_CTX, "Build Failed: {0} errors : {1} warnings",
                    TotalErrors(), TotalWarnings());
                jobResult.Succeeded = false;
            }
            else if (TotalWarnings() > 0)
            {
                ShowBuildStageResultTable(log, stageSucceeded);
                log.WarningCtx(LOG_CTX, "Build Succeeded: {0} errors : {1} warnings",
                    TotalErrors(), TotalWarnings());
                jobResult.Succeeded = true;
            }
            else
            {
                ShowBuildStageResultTable(log, stageSucceeded);
                log.MessageCtx(LOG_CTX, "Build Succeeded: {0} errors : {1} warnings",
                    TotalErrors(), TotalWarnings());
                jobResult.Succeeded = true;
            }

            return jobResult.Succeeded;
        }

        /// <summary>
        /// Display result table quick stats of build (pre/compile/post), stage success.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="stageSucceeded"></param>
        private void ShowBuildStageResultTable(IUniversalLog log, bool[] stageSucceeded, bool showAsError = false)
        {
            // The cast gives the conditional expression a delegate type, since two bare method
            // groups have none. Failures send the whole table to the tool-error channel.
            LogDelegate stageLog = showAsError ? (LogDelegate)log.ToolErrorCtx : log.MessageCtx;

            stageLog(LOG_CTX, " ");
            stageLog(LOG_CTX, "============================================");
            stageLog(LOG_CTX, "===       BUILD STAGE RESULT TABLE       ===");
            stageLog(LOG_CTX, "============================================");
            stageLog(LOG_CTX, "=    STAGE    |  Status      |  Err | Warn =");
            stageLog(LOG_CTX, "============================================");
            // Casts each index 0 to 4 back to its stage name for the row label, e.g. "  MainBuild
            // |    Succeeded |    0 |    2".
            for (int n = 0; n < 5; n++)
            {
                stageLog(LOG_CTX, "= {0} | {1} | {2} | {3} =",
                    ((BuildStage)n).ToString().PadLeft(11),
                    (stageSucceeded[n] ? "   Succeeded" : "      Failed"),
                    NumErrors[n].ToString().PadLeft(4),
                    NumWarnings[n].ToString().PadLeft(4));
            }
            stageLog(LOG_CTX, "============================================");
            stageLog(LOG_CTX, " ");
        }


        /// <summary>
        /// Run the build tool for the job
        /// </summary>
        /// <param name="log"></param>
        /// <param name="p4"></param>
        /// <param name="currentJob"></param>
        /// <returns>True indicating success, else false if a command has failed.</returns>
        private bool BuildCode(IUniversalLog log, P4 p4, CodeBuilder2Job currentJob)
        {
            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "--- BuildCode ---");

            ProcessStartInfo p = CreateProcess(log, currentJob);
            if (null == p)
            {
                log.ErrorCtx(LOG_CTX, "Cannot create build tool process");
                return (false);
            }

            // The banner is logged before the process runs so its output appears under it.
            BuildStart(log, p);

            log.ProfileCtx(LOG_CTX, "Build Code");
            // Each output line reaches ReadStandardOutput or ReadStandardError, which add to the
            // MainBuild counters while the build runs.
            Process buildProcess = RunProcess(log, p, ReadStandardOutput, ReadStandardError);
            log.ProfileEnd();

            // Runs the shelve QA revert and database update immediately after the build, before
            // publish, regardless of the exit code.
            BuildEnd(log, p4, buildProcess, currentJob);

            if (0 != buildProcess.ExitCode)
            {
                return (false);
            }

            return (true);
        }
        /// <summary>
        /// Does nothing for a null changelist. Revert must come before Delete, because Perforce
        /// refuses to delete a changelist that still has open files.
        /// </summary>
        private void RevertTargetFiles(IUniversalLog log, P4PendingChangelist pendingCL)
        {
            if (pendingCL == null)
                return;

            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "--- RevertTargetFiles ---");
            log.MessageCtx(LOG_CTX, "Reverting CL{0}", pendingCL.Number);
            pendingCL.Revert();

            log.MessageCtx(LOG_CTX, "Deleting CL{0}", pendingCL.Number);
            pendingCL.Delete();
        }

        /// <summary>
        /// Method to sync code to latest and unshelve the requested shelve QA changelist into a new local changelist.
        /// </summary>
        /// <param name="log">The log to use as output for sync command.</param>
        /// <param name="p4">The p4 connection to use for sync command.</param>
        /// <param name="job">The job being processed.</param>
        private void SyncToShelveQACLs(IUniversalLog log, P4 p4, CodeBuilder2Job job)
        {
            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "--- SyncToShelveQACLs ---");

            var userRequestTrigger = job.Trigger as IUserRequestTrigger;
            if (userRequestTrigger != null)
            {
                string[] buildTokens = userRequestTrigger.Command.Split(new char[1] { '.' });
                foreach (string s in buildTokens)
                {
                    if (s.ToLower().Contains("shelveqa") == true)
                    {
                        string[] split = s.Split(new char[1] { '=' });

                        if( split.Length != 2 )
                        {
                            break;
                        }

                        // int.Parse throws FormatException for a non-numeric value, and that
                        // exception escapes Process.
                        int changelistShelveId = int.Parse(split[1]);

                        // Sync to latest code and rage code
                        string codeSync = Options.Branch.Environment.Subst("$(code)/");
                        string rageCodeSync = Options.Branch.Environment.Subst("$(ragecode)/");

                        // Asks Perforce for the latest submitted change under the code and rage
                        // code trees.
                        var changesResult = p4.Run("changes", new string[] { "-s", "submitted","-m", "1",
                            String.Concat(codeSync, "..."), String.Concat(rageCodeSync, "...") });

                        // Needs at least two records and uses the higher of the first two, e.g.
                        // 200 and 198 sync both trees to @200. With fewer records no sync happens
                        // and no BuildCL part is added.
                        if(changesResult.Records.Length > 1)
                        {
                            int cl0 = int.Parse(changesResult.Records[0]["change"]);
                            int cl1 = int.Parse(changesResult.Records[1]["change"]);

                            int currentHighestCLCode = Math.Max(cl0, cl1);

                            String rootArgCode = String.Format("{0}...@{1}", codeSync, currentHighestCLCode);
                            String rootArgCodeRage = String.Format("{0}...@{1}", rageCodeSync, currentHighestCLCode);

                            DateTime start = DateTime.Now;
                            log.MessageCtx(LOG_CTX, "P4: {0} {1}", rootArgCode, rootArgCodeRage);

                            P4RecordSet syncResult = p4.Run("sync", new string[] { rootArgCode, rootArgCodeRage });
                            if (syncResult.Records.Count() == 0)
                            {
                                log.MessageCtx(LOG_CTX, "SyncP4 {0} {1} complete. File(s) up-to-date", rootArgCode, rootArgCodeRage);
                            }
                            else
                            {
                                int totalFileCount = Convert.ToInt32(syncResult.Records[0]["totalFileCount"]);
                                log.MessageCtx(LOG_CTX, "SyncP4 {0} {1} complete. {2} files(s) updated in {3} minutes",
                                    rootArgCode, rootArgCodeRage, totalFileCount, (DateTime.Now - start).Minutes);
                            }

                            // E.g. appends ".ShelveCL4567.BuildCL200" to the context.
                            BuildContext = String.Format("{0}.ShelveCL{1}.BuildCL{2}", BuildContext, changelistShelveId, currentHighestCLCode);
                        }

                        // Create CL based on latest submitted code.
                        int clCreated = 0;
                        if( CreateChangelist(log, p4, changelistShelveId, out clCreated) == false )
                        {
                            break;
                        }

                        // Appended before unshelving so RevertChangelist can still find and remove
                        // the local changelist if a later step fails.
                        BuildContext = String.Format("{0}.LocalCL{1}", BuildContext, clCreated);
                        //Unshelve selected shelve to CLCreated
                        if( RunUnshelve(log, p4, changelistShelveId, clCreated) == false )
                        {
                            break;
                        }

                        if( ResolveIntegration(log, p4, clCreated) == false)
                        {
                            break;
                        }

                        log.MessageCtx(LOG_CTX, "SyncP4 resolve {0} complete", clCreated);
                        break;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Runs "p4 unshelve -s &lt;shelved&gt; -c &lt;pending&gt;", placing the shelved files into
        /// the newly created pending changelist; any Perforce error returns false.
        /// </summary>
        private bool RunUnshelve(IUniversalLog log, P4 p4, int clToUnshelve, int createdCL)
        {
            List<String> argList = new List<string>();
            argList.Add(@"-s");
            argList.Add(clToUnshelve.ToString());
            argList.Add(@"-c");
            argList.Add(createdCL.ToString());
            
            P4RecordSet syncResult = p4.Run("unshelve", argList.ToArray());
            if(syncResult.HasErrors() == true)
            {
                log.ErrorCtx(LOG_CTX, "P4 failed to Integrate.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// outCL is 0 whenever creation fails, and the method returns false in that case.
        /// </summary>
        private bool CreateChangelist(IUniversalLog log, P4 p4, int clToUnshelve, out int outCL)
        {
            string desc = String.Format("Shelve QA Automated Integration for changelist #{0}", clToUnshelve);
            P4PendingChangelist changelist = p4.CreatePendingChangelist(desc);
            outCL = (changelist != null) ? changelist.Number : 0;

            if( changelist != null )
            {
                log.MessageCtx(LOG_CTX, "*** CL {0} created. ***", outCL);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the local changelist number back from a ".LocalCL&lt;n&gt;" context part, e.g.
        /// "LocalCL301" gives 301. Without one it returns false and touches nothing. The open files
        /// are reverted before "p4 change -d", because Perforce cannot delete a changelist that
        /// still has files open.
        /// </summary>
        private bool RevertChangelist(IUniversalLog log, P4 p4)
        {
            string[] buildTokens = BuildContext.Split(new char[1] { '.' });
            int CL = -1;
            foreach (string s in buildTokens)
            {
                if (s.StartsWith("LocalCL"))
                {
                    String idStr = s.Replace("LocalCL", "");
                    CL = Int32.Parse(idStr);
                    break;
                }
            }

            if (CL > 0)
            {
                string pendingCL = String.Format("-c {0}", CL);
                P4RecordSet revertRes = p4.Run("revert", new string[] { pendingCL });

                if (revertRes.HasErrors() == true)
                {
                    log.ErrorCtx(LOG_CTX, "p4 revert : {0} errors were encountered.", revertRes.Errors.Length);
                    return false;
                }

                // Delete local changelist
                string delCL = String.Format("-d {0}", CL);
                P4RecordSet delCommand = p4.Run("change", new string[] { delCL });
                if (delCommand.HasErrors() == true)
                {
                    log.ErrorCtx(LOG_CTX, "p4 del : {0} errors were encountered.", delCommand.Errors.Length);
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Log the start of the build
        /// </summary>
        private void BuildStart(IUniversalLog log, ProcessStartInfo startInfo)
        {
            // The banner is logged under BuildContext rather than LOG_CTX so it groups with the
            // build's own output.
            log.MessageCtx(this.BuildContext, " ");
            log.MessageCtx(this.BuildContext, "<*****************************> ");
            log.MessageCtx(this.BuildContext, "< CODEBUILDER2 BUILD STARTED  >");
            log.MessageCtx(this.BuildContext, "< {0} ", this.BuildContext);
            log.MessageCtx(this.BuildContext, "< {0} {1}", startInfo.FileName, startInfo.Arguments);
            log.MessageCtx(this.BuildContext, "<*****************************> ");
            log.MessageCtx(this.BuildContext, " ");
        }

        private void BuildEnd(IUniversalLog log, P4 p4, Process buildProcess,
            CodeBuilder2Job currentJob)
        {
            log.MessageCtx(this.BuildContext, " ");
            log.MessageCtx(this.BuildContext, "<******************************> ");

            bool success = true;
            // Requires both zero MainBuild errors and exit code 0. This flag only drives the
            // banner and the database status; the stage result comes from BuildCode.
            if ((this.NumErrors[CurrentBuildStage] == 0) && (buildProcess.ExitCode == 0))
            {
                log.MessageCtx(this.BuildContext, "< CODEBUILDER2 BUILD SUCCEEDED >");
            }
            else
            {
                log.ToolErrorCtx(this.BuildContext, "< CODEBUILDER2 BUILD FAILED    >");
                success = false;
            }

            log.MessageCtx(this.BuildContext, "< {0}", this.BuildContext);
            log.MessageCtx(this.BuildContext, "< {0} {1}",
                                buildProcess.StartInfo.FileName, buildProcess.StartInfo.Arguments);
            log.MessageCtx(this.BuildContext, "< Exit Code : {0}", buildProcess.ExitCode);
            log.MessageCtx(this.BuildContext, "< Errors: {0} Warnings: {1}",
                NumErrors[CurrentBuildStage], NumWarnings[CurrentBuildStage]);

            log.MessageCtx(this.BuildContext, "<******************************> ");
            log.MessageCtx(this.BuildContext, " ");
            
            PublishDBResults(log, p4, success, currentJob);
        }

        /// <summary>
        /// Runs only when the context text contains "shelveqa" in any case. That text comes from a
        /// user-request command copied into the context; the ShelveCL part alone does not match.
        /// The revert runs even when no database ID is found.
        /// </summary>
        private void PublishDBResults(IUniversalLog log, P4 p4, bool success, CodeBuilder2Job currentJob)
	    {
		    if (this.BuildContext.ToLower().Contains("shelveqa") == true)
            {
                RevertChangelist(log, p4);
                string shelveQaServer = (string)Parameters[PARAM_SHELVE_QA_DB_SERVER];
                string shelveQaDB = (string)Parameters[PARAM_SHELVE_QA_DB];

                // The row ID comes from a dot-separated context part starting with
                // PREBUILD_SHELVEQA_DBID, e.g. "prebuild_shelveqa_dbid=12" gives 12. A part
                // without exactly one '=' is skipped, and without any match no update is made.
                string[] buildTokens = this.BuildContext.Split(new char[1] { '.' });
                int dbID = -1;
                foreach ( string s in buildTokens )
                {
                    if (s.ToUpper().StartsWith("PREBUILD_SHELVEQA_DBID"))
                    {
                        string[] split = s.Split(new char[1] { '=' });
                        if (split.Length != 2)
                        {
                            continue;
                        }

                        dbID = Int32.Parse(split[1]);

                        break;
                    }
                }

                if (dbID >= 0)
                {
                    // SSPI makes the connection use the Windows identity the worker runs under.
                    string connectionString = String.Format("Initial Catalog={0};Data Source={1};Integrated Security=SSPI;", shelveQaDB, shelveQaServer);
                    
                    log.MessageCtx(LOG_CTX, "Establishing sqlConnection to {0} {1}", shelveQaServer, shelveQaDB);
                    using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                    {
                        try
                        {
                            sqlConnection.Open();

                            string shelveQaDBMainTable = (string)Parameters[PARAM_SHELVE_QA_DB_MAIN_TABLE];
                            // The table name is formatted into the SQL text from the parameter,
                            // while the status, location and ID are passed as SQL parameters.
                            string sqlQuery = string.Format("Update {0} SET BuildStatus=@BuildStatus, BuildLocation=@BuildLocation WHERE ID=@ID", shelveQaDBMainTable);
                            SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlConnection);
                            sqlCommand.Parameters.AddWithValue("@BuildStatus", (success == true) ? "Build Complete" : "Build Failed");
                            // Stores the job's PublishDir as held on the job, without the context
                            // substitution applied in Publish.
                            sqlCommand.Parameters.AddWithValue("@BuildLocation", currentJob.PublishDir);
                            sqlCommand.Parameters.AddWithValue("@ID", dbID);
                            sqlCommand.ExecuteNonQuery();
                            log.MessageCtx(LOG_CTX, string.Format("Updated row {0} to {1}.{2}.{3}", dbID, shelveQaServer, shelveQaDB, shelveQaDBMainTable));
                        }
                        catch (System.Data.SqlClient.SqlException sqlEx)
                        {
                            // Only SqlException is caught and logged, so a failed update never
                            // fails the build. The using block still disposes the connection.
                            log.Error("SQL fail: {0}", sqlEx.Message);
                        }
                        finally
                        {
                            log.MessageCtx(LOG_CTX, "Closing sqlConnection to {0} {1}", shelveQaServer, shelveQaDB);
                            sqlConnection.Close();
                        }
                    }
                }
            }

		    return;
	    }
        /// <summary>
        /// Create process 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="job"></param>
        private ProcessStartInfo CreateProcess(IUniversalLog log, CodeBuilder2Job job)
        {
            if (!Parameters.ContainsKey(job.Tool))
            {
                log.ErrorCtx(LOG_CTX, "Unknown Tool {0} : it is case sensitive and should be lowercase.", job.Tool);
                return null;
            }

            string exe = Environment.ExpandEnvironmentVariables(((string)Parameters[job.Tool]));

            string arguments = String.Empty;
            switch (job.Tool.ToLower())
            {
                case PARAM_INCREDIBUILD:
                case PARAM_INCREDIBUILD_NEW:
                    // E.g. "\"C:\s\g.sln\" /rebuild /cfg=\"Release|x64\"" for a rebuild.
                    arguments = String.Format("\"{0}\" {3} /cfg=\"{1}|{2}\"",
                              job.SolutionFilename, job.BuildConfig, job.Platform,
                              job.Rebuild ? "/rebuild" : "/build");
                    break;
                case PARAM_VS2008:
                case PARAM_VS2010:
                case PARAM_VS2012:
                case PARAM_VS2015:
                case PARAM_VS2017:
                case PARAM_VS2019:
                    arguments = String.Format("\"{0}\" {3} \"{1}|{2}\"",
                              job.SolutionFilename, job.BuildConfig, job.Platform,
                              job.Rebuild ? "/rebuild" : "/build");
                    break;
                case PARAM_VSI2008:
                case PARAM_VSI2010:
                case PARAM_VSI2011:
                    // The configuration comes before the switch here, and a rebuild passes
                    // "/incredi /clean" instead of a rebuild switch.
                    arguments = String.Format("\"{0}\" \"{1}|{2}\" {3}",
                              job.SolutionFilename, job.BuildConfig, job.Platform,
                              job.Rebuild ? "/incredi /clean" : "/incredi /build");
                    break;
                default:
                    log.WarningCtx(LOG_CTX, "Unknown Tool {0}", job.Tool);
                    // A tool with a configured path but no matching case also yields null, so
                    // BuildCode fails without starting a process.
                    return null;
            }

            // Passes BuildEnvironment so the build process sees the exported variables added so
            // far.
            return CreateProcess(log, job, BuildEnvironment, exe, arguments);
        }

        /// <summary>
        /// Classifies one stdout line: error patterns win over warning patterns, and only matched
        /// lines change the current stage's counters. Output is logged under a context like
        /// "MainBuild.game.x64.Release.vs2019.inc.CL105".
        /// </summary>
        private void ParseLine(IUniversalLog log, String line)
        {
            String LOG_CTX_FULL = string.Format("{0}.{1}", this.BuildStage, this.BuildContext);
            try
            {
                // Braces are doubled because the line is used as a format string, so "x {0}" is
                // logged literally. The regexes also see the doubled braces.
                line = line.Replace("{", "{{").Replace("}", "}}");
                if (this.ErrorRegex.IsMatch(line))
                {
                    log.ErrorCtx(LOG_CTX_FULL, line);
                    this.NumErrors[CurrentBuildStage]++;
                }
                else if (this.WarningRegex.IsMatch(line))
                {
                    log.WarningCtx(LOG_CTX_FULL, line);
                    this.NumWarnings[CurrentBuildStage]++;
                }
                else
                {
                    log.MessageCtx(LOG_CTX_FULL, line);
                }
            }
            catch (FormatException) { }
        }

        /// <summary>
        /// Callback target for child stdout; the first argument carries the log. Exceptions are
        /// logged and never rethrown, so one bad line cannot stop output from being read.
        /// </summary>
        private void ReadStandardOutput(object logObj, object obj)
        {
            IUniversalLog log = (IUniversalLog)logObj;
            String str = obj as String;
            if (null == str)
            {
                log.ToolErrorCtx(LOG_CTX, "Non String object send to ReadStandardError");
                return;
            }

            try
            {
                ParseLine(log, str);
            }
            catch (FormatException ex)
            {
                log.WarningCtx(LOG_CTX, string.Format("Error Occured while logging from stream stdout {0}", ex.ToString()));
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing stdout stream.");
            }
        }

        /// <summary>
        /// Every non-blank stderr line counts as an error for the current stage, whatever the error
        /// regex says. The line is not brace-escaped. If logging throws FormatException, the
        /// increment is skipped and a warning is logged instead.
        /// </summary>
        private void ReadStandardError(object logObj, object obj)
        {
            IUniversalLog log = (IUniversalLog)logObj;
            String str = obj as String;
            if (null == str)
            {
                log.ToolErrorCtx(LOG_CTX, "Non String object send to ReadStandardError");
                return;
            }
            try
            {
                if (!String.IsNullOrWhiteSpace(str))
                {
                    log.ErrorCtx(this.BuildContext, str);
                    this.NumErrors[CurrentBuildStage]++;
                }
            }
            catch (FormatException ex)
            {
                log.WarningCtx(LOG_CTX, string.Format("Error Occured while logging from stream stderr {0}", ex.ToString()));
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing stderr stream.");
            }
        }
        #endregion // Private Methods

        /// <summary>
        /// Matches the signature shared by MessageCtx and ToolErrorCtx, so
        /// ShowBuildStageResultTable can pick its output channel once.
        /// </summary>
        private delegate void LogDelegate(String context, String message, params Object[] args);
    } // CodeBuilder2JobProcessor
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
