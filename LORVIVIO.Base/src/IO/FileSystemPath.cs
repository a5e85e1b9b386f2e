using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Base of the paths that are hooked up to a file system interface.
    /// </summary>
    public abstract class FileSystemPath
    {
        #region Properties
        /// <summary>
        /// The file system whose rules the path follows.
        /// </summary>
        public IFileSystem FileSystem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the absolute path.
        /// </summary>
        public abstract string AbsolutePath
        {
            get;
        }

        /// <summary>
        /// The relative path as given, when it was made absolute against the process working
        /// directory; otherwise null. Combine nests such a path beneath its directory.
        /// </summary>
        internal string RelativePath
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemPath"/> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If the file system is null.</exception>
        protected FileSystemPath(IFileSystem fileSystem)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem");
            }

            this.FileSystem = fileSystem;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Gets the segments of the absolute path, root first (e.g. "C:", "a", "b" for C:\a\b\).
        /// A trailing separator gives no segment; a leading one gives an empty root segment.
        /// </summary>
        public IEnumerable<string> GetSegments()
        {
            List<string> segments = this.AbsolutePath.Split(this.FileSystem.DirectorySeparatorChar).ToList();
            while (segments.Count > 1 && segments[segments.Count - 1].Length == 0)
            {
                segments.RemoveAt(segments.Count - 1);
            }

            return segments;
        }

        /// <summary>
        /// Returns the absolute path.
        /// </summary>
        public override string ToString()
        {
            return this.AbsolutePath;
        }
        #endregion // Methods

        #region Protected Methods
        /// <summary>
        /// Throws if the path is null, empty, white space or holds characters invalid in a path.
        /// </summary>
        protected void ThrowIfPathInvalid(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path is empty or whitespace.", "path");
            }

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                throw new ArgumentException("Invalid path. One or more characters are invalid for a path.", "path");
            }
        }

        /// <summary>
        /// Throws if the path is not a valid path, ends with a separator (names no file) or its file
        /// name holds characters invalid in a file name.
        /// </summary>
        protected void ThrowIfFilePathInvalid(string filePath)
        {
            this.ThrowIfPathInvalid(filePath);

            int separatorIndex = filePath.LastIndexOfAny(new char[] { '\\', '/', this.FileSystem.DirectorySeparatorChar });
            string fileName = filePath.Substring(separatorIndex + 1);
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("File path has no file name.", "filePath");
            }

            char[] invalidCharacters = Path.GetInvalidFileNameChars();
            if (fileName.Any(c => invalidCharacters.Contains(c)))
            {
                throw new ArgumentException("Invalid file name. One or more characters are invalid for a file name (" + GetInvalidFileNameCharactersAsString() + ").", "filePath");
            }
        }

        /// <summary>
        /// The printable characters that are invalid in a file name.
        /// </summary>
        protected static string GetInvalidFileNameCharactersAsString()
        {
            return new string(Path.GetInvalidFileNameChars().Where(c => !Char.IsControl(c)).ToArray());
        }
        #endregion // Protected Methods
    }
}
