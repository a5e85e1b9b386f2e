using System;
using System.IO;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented represents a document that can be saved to a stream, such as the
    /// documents <see cref="FileBackupManager"/> backs up.
    /// </summary>
    public interface ISaveableDocument
    {
        #region Events
        /// <summary>
        /// Occurs after the document has been saved to its file.
        /// </summary>
        event EventHandler Saved;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the full path of the document's file.
        /// </summary>
        String FullPath { get; }

        /// <summary>
        /// Gets a value indicating whether the document has unsaved changes.
        /// </summary>
        bool IsModified { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the document to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <returns>True if the document was written; otherwise false.</returns>
        bool Save(Stream stream);
        #endregion
    } // LORVIVIO.Editor.ISaveableDocument {Interface}
} // LORVIVIO.Editor {Namespace}
