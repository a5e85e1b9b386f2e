/*
 * Holds start-up values for logging: the constructor records the creating thread's managed id, the
 * chosen file format and whether a file target is attached, and the format is mapped to a log file
 * extension; subclasses supply the directory and path properties.
 */
using System;
using System.Threading;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.InitialisationSettings
{
    public abstract class InitialisationSettingsBase : IInitialisationSettings
    {
        #region Properties
        public abstract string ApplicationLogDirectory { get; }

        public abstract string ApplicationLogFilePath { get; }

        public abstract string ApplicationLogSubDirectory { get; }
        #endregion // Properties

        #region Constructor(s)
        /// <param name="fileFormat"></param>
        protected InitialisationSettingsBase(LogFileFormat fileFormat)
            : this(fileFormat, true)
        {
        }

        /// <param name="fileFormat"></param>
        /// <param name="attachFileLogTarget"></param>
        protected InitialisationSettingsBase(LogFileFormat fileFormat, bool attachFileLogTarget)
        {
            // The id comes from whichever thread runs the constructor, so settings built off the
            // main thread record that thread.
            this.DefaultThreadId = Thread.CurrentThread.ManagedThreadId;
            this.FileFormat = fileFormat;
            this.AttachFileLogTarget = attachFileLogTarget;
            // Every instance starts at Profile; the public setter lets callers change it
            // afterwards.
            this.DefaultLogLevel = LogLevel.Profile;
        }
        #endregion Constructor(s)
        
        #region IInitialisationSettings
        public LogLevel DefaultLogLevel { get; set; }

        public int DefaultThreadId { get; private set; }

        public LogFileFormat FileFormat { get; private set; }

        public bool AttachFileLogTarget { get; private set; }

        public string FileFormatExtension
        {
            get
            {
                // Only Xml and Text map to extensions; any other format value throws
                // NotSupportedException here, on read, not at construction.
                if (this.FileFormat == LogFileFormat.Xml)
                {
                    return ".ulog";
                }
                else if (this.FileFormat == LogFileFormat.Text)
                {
                    return ".plog";
                }

                // Hopefully never gets hit!
                throw new NotSupportedException("Unknown log file format encountered.");
            }
        }
        #endregion IInitialisationSettings
    } // LORVIVIO.Base.Logging.InitialisationSettings.InitialisationSettingsBase {Class}
} // LORVIVIO.Base.Logging.InitialisationSettings {Namespace}
