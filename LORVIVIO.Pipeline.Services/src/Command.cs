using System;
using System.IO;
using LORVIVIO.Base.Logging;
using System.Diagnostics;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// Runs an external tool without a window and sends its stderr lines to a log.
    /// </summary>
    public class Command
    {
        #region Properties
        /// <summary>
        /// Executable to run.
        /// </summary>
        public String Executable { get; private set; }

        /// <summary>
        /// Command-line arguments to the executable.
        /// </summary>
        public String Arguments { get; private set; }

        /// <summary>
        /// Working direct for exuction.
        /// </summary>
        public String WorkingDirectory { get; private set; }

        /// <summary>
        /// ILog target for stderr output.
        /// </summary>
        private ILog Log { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// The working directory is captured at construction time, not when Run is called.
        /// </summary>
        public Command(String executable, String arguments)
            : this(executable, arguments, Directory.GetCurrentDirectory())
        {
        }

        public Command(String executable, String arguments, String workingDir)
        {
            this.Executable = executable;
            this.Arguments = arguments;
            this.WorkingDirectory = workingDir;
        }
        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Execute the command described by this object; standard out reads asynchronously,
        /// and error message read synchronously (in main thread).
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public int Run(ILog log)
        {
            Log = log;
            ProcessStartInfo si = new ProcessStartInfo();
            si.FileName = this.Executable;
            si.Arguments = this.Arguments;
            si.CreateNoWindow = true;
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            // Both streams are redirected, so both must be drained; otherwise a full pipe buffer
            // can block the child process.
            si.RedirectStandardError = true;

            Process p = new Process();
            p.StartInfo = si;
            // The handler is attached after Start; this works because events only flow once
            // BeginErrorReadLine is called.
            p.Start();

            // We read standard error manually in a fatal-exception way so we know
            // if an exception-circumventing function call occurs.
            p.ErrorDataReceived += new DataReceivedEventHandler(ReadStandardError);
            p.BeginErrorReadLine();

            // We just read or standard output totally until stream completion.
            p.StandardOutput.ReadToEnd();
            // Parameterless WaitForExit also waits for the asynchronous stderr reading to finish,
            // so all error lines are logged before returning.
            p.WaitForExit();

            return (p.ExitCode);
        }
        #endregion // Controller Methods

        #region Private Methods
        private void ReadStandardError(object sender, DataReceivedEventArgs e)
        {
            // A null log passed to Run silently discards stderr.
            if (Log == null)
                return;

            // e.Data is null when the stream closes, so that final call passes null to Log.Error.
            Log.Error(e.Data);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services namespace
