/*
 * Runs an external program from a stored executable path, argument string and working directory,
 * which defaults to the current directory. Run starts it with no shell or window and sends each
 * standard-error line to the given log as an error. It reads standard output to the end and
 * discards it, then returns the exit code. The log is kept in a field so the asynchronous error
 * handler can reach it.
 */
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.Core.Util
{

    /// <summary>
    /// Runs an external executable and logs its error output.
    /// </summary>
    public class Command
    {
        // Properties ------------------------------------------------------
        #region Properties
        public string Executable { get; private set; }

        public string Arguments { get; private set; }

        public string WorkingDirectory { get; private set; }

        /// <summary>
        /// Set by Run and read by ReadStandardError on the event thread; while it is null, error
        /// lines are dropped.
        /// </summary>
        private ILog Log { get; set; }
        #endregion // Properties

        // Constructor -----------------------------------------------------
        #region Constructor
        public Command(string executable, string arguments)
            : this(executable, arguments, Directory.GetCurrentDirectory())
        {
        }

        public Command(string executable, string arguments, string workingDir)
        {
            this.Executable = executable;
            this.Arguments = arguments;
            this.WorkingDirectory = workingDir;
        }
        #endregion // Constructor

        // Methods ---------------------------------------------------------
        #region Methods
        /// <summary>
        /// Runs the executable, waits for it to exit and returns its exit code.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public int Run(ILog log)
        {
            this.Log = log;
            ProcessStartInfo startinfo = new ProcessStartInfo();
            startinfo.FileName = this.Executable;
            startinfo.Arguments = this.Arguments;
            startinfo.WorkingDirectory = this.WorkingDirectory;
            startinfo.CreateNoWindow = true;
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardError = true;

            Process process = new Process();
            process.StartInfo = startinfo;
            process.Start();
            // The handler is attached before BeginErrorReadLine starts raising events, so every
            // error line reaches it.
            process.ErrorDataReceived += ReadStandardError;
            process.BeginErrorReadLine();
            // Draining standard output keeps the child from blocking on a full output pipe.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return (process.ExitCode);          
        }

        private void ReadStandardError(object sender, DataReceivedEventArgs e)
        {
            if (this.Log != null)
            {
                this.Log.Error(e.Data);
            }
        }
        #endregion // Methods
    } // Command class
}
