using System.IO;
using System;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Appends plain-text lines to a .plog file, archiving once the file passes 50 MB by default.
    /// </summary>
    public class TextFileTarget : FileTarget
    {
        #region Constants & Static Fields

        /// <summary>
        /// The amount of times to retry getting the log file stream.
        /// </summary>
        private const Int32 MaxNumberOfFileOpenRetries = 2;

        /// <summary>
        /// The time in milliseconds to wait before retrying to open the log file.
        /// </summary>
        private const Int32 SleepTimeInMillisecondsBeforeFileLoadRetry = 100;

        private const Int64 DefaultArchiveAboveSize = 50 * 1024 * 1024;

        #endregion // Constants & Static Fields

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="TextFileTarget"/> class.
        /// </summary>
        public TextFileTarget(String filepath)
            : base(filepath, DefaultArchiveAboveSize)
        {
            // Checked on the sanitised full path, so the extension must survive sanitising.
            if (!LogFileExtensions.HasTextFileExtension(this.Filepath))
            {
                throw new ArgumentException("Invalid file extension for text file target.", "filepath");
            }
        }

        #endregion // Constructor(s)

        #region Overridden Methods

        /// <summary>
        /// Stores a message at the given level and appends it to the file.
        /// </summary>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            // Runs outside the lock; CreateDirectory does nothing when the directory already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(this.Filepath));

            lock (this.FlushLock)
            {
                Int64 length = 0;
                using (FileStream fs = this.GetLogFileStream())
                {
                    using (TextLogFileWriter writer = new TextLogFileWriter(fs))
                    {
                        foreach (LogMessage message in messages)
                        {
                            writer.Write(message);
                        }
                    }

                    // The length is read after the writer is disposed, so buffered text is
                    // counted. The file is archived only after crossing the limit, so archives are
                    // slightly larger than ArchiveAboveSize.
                    length = fs.Length;
                }

                // Archive if is larger than target size.
                if (length > this.ArchiveAboveSize)
                {
                    this.ArchiveCurrentLogFile(LogFileExtensions.TextFileExtension);
                }
            }
        }
        #endregion // Overridden Methods

        #region Helper Methods

        /// <summary>
        /// Makes at most two attempts with a 100 ms pause after each failure, then throws a general
        /// Exception. A SecurityException is never retried; it propagates at once.
        /// </summary>
        private FileStream GetLogFileStream()
        {
            Int32 tries = 0;
            while (tries < MaxNumberOfFileOpenRetries)
            {
                try
                {
                    // FileShare.Read lets readers open the log while this write is in progress.
                    return new FileStream(this.Filepath, FileMode.Append, FileAccess.Write, FileShare.Read);
                }
                catch (Exception e) when (!(e is System.Security.SecurityException))
                {
                    tries++;
                    System.Threading.Thread.Sleep(SleepTimeInMillisecondsBeforeFileLoadRetry);
                }
            }

            throw new Exception("Could not open file at " + this.Filepath);
        }
        #endregion // Helper Methods
    } // TextFileTarget
} // LORVIVIO.Base.Logging.Targets
