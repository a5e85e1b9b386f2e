/*
 * Groups log output by the top-most parent process. When TopMostParent returns a process, the log
 * directory is named after that ancestor and this process gets its own sub directory beneath it.
 * Otherwise both the directory and the sub directory are named after this process. The log file is
 * always named after this process and placed in the log directory, not in the sub directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging.InitialisationSettings
{
    /// <summary>
    /// Used for initializing logs using the legacy `parent` mode, which is hardcoded and not configurable
    /// by clients.
    /// </summary>
    public class LegacyParentModeSettings : InitialisationSettingsBase
    {
        #region Member Data

        private readonly string _applicationLogDirectory;
        private readonly string _applicationLogFilePath;
        private readonly string _applicationLogSubDirectory;

        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// Attaches the file log target by default.
        /// </summary>
        public LegacyParentModeSettings(LogFileFormat fileFormat, String toolsLogsDirectory)
            : this(fileFormat, toolsLogsDirectory, attachFileLogTarget: true)
        {}

        public LegacyParentModeSettings(LogFileFormat fileFormat, String toolsLogsDirectory, bool attachFileLogTarget)
            : base(fileFormat, attachFileLogTarget)
        {
            if (toolsLogsDirectory == null)
            {
                throw new ArgumentNullException("toolsLogsDirectory");
            }

            Process currentProcess = Process.GetCurrentProcess();
            // The null case is handled below, so a process without such a parent still gets a
            // directory of its own.
            Process topMostParent = currentProcess.TopMostParent();

            // Name and pid joined by a dot, for example "worker.4321".
            string processInstance = String.Format("{0}.{1}", currentProcess.ProcessName, currentProcess.Id);

            if (topMostParent == null)
            {
                // Without a parent, the directory and the sub directory are identical.
                _applicationLogDirectory = Path.Combine(toolsLogsDirectory, processInstance);
                _applicationLogSubDirectory = Path.Combine(toolsLogsDirectory, processInstance);
            }
            else
            {
                // Path.GetFileName strips any directory part of the parent's process name before
                // it is used as a folder name.
                string parentProcessInstance = String.Format("{0}.{1}", Path.GetFileName(topMostParent.ProcessName), topMostParent.Id);
                _applicationLogDirectory = Path.Combine(toolsLogsDirectory, parentProcessInstance);
                // For example, with C:\logs, parent "shell.100" and this process "worker.4321",
                // the directory is C:\logs\shell.100 and the sub directory is
                // C:\logs\shell.100\worker.4321.
                _applicationLogSubDirectory = Path.Combine(_applicationLogDirectory, processInstance);
            }

            // In that example the file is C:\logs\shell.100\worker.4321 followed by the extension,
            // so sibling processes under one parent write separate files into a shared directory.
            _applicationLogFilePath = Path.Combine(_applicationLogDirectory, processInstance + FileFormatExtension);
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
    } // LegacyParentModeSettings
} // LORVIVIO.Base.Logging.InitialisationSettings
