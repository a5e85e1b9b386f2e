using System.IO;
using System;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    using LogFile = LORVIVIO.Base.Logging.Model.LogFile;

    /// <summary>
    /// Keeps the whole log as one XML document, rewriting it each batch; archives once it passes 2
    /// MB by default.
    /// </summary>
    public class XmlFileTarget : FileTarget
    {
        #region Constants & Static Fields

        private const Int64 DefaultArchiveAboveSize = 2 * 1024 * 1024;

        #endregion // Constants & Static Fields

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="XmlFileTarget"/> class.
        /// </summary>
        public XmlFileTarget(String filepath)
            : base(filepath, DefaultArchiveAboveSize)
        {
            if (!LogFileExtensions.HasXmlFileExtension(this.Filepath))
            {
                throw new ArgumentException("Invalid file extension for xml file target.", "filepath");
            }
        }
        #endregion // Constructor(s)

        #region Overridden Methods

        /// <summary>
        /// Stores a message at the given level and appends it to the file.
        /// </summary>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.Filepath));

            // Each batch loads the full file, adds the messages and saves it all again, so the
            // cost grows with the file size; the small default limit keeps that bounded.
            lock (this.FlushLock)
            {
                // Load the old logs (or create a new log instance)
                LogFile file = this.LoadOrCreateOutputFile();
                file.Messages.AddRange(messages);

                // Save the output file to disk
                this.AttemptToSaveFile(file);

                // Check if we need to archive the log file.
                FileInfo fi = new FileInfo(this.Filepath);
                // If the save failed, the size is that of the old file; a missing file makes
                // FileInfo.Length throw.
                if (fi.Length > this.ArchiveAboveSize)
                {
                    this.ArchiveCurrentLogFile(LogFileExtensions.XmlFileExtension);
                }
            }
        }
        #endregion // Overridden Methods

        #region Helper Methods

        /// <summary>
        /// Attempt to save the specified log file.
        /// </summary>
        private void AttemptToSaveFile(LogFile file)
        {
            // FileMode.Create truncates, so a failure mid-write can leave a partial document; the
            // next load then treats it as corrupt.
            try
            {
                using (FileStream stream = new FileStream(this.Filepath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    file.Save(stream, LogFileFormat.Xml);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    String message = String.Format("Failed to save log file to {0}.", this.Filepath);
                    this.LogExceptionToEventLog(ex, message);

                    // On failure the batch plus the old messages go to a sibling file with
                    // "_LOCKED_" and the UTC ticks in its extension, so no messages are lost if
                    // the main file is held open.
                    String filepath = Path.ChangeExtension(
                        this.Filepath, String.Format("_LOCKED_{0}{1}", DateTime.UtcNow.Ticks, LogFileExtensions.XmlFileExtension));
                    try
                    {
                        using (FileStream stream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            file.Save(stream, LogFileFormat.Xml);
                        }
                    }
                    catch (Exception e)
                    {
                        message = String.Format("Failed to save new locked log file to {0}.", filepath);
                        this.LogExceptionToEventLog(e, message);
                    }
                }
                catch (System.Security.SecurityException)
                {
                    // Rethrow above exception.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Loads an output log file for the supplied filepath. Tries to load any existing files and if that is not possible
        /// returns a new blank log file.
        /// </summary>
        private LogFile LoadOrCreateOutputFile()
        {
            LogFile outputLog = null;
            if (File.Exists(this.Filepath))
            {
                try
                {
                    outputLog = LogFile.Load(this.Filepath);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Failed to load log file at {0}.", this.Filepath);
                    this.LogExceptionToEventLog(ex, message);

                    String filepath = Path.ChangeExtension(
                        this.Filepath, String.Format("_CORRUPT_{0}{1}", DateTime.UtcNow.Ticks, LogFileExtensions.XmlFileExtension));
                    try
                    {
                        File.Move(this.Filepath, filepath);
                    }
                    catch (Exception e)
                    {
                        message = String.Format("Failed to move corrupt log file to {0}.", filepath);
                        this.LogExceptionToEventLog(e, message);
                    }
                }
            }

            if (outputLog == null)
            {
                outputLog = new LogFile();
            }

            return (outputLog);
        }
        #endregion // Helper Methods
    } // XmlFileTarget
} // LORVIVIO.Base.Logging.Targets
