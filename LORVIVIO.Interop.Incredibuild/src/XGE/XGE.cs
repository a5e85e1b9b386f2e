using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE console control: starts, stops and watches builds of XGE XML interface files.
    /// </summary>
    public static class XGE
    {
        #region Static Methods
        /// <summary>
        /// Run an XGE XML interface file through the XGE console and wait for it to finish.
        /// </summary>
        /// <param name="title">Build title.</param>
        /// <param name="filename">XGE XML interface file.</param>
        /// <param name="logfile">Log file the console writes.</param>
        /// <param name="rebuild">Rebuild all tasks.</param>
        /// <param name="showcmd">Show each task's command line.</param>
        /// <param name="showMonitor">Open the build monitor.</param>
        /// <returns>true iff the build completed without errors.</returns>
        public static bool Start(String title, String filename, String logfile,
            bool rebuild, bool showcmd, bool showMonitor)
        {
            XgConsoleFlag flags = XgConsoleFlag.Default;
            if (rebuild)
                flags |= XgConsoleFlag.Rebuild;
            if (showcmd)
                flags |= XgConsoleFlag.ShowCommand;
            if (showMonitor)
                flags |= XgConsoleFlag.OpenMonitor;

            String args = String.Format("\"{0}\" {1}/TITLE=\"{2}\" /LOG=\"{3}\"",
                filename, flags.ToCommandLineArguments(), title, logfile);
            if (!String.IsNullOrEmpty(logfile))
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logfile)));
            return (ExitCode.NoErrors == Run(args));
        }

        /// <summary>
        /// Stop the running build.
        /// </summary>
        public static void Stop()
        {
            Run(XgConsoleFlag.Stop.ToCommandLineArguments().Trim());
        }

        /// <summary>
        /// Return whether an XGE console is already running a build.
        /// </summary>
        public static bool IsBuildRunning()
        {
            return (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Incredibuild.XgConsoleExecutablePath)).Any());
        }
        #endregion // Static Methods

        #region Private Methods
        /// <summary>
        /// Run the XGE console with the arguments and wait for it; its exit code.
        /// </summary>
        private static ExitCode Run(String args)
        {
            ProcessStartInfo info = new ProcessStartInfo(Incredibuild.XgConsoleExecutablePath, args);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return (Enum.IsDefined(typeof(ExitCode), process.ExitCode) ?
                    (ExitCode)process.ExitCode : ExitCode.Unknown);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
