using System;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Where and how <see cref="LogFactory"/> writes the application log.
    /// </summary>
    public interface IInitialisationSettings
    {
        /// <summary>
        /// Directory of the application's logs; child processes log below it.
        /// </summary>
        String ApplicationLogDirectory { get; }

        /// <summary>
        /// Path of the application log file.
        /// </summary>
        String ApplicationLogFilePath { get; }

        /// <summary>
        /// Directory this process writes its other log files to.
        /// </summary>
        String ApplicationLogSubDirectory { get; }

        /// <summary>
        /// Level the application log starts at.
        /// </summary>
        LogLevel DefaultLogLevel { get; set; }

        /// <summary>
        /// Format of the application log file.
        /// </summary>
        LogFileFormat FileFormat { get; }

        /// <summary>
        /// Whether the application log file is written at all.
        /// </summary>
        bool AttachFileLogTarget { get; }
    } // IInitialisationSettings
} // LORVIVIO.Base.Logging namespace
