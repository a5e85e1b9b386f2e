using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// A file system path that is hooked up to a file system interface.
    /// </summary>
    public class DirectoryPath
        : FileSystemPath
    {
        /// <summary>
        /// Stores the absolute path.
        /// </summary>
        private readonly string _absolutePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryPath"/> class.
        /// </summary>
        public DirectoryPath(string directoryPath, IFileSystem fileSystem)
            : base(fileSystem)
        {
            ThrowIfPathInvalid(directoryPath);

            // Normalization runs before the drive and rooted checks, so they see the normalized
            // form.
            directoryPath = fileSystem.GetNormalizedPath(directoryPath);

            // Fix for drive input not being sub-folder-safe
            if (directoryPath.Length == 2 && directoryPath[1] == ':')
            {
                if (!directoryPath.EndsWith(fileSystem.DirectorySeparatorChar.ToString()))
                {
                    directoryPath += fileSystem.DirectorySeparatorChar;
                }
            }

            if (fileSystem.IsPathRooted(directoryPath))
            {
                // Interning lets equal absolute paths share one string instance.
                _absolutePath = String.Intern(directoryPath);
            }
            else if (fileSystem.StartsWithEnvironmentVariable(directoryPath))
            {
                // Paths starting with an environment variable are stored unexpanded and are not
                // resolved against the working directory.
                _absolutePath = String.Intern(directoryPath);
            }
            else
            {
                // MakeAbsolute returns a DirectoryPath, which is stored here through its implicit
                // conversion to string.
                _absolutePath = MakeAbsolute(directoryPath);
                this.RelativePath = directoryPath;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryPath"/> class.
        /// </summary>
        public DirectoryPath(string directoryPath, DirectoryPath workingDirectory, IFileSystem fileSystem)
                : base(fileSystem)
        {
            ThrowIfPathInvalid(directoryPath);

            directoryPath = fileSystem.GetNormalizedPath(directoryPath);

            // Fix for drive input not being sub-folder-safe
            if (directoryPath.Length == 2 && directoryPath[1] == ':')
            {
                if (!directoryPath.EndsWith(fileSystem.DirectorySeparatorChar.ToString()))
                {
                    directoryPath += fileSystem.DirectorySeparatorChar;
                }
            }

            // This overload has no environment-variable branch, so such a path is collapsed onto
            // workingDirectory.
            if (fileSystem.IsPathRooted(directoryPath))
            {
                _absolutePath = String.Intern(directoryPath);
            }
            else
            {
                _absolutePath = MakeAbsolute(directoryPath, workingDirectory);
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
        /// Peforms an implict conversion from <see cref="DirectoryPath"/> to <see cref="System.String"/>.
        /// </summary>
        /// <param name="fp">The directory path instance.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator string(DirectoryPath fp)
        {
            return fp.AbsolutePath;
        }

        /// <summary>
        /// Combines a relative or absolute directory path with the directory.
        /// </summary>
        /// <param name="path">The relative or absolute directory path..</param>
        /// <returns>The combined directory path of the try paths either relative of absolute.</returns>
        /// <exception cref="System.ArgumentNullException">If the 'path' argument is null.</exception>
        public DirectoryPath Combine(DirectoryPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // A path made absolute against the process working directory is combined in its relative
            // form, so it nests beneath this one; any other goes in as its absolute path.
            return new DirectoryPath(FileSystem.Combine(this.AbsolutePath, path.RelativePath ?? path), this.FileSystem);
        }

        /// <summary>
        /// Combines the directory path with a relative or absolute file path.
        /// </summary>
        /// <param name="path">The relative or absolute file path.</param>
        /// <returns>The combined file path of the try paths either relative of absolute.</returns>
        /// <exception cref="System.ArgumentNullException">If the 'path' argument is null.</exception>
        public FilePath Combine(FilePath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            return new FilePath(FileSystem.Combine(this.AbsolutePath, path.RelativePath ?? path), this.FileSystem);
        }

        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <returns>The directory that was created or found.</returns>
        /// <remarks>Method will succeed even if directory exists.</remarks>
        public DirectoryInfo Create()
        {
            return Directory.CreateDirectory(this.AbsolutePath);
        }

        /// <summary>
        /// Indicates if the directory exists.
        /// </summary>
        /// <returns>True if directory exists.</returns>
        public bool Exists()
        {
            return Directory.Exists(this.AbsolutePath);
        }

        /// <summary>
        /// Gets the parent directory.
        /// </summary>
        /// <returns>The parent directory.</returns>
        /// <exception cref="System.InvalidOperationException">If the path is already a root path.</exception>
        public DirectoryPath GetParentDirectory()
        {
            // GetDirectoryName returns null for a root such as "C:\", which is reported as
            // InvalidOperationException.
            string parentDirectory = Path.GetDirectoryName(this.AbsolutePath);
            if (parentDirectory == null)
            {
                throw new InvalidOperationException("Path is already a root path and has no parent.");
            }

            return new DirectoryPath(parentDirectory, this.FileSystem);
        }

        /// <summary>
        ///  Makes the passed in relative path absolute using the current working directory.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <returns>The full absolute version of the path.</returns>
        /// <exception cref="System.ArgumentException">If the working directory is not deep enough for the relative path.</exception>
        private DirectoryPath Collapse(DirectoryPath workingDirectory, string relativePath)
        {
            // The stack starts from the working directory's segments, so ".." pops the deepest one
            // first.
            Stack<string> segments = new Stack<string>(workingDirectory.GetSegments());
            // Only the file system's separator splits segments; empty segments from doubled
            // separators are pushed as names.
            foreach (var segment in relativePath.Split(FileSystem.DirectorySeparatorChar))
            {
                if (segment == ".")
                {
                    continue;
                }
                else if (segment == "..")
                {
                    // The last segment, the root, is never popped, e.g. "C:\a" with "..\.." throws
                    // instead of leaving the drive.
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

            // Reverse restores root-to-leaf order, e.g. "C:\a\b" with "..\c" gives "C:\a\c".
            string path = String.Join(FileSystem.DirectorySeparatorChar.ToString(), segments.Reverse());
            // The result is rooted, so this nested constructor stores it directly without
            // collapsing again.
            return new DirectoryPath(path, this.FileSystem);
        }

        /// <summary>
        ///  Makes the passed in relative path absolute using the current working directory.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <returns>The full absolute version of the path.</returns>
        private DirectoryPath MakeAbsolute(string relativePath)
        {
            // This is the process current directory when the object is built, so the same relative
            // path can resolve differently later.
            DirectoryPath workingDirectory = new DirectoryPath(Directory.GetCurrentDirectory(), this.FileSystem);
            return MakeAbsolute(relativePath, workingDirectory);
        }

        /// <summary>
        ///  Makes the passed in relative path absolute using the current working directory.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <param name="workingDirectory">The working directory.</param>
        /// <returns>The full absolute version of the path.</returns>
        /// <exception cref="System.ArgumentNullException">If the working directory is null.</exception>
        private DirectoryPath MakeAbsolute(string relativePath, DirectoryPath workingDirectory)
        {
            if (workingDirectory == null)
            {
                throw new ArgumentNullException("workingDirectory");
            }

            return Collapse(workingDirectory, relativePath);
        }
    }
}
