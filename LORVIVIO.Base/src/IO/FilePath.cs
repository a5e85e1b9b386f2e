using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// A file system path that is hooked up to a file system interface.
    /// </summary>
    public class FilePath : FileSystemPath
    {
        /// <summary>
        /// Stores the absolute path.
        /// </summary>
        private readonly string _absolutePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilePath"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileSystem">The file system.</param>
        public FilePath(string filePath, IFileSystem fileSystem)
               : base(fileSystem)
        {
            ThrowIfFilePathInvalid(filePath);

            filePath = fileSystem.GetNormalizedPath(filePath);
            // Rooted paths are stored as given after normalization, so "." and ".." inside them
            // are not collapsed.
            if (fileSystem.IsPathRooted(filePath))
            {
                _absolutePath = String.Intern(filePath);
            }
            else if (fileSystem.StartsWithEnvironmentVariable(filePath))
            {
                _absolutePath = String.Intern(filePath);
            }
            else
            {
                _absolutePath = MakeAbsolute(filePath);
                this.RelativePath = filePath;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilePath"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="workingDirectory">The working workingDirectory.</param>
        /// <param name="fileSystem">The file system.</param>
        public FilePath(string filePath, DirectoryPath workingDirectory, IFileSystem fileSystem)
                : base(fileSystem)
        {
            ThrowIfFilePathInvalid(filePath);

            filePath = fileSystem.GetNormalizedPath(filePath);
            if (fileSystem.IsPathRooted(filePath))
            {
                _absolutePath = String.Intern(filePath);
            }
            else
            {
                // A null workingDirectory throws ArgumentNullException only here, on relative
                // input.
                _absolutePath = MakeAbsolute(filePath, workingDirectory);
            }
        }

        /// <summary>
        /// Gets the absolute path.
        /// </summary>
        /// <value>The absolute path.</value>
        public override string AbsolutePath
        {
            get
            {
                return _absolutePath;
            }
        }

        /// <summary>
        /// Peforms an implict conversion from <see cref="FilePath"/> to <see cref="System.String"/>.
        /// </summary>
        /// <param name="fp">The file path instance.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator string(FilePath fp)
        {
            return fp.AbsolutePath;
        }

        /// <summary>
        /// Appends the extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>A new <see cref="FilePath" />.</returns>
        /// <exception cref="System.ArgumentNullException">If the extension argument is null.</exception>
        /// <exception cref="System.ArgumentException">If the extension is empty or whitespace.</exception>
        public FilePath AppendExtension(string extension)
        {
            ThrowIfExtensionInvalid(extension);

            // A leading dot is kept as is, so "txt" and ".txt" both give "name.txt".
            if (extension.StartsWith("."))
            {
                return new FilePath(this.AbsolutePath + extension, this.FileSystem);
            }

            return new FilePath(this.AbsolutePath + "." + extension, this.FileSystem);
        }

        /// <summary>
        /// Changes the extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>A new <see cref="FilePath" />.</returns>
        /// <exception cref="System.ArgumentNullException">If the extension argument is null.</exception>
        /// <exception cref="System.ArgumentException">If the extension is empty or whitespace.</exception>
        public FilePath ChangeExtension(string extension)
        {
            this.ThrowIfExtensionInvalid(extension);

            // Path.ChangeExtension replaces only the part after the last dot, e.g. "a.tar.gz" with
            // "zip" gives "a.tar.zip".
            return new FilePath(Path.ChangeExtension(this.AbsolutePath, extension), this.FileSystem);
        }

        /// <summary>
        /// Indicates if the file exists.
        /// </summary>
        /// <returns>True if file exists.</returns>
        public bool Exists()
        {
            return File.Exists(this.AbsolutePath);
        }

        /// <summary>
        /// Gets the base file name.
        /// </summary>
        /// <returns>The file name.</returns>
        public string GetBasename()
        {
            string fileName = Path.GetFileName(this.AbsolutePath);
            // The first dot is used, so "a.tar.gz" gives "a", unlike GetFileNameWithoutExtension
            // which gives "a.tar".
            int index = fileName.IndexOf('.');
            if (index == -1)
            {
                return fileName;
            }

            return fileName.Substring(0, index);
        }

        /// <summary>
        /// Gets the directory part of the path.
        /// </summary>
        /// <returns>A new <see cref="DirectoryPath" />.</returns>
        public DirectoryPath GetDirectory()
        {
            // GetDirectoryName returns null for a root path, which the DirectoryPath constructor
            // then rejects.
            return new DirectoryPath(
                Path.GetDirectoryName(this.AbsolutePath), this.FileSystem);
        }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <returns>The file extension.</returns>
        public string GetExtension()
        {
            return Path.GetExtension(this.AbsolutePath);
        }

        /// <summary>
        /// Gets the filename part of the path.
        /// </summary>
        /// <returns>The filename.</returns>
        public string GetFileName()
        {
            return Path.GetFileName(this.AbsolutePath);
        }

        /// <summary>
        /// Gets the filename without the extension part of the path.
        /// </summary>
        /// <returns>The filename without extension.</returns>
        public string GetFileNameWithoutExtension()
        {
            return Path.GetFileNameWithoutExtension(this.AbsolutePath);
        }

        /// <summary>
        /// Indicates whether the file is read-only.
        /// </summary>
        /// <returns>True if the file exists and is read-only.</returns>
        public bool IsReadOnly()
        {
            bool fileExists = this.Exists();

            // A file system marked read-only reports an existing file as read-only without reading
            // its attributes.
            if (this.FileSystem.IsReadOnly & fileExists)
            {
                return true;
            }

            if (fileExists)
            {
                FileAttributes attributes = File.GetAttributes(this.AbsolutePath);
                return attributes.HasFlag(FileAttributes.ReadOnly);
            }

            return false;
        }

        #region Private Methods

        /// <summary>
        ///  Makes the passed in relative path absolute using the current working directory.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <returns>The full absolute version of the path.</returns>
        /// <exception cref="System.ArgumentException">If the working directory is not deep enough for the relative path.</exception>
        private FilePath Collapse(DirectoryPath workingDirectory, string relativePath)
        {
            // Same collapse as in DirectoryPath; the last pushed segment becomes the file name.
            Stack<string> segments = new Stack<string>(workingDirectory.GetSegments());
            foreach (var segment in relativePath.Split(FileSystem.DirectorySeparatorChar))
            {
                if (segment == ".")
                {
                    continue;
                }
                else if (segment == "..")
                {
                    // The root segment is kept, so ".." beyond the root throws instead of
                    // producing a path off the drive.
                    if (segments.Count > 1)
                    {
                        segments.Pop();
                    }
                    else
                    {
                        throw new ArgumentException("Working directory specified not deep enough for relative path.", "workingDirectory");
                    }
                }
                else
                {
                    segments.Push(segment);
                }
            }

            String path = String.Join(FileSystem.DirectorySeparatorChar.ToString(), segments.Reverse());
            return new FilePath(path, this.FileSystem);
        }

        /// <summary>
        ///  Makes the passed in relative path absolute using the current working directory.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <returns>The full absolute version of the path.</returns>
        private FilePath MakeAbsolute(string relativePath)
        {
            DirectoryPath workingDirectory =
                        new DirectoryPath(Directory.GetCurrentDirectory(), this.FileSystem);
            return MakeAbsolute(relativePath, workingDirectory);
        }

        /// <summary>
        ///  Makes the passed in relative path absolute using the current working directory.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <returns>The full absolute version of the path.</returns>
        /// <exception cref="System.ArgumentNullException">If the working directory is null.</exception>
        private FilePath MakeAbsolute(string relativePath, DirectoryPath workingDirectory)
        {
            if (workingDirectory == null)
            {
                throw new ArgumentNullException("workingDirectory");
            }

            return Collapse(workingDirectory, relativePath);
        }

        private void ThrowIfExtensionInvalid(string extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            // The null case is checked first so null gives ArgumentNullException rather than
            // ArgumentException.
            if (String.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentException("Extension is empty or whitespace.", "extension");
            }

            char[] invalidCharacters = Path.GetInvalidFileNameChars();
            // Checked against file-name characters, so a separator inside the extension is
            // rejected.
            if (extension.Any(c => invalidCharacters.Contains(c)))
            {
                throw new ArgumentException("Invalid extension. One or more characters are invalid for a file path (" + GetInvalidFileNameCharactersAsString() + ").");
            }
        }

        #endregion
    }
}
