#region Imports
using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Logging.InitialisationSettings;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Base.OS;
#endregion // Imports

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Provides a base class that parses a standard set of command-line options for whether
    /// logging on disk should be enabled and in what manner.
    /// </summary>
    public abstract class LogFactoryInitialisationSettingsGenerator
    {
        #region Constants
        /// <summary>
        /// Identifies the command-line option "logdirectory" (3dsMax and console) that specifies the directory to create a timestamped log file.
        /// </summary>
        public const String OptionLogDirectory = "logdirectory";

        /// <summary>
        /// Identifies the command-line option "logfileformat" (3dsMax and console) that sets the profiler log format type.
        /// </summary>
        public const String OptionLogFileFormat = "logfileformat";

        /// <summary>
        /// Identifies the command-line option "logfilepath" (3dsMax and console) that specifies the path to the log file to create.
        /// </summary>
        public const String OptionLogFilePath = "logfilepath";

        /// <summary>
        /// Identifies the command-line option "forceFileLogging" (3dsMax and console) where if specified sets the generators value for attaching a file target to true.
        /// </summary>
        public const String OptionForceFileLogging = "forceFileLogging";

        /// <summary>
        /// Describes the format to use for the directory name or the base file name (without the extension) for a dump file or profiling log file that is generated.
        /// </summary>
        protected const String ProcessInstanceFormat = "{0:yyyyMMdd-HHmmss}-{1}";
        #endregion

        #region Fields
        /// <summary>
        /// Defaults to true, so only the overloaded constructor can turn off file logging; the
        /// command-line option can turn it on but never off.
        /// </summary>
        private bool _attachFileLogTarget = true;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="LogFactoryInitialisationSettingsGenerator" /> class.
        /// </summary>
        protected LogFactoryInitialisationSettingsGenerator()
        {
            this._attachFileLogTarget = true;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LogFactoryInitialisationSettingsGenerator" /> class.
        /// </summary>
        /// <param name="attachFileLogTarget">
        /// A value indicating whether a file log target should be attached to the currently configured log.
        /// </param>
        protected LogFactoryInitialisationSettingsGenerator(bool attachFileLogTarget)
        {
            this._attachFileLogTarget = attachFileLogTarget;
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Returns an implementation of the <see cref="IInitialisationSettings"/> interface that is used to initialise the <see cref="ILogFactory" />.
        /// </summary>
        /// <param name="args">
        /// The parsed command-line options.
        /// </param>
        /// <returns>The log factory initialisation settings to use when initialising the <see cref="LogFactory"/> singleton instance.</returns>
        public IInitialisationSettings GenerateSettings(Getopt args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // Text is used when the option is missing. TryParse ignores case and sets the default
            // enum value when it fails, so an unknown format name falls back silently instead of
            // throwing.
            LogFileFormat logFormat = LogFileFormat.Text;
            if (args.HasOption(OptionLogFileFormat))
            {
                Enum.TryParse<LogFileFormat>((String)args[OptionLogFileFormat], true, out logFormat);
            }

            // The non-short-circuit OR gives the same result as ||; forceFileLogging can only
            // enable the file target.
            bool attachFileTarget = (this._attachFileLogTarget | args.HasOption(OptionForceFileLogging));

            // logdirectory takes precedence over logfilepath; when both are given, logfilepath is
            // ignored.
            if (args.HasOption(OptionLogDirectory))
            {
                String logDirectory = (String)args[OptionLogDirectory];
                // With a task name, the file name is fixed: directory\taskname plus the format
                // extension, for example "logs" and "build" giving "logs\build" plus the
                // extension. This replaces the timestamped file the directory settings would
                // otherwise create.
                if (args.HasOption("taskname"))
                {
                    String taskName = (String)args["taskname"];
                    String filePath = Path.Combine(logDirectory, taskName) + logFormat.GetExtensionForFileFormat();
                    return new LogFilePathSettings(filePath, logFormat, attachFileTarget);
                }

                // The process name is passed to the directory settings, which presumably build the
                // name from ProcessInstanceFormat; for example "yyyyMMdd-HHmmss-app".
                Process currentProcess = Process.GetCurrentProcess();
                return new LogDirectorySettings(logDirectory, logFormat, attachFileTarget, currentProcess.ProcessName);
            }
            else if (args.HasOption(OptionLogFilePath))
            {
                return new LogFilePathSettings((String)args[OptionLogFilePath], logFormat, attachFileTarget);
            }
            else
            {
                // When no path option is present, the derived class decides where the log goes,
                // using the format and attach flag already worked out above.
                return this.GenerateSettings(logFormat, attachFileTarget);
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns an implementation of the <see cref="IInitialisationSettings"/> interface that is used to initialise the <see cref="ILogFactory" />.
        /// </summary>
        /// <param name="logFormat">
        /// The format for the log file output
        /// </param>
        /// <param name="attachFileLogTarget">
        /// A value indicating whether a file log target should be attached to the currently configured log.
        /// </param>
        /// <returns>The log factory initialisation settings to use when initialising the <see cref="LogFactory"/> singleton instance.</returns>
        protected abstract IInitialisationSettings GenerateSettings(LogFileFormat logFormat, bool attachFileLogTarget);
        #endregion // Methods
    } // LORVIVIO.Base.Logging.LogFactoryInitialisationSettingsGenerator {Class}
} // LORVIVIO.Base.Logging {Namespace}
