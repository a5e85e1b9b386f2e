using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Base for targets that write to one file and move it aside to a numbered archive once it
    /// passes ArchiveAboveSize. Subclasses take FlushLock around writing and archiving so a file is
    /// never moved while being written.
    /// </summary>
    public abstract class FileTarget : LogTargetBase
    {
        #region Constants & Static Fields

        /// <summary>
        /// The format string to use to create an archived log filename.
        /// </summary>
        public const string ArhiveFileExtensionFormat = ".{0:000}{1}";

        /// <summary>
        /// Gets a character that is used as a replacement for invalid filepath characters.
        /// </summary>
        public const char InvalidFilepathCharacterReplacement = '_';

        /// <summary>
        /// Returns the maximum length of a filepath.
        /// </summary>
        public const int MaxFilepathLength = 260;

        #endregion // Constants & Static Fields

        #region Member Data

        /// <summary>
        /// Private field for the <see cref="ArchivedFilepaths"/> property.
        /// </summary>
        private readonly IList<String> _archivedFilepaths;

        /// <summary>
        /// Index to use for the next archived log file.
        /// </summary>
        private int _archiveIndex;

        #endregion // Member Data

        #region Properties

        /// <summary>
        /// Shared by writes, archiving and Copy so that none of them sees the file half written or
        /// half moved.
        /// </summary>
        protected object FlushLock { get; } = new object();

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="FileTarget"/> class.
        /// </summary>
        protected FileTarget(String filepath, Int64 archiveAboveSize)
            : base(true, true, true)
        {
            this.ArchiveAboveSize = archiveAboveSize;
            this._archivedFilepaths = new List<String>();

            // The length is checked on the raw argument, before sanitising; Path.GetFullPath can
            // still make the result longer. A null filepath throws NullReferenceException here.
            if (filepath.Length > MaxFilepathLength)
            {
                throw new ArgumentException("Filepath is over the 260 character limit.", "filepath");
            }
            else
            {
                // Only the file name part is sanitised; invalid characters in the directory part
                // are left for Path.GetFullPath to reject.
                this.Filepath = this.SanitizeFilePath(filepath);
            }
        }
        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// The size of the file (in bytes) at which point it gets archived.
        /// </summary>
        public Int64 ArchiveAboveSize
        {
            get;
            set;
        }

        /// <summary>
        /// List of archived log files.
        /// </summary>
        public IReadOnlyList<String> ArchivedFilepaths
        {
            // Wraps the live list, so callers see later archives appear, but they cannot add to
            // it.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<string>(this._archivedFilepaths); }
        }

        public ArchiveMode ArchiveMode
        {
            get;
            set;
        }

        public String Filepath
        {
            get;
            private set;
        }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// Holds FlushLock so the copy never catches the file during a write or an archive move.
        /// </summary>
        public void Copy(String destination, Boolean overwrite = true)
        {
            lock (this.FlushLock)
            {
                File.Copy(this.Filepath, destination, overwrite);
            }
        }

        #endregion // Public Methods

        #region Protected Methods

        /// <summary>
        /// Moves the current log to the next free numbered name, e.g. "app.plog" with index 3
        /// becomes "app.003.plog". Only ArchiveMode.Index is handled; any other mode throws.
        /// </summary>
        protected void ArchiveCurrentLogFile(String extension)
        {
            if (this.ArchiveMode == ArchiveMode.Index)
            {
                String archivedExtension = String.Format(ArhiveFileExtensionFormat, this._archiveIndex, extension);
                String archivedFilepath = Path.ChangeExtension(this.Filepath, archivedExtension);

                // Existing archives from earlier runs are skipped and recorded, so the index
                // always resumes past them and a move never targets an existing file.
                while (File.Exists(archivedFilepath))
                {
                    this._archivedFilepaths.Add(archivedFilepath);
                    ++this._archiveIndex;

                    archivedExtension = String.Format(ArhiveFileExtensionFormat, this._archiveIndex, extension);
                    archivedFilepath = Path.ChangeExtension(this.Filepath, archivedExtension);
                }

                // The index only advances when the move succeeds; on failure the next archive
                // retries the same name.
                if (this.ArchiveLogFile(this.Filepath, archivedFilepath) == true)
                {
                    this._archivedFilepaths.Add(archivedFilepath);
                    ++this._archiveIndex;
                }
            }
            else
            {
                throw new NotSupportedException("Invalid archive mode encountered.");
            }
        }

        /// <summary>
        /// Attempts to archive a log file from a source path to a destination path.
        /// </summary>
        private Boolean ArchiveLogFile(String source, String destination)
        {
            try
            {
                File.Move(source, destination);
                return true;
            }
            catch (Exception ex)
            {
                String message = String.Format("Failed to archive file from {0} to {1}.", source, destination);
                this.LogExceptionToEventLog(ex, message);
                return false;
            }
        }

        /// <summary>
        /// Logs an exception to the event log.
        /// </summary>
        protected void LogExceptionToEventLog(Exception e, String message)
        {
            try
            {
                // The AppDomain friendly name is used as the event source. Creating the source
                // needs administrative rights, and the SecurityException that follows without them
                // is swallowed below.
                String sourceName = AppDomain.CurrentDomain.FriendlyName;
                if (!System.Diagnostics.EventLog.SourceExists(sourceName))
                {
                    System.Diagnostics.EventLog.CreateEventSource(sourceName, "Application");
                }

                String fullMessage = String.Format("{0}\n\n{1}", message, e);
                System.Diagnostics.EventLog.WriteEntry(sourceName, fullMessage, EventLogEntryType.Warning);
            }
            catch (SecurityException)
            {
                // Continue without logging to the event log.
            }
        }
        #endregion // Protected Methods

        #region Helper Methods


        /// <summary>
        /// Splits on the last '\' or '/', whichever comes later. For example "logs/a:b.plog" gives
        /// directory "logs" and name "a_b.plog". With no separator the path is made relative to the
        /// current directory.
        /// </summary>
        private String SanitizeFilePath(String filepath)
        {
            int lastSlash = filepath.LastIndexOf('\\');
            int lastForwardSlash = filepath.LastIndexOf('/');
            int dirEnd = lastForwardSlash > lastSlash ? lastForwardSlash : lastSlash;
            String dir = dirEnd >= 0 ? filepath.Substring(0, dirEnd) : String.Empty;
            String name = filepath.Substring(dirEnd + 1);

            // Sanitise the name part of the filepath.
            foreach (Char invalidCharacter in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalidCharacter, '_');
            }

            return Path.GetFullPath(Path.Combine(dir, name));
        }
        #endregion // Helper Methods

    } // FileTarget
} // LORVIVIO.Base.Logging.Targets
