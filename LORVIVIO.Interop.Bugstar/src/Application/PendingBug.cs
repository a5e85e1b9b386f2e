using System;
using System.Collections.Generic;
using System.IO;

namespace LORVIVIO.Interop.Bugstar.Application
{
    /// <summary>
    /// A bug that has been filled in by an application but not yet submitted; the Bugstar
    /// desktop application shows it to the user to finish and submit.
    /// </summary>
    public class PendingBug
    {
        #region Fields
        /// <summary>
        /// The attachments given as streams, keyed by the file name they are attached under.
        /// </summary>
        private readonly Dictionary<string, Stream> _streamedAttachments =
            new Dictionary<string, Stream>(StringComparer.OrdinalIgnoreCase);
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets or sets the name of the project the bug is raised against.
        /// </summary>
        public string Project { get; set; }

        /// <summary>
        /// Gets or sets the one line summary of the bug.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the full description of the bug.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the category of the bug.
        /// </summary>
        public BugCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the user name of the bug's owner.
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets the id of the component the bug is raised against; zero for none.
        /// </summary>
        public long ComponentId { get; set; }

        /// <summary>
        /// Gets or sets the build or version the bug was found in.
        /// </summary>
        public string FoundIn { get; set; }

        /// <summary>
        /// Gets the user names copied on the bug.
        /// </summary>
        public IList<string> CCList { get; } = new List<string>();

        /// <summary>
        /// Gets the tags of the bug.
        /// </summary>
        public IList<string> Tags { get; } = new List<string>();

        /// <summary>
        /// Gets the paths of the files attached to the bug.
        /// </summary>
        public IList<string> FileAttachments { get; } = new List<string>();

        /// <summary>
        /// Gets the attachments given as streams, keyed by file name.
        /// </summary>
        public IReadOnlyDictionary<string, Stream> StreamedAttachments
        {
            get { return this._streamedAttachments; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Attaches the content of a stream under the specified file name. The stream is read
        /// when the bug is handed to Bugstar, so it must stay open until then.
        /// </summary>
        /// <param name="fileName">
        /// The file name the content is attached under.
        /// </param>
        /// <param name="stream">
        /// The content to attach.
        /// </param>
        public void AddStreamedAttachment(string fileName, Stream stream)
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("A file name is required.", "fileName");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            this._streamedAttachments[fileName] = stream;
        }
        #endregion // Methods
    } // LORVIVIO.Interop.Bugstar.Application.PendingBug {Class}
} // LORVIVIO.Interop.Bugstar.Application namespace
