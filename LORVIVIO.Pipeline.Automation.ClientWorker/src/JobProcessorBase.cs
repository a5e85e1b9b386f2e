using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ionic.Zip;
using P4API;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{

    /// <summary>
    /// Base of the worker's job processors: options, role, file transfer and log handling shared by all of them.
    /// </summary>
    internal abstract class JobProcessorBase : IJobProcessor
    {
        #region Constants
        private const String LOG_CTX = "Job Processor";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Command options (config, project, branch) the worker was started with.
        /// </summary>
        public CommandOptions Options { get; private set; }

        /// <summary>
        /// Role of the jobs this processor handles.
        /// </summary>
        public CapabilityType Role { get; private set; }

        /// <summary>
        /// Consumer of the server's file transfer service.
        /// </summary>
        public FileTransferServiceConsumer FileTransferServiceConsumer { get; private set; }

        /// <summary>
        /// Processor parameters (name, value).
        /// </summary>
        public IDictionary<String, Object> Parameters { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        protected JobProcessorBase(CommandOptions options, CapabilityType role, FileTransferServiceConsumer fileTransferConsumer)
            : this(options, role, fileTransferConsumer, null, null, null, false)
        {
        }

        /// <summary>
        /// Constructor; parameters and log redirections may be null. Without parameters the processor reads its
        /// settings file, $(toolsconfig)/automation/processors/&lt;processor class&gt;.xml (in the form of the
        /// server tasks' settings), when there is one.
        /// </summary>
        protected JobProcessorBase(CommandOptions options, CapabilityType role, FileTransferServiceConsumer fileTransferConsumer,
            IDictionary<String, Object> parameters, Object stdOut, Object stdErr, bool createLog = false)
        {
            this.Options = options;
            this.Role = role;
            this.FileTransferServiceConsumer = fileTransferConsumer;
            if (null == parameters)
            {
                parameters = new Dictionary<String, Object>();
                LORVIVIO.Base.Xml.Parameters.Load(Path.Combine(options.Config.ToolsConfig, "automation", "processors",
                    String.Format("{0}.xml", GetType().Name)), ref parameters);
            }
            this.Parameters = parameters;
        }
        #endregion // Constructor(s)

        #region IJobProcessor Interface Methods
        /// <summary>
        /// Process a job; null when this processor does not handle it.
        /// </summary>
        public abstract IJobResult Process(IJob job);
        #endregion // IJobProcessor Interface Methods

        #region Protected Methods
        /// <summary>
        /// Prepare a job's processing: its start time and host.
        /// </summary>
        protected static void Init(IJob job)
        {
            job.ProcessedAt = DateTime.UtcNow;
            job.ProcessingHost = Environment.MachineName;
        }

        /// <summary>
        /// Merge the universal log files the job wrote under the log directory (those whose path names the job) into one file in the job's client
        /// file directory; the merged files are deleted when clean is set. Returns the merged file (null if none).
        /// </summary>
        protected String CopyMergeAndCleanLogFiles(IUniversalLog log, IJob job, bool clean)
        {
            String logDir = LogFactory.ApplicationLogDirectory;
            if (!Directory.Exists(logDir))
                return (null);
            String id = job.ID.ToString();
            List<String> files = new List<String>();
            foreach (String file in Directory.GetFiles(logDir, "*.ulog", SearchOption.AllDirectories))
            {
                if (file.Substring(logDir.Length).Contains(id))
                    files.Add(file);
            }
            if (0 == files.Count)
                return (null);
            String targetDir = this.FileTransferServiceConsumer.GetClientFileDirectory(job);
            Directory.CreateDirectory(targetDir);
            String merged = Path.Combine(targetDir, "job.ulog");
            UniversalLogFile.MergeLogs(merged, files);
            if (clean)
            {
                foreach (String file in files)
                {
                    try { File.Delete(file); }
                    catch (IOException ex) { log.WarningCtx("Job Processor", "Log file {0} not deleted: {1}", file, ex.Message); }
                }
            }
            return (merged);
        }
        /// <summary>
        /// Sync the branch to the changelist that triggered the job (head when no changelist triggered it).
        /// </summary>
        protected void SyncToCL(IUniversalLog log, P4 p4, IJob job, bool promote = false)
        {
            IChangelistTrigger trigger = job.Trigger as IChangelistTrigger;
            String revision = (null != trigger) ? String.Format("@{0}", trigger.Changelist) : "#head";
            log.MessageCtx(LOG_CTX, "Syncing to {0}{1}.", revision, promote ? " (dev)" : "");
            p4.Run("sync", String.Format("//...{0}", revision));
        }

        /// <summary>
        /// Run the job's prebuild commands; false when one fails.
        /// </summary>
        protected bool Prebuild(IUniversalLog log, IJob job, IDictionary<String, String> environment,
            Action<Object, Object> readStandardOutput, Action<Object, Object> readStandardError)
        {
            return (RunCommandLines(log, job, environment, job.PrebuildCommands, readStandardOutput, readStandardError));
        }

        /// <summary>
        /// Run the job's postbuild commands; false when one fails.
        /// </summary>
        protected bool Postbuild(IUniversalLog log, IJob job, IDictionary<String, String> environment,
            Action<Object, Object> readStandardOutput, Action<Object, Object> readStandardError)
        {
            return (RunCommandLines(log, job, environment, job.PostbuildCommands, readStandardOutput, readStandardError));
        }

        /// <summary>
        /// Start information for a program with arguments, in the given environment.
        /// </summary>
        protected ProcessStartInfo CreateProcess(IUniversalLog log, IJob job, IDictionary<String, String> environment,
            String exe, String arguments)
        {
            if (String.IsNullOrEmpty(exe))
                return (null);
            ProcessStartInfo start = new ProcessStartInfo(exe, arguments ?? String.Empty);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            if (null != environment)
            {
                foreach (KeyValuePair<String, String> kvp in environment)
                    start.EnvironmentVariables[kvp.Key] = kvp.Value;
            }
            log.MessageCtx(LOG_CTX, "Process: {0} {1}", exe, start.Arguments);
            return (start);
        }

        /// <summary>
        /// Run a process to its end, handing each output line with the log to the readers.
        /// </summary>
        protected Process RunProcess(IUniversalLog log, ProcessStartInfo start,
            Action<Object, Object> readStandardOutput, Action<Object, Object> readStandardError)
        {
            Process process = new Process();
            process.StartInfo = start;
            process.OutputDataReceived += (sender, e) => { if (null != e.Data) readStandardOutput(log, e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (null != e.Data) readStandardError(log, e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            return (process);
        }

        /// <summary>
        /// Make the files under a job's artefact directory writable.
        /// </summary>
        protected void EnableWriteInArtefactDirectories(IUniversalLog log, P4 p4, String directory)
        {
            if (String.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return;
            foreach (String file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Files of a directory, matching the pattern, that are new or changed since the snapshot.
        /// </summary>
        protected IEnumerable<String> FilesModified(IUniversalLog log, String directory, String pattern, IEnumerable<FileInfo> before)
        {
            Regex regex = String.IsNullOrEmpty(pattern) ? null : new Regex(pattern, RegexOptions.IgnoreCase);
            Dictionary<String, FileInfo> old = (before ?? Enumerable.Empty<FileInfo>()).ToDictionary(f => f.FullName, StringComparer.OrdinalIgnoreCase);
            List<String> modified = new List<String>();
            foreach (FileInfo file in new DirectoryInfo(directory).GetFiles())
            {
                if (null != regex && !regex.IsMatch(file.Name))
                    continue;
                FileInfo previous;
                if (!old.TryGetValue(file.FullName, out previous) || previous.LastWriteTimeUtc != file.LastWriteTimeUtc || previous.Length != file.Length)
                    modified.Add(file.FullName);
            }
            log.MessageCtx(LOG_CTX, "{0} file(s) modified in {1}.", modified.Count, directory);
            return (modified);
        }

        /// <summary>
        /// Upload files of a directory to the server's store for the job; false when one fails.
        /// </summary>
        protected bool Upload(IUniversalLog log, IJob job, String directory, IEnumerable<String> files)
        {
            bool result = true;
            foreach (String file in files)
            {
                bool uploaded = this.FileTransferServiceConsumer.UploadFile(job, file, Path.GetFileName(file));
                if (!uploaded)
                    log.ErrorCtx(LOG_CTX, "Upload of {0} failed.", file);
                result &= uploaded;
            }
            return (result);
        }

        /// <summary>
        /// Copy the files to the publish directory and add them to a new changelist, submitted when commitOnSuccess is
        /// set (number through newCL); the last flag is not read.
        /// </summary>
        protected IEnumerable<String> Publish(IUniversalLog log, IJob job, String targetDir, String publishDir,
            IEnumerable<String> files, P4 p4, String context, String description, out int newCL, bool promote, bool commitOnSuccess, bool processedLocalPathAdd = false)
        {
            newCL = 0;
            List<String> published = new List<String>();
            Directory.CreateDirectory(publishDir);
            P4PendingChangelist change = p4.CreatePendingChangelist(description);
            foreach (String file in files)
            {
                String target = Path.Combine(publishDir, Path.GetFileName(file));
                // A file published before is edited at its head revision (the job may have synced to an older one).
                p4.Run("sync", target);
                if (File.Exists(target))
                    p4.Run("edit", "-c", change.Number.ToString(), target);
                File.Copy(file, target, true);
                p4.Run("add", "-c", change.Number.ToString(), target);
                published.Add(target);
            }
            if (commitOnSuccess && published.Any())
            {
                change.Submit();
                newCL = change.Number;
            }
            log.MessageCtx(context, "Published {0} file(s) to {1} in changelist {2}.", published.Count, publishDir, newCL);
            return (published);
        }

        /// <summary>
        /// Upload a job's closed log file to the server's store for the job, as "job.ulog".
        /// </summary>
        protected bool UploadLog(IJob job, IUniversalLog log, ILogTarget target)
        {
            ILogFileTarget fileTarget = target as ILogFileTarget;
            if (null == fileTarget || !File.Exists(fileTarget.Filename))
                return (false);
            return (this.FileTransferServiceConsumer.UploadFile(job, fileTarget.Filename, "job.ulog"));
        }

        /// <summary>
        /// Run command lines (program and arguments) through the shell; false when one fails.
        /// </summary>
        private bool RunCommandLines(IUniversalLog log, IJob job, IDictionary<String, String> environment,
            IEnumerable<String> commands, Action<Object, Object> readStandardOutput, Action<Object, Object> readStandardError)
        {
            bool windows = (Environment.OSVersion.Platform == PlatformID.Win32NT);
            foreach (String command in commands ?? Enumerable.Empty<String>())
            {
                ProcessStartInfo start = windows ?
                    CreateProcess(log, job, environment, "cmd.exe", String.Format("/c {0}", command)) :
                    CreateProcess(log, job, environment, "/bin/sh", String.Format("-c \"{0}\"", command.Replace("\"", "\\\"")));
                if (0 != RunProcess(log, start, readStandardOutput, readStandardError).ExitCode)
                    return (false);
            }
            return (true);
        }
        /// <summary>
        /// Upload a job's closed log file; the flag (or the context) is not used by the upload itself.
        /// </summary>
        protected bool UploadLog(IJob job, IUniversalLog log, ILogTarget target, Object context)
        {
            return (UploadLog(job, log, target));
        }

        /// <summary>
        /// Merge the job's log files, upload the merged log and return whether it is free of errors.
        /// </summary>
        protected bool MergeLogsScanErrorAndUpload(IUniversalLog log, ILogTarget target, IJob job)
        {
            target.Flush();
            String merged = CopyMergeAndCleanLogFiles(log, job, false);
            if (String.IsNullOrEmpty(merged))
                return (!log.HasErrors);
            this.FileTransferServiceConsumer.UploadFile(job, merged, "");
            return (!UniversalLogFile.ContainsErrors(merged));
        }

        /// <summary>
        /// Delete a file; a failure is logged as a warning.
        /// </summary>
        protected bool TryDeleteFile(String filename, IUniversalLog log)
        {
            try
            {
                if (File.Exists(filename))
                {
                    File.SetAttributes(filename, FileAttributes.Normal);
                    File.Delete(filename);
                }
                return (true);
            }
            catch (Exception ex)
            {
                log.WarningCtx(LOG_CTX, "File {0} not deleted: {1}", filename, ex.Message);
                return (false);
            }
        }

        /// <summary>
        /// Delete files; false when one was not deleted.
        /// </summary>
        protected bool TryDeleteFiles(IEnumerable<String> filenames, IUniversalLog log)
        {
            bool result = true;
            foreach (String filename in filenames)
                result &= TryDeleteFile(filename, log);
            return (result);
        }

        /// <summary>
        /// Delete a directory and what it holds; a failure is logged as a warning.
        /// </summary>
        protected bool TryDeleteDirectory(String directory, IUniversalLog log)
        {
            try
            {
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
                return (true);
            }
            catch (Exception ex)
            {
                log.WarningCtx(LOG_CTX, "Directory {0} not deleted: {1}", directory, ex.Message);
                return (false);
            }
        }
        /// <summary>
        /// Values of a build token in the description of the change or request that triggered the job.
        /// </summary>
        protected IEnumerable<String> FindBuildTokens(IUniversalLog log, IJob job, BuildToken buildToken)
        {
            String description = null;
            if (job.Trigger is IChangelistTrigger)
                description = ((IChangelistTrigger)job.Trigger).Description;
            else if (job.Trigger is IUserRequestTrigger)
                description = ((IUserRequestTrigger)job.Trigger).Description;
            if (String.IsNullOrEmpty(description))
                return (Enumerable.Empty<String>());
            return (BuildTokenHelper.GetBuildTokens(log, description, buildToken));
        }
        /// <summary>
        /// Zip a directory into "&lt;name&gt;.zip" in the temporary directory; the zip's path, null on failure.
        /// </summary>
        protected String ZipDirectory(IUniversalLog log, String name, String directory)
        {
            try
            {
                String zipFilename = Path.Combine(Path.GetTempPath(), String.Format("{0}.zip", name));
                if (File.Exists(zipFilename))
                    File.Delete(zipFilename);
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddDirectory(directory);
                    zip.Save(zipFilename);
                }
                return (zipFilename);
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Zipping {0} failed.", directory);
                return (null);
            }
        }

        /// <summary>
        /// Resolve the files of a changelist (accepting merges); false when the resolve reports errors.
        /// </summary>
        protected bool ResolveIntegration(IUniversalLog log, P4 p4, int changelist)
        {
            P4RecordSet result = p4.Run("resolve", "-am", "-c", changelist.ToString());
            foreach (String error in result.Errors)
                log.ErrorCtx(LOG_CTX, "Resolve: {0}", error);
            return (!result.HasErrors());
        }
        #endregion // Protected Methods
    } // JobProcessorBase

} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
