/*
 * Takes a full log file path and derives the log directory from it. The sub directory equals that
 * directory. The path is stored as supplied.
 */
using System;
using System.IO;

namespace LORVIVIO.Base.Logging.InitialisationSettings
{
    /// <summary>
    /// Used for initializing logs using a filepath
    /// </summary>
    public class LogFilePathSettings : InitialisationSettingsBase
    {
        #region Member Data

        private readonly string _applicationLogDirectory;
        private readonly string _applicationLogFilePath;
        private readonly string _applicationLogSubDirectory;

        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="LogFilePathSettings"/> class.
        /// </summary>
        /// <param name="applicationLogFilePath">The filepath of the output log file.</param>
        /// <param name="fileFormat">The format of the output log file.</param>
        public LogFilePathSettings(String applicationLogFilePath, LogFileFormat fileFormat)
            :this(applicationLogFilePath, fileFormat, attachFileLogTarget: true)
        {
        }
        public LogFilePathSettings(String applicationLogFilePath, LogFileFormat fileFormat, Boolean attachFileLogTarget)
            : base(fileFormat, attachFileLogTarget)
        {
            if (applicationLogFilePath == null)
            {
                throw new ArgumentNullException("applicationLogFilePath");
            }

            // For example, C:\logs\run.log gives C:\logs; a bare file name gives an empty string
            // and a root path gives null.
            _applicationLogDirectory = Path.GetDirectoryName(applicationLogFilePath);
            // The file's own extension is kept and is not compared with fileFormat.
            _applicationLogFilePath = applicationLogFilePath;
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
    }
}
