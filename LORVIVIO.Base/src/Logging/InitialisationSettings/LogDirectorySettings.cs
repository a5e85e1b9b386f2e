/*
 * Uses the caller's directory as given for both the log directory and the sub directory. The log
 * file is named applicationLogFilename plus the format extension from the base class and sits in
 * that directory. Nothing is derived from the current process, so separate runs that use the same
 * directory and name resolve to the same file path.
 */
using System;
using System.IO;

namespace LORVIVIO.Base.Logging.InitialisationSettings
{
    /// <summary>
    /// Used for initializing logs using a user defined log directory.
    /// </summary>
    public class LogDirectorySettings : InitialisationSettingsBase
    {
        #region Member Data

        private readonly string _applicationLogDirectory;
        private readonly string _applicationLogFilePath;
        private readonly string _applicationLogSubDirectory;

        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="LogDirectorySettings"/> class.
        /// </summary>
        /// <param name="logDirectory">
        /// The main directory all log related information will be stored.
        /// </param>
        /// <param name="fileFormat">The format of the output log file.</param>
        public LogDirectorySettings(String logDirectory, LogFileFormat fileFormat, String applicationLogFilename="application")
            : this(logDirectory, fileFormat, attachFileLogTarget: true, applicationLogFilename: applicationLogFilename)
        {
        }
        /// <summary>
        /// The shorter overload supplies attachFileLogTarget true and the file name "application".
        /// </summary>
        public LogDirectorySettings(String logDirectory, LogFileFormat fileFormat, Boolean attachFileLogTarget, String applicationLogFilename)
            : base(fileFormat, attachFileLogTarget)
        {
            if (logDirectory == null)
            {
                throw new ArgumentNullException("logDirectory");
            }
            if (applicationLogFilename == null)
            {
                throw new ArgumentNullException("applicationLogFilename");
            }
            // The directory is neither checked nor created here; a relative path stays relative.
            _applicationLogDirectory = logDirectory;
            // For example, C:\logs with the default name gives C:\logs\application followed by the
            // format extension.
            _applicationLogFilePath = Path.Combine(_applicationLogDirectory, applicationLogFilename + FileFormatExtension);
            _applicationLogSubDirectory = logDirectory;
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
    }
}
