using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using P4API;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{

    /// <summary>
    /// Base of the map export job processors (local and network exports).
    /// </summary>
    internal abstract class MapExportJobProcessorBase : JobProcessorBase
    {
        #region Constants
        /// <summary>
        /// Log context of the map export processors.
        /// </summary>
        public const String LOG_CTX = "Map Export Job Processor";

        /// <summary>
        /// Processor parameter: check the exported data out of Perforce (bool).
        /// </summary>
        public const String PARAM_PERFORCE_CHECKOUT = "Perforce Checkout";
        #endregion // Constants

        #region Enumerations
        /// <summary>
        /// How the export files are made writable before 3ds Max writes them.
        /// </summary>
        protected enum FileMode
        {
            /// <summary>
            /// Open the export files for edit in Perforce.
            /// </summary>
            Perforce,

            /// <summary>
            /// Leave the local export files as they are.
            /// </summary>
            LocalFiles,

            /// <summary>
            /// Clear the read-only flag of the local export files.
            /// </summary>
            ForceWritable,
        }
        #endregion // Enumerations

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        protected MapExportJobProcessorBase(CommandOptions options, CapabilityType role, FileTransferServiceConsumer fileTransferConsumer)
            : base(options, role, fileTransferConsumer)
        {
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Whether the job can be exported: it has export processes, each naming a 3ds Max source
        /// file and the files it exports.
        /// </summary>
        protected bool VerifyMapJobProcess(IUniversalLog log, MapExportJob job)
        {
            if (null == job.ExportProcesses || !job.ExportProcesses.Any())
            {
                log.ErrorCtx(LOG_CTX, "Map export job {0} has no export processes.", job.ID);
                return (false);
            }

            bool result = true;
            foreach (ExportProcess process in job.ExportProcesses)
            {
                if (!Autodesk3dsmax.Is3dsmaxFile(process.DCCSourceFilename) &&
                    !Autodesk3dsmax.Is3dsmaxContainerFile(process.DCCSourceFilename))
                {
                    log.ErrorCtx(LOG_CTX, "Export source {0} is not a 3ds Max file.", process.DCCSourceFilename);
                    result = false;
                }
                if (null == process.ExportFiles || !process.ExportFiles.Any())
                {
                    log.ErrorCtx(LOG_CTX, "Export source {0} has no export files.", process.DCCSourceFilename);
                    result = false;
                }
            }
            return (result);
        }

        /// <summary>
        /// Find the 3ds Max installation the export runs in: the newest 64-bit version installed on
        /// this machine (its MaxVersion name); false when none is installed.
        /// </summary>
        protected bool VerifyAutodesk3dsmaxInstall(IUniversalLog log, MapExportJob job, out String version)
        {
            version = String.Empty;
            foreach (MaxVersion candidate in ((MaxVersion[])Enum.GetValues(typeof(MaxVersion))).OrderByDescending(v => (int)v))
            {
                if (MaxVersion.None == candidate || !Autodesk3dsmax.IsVersionInstalled(candidate, true))
                    continue;

                version = candidate.ToString();
                log.MessageCtx(LOG_CTX, "Map export job {0} uses {1}.", job.ID, candidate.GetDisplayName());
                return (true);
            }
            log.ErrorCtx(LOG_CTX, "No 64-bit 3ds Max installation found for map export job {0}.", job.ID);
            return (false);
        }

        /// <summary>
        /// Export one process: make its export files writable (per the file mode), run 3ds Max on a
        /// MAXScript that loads the source file and exports each file, and check that every export
        /// file was written. The process's export state, time and duration are set.
        /// </summary>
        protected bool Export(IUniversalLog log, ILogTarget logFile, String version, MapExportJob job,
            ExportProcess process, FileMode fileMode)
        {
            DateTime start = DateTime.Now;
            process.ExportAt = start;
            process.ExportState = ExportState.Exporting;
            bool result = false;
            try
            {
                MaxVersion maxVersion = (MaxVersion)Enum.Parse(typeof(MaxVersion), version);
                String executable = Autodesk3dsmax.GetExecutablePath(maxVersion, true);
                String[] exportFiles = process.ExportFiles.ToArray();
                if (MakeWritable(log, exportFiles, fileMode))
                {
                    String script = Path.Combine(Path.GetTempPath(), String.Format("mapexport_{0}.ms", job.ID));
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("loadMaxFile @\"{0}\" quiet:true", process.DCCSourceFilename).AppendLine();
                    foreach (String exportFile in exportFiles)
                        sb.AppendFormat("exportFile @\"{0}\" #noPrompt", exportFile).AppendLine();
                    sb.AppendLine("quitMax #noPrompt");
                    File.WriteAllText(script, sb.ToString());

                    log.MessageCtx(LOG_CTX, "Exporting {0} with {1}.", process.DCCSourceFilename, executable);
                    ProcessStartInfo startInfo = new ProcessStartInfo(executable,
                        String.Format("-silent -mip -U MAXScript \"{0}\"", script));
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    using (System.Diagnostics.Process max = System.Diagnostics.Process.Start(startInfo))
                    {
                        String output = max.StandardOutput.ReadToEnd();
                        String errors = max.StandardError.ReadToEnd();
                        max.WaitForExit();
                        foreach (String line in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            log.MessageCtx(LOG_CTX, "3dsmax: {0}", line);
                        foreach (String line in errors.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            log.ErrorCtx(LOG_CTX, "3dsmax: {0}", line);
                        result = (0 == max.ExitCode);
                        if (!result)
                            log.ErrorCtx(LOG_CTX, "3ds Max exited with {0} exporting {1}.", max.ExitCode, process.DCCSourceFilename);
                    }
                    File.Delete(script);

                    foreach (String exportFile in exportFiles)
                    {
                        if (!File.Exists(exportFile) || File.GetLastWriteTime(exportFile) < start.AddSeconds(-1))
                        {
                            log.ErrorCtx(LOG_CTX, "Export file {0} was not written.", exportFile);
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exporting {0} failed.", process.DCCSourceFilename);
                result = false;
            }
            process.ExportTime = DateTime.Now - start;
            process.ExportState = result ? ExportState.Completed : ExportState.Failed;
            return (result);
        }
        #endregion // Protected Methods

        #region Private Methods
        /// <summary>
        /// Make the export files writable as the file mode asks.
        /// </summary>
        private bool MakeWritable(IUniversalLog log, IEnumerable<String> files, FileMode fileMode)
        {
            switch (fileMode)
            {
                case FileMode.Perforce:
                    using (P4 p4 = this.Options.Project.SCMConnect())
                    {
                        P4RecordSet records = p4.Run("edit", files.ToArray());
                        foreach (String error in records.Errors)
                            log.ErrorCtx(LOG_CTX, "Perforce edit: {0}", error);
                        return (!records.HasErrors());
                    }
                case FileMode.ForceWritable:
                    foreach (String file in files.Where(f => File.Exists(f)))
                        File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
                    return (true);
                default:
                    return (true);
            }
        }
        #endregion // Private Methods
    } // MapExportJobProcessorBase

} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
