using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging.InitialisationSettings;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Creates the logs and log targets of an application. Every log it creates (and
    /// <see cref="ApplicationLog"/> and <see cref="Log.StaticLog"/>) writes to the application
    /// targets: the application log file set up by <see cref="Initialize"/>, the console target
    /// from <see cref="CreateApplicationConsoleLogTarget"/> and the statistics behind
    /// <see cref="HasError"/>.
    /// </summary>
    public static class LogFactory
    {
        #region Nested Types
        /// <summary>
        /// How <see cref="ApplicationShutdown"/> ends logging.
        /// </summary>
        [Flags]
        public enum ShutdownMode
        {
            /// <summary>
            /// Writes out and shuts down the application targets.
            /// </summary>
            Default = 0,

            /// <summary>
            /// Also reports the error and warning counts on the console and, when there are any
            /// and the console takes input, waits for a key.
            /// </summary>
            SimpleLogWarningCountPrompt = 1,

            /// <summary>
            /// Writes out the application targets but keeps them running, for threads that still
            /// log after the shutdown.
            /// </summary>
            HandleNewThreads = 2
        } // ShutdownMode
        #endregion // Nested Types

        #region Constants
        /// <summary>
        /// Name of the application log.
        /// </summary>
        private const String ApplicationLogName = "Application";

        /// <summary>
        /// Environment variable naming the tools root, whose "logs" folder holds the logs.
        /// </summary>
        private const String ToolsRootVariable = "RS_TOOLSROOT";
        #endregion // Constants

        #region Static Member Data
        private static readonly Object ms_lock = new Object();
        private static readonly List<ILog> ms_logs = new List<ILog>();
        private static readonly List<ILogTarget> ms_applicationTargets = new List<ILogTarget>();
        private static readonly IUniversalLog ms_applicationLog;
        private static StatisticsTarget ms_statistics;
        private static LogTargetBase ms_consoleTarget;
        private static ILogTarget ms_applicationFileTarget;
        private static IInitialisationSettings ms_settings;
        private static LogLevel ms_currentLogLevel = LogLevel.Profile;
        #endregion // Static Member Data

        #region Static Constructor
        static LogFactory()
        {
            ms_statistics = new StatisticsTarget();
            ms_applicationTargets.Add(ms_statistics);
            ms_applicationLog = new UniversalLog(ApplicationLogName);
            Register(ms_applicationLog);
            Register(Log.StaticLog);
            // Programs that end without ApplicationShutdown still get their queued output written.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => FlushApplicationLog();
        }
        #endregion // Static Constructor

        #region Properties
        /// <summary>
        /// The application's main log.
        /// </summary>
        public static IUniversalLog ApplicationLog
        {
            get { return (ms_applicationLog); }
        }

        /// <summary>
        /// The console target, once <see cref="CreateApplicationConsoleLogTarget"/> made it.
        /// </summary>
        public static LogTargetBase ApplicationConsoleLog
        {
            get { return (ms_consoleTarget); }
        }

        /// <summary>
        /// Path of the application log file; null until <see cref="Initialize"/> made it.
        /// </summary>
        public static String ApplicationLogFilename
        {
            get
            {
                lock (ms_lock)
                {
                    return (ms_applicationFileTarget != null ? ms_settings.ApplicationLogFilePath : null);
                }
            }
        }

        /// <summary>
        /// Directory of the application's logs.
        /// </summary>
        public static String ApplicationLogDirectory
        {
            get { return (Settings.ApplicationLogDirectory); }
        }

        /// <summary>
        /// Directory this process writes its log files to.
        /// </summary>
        public static String ProcessLogDirectory
        {
            get { return (Settings.ApplicationLogSubDirectory); }
        }

        /// <summary>
        /// Directory handed to child processes, so they log below this application's logs.
        /// </summary>
        public static String ParentProcessLogDirectory
        {
            get { return (Settings.ApplicationLogDirectory); }
        }

        /// <summary>
        /// Least severe level written to targets that have no level override.
        /// </summary>
        public static LogLevel CurrentLogLevel
        {
            get { return (ms_currentLogLevel); }
            set { ms_currentLogLevel = value; }
        }

        /// <summary>
        /// The settings in force; the default ones until <see cref="Initialize"/> is called.
        /// </summary>
        private static IInitialisationSettings Settings
        {
            get
            {
                lock (ms_lock)
                {
                    if (ms_settings == null)
                        ms_settings = CreateSettings(null, true);
                    return (ms_settings);
                }
            }
        }
        #endregion // Properties

        #region Initialisation
        /// <summary>
        /// Sets up the application log file. Without a directory the logs go below the tools
        /// logs directory: in legacy parent mode under the top-most parent process (so child
        /// processes share its folder), else under the application's name. A given directory is
        /// used as it is, or in legacy parent mode as the logs directory. While the application
        /// log file is set up (until <see cref="ApplicationShutdown"/>), a further initialisation,
        /// such as a library's, keeps it.
        /// </summary>
        public static void Initialize(String logDirectory = null, bool legacyParentMode = true)
        {
            ILogTarget fileTarget = null;
            lock (ms_lock)
            {
                if (ms_applicationFileTarget != null)
                    return;
                IInitialisationSettings settings = CreateSettings(logDirectory, legacyParentMode);
                if (settings.AttachFileLogTarget)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(settings.ApplicationLogFilePath));
                    if (settings.FileFormat == LogFileFormat.Text)
                        fileTarget = new TextFileTarget(settings.ApplicationLogFilePath);
                    else
                        fileTarget = new ThreadedUniversalLogFile(settings.ApplicationLogFilePath, FileMode.Create, FlushMode.Default);
                }
                ms_settings = settings;
                ms_currentLogLevel = settings.DefaultLogLevel;
                ms_applicationFileTarget = fileTarget;
            }
            if (fileTarget != null)
                AddApplicationTarget(fileTarget);
        }

        /// <summary>
        /// The tools logs directory: "logs" under the tools root, or under the temporary folder
        /// when no tools root is set.
        /// </summary>
        public static String GetLogDirectory()
        {
            String toolsRoot = Environment.GetEnvironmentVariable(ToolsRootVariable);
            if (String.IsNullOrEmpty(toolsRoot))
                toolsRoot = Path.GetTempPath();
            return (Path.Combine(toolsRoot, "logs"));
        }
        #endregion // Initialisation

        #region Log Creation
        /// <summary>
        /// Creates a universal log that writes to the application targets.
        /// </summary>
        public static IUniversalLog CreateUniversalLog(String name, bool enabled = true)
        {
            IUniversalLog log = new UniversalLog(name, enabled);
            Register(log);
            return (log);
        }

        /// <summary>
        /// Writes out and detaches the log's own targets; the log still writes to the
        /// application targets.
        /// </summary>
        public static void CloseUniversalLog(ILog log)
        {
            if (log == null)
                return;
            ILogTarget[] applicationTargets = ApplicationTargets;
            foreach (ILogTarget target in log.Targets.Except(applicationTargets).ToArray())
            {
                log.DetachTarget(target);
                target.Shutdown();
            }
        }

        /// <summary>
        /// Creates a universal log file named after the log, in the process log directory.
        /// </summary>
        public static IUniversalLogFile CreateUniversalLogFile(ILog log)
        {
            if (log == null)
                throw new ArgumentNullException("log");
            return (CreateUniversalLogFile(log.Name, log));
        }

        /// <summary>
        /// Creates a universal log file (filename plus ".ulog") for a log, in the process log
        /// directory or the given subdirectories of it.
        /// </summary>
        public static IUniversalLogFile CreateUniversalLogFile(String filename, ILog log, params String[] subdirectories)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (log == null)
                throw new ArgumentNullException("log");

            foreach (Char invalidCharacter in Path.GetInvalidFileNameChars())
                filename = filename.Replace(invalidCharacter, '_');
            List<String> parts = new List<String> { ProcessLogDirectory };
            parts.AddRange(subdirectories ?? new String[0]);
            parts.Add(filename + Model.LogFileExtensions.XmlFileExtension);

            UniversalLogFile logFile = new UniversalLogFile(Path.Combine(parts.ToArray()), FileMode.Create, FlushMode.Default);
            log.AttachTarget(logFile);
            return (logFile);
        }

        /// <summary>
        /// Creates the log file target of a log.
        /// </summary>
        public static ILogFileTarget CreateLogFileTarget(ILog log)
        {
            return (CreateUniversalLogFile(log));
        }

        /// <summary>
        /// Writes out a log file target, shuts it down and detaches it from the logs.
        /// </summary>
        public static void CloseUniversalLogFile(ILogTarget logFile)
        {
            if (logFile == null)
                return;
            ILog[] logs;
            lock (ms_lock)
            {
                logs = ms_logs.ToArray();
            }
            foreach (ILog log in logs)
                log.DetachTarget(logFile);
            logFile.Shutdown();
        }

        /// <summary>
        /// Creates the console target (once) and attaches it to every log of the application.
        /// </summary>
        public static ILogTarget CreateApplicationConsoleLogTarget()
        {
            LogTargetBase consoleTarget;
            lock (ms_lock)
            {
                if (ms_consoleTarget != null)
                    return (ms_consoleTarget);
                consoleTarget = ms_consoleTarget = new ThreadedConsoleLog();
            }
            AddApplicationTarget(consoleTarget);
            return (consoleTarget);
        }
        #endregion // Log Creation

        #region Application Control
        /// <summary>
        /// Whether an error, tool error or tool exception was logged to any application log.
        /// </summary>
        public static bool HasError()
        {
            return (ms_statistics.HasErrors);
        }

        /// <summary>
        /// Writes out the application targets.
        /// </summary>
        public static void FlushApplicationLog()
        {
            foreach (ILogTarget target in ApplicationTargets)
                target.Flush();
        }

        /// <summary>
        /// Ends application logging; see <see cref="ShutdownMode"/>.
        /// </summary>
        public static void ApplicationShutdown(ShutdownMode mode = ShutdownMode.Default)
        {
            if (mode.HasFlag(ShutdownMode.HandleNewThreads))
            {
                FlushApplicationLog();
            }
            else
            {
                ILogTarget[] targets;
                lock (ms_lock)
                {
                    targets = ms_applicationTargets.Where(item => item != ms_statistics).ToArray();
                    ms_consoleTarget = null;
                    ms_applicationFileTarget = null;
                }
                foreach (ILogTarget target in targets)
                {
                    RemoveApplicationTarget(target);
                    target.Shutdown();
                }
            }

            if (mode.HasFlag(ShutdownMode.SimpleLogWarningCountPrompt))
            {
                int errors = ms_statistics.GetMessageCountForLevel(LogLevel.ToolException) +
                    ms_statistics.GetMessageCountForLevel(LogLevel.ToolError) +
                    ms_statistics.GetMessageCountForLevel(LogLevel.Error);
                int warnings = ms_statistics.GetMessageCountForLevel(LogLevel.Warning);
                Console.WriteLine("{0} error(s), {1} warning(s).", errors, warnings);
                if ((errors + warnings) > 0 && !Console.IsInputRedirected)
                {
                    Console.WriteLine("Press any key to continue.");
                    Console.ReadKey(true);
                }
            }
        }
        #endregion // Application Control

        #region Private Methods
        private static ILogTarget[] ApplicationTargets
        {
            get
            {
                lock (ms_lock)
                {
                    return (ms_applicationTargets.ToArray());
                }
            }
        }

        /// <summary>
        /// Adds a log to the application's logs, attaching the application targets to it.
        /// </summary>
        private static void Register(ILog log)
        {
            lock (ms_lock)
            {
                ms_logs.Add(log);
                foreach (ILogTarget target in ms_applicationTargets)
                    log.AttachTarget(target);
            }
        }

        private static void AddApplicationTarget(ILogTarget target)
        {
            lock (ms_lock)
            {
                ms_applicationTargets.Add(target);
                foreach (ILog log in ms_logs)
                    log.AttachTarget(target);
            }
        }

        private static void RemoveApplicationTarget(ILogTarget target)
        {
            lock (ms_lock)
            {
                ms_applicationTargets.Remove(target);
                foreach (ILog log in ms_logs)
                    log.DetachTarget(target);
            }
        }

        /// <summary>
        /// The settings for a log directory (null for the tools logs directory) and mode.
        /// </summary>
        private static IInitialisationSettings CreateSettings(String logDirectory, bool legacyParentMode)
        {
            String processName = Process.GetCurrentProcess().ProcessName;
            if (legacyParentMode)
                return (new LegacyParentModeSettings(LogFileFormat.Xml, logDirectory ?? GetLogDirectory()));
            if (logDirectory != null)
                return (new LogDirectorySettings(logDirectory, LogFileFormat.Xml, processName));
            return (new ApplicationNameSettings(processName, LogFileFormat.Xml, GetLogDirectory(), true));
        }
        #endregion // Private Methods
    } // LogFactory
} // LORVIVIO.Base.Logging namespace
