/*
 * Gives each run of an application its own log directory, named toolsLogsDirectory/applicationName
 * followed by the process start time and id. The log file takes the application name plus the
 * format extension from the base class. The log directory and the sub directory are the same. All
 * paths are fixed in the constructor, and the getters only return them.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LORVIVIO.Base.Logging.InitialisationSettings
{
    /// <summary>
    /// Used for initialize logs using the applications temp directory based on a pre-defined name that is
    /// either passed as as format specifier or a string literal.
    /// </summary>
    internal class ApplicationNameSettings : InitialisationSettingsBase
    {
        #region Constants

        /// <summary>
        /// Start time formatted as yyyyMMdd-HHmmss, then the process id; for example, pid 4321
        /// gives "{yyyyMMdd}-{HHmmss}-4321".
        /// </summary>
        private const string ProcessInstanceFormat = "{0:yyyyMMdd-HHmmss}-{1}";

        #endregion // Constants

        #region Member Data

        private readonly string _applicationLogDirectory;
        private readonly string _applicationLogFilePath;
        private readonly string _applicationLogSubDirectory;

        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="ApplicationNameSettings"/> class.
        /// </summary>
        /// <param name="applicationName">
        /// The name of the application the logs will be written for.
        /// </param>
        /// <param name="fileFormat">
        /// Defines the format the output files will be written in.
        /// </param>
        public ApplicationNameSettings(String applicationName, LogFileFormat fileFormat, String toolsLogsDirectory, Boolean attachFileLogTarget)
            : base(fileFormat, attachFileLogTarget)
        {
            if (applicationName == null)
            {
                throw new ArgumentNullException("applicationName");
            }
            if (toolsLogsDirectory == null)
            {
                throw new ArgumentNullException("toolsLogsDirectory");
            }

            Process currentProcess = Process.GetCurrentProcess();
            // StartTime has a resolution of one second, so the pid keeps two processes started in
            // the same second apart.
            string processInstance = String.Format(ProcessInstanceFormat, currentProcess.StartTime, currentProcess.Id);

            // For example, toolsLogsDirectory C:\logs and application "tool" give
            // C:\logs\tool\{instance}; if applicationName were a rooted path, Path.Combine would
            // drop toolsLogsDirectory.
            _applicationLogDirectory = Path.Combine(toolsLogsDirectory, applicationName, processInstance);
            // The file sits inside the per-run directory, for example C:\logs\tool\{instance}\tool
            // followed by the format extension.
            _applicationLogFilePath = Path.Combine(_applicationLogDirectory, applicationName + FileFormatExtension);
            // No separate sub directory is used for this mode.
            _applicationLogSubDirectory = _applicationLogDirectory;
        }

        #endregion // Constructor

        #region Overrides

        /// <summary>
        /// Gets the full path of the working directory for the application.
        /// </summary>
        public override string ApplicationLogDirectory
        {
            get { return _applicationLogDirectory; }
        }

        /// <summary>
        /// Gets the full path, including name, of the log file.
        /// </summary>
        public override string ApplicationLogFilePath
        {
            get { return _applicationLogFilePath; }
        }

        /// <summary>
        /// Gets the full path of the working log sub directory for the application.
        /// </summary>
        public override string ApplicationLogSubDirectory
        {
            get { return _applicationLogSubDirectory; }
        }

        #endregion // Overrides
    } // ApplicationNameSettings
} // LORVIVIO.Base.Logging.InitialisationSettings
