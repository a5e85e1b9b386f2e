using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Represents a raw filesystem file; has no link to a source control system
    /// or any other interpretation.
    /// </summary>
    public class File : NodeBase, IFilesystemNode
    {
        #region Constants

        internal const String XML_CONTENT = "file";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Absolute path
        /// </summary>
        public String AbsolutePath 
        {
            get;
            private set;
        }

        /// <summary>
        /// File extension
        /// </summary>
        public String Extension
        {
            get { return (Path.GetExtension(this.AbsolutePath)); }
        }

        /// <summary>
        /// Basename without file extension.
        /// </summary>
        public String Basename
        {
            get { return (LORVIVIO.Platform.Filename.GetBasename(this.AbsolutePath)); }
        }

        /// <summary>
        /// Directory component.
        /// </summary>
        public String Directory
        {
            get { return (Path.GetDirectoryName(this.AbsolutePath)); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename"></param>
        internal File(IContentTree owner, String filename)
            : this(owner, Guid.NewGuid(), filename)
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Unique identifier.</param>
        /// <param name="filename"></param>
        internal File(IContentTree owner, Guid id, String filename)
            : base(owner, id, Path.GetFileNameWithoutExtension(filename))
        {
            // Rooted paths are canonicalised by Path.GetFullPath so that "..\" segments collapse;
            // relative ones (for example still holding an environment token) are kept verbatim,
            // since GetFullPath would resolve them against the process working directory.
            if (Path.IsPathRooted(filename))
            {
                // Physical file, store full path.
                this.AbsolutePath = Path.GetFullPath(filename);
            }
            else
            {
                // Virtual file, store as given.
                this.AbsolutePath = filename;
            }
        }
        #endregion // Constructor(s)

        #region Member Methods
        /// <summary>
        /// Return modified timestamp for node.
        /// </summary>
        /// <returns></returns>
        public DateTime GetModifiedTimestamp()
        {
            // For a path that does not exist this does not throw; it returns the 1601-01-01 UTC
            // sentinel, so callers comparing timestamps must check Exists first.
            return (System.IO.File.GetLastWriteTimeUtc(this.AbsolutePath));
        }

        /// <summary>
        /// Set modified timestamp for node.
        /// </summary>
        /// <param name="value"></param>
        public void SetModifiedTimestamp(DateTime value)
        {
            // Only IOException is swallowed; UnauthorizedAccessException is not an IOException and
            // still propagates to the caller.
            try
            {
                // Skipping missing files keeps this a no-op rather than an error when an output
                // has not been built yet.
                if (this.Exists())
                {
                    System.IO.File.SetLastWriteTimeUtc(this.AbsolutePath, value);
                }
            }
            catch (System.IO.IOException)
            {
                // Swallow IOException; might not have rights to change 
                // timestamp of file.
            }
        }

        /// <summary>
        /// Return created timestamp for node.
        /// </summary>
        /// <returns></returns>
        public DateTime GetCreationTimestamp()
        {
            return (System.IO.File.GetCreationTimeUtc(this.AbsolutePath));
        }

        /// <summary>
        /// Return file size.
        /// </summary>
        /// <remarks>Return 0 if file doesn't exist.</remarks>
        /// <returns></returns>
        public long GetSize()
        {
            // Checked first because FileInfo.Length throws FileNotFoundException for a missing
            // file; the documented 0 comes from this guard.
            if (!this.Exists())
                return (0);

            FileInfo fi = new FileInfo(this.AbsolutePath);
            return (fi.Length);
        }

        /// <summary>
        /// Return whether node exists.
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            return (System.IO.File.Exists(this.AbsolutePath));
        }

        /// <summary>
        /// Touch the file.
        /// </summary>
        /// <param name="when_utc"></param>
        public bool Touch(DateTime? when_utc = null)
        {
            // Returns false instead of throwing, so a failed touch never aborts a build; the cause
            // is only visible in the log.
            bool status = true;
            try
            {
                // A null argument means "now", taken in UTC to match the UTC getters above.
                if (!when_utc.HasValue)
                    when_utc = DateTime.UtcNow;
                System.IO.File.SetLastWriteTimeUtc(this.AbsolutePath, when_utc.Value);
                status = true;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Exception touching Directory.");
                status = false;
            }
            return (status);
        }
        #endregion // Member Methods

        #region Object Overrides
        public override bool Equals(object obj)
        {
            if (!(obj is File))
                return (false);
            return (this.Equals((File)obj));
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive, so two File objects for the same path in
        /// different case are unequal; ContentTree lower-cases paths before creating nodes, which
        /// keeps its own nodes consistent.
        /// </summary>
        public bool Equals(File file)
        {
            if (null == file)
                return (false);
            if (!file.AbsolutePath.Equals(this.AbsolutePath))
                return (false);
            return (true);
        }

        /// <summary>
        /// Hashes the same single field Equals compares, keeping equal files in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.AbsolutePath.GetHashCode());
        }

        public override String ToString()
        {
            return (this.AbsolutePath);
        }
        #endregion // Object Overrides
    }
} // LORVIVIO.Pipeline.Content namespace
