using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Content-tree node encapsulating a directory on disk.
    /// </summary>
    public class Directory : 
        NodeBase, 
        IFilesystemNode
    {
        #region Properties & Member Data
        /// <summary>
        /// Absolute pathname for this node.
        /// </summary>
        public string AbsolutePath { get; private set; }

        /// <summary>
        /// Wildcard expression for files being matched.
        /// </summary>
        public string Wildcard { get; private set; }

        /// <summary>
        /// Recursive flag for file matching; do we include sub-directories.
        /// </summary>
        public bool Recursive { get; private set; }
        #endregion // Properties & Member Data

        #region XML Content Constants
        /// <summary>
        /// XML <content/> element type name this class represents.
        /// </summary>
        internal const string XML_CONTENT = "directory";
        #endregion // XML Content Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor; not for external use.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="pathname"></param>
        /// <param name="wildcard"></param>
        /// <param name="recursive"></param>
        internal Directory(IContentTree owner, String pathname, String wildcard = "*.*", bool recursive = false)
            : this(owner, Guid.NewGuid(), pathname, wildcard, recursive)
        {
        }

        /// <summary>
        /// Constructor; not for external use.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="id"></param>
        /// <param name="pathname"></param>
        /// <param name="wildcard"></param>
        /// <param name="recursive"></param>
        internal Directory(IContentTree owner, Guid id, String pathname, String wildcard = "*.*", bool recursive = false)
            : base(owner, id, Path.GetFileNameWithoutExtension(pathname))
        {
            // Rooted paths are normalised so that "." and ".." segments collapse; relative paths
            // are kept as given and resolve against the process current directory whenever they
            // reach the file system.
            if (Path.IsPathRooted(pathname))
                this.AbsolutePath = Path.GetFullPath(pathname);
            else
                this.AbsolutePath = pathname;

            // Wildcard is handed straight to Directory.GetFiles, so it follows that call's pattern
            // rules; a null wildcard makes every enumeration throw.
            this.Wildcard = wildcard;
            this.Recursive = recursive;
        }
        #endregion // Constructor(s)

        #region IInputEvaluator Interface Methods
        /// <summary>
        /// Evaluate inputs to this Directory node.  Returns File nodes for all matched files.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IContentNode> EvaluateInputs()
        {
            // An empty list is returned, never null, when the directory is missing or nothing
            // matches, so callers can enumerate without checking.
            ICollection<IContentNode> inputs = new System.Collections.Generic.List<IContentNode>();
            if (this.Exists())
            {
                String[] files = EvaluateFiles();
                foreach (String f in files)
                {
                    // CreateFile may return null for a path it rejects; such files are dropped
                    // rather than added as null entries.
                    IContentNode child = this.Owner.CreateFile(f);
                    if (null != child)
                        inputs.Add(child);
                }
            }
            return (inputs);
        }
        #endregion // IInputEvaluator Interface Methods

        #region IFilesystemNode Interface Methods

        /// <summary>
        /// Returns latest modified timestamp.
        /// </summary>
        /// <returns></returns>
        public virtual DateTime GetModifiedTimestamp()
        {
            // DateTime.MinValue stands for "no content", so a missing directory compares as older
            // than any real timestamp.
            DateTime result = DateTime.MinValue;

            if (Exists())
            {
                // The directory's own write time is the starting value, so an empty directory
                // still reports when entries were last added or removed.
                result = System.IO.Directory.GetLastWriteTimeUtc(this.AbsolutePath);
                foreach (IContentNode node in EvaluateInputs())
                {
                    if (node is IFilesystemNode)
                    {
                        String filename = (node as IFilesystemNode).AbsolutePath;
                        // Every input is enumerated again on each call; a recursive directory with
                        // many files makes this as costly as a full scan.
                        DateTime modified = System.IO.File.GetLastWriteTimeUtc(filename);
                        if (modified.IsLaterThan(result))
                            result = modified;
                    }
                }

                return (result);
            }

            return (result);
        }

        /// <summary>
        /// Set the last write time on the associated files.
        /// </summary>
        /// <param name="value"></param>
        public void SetModifiedTimestamp(DateTime value)
        {
            if (Exists())
            {
                System.IO.Directory.SetLastWriteTimeUtc(this.AbsolutePath, value);
                foreach (IContentNode node in EvaluateInputs())
                {
                    if (node is IFilesystemNode)
                    {
                        IFilesystemNode fsNode = (IFilesystemNode)node;

                        // Files can vanish between enumeration and this call, so each one is
                        // checked before it is stamped, and the loop carries on past missing
                        // files.
                        if (System.IO.File.Exists(fsNode.AbsolutePath))
                            System.IO.File.SetLastWriteTimeUtc(fsNode.AbsolutePath, value);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluate the creation timestamp on disk of the content node.
        /// </summary>
        /// <returns></returns>
        public virtual DateTime GetCreationTimestamp()
        {
            DateTime result = DateTime.MinValue;

            if (Exists())
            {
                // Unlike GetModifiedTimestamp, the directory's own creation time is not used, so
                // an empty directory reports DateTime.MinValue. The newest creation time among the
                // files wins, not the oldest.
                foreach (IContentNode node in EvaluateInputs())
                {
                    if (node is IFilesystemNode)
                    {
                        String filename = (node as IFilesystemNode).AbsolutePath;
                        DateTime modified = System.IO.File.GetCreationTimeUtc(filename);
                        if (modified.IsLaterThan(result))
                            result = modified;
                    }
                }

                return (result);
            }
            else
            {
                return (result);
            }
        }

        /// <summary>
        /// Return size of all node data on disk (in bytes).
        /// </summary>
        /// <returns></returns>
        public virtual long GetSize()
        {
            long size = 0;
            if (Exists())
            {
                IEnumerable<IContentNode> nodes = EvaluateInputs();
                // Only File nodes count toward the size; other IFilesystemNode kinds returned by
                // CreateFile are skipped. For example, files of 100 and 250 bytes give 350.
                IEnumerable<String> files = from c in nodes
                                            where c is File
                                            select ((File)c).AbsolutePath;
                // FileInfo objects are built in parallel, and the sum is taken over that parallel
                // query.
                IEnumerable<FileInfo> fileInfos = from f in files.AsParallel()
                                                  select new FileInfo(f);
                return (fileInfos.Sum(fi => fi.Length));
            }
            return (size);
        }

        /// <summary>
        /// Returns true iff the data associated with this content node exists
        /// on the system.
        /// </summary>
        /// <returns></returns>
        public virtual bool Exists()
        {
            return (System.IO.Directory.Exists(this.AbsolutePath));
        }

        /// <summary>
        /// Touches the files associated with this content Node.
        /// </summary>
        /// <param name="when_utc"></param>
        /// <returns></returns>
        public virtual bool Touch(DateTime? when_utc = null)
        {
            bool result = true;
            try
            {
                // Callers that pass no time get the current UTC time, so all files and the
                // directory end up with one identical stamp.
                if (!when_utc.HasValue)
                    when_utc = DateTime.UtcNow;

                IEnumerable<IContentNode> nodes = EvaluateInputs();
                IEnumerable<String> files = from c in nodes
                                            where c is File
                                            select ((File)c).AbsolutePath;
                // Files are stamped before the directory, so a failure part way through leaves the
                // directory's old time unchanged; the exception is logged and false is returned.
                foreach (String file in files)
                    System.IO.File.SetLastWriteTimeUtc(file, when_utc.Value);

                // Touch directory
                System.IO.Directory.SetLastWriteTimeUtc(this.AbsolutePath, when_utc.Value);
                result = true;
            }
            catch (Exception ex)
            {
                LORVIVIO.Base.Logging.Log.Log__Exception(ex, "Exception touching Directory.");
                result = false;
            }
            return (result);
        }
        #endregion // IFilesystemNode Interface Methods

        #region Form C# Standard Overrides
        /// <summary>
        /// Public equality override.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            if (obj == this)
                //shortcut out in a simple reference equality case.
                return (true);

            if (!(obj is Directory))
                return (false);

            Directory that = (obj as Directory);
            // Path comparison is ordinal and case-sensitive, so two spellings of the same
            // directory are not equal nodes.
            if (!that.AbsolutePath.Equals(this.AbsolutePath))
                return (false);
            else if (!that.Recursive.Equals(this.Recursive))
                return (false);
            else if (!that.Wildcard.Equals(this.Wildcard))
                return (false);

            return (true);
        }

        /// <summary>
        /// Calculate the Hashcode for this object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal directories always hash
            // alike. Recursive contributes only 0 or 1.
            int result = this.AbsolutePath.GetHashCode();
            result ^= this.Wildcard.GetHashCode();
            result ^= this.Recursive.GetHashCode();

            return (result);
        }

        /// <summary>
        /// Represent Directory as string.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return (this.AbsolutePath);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method to evaluate the files that result from this Node.
        /// </summary>
        /// <returns></returns>
        private String[] EvaluateFiles()
        {
            // With AllDirectories, GetFiles throws if any sub-directory cannot be read; none of
            // the callers except Touch catch that.
            SearchOption searchOption = (this.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            return (System.IO.Directory.GetFiles(this.AbsolutePath, this.Wildcard, searchOption));
        }
        #endregion // Private Methods
    } // Directory class
} // LORVIVIO.Pipeline.Content namespace
