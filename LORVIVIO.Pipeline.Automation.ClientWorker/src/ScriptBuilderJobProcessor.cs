/*
 * Runs ScriptBuilder jobs as a fixed sequence of stages: PreBuild (source sync plus prebuild
 * steps), MainBuild (the build tool process), PostBuild, and Finalise. BuildStage names the
 * running stage and indexes the per-stage error and warning counters. ParseLine and the two stream
 * readers bump those counters as each process writes output. BuildEnvironment is rebuilt for every
 * job and grows in order: parameter entries, then the changelist/context and user-command
 * variables before prebuild, then error and warning totals before postbuild. Because those steps
 * use Dictionary.Add, they must run once each and in that order. Finally the stage results decide
 * the job result, and the log is closed, merged and uploaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// 
    /// </summary>
    internal sealed partial class ScriptBuilderJobProcessor : JobProcessorBase
                                                    , IJobProcessor
    {
        #region Nested Types

        /// <summary>
        /// Matches the (context, format, args) shape shared by MessageCtx and ToolErrorCtx, so the
        /// result table can pick either at run time.
        /// </summary>
        private delegate void LogDelegate(string context, string message, params object[] args);

        #endregion // Nested types

        #region Constants

        private const string LOG_CTX = "Script Builder Job Processor";

        /// <summary>
        /// The value of this parameter determines whether the build configurations to be built, ends up in a directory named "dev" not "ragScripts".
        /// In the past this was useful because the "ragScripts" from the "dev" directory would be installed in the art dev script folder. 
        /// However now this behaviour is resolved at run time.
        /// </summary>
        private const String PARAM_DEV = "dev";

        /// <summary>
        /// We call the tool XGE, but really we are calling ScriptBuilder.
        /// </summary>
        private const String PARAM_XGE = "xge";

        /// <summary>
        /// Parameter keys: a list of "name=value" strings for the process environment, and the
        /// case-insensitive patterns that classify tool output lines as errors or warnings.
        /// </summary>
        private const string PARAM_BUILD_ENVIRONMENT = "BuildEnvironment";

        private const string PARAM_REGEX_ERROR = "error regex";

        private const string PARAM_REGEX_WARNING = "warning regex";

        private const string PARAM_REGEX_TARGET = "target filter regex";

        /// <summary>
        /// Variables added to BuildEnvironment. The source changelist and context go in before
        /// prebuild. The error count, warning count and success flag are added after the main
        /// build, so only the postbuild step starts with them present.
        /// </summary>
        private const string EnvironmentSrcCL = "LORVIVIO_AUTOMATION_SCRIPTBUILDER_SRC_CL";

        private const string EnvironmentContext = "LORVIVIO_AUTOMATION_SCRIPTBUILDER_CONTEXT";

        private const string EnvironmentNumErrors = "LORVIVIO_AUTOMATION_SCRIPTBUILDER_NUM_ERRORS";

        private const string EnvironmentNumWarnings = "LORVIVIO_AUTOMATION_SCRIPTBUILDER_NUM_WARNINGS";

        private const string EnvironmentBuildSuceeded = "LORVIVIO_AUTOMATION_SCRIPTBUILDER_BUILD_SUCCEEDED";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Label used as the log context for build output, e.g. "Foo.Release.inc.CL100-105". It is
        /// only reassigned when the trigger is a user request or names at least one changelist.
        /// </summary>
        private string BuildContext { get; set; }

        private IDictionary<string, string> BuildEnvironment { get; set; }

        private ScriptBuilderJob CurrentJob { get; set; }

        private ScriptBuilderBuildStage BuildStage { get; set; }

        private LORVIVIO.Base.Logging.Universal.IUniversalLog ProcessLog { get; set; }

        /// <summary>
        /// Both arrays have one slot per build stage, indexed by CurrentBuildStage, and are
        /// replaced with zeros by ResetErrorsAndWarnings.
        /// </summary>
        private int[] NumWarnings { get; set; }

        private int[] NumErrors { get; set; }

        private Regex ErrorRegex { get; set; }

        private Regex WarningRegex { get; set; }

        /// <summary>
        /// Integer form of BuildStage, used as the index into the counter and success arrays.
        /// </summary>
        private int CurrentBuildStage
        {
            get
            {
                return (int)this.BuildStage;
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        /// <param name="options"></param>
        /// <param name="uploadConsumer"></param>
        public ScriptBuilderJobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.ScriptBuilder, uploadConsumer, null, null, null, true)
        {
            // Counters must exist before anything can index them.
            this.ResetErrorsAndWarnings();

            this.BuildStage = ScriptBuilderBuildStage.Invalid;

            // Patterns are compiled case-insensitively; if a parameter is absent, that regex stays
            // null.
            if (this.Parameters.ContainsKey(PARAM_REGEX_ERROR))
            {
                string regex = this.Parameters[PARAM_REGEX_ERROR].ToString();
                this.ErrorRegex = new Regex(regex, RegexOptions.IgnoreCase);
            }

            if (this.Parameters.ContainsKey(PARAM_REGEX_WARNING))
            {
                string regex = this.Parameters[PARAM_REGEX_WARNING].ToString();
                this.WarningRegex = new Regex(regex, RegexOptions.IgnoreCase);
            }

            if (this.Parameters.ContainsKey(PARAM_BUILD_ENVIRONMENT))
            {
                // Called with a null log, so entries are read without any messages being written;
                // Process rebuilds the dictionary again for each job.
                InitialiseBuildEnvironment(null);
            }
        }

        #endregion // Constructor(s)

        #region IJobProcessor Interface Methods

        public override IJobResult Process(IJob job)
        {
            // Stage and counters are reset so nothing from a previous job leaks into this one's
            // totals or table.
            this.BuildStage = ScriptBuilderBuildStage.Invalid;
            ResetErrorsAndWarnings();

            // The result starts unsuccessful, so every early return below reports failure. A job
            // of the wrong type gets null instead.
            JobResult result = new JobResult(job.ID, false);
            if (!(job is ScriptBuilderJob))
                return null;

            CurrentJob = (ScriptBuilderJob)job;
            Init(job);
            IUniversalLog jobLog = LogFactory.CreateUniversalLog("scriptbuilder_process");
            ILogTarget jobLogFile = LogFactory.CreateUniversalLogFile(String.Format("process_{0}", CurrentJob.ID), jobLog);
            // For example, project "Foo.scproj", config "Release" and no rebuild gives
            // "Foo.Release.inc"; the dev parameter below turns it into "dev.Foo.Release.inc".
            string targetContext = String.Format("{0}.{1}.{2}", Path.GetFileNameWithoutExtension(this.CurrentJob.ScriptProjectFilename), this.CurrentJob.BuildConfig, (CurrentJob.Rebuild ? "reb" : "inc"));

            jobLog.MessageCtx(LOG_CTX, "*** LOG HAS BEEN CREATED : {0}", targetContext);

            // Returns before any stage runs, so no environment is built and the log is not
            // uploaded.
            if (!File.Exists(this.CurrentJob.ScriptProjectFilename))
            {
                jobLog.ErrorCtx(LOG_CTX, "Unable to find ScriptProject Filename {0}.", CurrentJob.ScriptProjectFilename);
                return result;
            }

            //Determines whether or not to put the output code in the "dev" or "ragScripts" folders.
            bool isBuildingDevScripts = Parameters.ContainsKey(PARAM_DEV);

            if (isBuildingDevScripts)
            {
                targetContext = String.Format("dev.{0}", targetContext);
            }

            //Ascertain the changelist number of the job.
            uint changelistNumber = 0;
            // A user request is labelled by user and command and keeps changelist number 0.
            if (job.Trigger is IUserRequestTrigger)
            {
                IUserRequestTrigger userTrigger = (IUserRequestTrigger)job.Trigger;
                BuildContext = String.Format("UserRequest_{0}_{1}", userTrigger.Username, userTrigger.Command);
            }
            else
            {
                // TriggerHelper.ChangelistNumbers returns the trigger's changelist numbers. The
                // highest becomes the changelist number exported to the build. Two or more give a
                // range label, e.g. changelists 100 and 105 give "<target>.CL100-105", while a
                // single changelist gives "<target>.CL100".
                IEnumerable<uint> changelists =
                    TriggerHelper.ChangelistNumbers(job.Trigger);
                // A non-user trigger with no changelists keeps changelist number 0.
                changelistNumber = changelists.Any() ? changelists.Max() : 0;
                if (changelists.HasAtLeast(2))
                    BuildContext = String.Format("{0}.CL{1}-{2}",
                        targetContext, changelists.Min(), changelistNumber);
                else if (changelists.Any())
                    BuildContext = String.Format("{0}.CL{1}",
                        targetContext, changelistNumber);
            }

            // One success flag per stage, all false until a stage sets its own, so a skipped main
            // build stays marked as failed.
            bool[] stageSucceeded = new bool[(int)ScriptBuilderBuildStage.Count];
            // Recreated per job because SetPrebuildEnvironment and SetPostBuildEnvironment use
            // Add, which would throw on keys left from a previous job.
            InitialiseBuildEnvironment(jobLog);
            P4 p4 = null;
            
            try
            {
                // The connection is disposed in the finally block even when a stage throws. Such
                // exceptions are not caught here, so they propagate and skip the log upload.
                p4 = this.Options.Project.SCMConnect();

                //Sync the value synchronized and dev branch now.
                this.BuildStage = ScriptBuilderBuildStage.PreBuild;
                // BuildStage is set first so anything counted during sync and prebuild lands in
                // the PreBuild slot.
                this.SyncToCL(jobLog, p4, this.CurrentJob, isBuildingDevScripts);

                // Prepare the custom process environment
                SetPrebuildEnvironment(jobLog, changelistNumber, this.CurrentJob.Trigger);

                // Snapshot of prebuild errors so far, compared after Prebuild to catch steps that
                // return success despite errors in their output.
                int prebuildErrorCountBefore = NumErrors[CurrentBuildStage];
                this.ProcessLog = jobLog;

                // The two readers are handed to the base Prebuild so its processes' output is
                // parsed and counted against the PreBuild slot.
                stageSucceeded[CurrentBuildStage] = Prebuild(jobLog, CurrentJob, BuildEnvironment, ReadStandardOutput, ReadStandardError);
                ShowStageSuccess(jobLog, stageSucceeded);

                // Was there an error count change when the process results were parsed?
                // If so then we need to do some work to tell the user
                int prebuildErrorCountAfter = NumErrors[CurrentBuildStage];
                // For example, 0 errors before and 2 after with a true return logs a warning
                // naming 2 errors, but the stage stays successful.
                if ((prebuildErrorCountAfter > prebuildErrorCountBefore) && (stageSucceeded[CurrentBuildStage]))
                {
                    jobLog.WarningCtx(LOG_CTX, "Prebuild process(es) returned true giving a notion of success. However, {0} errors were encountered, one of the prebuild process(es) should be reviewed.", (prebuildErrorCountAfter - prebuildErrorCountBefore));
                }

                // Build if prebuild was ok, otherwise we just continue to post build and cleanup
                if (stageSucceeded[CurrentBuildStage])
                {
                    // Do the build.
                    this.BuildStage = ScriptBuilderBuildStage.MainBuild;
                    // BuildScript's result reflects only whether the tool started and its exit
                    // code; counted errors are judged later in HandleErrorsAndWarnings.
                    stageSucceeded[CurrentBuildStage] = BuildScript(jobLog);
                    ShowStageSuccess(jobLog, stageSucceeded);
                    SetPostBuildEnvironment(jobLog, stageSucceeded[CurrentBuildStage]);
                }
                else
                {
                    // Called in both branches so postbuild always sees the count and success
                    // variables; here the success flag is "False".
                    SetPostBuildEnvironment(jobLog, false);
                }
                
                // Do the postbuild.
                {
                    this.BuildStage = ScriptBuilderBuildStage.PostBuild;
                    // Postbuild runs even after a failed prebuild or main build, so cleanup steps
                    // still happen.
                    stageSucceeded[CurrentBuildStage] = Postbuild(jobLog, CurrentJob, BuildEnvironment, ReadStandardOutput, ReadStandardError);
                    ShowStageSuccess(jobLog, stageSucceeded);
                }

                // Handle Output to the user
                this.BuildStage = ScriptBuilderBuildStage.Finalise;
                // Finalise is always marked successful, so only the earlier stages can fail the
                // job.
                stageSucceeded[CurrentBuildStage] = true;
                // Sets result.Succeeded; the returned flag is not used here.
                HandleErrorsAndWarnings(jobLog, result, stageSucceeded);

                // Cleanup, upload the logs to RAG and flush the job log.
                UploadLog(job, jobLog, jobLogFile, targetContext);
            }
            finally
            {
                // Runs on both normal exit and exceptions, so the source-control connection is
                // released either way.
                if (p4 != null)
                {
                    p4.Dispose();
                }
            }

            return result;
        }

        #endregion // IJobProcessor Interface Methods

        #region

        /// <summary>
        /// Show the success results to the standard logging stream.
        /// </summary>
        /// <param name="stageSucceeded"></param>
        /// <returns></returns>
        private void ShowStageSuccess(IUniversalLog log, bool[] stageSucceeded)
        {
            // Reports the slot for the current BuildStage, so callers must set that slot before
            // calling.
            if (stageSucceeded[CurrentBuildStage])
            {
                log.MessageCtx(LOG_CTX, "{0} succeeded.", this.BuildStage);
            }
            else
            {
                log.ToolErrorCtx(LOG_CTX, "{0} failed.", this.BuildStage);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void ResetErrorsAndWarnings()
        {
            // Fresh zeroed arrays sized by the stage count, one entry per stage.
            NumWarnings = new int[(int)ScriptBuilderBuildStage.Count];
            NumErrors = new int[(int)ScriptBuilderBuildStage.Count];            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private int TotalErrors()
        {
            // Totals sum every stage, so prebuild and postbuild errors count alongside main-build
            // ones.
            return NumErrors.Sum();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private int TotalWarnings()
        {
            return NumWarnings.Sum();
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitialiseBuildEnvironment(IUniversalLog log)
        {
            // Starts empty each time; entries come only from the parameter list.
            this.BuildEnvironment = new Dictionary<string, string>();

            // Add custom build environment pieces.
            IEnumerable<string> environmentItems = Parameters.ContainsKey(PARAM_BUILD_ENVIRONMENT) ? ((IEnumerable<object>)Parameters[PARAM_BUILD_ENVIRONMENT]).OfType<string>() : Enumerable.Empty<string>();
            foreach (string item in environmentItems)
            {
                // Splitting on every '=' means "A = B" becomes the pair "A", "B", while "A=B=C"
                // gives three pieces and is ignored.
                String[] parts = item.Split('=');

                IEnumerable<String> pieces = parts.Select(e => e.Trim());
                if (2 == pieces.Count())
                {
                    if (null != log)
                    {
                        log.MessageCtx(LOG_CTX, "Read param driven build environment ({0}={1})", pieces.ElementAt(0), pieces.ElementAt(1));
                    }
                    // A repeated name throws ArgumentException from Dictionary.Add.
                    this.BuildEnvironment.Add(pieces.ElementAt(0), pieces.ElementAt(1));
                }
                else if (null != log)
                {
                    log.WarningCtx(LOG_CTX, "Unusual build environment ignored : {0}", item);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="changelistNumber"></param>
        private void SetPrebuildEnvironment(IUniversalLog log, uint changelistNumber, ITrigger trigger)
        {
            // Add environment variables that may be useful to the build scripts.
            this.BuildEnvironment.Add(EnvironmentSrcCL, changelistNumber.ToString());
            // Both keys are added with Add, so a parameter entry already using either name throws
            // here.
            this.BuildEnvironment.Add(EnvironmentContext, this.BuildContext);

            // Add environment variables that may have been overriden from a manual build request.
            // This is how the manual build feature was intended to work : a message can be passed along with the user request.
            if (trigger is IHasCommand && !String.IsNullOrWhiteSpace((trigger as IUserRequestTrigger).Command))
            {
                // The command is split on single spaces into tokens; tokens without '=' are
                // skipped.
                String[] splitEnv = (trigger as IUserRequestTrigger).Command.Split(' ');
                foreach (String env in splitEnv)
                {
                    // The name is everything before the first '=' and must be non-empty; the value
                    // is the rest, so "BAR=a=b" sets BAR to "a=b".
                    Regex reEnvNameAndValue = new Regex(@"(^[^=]+)=(.*)", RegexOptions.IgnoreCase);
                    Match match = reEnvNameAndValue.Match(env);

                    if (match.Success && 3 == match.Groups.Count)
                    {
                        String name = match.Groups[1].Value;
                        String value = match.Groups[2].Value;

                        // A command that sets a name already present, such as one of the
                        // automation variables or a parameter-driven entry, overrides it.
                        this.BuildEnvironment[name] = value;
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="buildSucceeded"></param>
        private void SetPostBuildEnvironment(IUniversalLog log, bool buildSucceeded)
        {
            // Totals across all stages so far, e.g. 1 prebuild error and 3 main-build errors
            // export "4". Added with Add, so this must run once per job.
            this.BuildEnvironment.Add(EnvironmentNumErrors, this.TotalErrors().ToString());
            this.BuildEnvironment.Add(EnvironmentNumWarnings, this.TotalWarnings().ToString());
            this.BuildEnvironment.Add(EnvironmentBuildSuceeded, buildSucceeded.ToString());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="jobResult"></param>
        /// <param name="stageSucceeded"></param>
        /// <returns></returns>
        private bool HandleErrorsAndWarnings(IUniversalLog log, JobResult jobResult, bool[] stageSucceeded)
        {            
            // Checks the first four stage slots.
            bool buildSucceeded = (stageSucceeded[0] && stageSucceeded[1] && stageSucceeded[2] && stageSucceeded[3]);
            if (!buildSucceeded)
            {
                // Some stage failed: the table and summary are logged as tool errors and the job
                // fails.
                bool showAsError = true;
                ShowBuildStageResultTable(log, stageSucceeded, showAsError);
                log.ToolErrorCtx(LOG_CTX, "Build Failed: {0} errors : {1} warnings", this.TotalErrors(), this.TotalWarnings());
                jobResult.Succeeded = false;
            }
            else if (this.TotalErrors() > 0)
            {
                // Every stage succeeded but errors were counted from output: the log reports
                // "Build Failed" as an error, yet the job result is set to succeeded.
                bool showAsError = true;
                ShowBuildStageResultTable(log, stageSucceeded, showAsError);
                log.ToolErrorCtx(LOG_CTX, "Build Failed: {0} errors : {1} warnings", this.TotalErrors(), this.TotalWarnings());
                jobResult.Succeeded = true;
            }
            else if (this.TotalWarnings() > 0)
            {
                // Only warnings: the table is logged as plain messages and the summary as a
                // warning; the job succeeds.
                ShowBuildStageResultTable(log, stageSucceeded);
                log.WarningCtx(LOG_CTX, "Build Succeeded: {0} errors : {1} warnings", this.TotalErrors(), this.TotalWarnings());
                jobResult.Succeeded = true;
            }
            else
            {
                // No errors or warnings: everything is logged as plain messages.
                ShowBuildStageResultTable(log, stageSucceeded);
                log.MessageCtx(LOG_CTX, "Build Succeeded: {0} errors : {1} warnings", this.TotalErrors(), this.TotalWarnings());
                jobResult.Succeeded = true;
            }

            return jobResult.Succeeded;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stageSucceeded"></param>
        private void ShowBuildStageResultTable(IUniversalLog log, bool[] stageSucceeded, bool showAsError = false)
        {
            // The cast on MessageCtx gives the conditional expression a delegate type; both
            // branches then bind to LogDelegate.
            LogDelegate delFunc = showAsError ? log.ToolErrorCtx : (LogDelegate)log.MessageCtx;

            delFunc(LOG_CTX, " ");
            delFunc(LOG_CTX, "============================================");
            delFunc(LOG_CTX, "===       BUILD STAGE RESULT TABLE       ===");
            delFunc(LOG_CTX, "============================================");
            delFunc(LOG_CTX, "=    STAGE    |  Status      |  Err | Warn =");
            delFunc(LOG_CTX, "============================================");

            // One row per stage in enum order, padded to fixed widths, e.g. "=   MainBuild |
            // Failed |    2 |    0 =".
            for (int i = 0; i < (int)ScriptBuilderBuildStage.Count; ++i)
            {
                delFunc(LOG_CTX, "= {0} | {1} | {2} | {3} =",
                    ((ScriptBuilderBuildStage)i).ToString().PadLeft(11),
                    stageSucceeded[i] ? "   Succeeded" : "      Failed",
                    this.NumErrors[i].ToString().PadLeft(4),
                    this.NumWarnings[i].ToString().PadLeft(4));
            }

            delFunc(LOG_CTX, "============================================");
            delFunc(LOG_CTX, " ");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        private bool BuildScript(IUniversalLog log)
        {
            // Setup start info.
            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "--- BuildScript ---");

            // Null when the tool is unknown. A missing XGE project file throws
            // FileNotFoundException instead, and this method does not catch it.
            ProcessStartInfo langStartInfo = CreateProcess(log, this.CurrentJob);

            if (null == langStartInfo)
            {
                log.ErrorCtx(LOG_CTX, "Cannot create build tool process");
                return false;
            }
            
            // Finalise log contexts.
            BuildStart(log, langStartInfo);

            // Start and wait for process to finish.
            log.ProfileCtx(LOG_CTX, "Build Scripts");
            // Output lines are routed through ReadStandardOutput and ReadStandardError and counted
            // against the MainBuild slot while the process runs.
            Process buildProcess = RunProcess(log, langStartInfo, ReadStandardOutput, ReadStandardError);
            log.ProfileEnd();
            // The banner shows success only when both the exit code and the stage's error count
            // are zero.
            BuildEnd(log, buildProcess);

            // Task failed if the build tool returned a non-zero exit code.
            if (buildProcess.ExitCode != 0)
                return false;

            // Task passed.
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="job"></param>
        /// <param name="log"></param>
        /// <param name="logFile"></param>
        /// <param name="targetContext"></param>
        private void UploadLog(IJob job, IUniversalLog log, ILogTarget logFile, string targetContext)
        {
            log.MessageCtx(LOG_CTX, " ");
            log.MessageCtx(LOG_CTX, "--- Merge and upload logfile ---");
            log.MessageCtx(LOG_CTX, "*** LOG IS NOW CLOSING : {0} : {1} ", targetContext, job.ID);
            // The log file is flushed and both log objects closed before merging, so the merged
            // copy holds everything written up to the closing banner.
            logFile.Flush();
            LogFactory.CloseUniversalLogFile(logFile);
            LogFactory.CloseUniversalLog(log);
            bool haveEmails = false;
            // Passing false for haveEmails; the upload below is skipped when no merged file name
            // comes back.
            string generatedRemoteFilename = CopyMergeAndCleanLogFiles(log, job, haveEmails);

            if (!String.IsNullOrEmpty(generatedRemoteFilename))
            {
                FileTransferServiceConsumer.UploadFile(job, generatedRemoteFilename, "");
            }
        }

        #endregion // Private Methods

        #region Private Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="startInfo"></param>
        private void BuildStart(IUniversalLog log, ProcessStartInfo startInfo)
        {
            // Uses BuildContext as the log context, so the banner groups with the tool output
            // logged under the same label.
            log.MessageCtx(this.BuildContext, " ");
            log.MessageCtx(this.BuildContext, "<*****************************> ");
            log.MessageCtx(this.BuildContext, "< ScriptBuilder BUILD STARTED  >");
            log.MessageCtx(this.BuildContext, "< {0} ", this.BuildContext);
            log.MessageCtx(this.BuildContext, "< {0} {1}", startInfo.FileName, startInfo.Arguments);
            log.MessageCtx(this.BuildContext, "<*****************************> ");
            log.MessageCtx(this.BuildContext, " ");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="buildProcess"></param>
        private void BuildEnd(IUniversalLog log, Process buildProcess)
        {
            log.MessageCtx(this.BuildContext, " ");
            log.MessageCtx(this.BuildContext, "<******************************> ");
            // Unlike BuildScript's return value, this banner also treats counted errors as
            // failure.
            if (NumErrors[CurrentBuildStage] == 0 && buildProcess.ExitCode == 0)
            {
                log.MessageCtx(this.BuildContext, "< ScriptBuilder BUILD SUCCEEDED >");
            }
            else
            {
                log.ToolErrorCtx(this.BuildContext, "< ScriptBuilder BUILD FAILED    >");
            }
            log.MessageCtx(this.BuildContext, "< {0}", this.BuildContext);
            log.MessageCtx(this.BuildContext, "< {0} {1}", buildProcess.StartInfo.FileName, buildProcess.StartInfo.Arguments);
            log.MessageCtx(this.BuildContext, "< Exit Code : {0}", buildProcess.ExitCode);
            log.MessageCtx(this.BuildContext, "< Errors: {0} Warnings: {1}", NumErrors[CurrentBuildStage], NumWarnings[CurrentBuildStage]);
            log.MessageCtx(this.BuildContext, "<******************************> ");
            log.MessageCtx(this.BuildContext, " ");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        private ProcessStartInfo CreateProcess(IUniversalLog log, ScriptBuilderJob job)
        {
            // What tool are we trying to build with?
            if (!this.Parameters.ContainsKey(job.Tool))
            {
                // The tool name is looked up in Parameters exactly as given, so "XGE" and "xge"
                // are different keys.
                log.ErrorCtx(LOG_CTX, "Unknown Tool {0} : it is case sensitive and should be lowercase.", job.Tool);
                return null;
            }
            // The parameter value is the tool's executable path; environment variables in it are
            // expanded.
            string toolPath = (string)this.Parameters[job.Tool];
            toolPath = Environment.ExpandEnvironmentVariables(toolPath);
            string startArgs = string.Empty;

            // Lower-cased only for the switch; the lookup above already used the original
            // spelling.
            string jobTool = job.Tool.ToLower();

            switch (jobTool)
            {
                case PARAM_XGE:
                    string xgeScriptProjectFile = String.Format("{0}.xml", Path.GetFileNameWithoutExtension(job.ScriptProjectFilename));
                    // The project file is looked for under the user's
                    // Documents\ragScriptEditor\XGE folder, named after the script project, e.g.
                    // "Foo.scproj" gives "Foo.xml".
                    xgeScriptProjectFile = Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents", "ragScriptEditor", "XGE", xgeScriptProjectFile);
                    if (!File.Exists(xgeScriptProjectFile))
                    {
                        throw new FileNotFoundException("XGE file not found", xgeScriptProjectFile);
                    }
                    // For example, the arguments become "\"...\\XGE\\Foo.xml\" /Build", or
                    // /Rebuild when the job asks for a rebuild.
                    startArgs = String.Format("\"{0}\" {1}", xgeScriptProjectFile, (job.Rebuild ? "/Rebuild" : "/Build"));

                    break;
                default:
                    log.WarningCtx(LOG_CTX, "Unknown Tool {0}", job.Tool);
                    return null;
            }

            // BuildEnvironment is passed along so the tool process gets the parameter, changelist,
            // context and command variables.
            return base.CreateProcess(log, job, BuildEnvironment, toolPath, startArgs);
        }

        /// <summary>
        /// Parse an output line to extract warnings and
        /// errors.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="line"></param>
        private void ParseLine(IUniversalLog log, string line)
        {
            // Context is stage plus build label, e.g. "MainBuild.dev.Foo.Release.inc.CL100".
            string parsedContext = String.Format("{0}.{1}", this.BuildStage, this.BuildContext);

            try
            {
                // Braces are doubled because the log methods treat the line as a format string;
                // "{x}" is logged back as "{x}" instead of causing a FormatException.
                line = line.Replace("{", "{{").Replace("}", "}}");

                // The error pattern is tested first, so a line matching both patterns counts only
                // as an error, in the current stage.
                if (ErrorRegex.IsMatch(line))
                {
                    log.ErrorCtx(parsedContext, line);
                    NumErrors[CurrentBuildStage]++;
                }
                else if (WarningRegex.IsMatch(line))
                {
                    log.WarningCtx(parsedContext, line);
                    NumWarnings[CurrentBuildStage]++;
                }
                else
                {
                    log.MessageCtx(parsedContext, line);
                }
            }
            catch (FormatException)
            {
                log.WarningCtx(parsedContext, "A parsed line was not in the correct format to display.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logObj"></param>
        /// <param name="obj"></param>
        private void ReadStandardOutput(object logObj, object obj)
        {
            // Callback for process stdout; logObj carries the log and obj one output line.
            LORVIVIO.Base.Logging.Universal.IUniversalLog log = (logObj as LORVIVIO.Base.Logging.Universal.IUniversalLog);
            string data = (obj as string);

            // Non-string data is reported as a tool error and dropped.
            if (null == data)
            {
                log.ToolErrorCtx(LOG_CTX, "Non String object send to ReadStandardError");
                return;
            }

            try
            {
                // Every stdout line goes through the error and warning patterns.
                this.ParseLine(log, data);
            }
            catch (FormatException e)
            {
                log.WarningCtx(LOG_CTX, String.Format("Error Occured while logging from stream stdout {0}", e.ToString()));
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing stdout stream.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logObj"></param>
        /// <param name="obj"></param>
        private void ReadStandardError(object logObj, object obj)
        {
            // Callback for process stderr; unlike stdout, lines are not matched against patterns.
            LORVIVIO.Base.Logging.Universal.IUniversalLog log = (logObj as LORVIVIO.Base.Logging.Universal.IUniversalLog);
            string data = (obj as string);

            if (null == data)
            {
                log.ToolErrorCtx(LOG_CTX, "Non String object send to ReadStandardError");
                return;
            }

            try
            {

                // Every non-blank stderr line counts as one error for the current stage, whatever
                // it says; blank lines are ignored.
                if (!string.IsNullOrWhiteSpace(data))
                {
                    // The raw line is passed as the format string, so braces in it can raise the
                    // FormatException handled below.
                    log.ErrorCtx(this.BuildContext, data);
                    NumErrors[CurrentBuildStage]++;
                }
            }
            catch (FormatException e)
            {
                log.WarningCtx(LOG_CTX, String.Format("Error Occured while logging from stream stderr {0}", e.ToString()));
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing stderr stream.");
            }
        }

        #endregion // Private Methods
    }
}
