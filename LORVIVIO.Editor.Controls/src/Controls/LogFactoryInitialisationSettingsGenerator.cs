/*
 * Turns parsed command-line options into logging initialisation settings. The format comes from
 * logfileformat, parsed case-insensitively, and otherwise starts as Text. The location is resolved
 * in a fixed order: logdirectory first, then logfilepath, then the derived class's
 * GenerateSettings overload. Under logdirectory, a taskname option produces a single file named
 * after the task, and without one the result is directory settings tagged with the process name.
 */
using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.InitialisationSettings;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides an interface for the generation of initialisation settings for the
    /// logging factory.
    /// </summary>
    public abstract class LogFactoryInitialisationSettingsGenerator
    {
        #region Constants

        /// <summary>
        /// Option keys looked up in Getopt; internal so other code in this assembly can use the
        /// same names.
        /// </summary>
        internal const string OptionLogDirectory = "logdirectory";
        internal const string OptionLogFileFormat = "logfileformat";
        internal const string OptionLogFilePath = "logfilepath";
        /// <summary>
        /// Shared with derived classes so their per-run directory names use the
        /// start-time-then-process-id pattern.
        /// </summary>
        protected const string ProcessInstanceFormat = "{0:yyyyMMdd-HHmmss}-{1}";

        #endregion // Constants

        #region Methods

        #region Abstract Methods

        /// <summary>
        /// Called only when neither logdirectory nor logfilepath is present; it receives the format
        /// already resolved.
        /// </summary>
        protected abstract IInitialisationSettings GenerateSettings(LogFileFormat logFormat);

        #endregion // Abstract Methods

        public IInitialisationSettings GenerateSettings(Getopt args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            LogFileFormat logFormat = LogFileFormat.Text;
            if (args.HasOption(OptionLogFileFormat))
            {
                // The option value is cast directly, so a non-string value would throw
                // InvalidCastException here.
                string logFormatString = (String)args[OptionLogFileFormat];
                Enum.TryParse<LogFileFormat>(logFormatString, true, out logFormat);
            }

            IInitialisationSettings settings;
            if (args.HasOption(OptionLogDirectory))
            {
                string dir = (String)args[OptionLogDirectory];
                // taskname only matters together with logdirectory; alongside logfilepath alone it
                // is ignored.
                if (args.HasOption("taskname"))
                {
                    string filename = (String)args["taskname"];
                    string path = Path.Combine(dir, filename);
                    // Example: directory "logs" and task "build" become Path.Combine("logs",
                    // "build") followed by the format's extension.
                    path += logFormat.GetExtensionForFileFormat();
                    settings = new LogFilePathSettings(path, logFormat);
                }
                else
                {
                    Process process = Process.GetCurrentProcess();
                    settings = new LogDirectorySettings(dir, logFormat, process.ProcessName);
                }
            }
            else if (args.HasOption(OptionLogFilePath))
            {
                string logFilePath = (String)args[OptionLogFilePath];
                settings = new LogFilePathSettings(logFilePath, logFormat);
            }
            else
            {
                settings = GenerateSettings(logFormat);
            }

            return settings;
        }

        #endregion // Methods
    } // LORVIVIO.Editor.Controls.LogFactoryInitialisationSettingsGenerator {Class}
} // LORVIVIO.Editor.Controls {Namespace}
