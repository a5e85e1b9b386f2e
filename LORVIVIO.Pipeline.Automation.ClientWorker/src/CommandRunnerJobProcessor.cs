/*
 * Runs a command-runner job through the pre-build, main-build, publish and post-build stages in
 * that order, all inside one source-control connection. Process syncs first, then calls Prebuild,
 * RunCommands for the job's command list, the upload and publish of changed target files, and
 * Postbuild. A failing stage marks the result failed, but the later stages still run. Output lines
 * from child processes reach ParseLine through ReadStandardOutput and ReadStandardError. ParseLine
 * sorts each line with the current command's regexes and counts errors and warnings per stage,
 * using the shared CommandStage, BuildContext and regex fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Jobs.JobData;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Job processor for command runner jobs.
    /// </summary>
    internal sealed class CommandRunnerJobProcessor :
        JobProcessorBase,
        Common.Jobs.IJobProcessor
    {
        #region Private Member Data

        /// <summary>
        /// Context tag for log entries about the processor itself, as opposed to the BuildContext
        /// tag used for command output.
        /// </summary>
        private const String LOG_CTX = "Command Runner Job Processor";
        /// <summary>
        /// Parameter key; its mere presence, whatever its value, switches on the promote flag in
        /// Process.
        /// </summary>
        private const String PARAM_DEV = "dev";
        #endregion

        /// <summary>
        /// Stage being executed, read by the output callbacks so that each parsed line is tagged
        /// and counted against the right stage.
        /// </summary>
        private CommandStages CommandStage;

        /// <summary>
        /// Integer value of CommandStage, used as the index into the five-slot per-stage arrays.
        /// </summary>
        private int CurrentCommandStage
        {
            get { return (int)CommandStage; }
        }

        private int[] NumWarnings
        {
            get;
            set;
        }

        private int[] NumErrors
        {
            get;
            set;
        }

        /// <summary>
        /// "CommandName.BranchName" of the current job, used as the log context and as the prefix
        /// of the publish description.
        /// </summary>
        private String BuildContext
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced for each command in RunCommands and read by ParseLine, so a line is matched
        /// against the patterns of the most recently started command.
        /// </summary>
        private System.Text.RegularExpressions.Regex ErrorRegex;

        private System.Text.RegularExpressions.Regex WarningRegex;

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="uploadConsumer"></param>
        public CommandRunnerJobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.CommandRunner, uploadConsumer, null, null, null)
        {
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Execute a command runner job.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public override IJobResult Process(IJob job)
        {
            // Starts as succeeded and is only ever set to failed, so a single failing stage fails
            // the whole job.
            JobResult result = new JobResult(job.ID, true);

            // Returning null rather than a failed result signals that this processor does not
            // handle other job types.
            if (!(job is CommandRunnerJob))
            {
                return null;
            }
            CommandRunnerJob commandJob = job as CommandRunnerJob;

            JobProcessorBase.Init(job);
            
            // For example, command "build" on branch "main" gives "build.main".
            BuildContext = String.Format("{0}.{1}", commandJob.CommandName, commandJob.BranchName);

            // Counters are reset for every job; each slot belongs to one stage value.
            NumErrors = new int[5];
            NumWarnings = new int[5];

            
            IUniversalLog log = LogFactory.CreateUniversalLog("command_runner_process");
            ILogFileTarget logTarget = LogFactory.CreateUniversalLogFile(String.Format("process_{0}", commandJob.ID), log) as ILogFileTarget;


            // Passed to both SyncToCL and Publish.
            bool bPromote = Parameters.ContainsKey(PARAM_DEV);

            using (P4 p4 = Options.Project.SCMConnect())
            {
                // The stage must be set before Prebuild runs, because the output callbacks read it
                // while the process is running.
                CommandStage = CommandStages.PreBuild;
                SyncToCL(log, p4, commandJob, bPromote);

                // Run the command(s)
                bool[] bCommandsSucceeded = new bool[5];

                // Prebuild command, if ther is one.

                bCommandsSucceeded[CurrentCommandStage] = Prebuild(log, job, null, ReadStandardOutput, ReadStandardError);

                // A pre-build failure is recorded, but the main build still runs.
                if (!bCommandsSucceeded[(int)CommandStage])
                {
                    result.Succeeded = false;
                }

                CommandStage = CommandStages.MainBuild;

                EnableWriteInArtefactDirectories(log, p4, commandJob.TargetDir);

                // The listing of the target directory taken before the commands run, later handed
                // to FilesModified; it stays null when there is no target directory.
                IEnumerable<FileInfo> oldHash = null;

                if (!String.IsNullOrEmpty(commandJob.TargetDir))
                {
                    DirectoryInfo di = new DirectoryInfo(commandJob.TargetDir);
                    oldHash = di.GetFiles();
                }

                // Returns false on the first command that cannot be started or that exits with a
                // non-zero code.
                bCommandsSucceeded[CurrentCommandStage] = RunCommands(log, job, ReadStandardOutput, ReadStandardError);
                if (!bCommandsSucceeded[(int)CommandStage])
                {
                    result.Succeeded = false;
                }

                CommandStage = CommandStages.Publish;

                // Publish the output

                String targetRegex = commandJob.TargetRegex;

                // Upload and publish happen only when both a target and a publish directory are
                // set; otherwise nothing is published.
                if (!String.IsNullOrEmpty(commandJob.TargetDir) && !String.IsNullOrEmpty(commandJob.PublishDir))
                {
                    // Files are selected by the target regex and by comparison with the listing
                    // taken before the build.
                    IEnumerable<String> filesToUpload = FilesModified(log, commandJob.TargetDir, targetRegex, oldHash);

                    // Upload the modified files
                    Upload(log, commandJob, commandJob.TargetDir, filesToUpload);

                    //Publish to the Publish directory.
                    String cl = String.Format("{0}.{1}", BuildContext, commandJob.ID);

                    int newCL = 0;
                    // The description follows the pattern "CommandName.BranchName.ID", for example
                    // "build.main.42". The returned change number is not used afterwards.
                    Publish(log, commandJob, commandJob.TargetDir, commandJob.PublishDir, filesToUpload, p4, BuildContext, cl, out newCL, bPromote, false);
                }

                // The publish stage is recorded as succeeded regardless of what Upload or Publish
                // did.
                bCommandsSucceeded[CurrentCommandStage] = true;

                CommandStage = CommandStages.PostBuild;

                // Post build command, if ther is one.

                bCommandsSucceeded[CurrentCommandStage] = Postbuild(log, job, null, ReadStandardOutput, ReadStandardError);

                if (!bCommandsSucceeded[(int)CommandStage])
                {
                    result.Succeeded = false;
                }
            }

            // The log file is flushed and closed before UploadLog receives it.
            logTarget.Flush();
            
            LogFactory.CloseUniversalLogFile(logTarget);
            LogFactory.CloseUniversalLog(log);

            UploadLog(job, log, logTarget);

            return result;
        }
        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Runs the job's commands one after another and stops at the first failure. For example,
        /// with three commands where the second exits with 1, it logs "aborting on command 2/3",
        /// returns false and never starts the third.
        /// </summary>
        private bool RunCommands(IUniversalLog log, IJob job, Action<object, object> readStandardOutput, Action<object, object> readStandardError)
        {
            CommandRunnerJob commandJob = job as CommandRunnerJob;

            int commandNum = 1;

            foreach (CommandRunnerJobInfo cmd in commandJob.Commands)
            {
                ProcessStartInfo start = CreateProcess(log, job, null, cmd.Command, cmd.Args);

                if (start == null)
                {
                    log.ErrorCtx(LOG_CTX, "Cannot create process");
                    return false;
                }
                
                // Run tool
                log.MessageCtx(BuildContext, " ");
                // Counting starts at 1, so the messages read "1/3", "2/3" and so on.
                log.MessageCtx(BuildContext, "---- Running build command {0}/{1} -----", commandNum, commandJob.Commands.Count());
                // The regexes are set before the process starts, because the output callbacks use
                // them as soon as lines arrive.
                ErrorRegex = new Regex(cmd.ErrorRegex);
                WarningRegex = new Regex(cmd.WarningRegex);

                Process proc = RunProcess(log, start, readStandardOutput, readStandardError);

                if (proc.ExitCode != 0)
                {
                    // The message depends on whether the failing command was the last one in the
                    // list.
                    if (commandNum != commandJob.Commands.Count())
                    {
                        log.ErrorCtx(BuildContext, "Build commands is aborting on command {0}/{1} as non zero return code was encountered.", commandNum, commandJob.Commands.Count());
                    }
                    else
                    {
                        log.ErrorCtx(BuildContext, "All build commands completed but non zero return code was encountered.");
                    }
                    return false;
                }
                commandNum++;
            }
            return true;
        }

        private void ParseLine(IUniversalLog log, String line)
        {
            // Context tag such as "build.main:MainBuild", built from the current stage.
            string context = String.Format("{0}:{1}", BuildContext, CommandStage);

            try	
		        {
                // Braces are doubled because the line is passed to the log methods as a format
                // string. A line like "x{0}" would otherwise be read as a placeholder. Matching
                // then runs on the escaped text, so any pattern sees doubled braces.
                line = line.Replace("{", "{{").Replace("}", "}}");
                // Error takes precedence: a line that matches both patterns is counted only as an
                // error.
                if (ErrorRegex.IsMatch(line))
                {
                    log.ErrorCtx(context, line);
                    NumErrors[CurrentCommandStage]++;
                }
                else if (WarningRegex.IsMatch(line))
                {
                    log.WarningCtx(context, line);
                    NumWarnings[CurrentCommandStage]++;
                }
                else
                {
                    log.MessageCtx(context, line);
                }
            }
            catch (System.FormatException)
            {
                log.WarningCtx(context, "A parsed line was not in the correct format to display.");
            }
        }

        /// <summary>
        /// Callback for each stdout line; the first argument must be the IUniversalLog that was
        /// passed to RunProcess or to the stage methods.
        /// </summary>
        private void ReadStandardOutput(Object logObj, Object obj)
        {
            IUniversalLog log = (IUniversalLog)logObj;

            // A null line, or an object that is not a String, is logged as a tool error and then
            // dropped.
            String line = obj as String;
            if (line == null)
            {
                log.ToolErrorCtx(BuildContext, "Non String object send to ReadStandardError");
                return;
            }

            try
            {
                // General output
                ParseLine(log,line);
            }
            catch (System.FormatException formatEx)
            {
                log.WarningCtx(BuildContext, String.Format("Error Occured while logging from stream stdout {0}", formatEx.ToString()));
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(BuildContext, ex, "Exception parsing stdout stream.");
            }
        }

        /// <summary>
        /// Same as ReadStandardOutput, but it also drops blank or whitespace-only stderr lines
        /// before they are parsed.
        /// </summary>
        private void ReadStandardError(Object logObj, Object obj)
        {
            IUniversalLog log = (IUniversalLog)logObj;

            String line = obj as String;
            if (line == null)
            {
                log.ToolErrorCtx(BuildContext, "Non String object send to ReadStandardError");
                return;
            }

            try
            {
                if (String.IsNullOrWhiteSpace(line))
                    return;
                ParseLine(log,line);
            }
            catch (System.FormatException formatEx)
            {
                log.WarningCtx(BuildContext, String.Format("Error Occured while logging from stream stderr {0}", formatEx.ToString()));
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(BuildContext, ex, "Exception parsing stderr stream.");
            }
        }

        #endregion // Private Methods
    } // CommandRunnerJobProcessor
}
