using System;
using System.IO;
using System.IO.Compression;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Writes a log file to a zip file.
    /// </summary>
    internal class ZipLogFileWriter : IDisposable
    {
        #region Fields
        /// <summary>
        /// The zip archive that owns the entries in the zip file.
        /// </summary>
        private readonly ZipArchive _zipArchive;

        /// <summary>
        /// A value indicating whether this object has been disposed.
        /// </summary>
        private bool _isDisposed;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ZipLogFileWriter" /> class, using the specified stream.
        /// </summary>
        /// <param name="writingStream" />
        /// The stream that the new zip archive will be written on top of.
        /// <param name="leaveStreamOpen" />
        /// A value indicating whether the stream should be kept open when this object is disposed.
        public ZipLogFileWriter(Stream writingStream, bool leaveStreamOpen = false)
        {
            // Create mode only allows adding entries. The archive's directory is written when it
            // is disposed, so the zip is incomplete until then. With leaveStreamOpen false,
            // disposing also closes writingStream.
            _zipArchive = new ZipArchive(writingStream, ZipArchiveMode.Create, leaveStreamOpen);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ZipLogFileWriter" /> class.
        /// </summary>
        ~ZipLogFileWriter()
        {
            Dispose(false);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the entry inside this zip archive and writes the contents of the
        /// specified log file to it in the savers xml format.
        /// </summary>
        /// <param name="logFile">The log file to write to this zip archive.</param>
        /// <param name="saveOptions">The save options to use when saving the log file.</param>
        internal void Write(LogFile logFile, LogFileSaveOptions saveOptions)
        {
            // Every call uses the same entry name, so writing twice adds two entries with that
            // name.
            string entryName = "Log file" + LogFileExtensions.GetExtensionForFileFormat(LogFileFormat.Xml);
            // In Create mode only one entry may be open at a time, so the entry stream must be
            // closed before the next Write.
            using (Stream entryStream = this._zipArchive.CreateEntry(entryName).Open())
            using (XmlLogFileWriter writer = new XmlLogFileWriter(entryStream))
            {
                writer.Write(logFile, saveOptions);
            }
        }

        /// <summary>
        /// Writes the file at the specified path to this archive.
        /// </summary>
        /// <param name="logFilePath">The absolute path pointing to the log file on disk.</param>
        internal void Write(string logFilePath)
        {
            if (logFilePath == null)
            {
                throw new ArgumentNullException("logFilePath");
            }

            // Only the file name is kept, so the directory is dropped, and two paths with the same
            // name give duplicate entries.
            string fileName = Path.GetFileName(logFilePath);
            _zipArchive.CreateEntryFromFile(logFilePath, fileName);
        }

        /// <summary>
        /// Disposes of the resources associated with this class.
        /// </summary>
        /// <param name="disposing">
        /// True if all managed and unmanaged resources can be disposed; otherwise
        /// false if only the unmanaged resources can be disposed.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Dispose of the managed and unmanaged resources
                if (disposing)
                {
                    _zipArchive.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion Methods
    } // LORVIVIO.Base.Logging.Model.ZipLogFileWriter
}
