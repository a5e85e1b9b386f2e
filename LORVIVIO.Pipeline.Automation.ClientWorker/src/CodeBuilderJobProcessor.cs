/*
 * Runs a code build for a pipeline client worker as external processes and packages listed output
 * files for upload. A pre-build, main build or post-build step is started with redirected output.
 * Two background threads read its stdout and stderr line by line, and those lines are logged and
 * tallied into shared error and warning counters and an error message list. Job parameters read at
 * construction set the submit, revert-unchanged and sync-dependency flags, each defaulting to
 * true. Upload copies the job's files into a temporary folder, zips them and sends the archive
 * through the file transfer consumer, and further helpers revert a pending Perforce changelist or
 * remove a directory tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ionic.Zip;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    internal sealed class CodeBuilderJobProcessor : JobProcessorBase, IJobProcessor
    {
        #region Constants

        /// <summary>
        /// Logging context automation service code builder job processor.
        /// </summary>
        private static readonly String LOG_CTX = "Code Builder Job Processor";

        /// <summary>
        /// Keys looked up in the base class Parameters dictionary by the constructor; a missing key
        /// leaves the matching flag at its default of true.
        /// </summary>
        private static readonly String PARAM_SUBMIT = "Submit";
        private static readonly String PARAM_REVERT_UNCHANGED = "Revert Unchanged Files";
        private static readonly String PARAM_SYNC_DEP = "Sync Resourcing Dependencies";
        private static readonly String P4_AT_SYMBOL = "%40";

        #endregion

        #region Members

        protected IUniversalLog log;
        private IConfig Config;
        private P4PendingChangelist Changelist;
        /// <summary>
        /// Incremented by ParseLine and the stderr reader; only the constructor zeroes them, so
        /// totals accumulate across every build process this instance runs.
        /// </summary>
        protected int NumErrors;
        protected int NumWarnings;
        protected bool RevertUnchangedFiles;
        protected bool SubmitFiles;
        protected bool SyncDependencies;

        #endregion

        #region Properties
        public String BuildSystemExecutable { get; set; }
        public String BuildLogContext { get; set; }
        /// <summary>
        /// Each entry is BuildLogContext with the offending line appended directly after it, with
        /// no separator.
        /// </summary>
        private List<String> BuildErrorMessages { get; set; }
        #endregion

        #region Enums

        private enum BuildProcessType
        {
            PreBuild,
            Build,
            PostBuild
        }
        #endregion

        #region Constructors
        public CodeBuilderJobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.CodeBuilder, uploadConsumer, null, null, null, true)
        {
            this.Config = options.Config;
            this.NumErrors = 0;
            this.NumWarnings = 0;
            this.RevertUnchangedFiles = true;
            this.SubmitFiles = true;
            this.SyncDependencies = true;
            this.BuildErrorMessages = new List<String>();
            log = LogFactory.CreateUniversalLog("Code Prebuild Process");

            // The unboxing casts require the stored values to be booleans; any other boxed type
            // throws InvalidCastException here and stops construction.
            if (Parameters.ContainsKey(PARAM_SUBMIT))
            {
                this.SubmitFiles = (Boolean)Parameters[PARAM_SUBMIT];
            }
            if (Parameters.ContainsKey(PARAM_REVERT_UNCHANGED))
            {
                this.RevertUnchangedFiles = (bool)Parameters[PARAM_REVERT_UNCHANGED];
            }
            if (Parameters.ContainsKey(PARAM_SYNC_DEP))
            {
                this.SyncDependencies = (bool)Parameters[PARAM_SYNC_DEP];
            }
        }
        #endregion // Constructors

        #region IJobProcesor Interface Methods
        /// <summary>
        /// Returns null for every job, whatever its type.
        /// </summary>
        public override IJobResult Process(IJob job)
        {
            return null;
        }
        #endregion // IJobProcessor Interface Methods

        #region Private Methods
        private int RunBuildProcess(CodeBuilderJob codeBuilderJob, BuildProcessType buildProcType)
        {
            Process process = new Process();
            switch (buildProcType)
            {
                case BuildProcessType.PreBuild:
                    // Only the command path has %VAR% references expanded; the argument strings
                    // are passed through unchanged.
                    process.StartInfo.FileName = Environment.ExpandEnvironmentVariables(codeBuilderJob.PreBuildCommand);
                    process.StartInfo.Arguments = codeBuilderJob.PreBuildArguments;

                    log.MessageCtx(LOG_CTX, "Running PreBuild process: {0}.", process.StartInfo.FileName);
                    break;
                case BuildProcessType.PostBuild:
                    process.StartInfo.FileName = Environment.ExpandEnvironmentVariables(codeBuilderJob.PostBuildCommand);
                    process.StartInfo.Arguments = codeBuilderJob.PostBuildArguments;

                    log.MessageCtx(LOG_CTX, "Running PostBuild process: {0}.", process.StartInfo.FileName);
                    break;
                case BuildProcessType.Build:
                // Any value other than PreBuild or PostBuild, Build included, runs the main build
                // built by CreateProcess, which sets no arguments.
                default:
                    process.StartInfo = CreateProcess(codeBuilderJob);

                    log.MessageCtx(LOG_CTX, "Running Main Build process: {0}.", process.StartInfo.FileName);
                    break;
            }
            
            // Set before the existence check, so it changes even when the run is skipped. For a
            // command "C:\tools\gen.bat" it becomes "Prebuild Process: gen.bat" for all three
            // process types.
            BuildLogContext = String.Format("Prebuild Process: {0}", Path.GetFileName(process.StartInfo.FileName)); 
               
            // Shell execution has to be off for .NET to redirect the standard streams.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            // File.Exists resolves a relative name against the current directory, not PATH, and
            // returns false for null. So a bare command name, or a Build run with
            // BuildSystemExecutable unset, returns -1 without starting anything.
            if (!File.Exists(process.StartInfo.FileName))
            {
                log.ErrorCtx(LOG_CTX, String.Format("Could not find build command {0}. Skipping Build process", process.StartInfo.FileName));
                return -1;
            }

            process.Start();
            //Begin in two distinct thread the asynchronous read of StandardOutput and StandardError streams. 
            Thread outputThread = new Thread(new ParameterizedThreadStart(ReadStandardOutput));
            // Reading both redirected pipes concurrently keeps the child from blocking on a full
            // stderr buffer while stdout is being drained, or the reverse.
            Thread errorThread = new Thread(new ParameterizedThreadStart(ReadStandardError));
            outputThread.Name = "Codebuilder StandardOutputThread";
            errorThread.Name = "Codebuilder StandardErrorThread";
            outputThread.Priority = ThreadPriority.BelowNormal;
            errorThread.Priority = ThreadPriority.BelowNormal;

            outputThread.Start(process);
            errorThread.Start(process);

            // The readers stop at the end of their streams, so they are joined once the process
            // has exited to let them drain any remaining output.
            process.WaitForExit();
            
            // Wait for the reader threads to finish
            outputThread.Join();
            errorThread.Join();
            
            // The child's exit code is passed back as is, so callers treat any nonzero value as
            // failure and 0 as success.
            if (process.ExitCode != 0)
            {
                return process.ExitCode;
            }
            
            return 0;
        }

        private bool UploadData(IJob job)
        {
            // A job that is not a CodeBuilderJob makes this cast throw InvalidCastException.
            CodeBuilderJob codeBuilderJob = (CodeBuilderJob)job;
            // Every listed file is checked before any folder or archive is created, so a single
            // missing file returns false with nothing written. An empty list passes and produces
            // an archive with no entries.
            foreach (String file in codeBuilderJob.UploadFiles)
            {
                if (!File.Exists(file))
                {
                    return false;
                }
            }

            string outputDirectory = FileTransferServiceConsumer.GetClientFileDirectory(job);
            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            String buildCompleteFilename = "CodeBuilderSuccess.zip";
            using (ZipFile zip = new ZipFile())
            {
                // A fresh GUID-named folder keeps concurrent or repeated uploads from mixing their
                // copies.
                string tmp_path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(tmp_path);

                // Copy files to a tmp folder so we write out the filename not the whole path.
                foreach(var f in codeBuilderJob.UploadFiles)
                {
                    // Copies are keyed by file name only, so two sources with the same name in
                    // different folders collapse to one entry, and the later copy in the list
                    // wins.
                    var f_out = Path.Combine(tmp_path, Path.GetFileName(f));
                    File.Copy(f, f_out, true);
                    // Clearing read-only and other attributes lets the later recursive
                    // Directory.Delete remove the copies.
                    File.SetAttributes(f_out, FileAttributes.Normal);
                }

                // Adding the folder puts its files at the archive root, so entries carry bare file
                // names instead of full source paths.
                zip.AddDirectory(tmp_path);
                zip.Save(Path.Combine(outputDirectory, buildCompleteFilename));
                Directory.Delete(tmp_path, true);
            }

            // The archive keeps its fixed name in the job's client directory, and the method's
            // result is that of this upload.
            if (!FileTransferServiceConsumer.UploadFile(job, Path.Combine(outputDirectory, buildCompleteFilename), buildCompleteFilename))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursively deletes a directory as well as any subdirectories and files.
        /// </summary>
        /// <param name="directory">The name of the directory to remove.</param>
        private void DeleteDirectory(string directory)
        {
            // Deletion runs depth first: subfolders, then files, then the emptied folder, because
            // the non-recursive Directory.Delete needs an empty folder.
            try
            {
                
                string[] dirs = Directory.GetDirectories(directory);
                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                string[] files = Directory.GetFiles(directory, "*.*");
                foreach (string file in files)
                {
                    File.Delete(file);
                }

                // A recursive call or a concurrent delete may already have removed the folder.
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory);
                }
            }
            catch (IOException)
            {
                // Since we're a client we don't want things to fail so much
            }
        }

        private void RevertChangelist()
        {
            // A null changelist means there is nothing open to undo. Otherwise files are reverted
            // first, since Perforce will not delete a changelist that still has opened files.
            if (Changelist != null)
            {
                // Revert and delete the changelist.
                Changelist.Revert();
                Changelist.Delete();
            }
        }

        private ProcessStartInfo CreateProcess(CodeBuilderJob job)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = BuildSystemExecutable;
            // A new ProcessStartInfo starts with a copy of the worker's environment, so the build
            // inherits it plus this variable set to "1".
            processInfo.EnvironmentVariables.Add("XBECOPY_SUPPRESS_COPY", "1");
            return processInfo;
        }

        /// <summary>
        /// Classifies a stdout line by substring, with the error checks first. "a.cpp(3,1): error
        /// C2065" is counted as an error. "LINK : fatal error LNK1104" needs its own check because
        /// ": error" is not in it. "b.cpp(9,2): warning C4100" is counted as a warning. Anything
        /// else is logged as a plain message.
        /// </summary>
        private void ParseLine(String line)
        {
            // Matches message/warning/error where error = (file)(line,column): error: Message
            if (line.Contains(": error") || 
                line.Contains(": fatal error") ||
                line.Contains("Build FAILED"))
            {
                log.ErrorCtx(BuildLogContext, line);
                BuildErrorMessages.Add(BuildLogContext + line);
                NumErrors++;
            }
            else if (line.Contains(": warning"))
            {
                log.WarningCtx(BuildLogContext, line);
                NumWarnings++;
            }
            else
            {
                log.MessageCtx(BuildLogContext, line);
            }
        }

        private void ReadStandardOutput(object obj)
        {
            Process p = (Process)obj;

            string output = "";
            try
            {
                while (true)
                {
                    try
                    {
                        output = p.StandardOutput.ReadLine();
                        // Empty stdout lines are dropped. At end of stream ReadLine returns null,
                        // and the loop ends.
                        if (output == null)
                        {
                            break;
                        }
                        // Whitespace-only stdout lines still reach ParseLine and are logged as
                        // messages; only empty ones are dropped.
                        if (!String.IsNullOrEmpty(output))
                        {
                            ParseLine(output);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // This yields the CPU between reads so the loop does not spin at full speed.
                    Thread.Sleep(1);
                }
            }
            catch (ThreadAbortException)
            {
                // We've recieved the signal to die.
            }
        }

        private void ReadStandardError(object obj)
        {
            Process p = (Process)obj;

            string output = "";
            try
            {
                while (true)
                {
                    try
                    {
                        output = p.StandardError.ReadLine();
                        if (output == null)
                        {
                            break;
                        }
                        // Every non-blank stderr line counts as an error, whatever its text, and
                        // stderr lines are never checked for warnings.
                        if (!String.IsNullOrWhiteSpace(output))
                        {
                            log.ErrorCtx(BuildLogContext, output);
                            BuildErrorMessages.Add(BuildLogContext + output);
                            NumErrors++;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The one-millisecond pause between reads matches the stdout reader.
                    Thread.Sleep(1);
                }
            }
            catch (ThreadAbortException)
            {
                // We've recieved the signal to die.
            }
        }
        #endregion // Private Methods
    }
}
