using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// 
    /// </summary>
    public class ContentTree : IContentTree
    {
        #region Constants
        private static readonly String LOG_CTX = "Content-Tree";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public IBranch Branch
        {
            get;
            private set;
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<IProcess> Processes
        {
            get { return (this.m_Processes); }
        }
        private ICollection<IProcess> m_Processes;

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<IContentNode> Nodes
        {
            // Directories live only in DirectoryMapping, so they never appear in this enumeration.
            get { return (this.FilenameMapping.Values); }
        }

        /// <summary>
        /// Content nodes keyed by normalised filename.
        /// </summary>
        /// <description>
        /// Nodes are stored here via Dictionary mappings as we need to be able to
        /// look them up/compare them quickly.
        /// </description>
        private IDictionary<String, IContentNode> FilenameMapping
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        private IDictionary<String, ICollection<IContentNode>> DirectoryMapping
        {
            get;
            set;
        }

        /// <summary>
        /// Global content-tree log; easing logging across the pipeline.
        /// </summary>
        internal static IUniversalLog Log
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="branch"></param>
        internal ContentTree(IBranch branch)
        {
            this.Branch = branch;
            this.m_Processes = new List<IProcess>();
            this.FilenameMapping = new Dictionary<String, IContentNode>();
            this.DirectoryMapping = new Dictionary<String, ICollection<IContentNode>>();
        }
        #endregion // Constructor(s)

        #region Static Constructor
        /// <summary>
        /// 
        /// </summary>
        static ContentTree()
        {
            // Runs once per AppDomain before first use, so the shared Log exists before any
            // instance method logs.
            LORVIVIO.Base.Logging.LogFactory.Initialize();
            ContentTree.Log = LORVIVIO.Base.Logging.LogFactory.CreateUniversalLog("LORVIVIO.Pipeline.Content");
        }
        #endregion // Static Constructor

        #region Query Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsFile(String path)
        {
            bool status = false;
            String np = this.ExpandAndNormalise(path);
            // Files and archives share FilenameMapping, keyed by the same normalised path; a path
            // maps to at most one node of one kind.
            if (this.FilenameMapping.ContainsKey(np))
                status = (this.FilenameMapping[np] is File);

            return (status);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsAsset(String path)
        {
            bool status = false;
            String np = this.ExpandAndNormalise(path);
            if (this.FilenameMapping.ContainsKey(np))
                status = (this.FilenameMapping[np] is Asset);

            return (status);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsDirectory(String path)
        {
            bool status = false;
            String np = this.ExpandAndNormalise(path);
            if (this.DirectoryMapping.ContainsKey(np))
                status = true;

            return (status);
        }

        /// <summary>
        /// Determine if the given path has one of the other directories in their target list specified as a parent.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool HasParentDirectory(String path)
        {
            String np = this.ExpandAndNormalise(path);
            foreach (String key in this.DirectoryMapping.Keys)
            {
                // The appended separator stops "c:\a\bc" matching the directory "c:\a\b".
                // Dictionary key order is unspecified, so with nested known directories which one
                // matches first is not fixed.
                if (np.StartsWith(key + Path.DirectorySeparatorChar))
                    return this.IsDirectory(key);
            }

            return (false);
        }

        /// <summary>
        /// Determine if there is a parent directory with the associated wildcard specified
        /// and if there is return it otherwise return null. This is different to the non
        /// wildcard version in that for it to be valid the wildcard needs to match, compared
        /// to the other method which just checks if the path is a child of a directory it
        /// knows about.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IContentNode GetParentDirectoryFromWildcard(String path)
        {
            String np = this.ExpandAndNormalise(path);
            // Wildcards are matched against the file name only, not the rest of the path.
            String filename = Path.GetFileName(np);
         
            // Passes the raw path; GetParentDirectories normalises it again itself.
            IEnumerable<IContentNode> parentDirectories = this.GetParentDirectories(path);
            foreach (IContentNode directory in parentDirectories)
            {
                if (directory is RegexDirectory)
                {
                    RegexDirectory regexDirectory = (RegexDirectory)directory;
                    Wildcard regex = new Wildcard(regexDirectory.Wildcard, RegexOptions.IgnoreCase);
                    // A regex directory must satisfy both its wildcard and its expression.
                    if (regex.IsMatch(filename) && regexDirectory.Expression.IsMatch(filename))
                        return regexDirectory;
                }
                else if (directory is Directory)
                {
                    Directory standardDirectory = (Directory)directory;
                    Wildcard regex = new Wildcard(standardDirectory.Wildcard, RegexOptions.IgnoreCase);
                    if (regex.IsMatch(filename))
                        return standardDirectory;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Determine if there is a parent directory with the associated wildcard specified
        /// and if there is return it otherwise return null.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IContentNode GetParentDirectory(String path, String wildcard)
        {
            String np = this.ExpandAndNormalise(path);
            foreach (String key in this.DirectoryMapping.Keys)
            {
                // Stops at the first key that is a prefix even if no node there has the wildcard,
                // then returns null without trying other parents.
                if (np.StartsWith(key + Path.DirectorySeparatorChar))
                    return this.DirectoryMapping[key].OfType<Directory>().FirstOrDefault(d => wildcard.Equals(d.Wildcard));
            }

            return null;
        }

        /// <summary>
        /// Returns all the directories that have the associated path specified as a
        /// child. If no entries where found it will return an empty list.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IEnumerable<IContentNode> GetParentDirectories(String path)
        {
            List<IContentNode> parents = new List<IContentNode>();
            String np = this.ExpandAndNormalise(path);
            foreach (String key in this.DirectoryMapping.Keys)
            {
                // Every enclosing known directory contributes all its nodes, e.g. "c:\a\b\f.txt"
                // collects nodes of both "c:\a" and "c:\a\b".
                if (np.StartsWith(key + Path.DirectorySeparatorChar))
                    parents.AddRange(this.DirectoryMapping[key]);
            }

            return parents;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsArchiveFile(String path)
        {
            bool status = false;
            String np = this.ExpandAndNormalise(path);
            if (this.FilenameMapping.ContainsKey(np))
                status = (this.FilenameMapping[np] is ArchiveFile);

            return (status);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsArchiveDirectory(String path)
        {
            bool status = false;
            String np = this.ExpandAndNormalise(path);
            if (this.FilenameMapping.ContainsKey(np))
                status = (this.FilenameMapping[np] is ArchiveDirectory);

            return (status);
        }
        #endregion // Query Methods

        #region Graph Building Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public IContentNode CreateFile(String filename)
        {
            IContentNode fileNode = null;
            String nfn = this.ExpandAndNormalise(filename);
            // Repeated calls with the same normalised path return the existing node, whatever kind
            // it is, so an earlier Asset or ArchiveFile is returned unchanged.
            if (this.FilenameMapping.ContainsKey(nfn))
            {
                fileNode = this.FilenameMapping[nfn];
            }
            else
            {
                String extension = Path.GetExtension(filename);
                FileType ftype = FileTypeUtils.ConvertExtensionToFileType(extension);
                // Any extension with a known file type becomes an Asset; others become plain
                // Files.
                if (FileType.Unknown != ftype)
                    fileNode = new Asset(this, nfn);
                else                    
                    fileNode = new File(this, nfn);

                this.FilenameMapping[nfn] = fileNode;
            }
            return (fileNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public IContentNode CreateAsset(String filename, Platform.Platform platform)
        {
            IContentNode assetNode = null;
            String nfn = this.ExpandAndNormalise(filename);
            // An existing node is returned as is, even if it was created with another platform or
            // as a plain File.
            if (this.FilenameMapping.ContainsKey(nfn))
            {
                assetNode = this.FilenameMapping[nfn];
            }
            else
            {
                String extension = Path.GetExtension(filename);
                FileTypeUtils.ConvertExtensionToFileType(extension);
                assetNode = new Asset(this, Guid.NewGuid(), nfn, platform);
                this.FilenameMapping[nfn] = assetNode;
            }
            return (assetNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public IContentNode CreateDirectory(String directory)
        {
            return CreateDirectory(directory, "*.*", false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public IContentNode CreateDirectory(
            String directory, 
            String wildcard, 
            bool recursive)
        {
            IContentNode dirNode = null;
            String ndir = this.ExpandAndNormalise(directory);

            // A directory path is unique only together with its wildcard; the same path with a
            // different wildcard adds a second node.
            if (this.DirectoryMapping.ContainsKey(ndir))
            {
                // Does content-tree contain a Directory node with the same wildcard?
                List<IContentNode> nodeList = this.DirectoryMapping[ndir] as List<IContentNode>;
                // The cast assumes every node at this path is a Directory; a StaticDirectory or
                // another non-Directory node would make "as" yield null and throw here.
                dirNode = nodeList.FirstOrDefault(c => (c as Directory).Wildcard.Equals(wildcard));
                if (null == dirNode)
                {
                    // No; create a new Directory node and add it to the tree.
                    dirNode = new Directory(this, ndir, wildcard, recursive);
                    nodeList.Add(dirNode);
                }
            }
            else
            {
                // No; create a new Directory node and add it to the tree.
                dirNode = new Directory(this, ndir, wildcard, recursive);
                ICollection<IContentNode> nodeList = new List<IContentNode>();
                nodeList.Add(dirNode);
                this.DirectoryMapping[ndir] = nodeList;
            }
            return (dirNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public IEnumerable<IContentNode> GetDirectories(String directory)
        {
            String ndir = this.ExpandAndNormalise(directory);

            if (this.DirectoryMapping.ContainsKey(ndir))
            {
                return this.DirectoryMapping[ndir];
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public IContentNode CreateStaticDirectory(String directory)
        {
            IContentNode node = null;
            String ndir = this.ExpandAndNormalise(directory);
            node = new StaticDirectory(this, ndir);

            // Unlike the other creators there is no reuse check, so each call adds a new
            // StaticDirectory node at the path.
            if (this.DirectoryMapping.ContainsKey(ndir))
            {
                this.DirectoryMapping[ndir].Add(node);
            }
            else
            {
                ICollection<IContentNode> nodeList = new List<IContentNode>();
                nodeList.Add(node);
                this.DirectoryMapping.Add(ndir, nodeList);
            }
            return node;
        }

        /// <summary>
        /// Creates a static directory from the supplied directory passed in,
        /// Any references to this directory will be replaced with the new directory,
        /// the directory that has been passed in will be marked to be removed at
        /// the end of the content-tree generation.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public IContentNode CreateStaticDirectoryFromDirectory(IContentNode directory)
        {
            // Inputs and Outputs are swapped in place, so the "as HashSet" casts require processes
            // to keep them as HashSet instances.
            IContentNode staticDirectory = new StaticDirectory(directory as Directory);
            foreach (IProcess process in this.Processes)
            {
                if (process.Inputs.Contains(directory))
                {
                    HashSet<IContentNode> inputs = process.Inputs as HashSet<IContentNode>;
                    inputs.Remove(directory);
                    inputs.Add(staticDirectory);
                }

                if (process.Outputs.Contains(directory))
                {
                    HashSet<IContentNode> outputs = process.Outputs as HashSet<IContentNode>;
                    outputs.Remove(directory);
                    outputs.Add(staticDirectory);
                }
            }

            // The old node is only flagged here; removal happens later, at the end of content-tree
            // generation.
            directory.Parameters.Add(Constants.Removed_Content, true);

            String ndir = (staticDirectory as StaticDirectory).AbsolutePath;
            ICollection<IContentNode> nodeList = new List<IContentNode>();
            nodeList.Add(staticDirectory);
            // Replaces every node at this path, including those with other wildcards, with the
            // single static node; Remove on a missing key is harmless.
            this.DirectoryMapping.Remove(ndir);
            this.DirectoryMapping.Add(ndir, nodeList);

            return staticDirectory;
        }

        /// <summary>
        /// Create a regex directory.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="wildcard"></param>
        /// <param name="regex"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public IContentNode CreateRegexDirectory(
            String path, 
            String wildcard, 
            String regex,
            bool recursive)
        {
            IContentNode dirNode = null;
            String ndir = this.ExpandAndNormalise(path);

            if (this.DirectoryMapping.ContainsKey(ndir))
            {
                // Does content-tree contain a RegexDirectory node with the same expression?
                List<IContentNode> nodeList = this.DirectoryMapping[ndir] as List<IContentNode>;
                // Only RegexDirectory nodes at the path are considered; the match is on the
                // expression text only, so a differing wildcard reuses the existing node.
                dirNode = nodeList.FirstOrDefault(c => (c is RegexDirectory) && (c as RegexDirectory).Expression.ToString().Equals(regex));
                if (null == dirNode)
                {
                    // No; create a new RegexDirectory node and add it to the tree.
                    dirNode = new RegexDirectory(this, ndir, wildcard, regex, recursive);
                    nodeList.Add(dirNode);
                }
            }
            else
            {
                // No; create a new RegexDirectory node and add it to the tree.
                dirNode = new RegexDirectory(this, ndir, wildcard, regex, recursive);
                ICollection<IContentNode> nodeList = new List<IContentNode>();
                nodeList.Add(dirNode);
                this.DirectoryMapping[ndir] = nodeList;
            }
            return (dirNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IContentNode CreateArchiveFile(String path)
        {
            IContentNode archiveNode = null;
            String np = this.ExpandAndNormalise(path);
            if (this.FilenameMapping.ContainsKey(np))
            {
                archiveNode = this.FilenameMapping[np];
            }
            else
            {
                // The node is built from the unnormalised path while the key is the normalised
                // one.
                archiveNode = new ArchiveFile(this, path);
                this.FilenameMapping[np] = archiveNode;
            }
            return (archiveNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public IContentNode CreateArchiveFile(IEnumerable<String> paths)
        {
            // Several paths are joined with the combined separator into one key, so the same
            // sequence in the same order always maps to the same archive node.
            String combinedPath = String.Join(ArchiveFilesystemNodeBase.COMBINED_PATH_SEPARATOR_STR, paths);

            return this.CreateArchiveFile(combinedPath);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IContentNode CreateArchiveDirectory(String path)
        {
            IContentNode archiveNode = null;
            String np = this.ExpandAndNormalise(path);
            if (this.FilenameMapping.ContainsKey(np))
            {
                archiveNode = this.FilenameMapping[np];
            }
            else
            {
                archiveNode = new ArchiveDirectory(this, path, "*.*", false);
                this.FilenameMapping[np] = archiveNode;
            }
            return (archiveNode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public IContentNode CreateArchiveDirectory(IEnumerable<String> paths)
        {
            String combinedPath = String.Join(ArchiveFilesystemNodeBase.COMBINED_PATH_SEPARATOR_STR, paths);

            return this.CreateArchiveDirectory(combinedPath);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inputs"></param>
        /// <param name="outputs"></param>
        /// <param name="processorClassName"></param>
        /// <returns></returns>
        public IProcess CreateProcess(String processorClassName, IProcessorCollection procCollection, IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs, IEnumerable<IContentNode> additionalDependentContent = null, AllowRemoteType allowRemote=AllowRemoteType.YES, RebuildType rebuild=RebuildType.IF_OUT_OF_DATE)
        {
            // Extract derived type from class-name; using LINQ to save an explicit iteration.
            var derived = from p in procCollection
                          where (String.Equals(p.Name, processorClassName))
                          select (p);

            // Only the first processor with an exactly matching (case-sensitive) name is used; a
            // missing one logs an error and yields null instead of throwing.
            if (!derived.Any())
            {
                ContentTree.Log.ErrorCtx(LOG_CTX, "Processor '{0}' not defined.  Content-tree misconfigured?", processorClassName);
                return (null);
            }
                        
            return this.CreateProcess(derived.First(), inputs, outputs, additionalDependentContent, allowRemote, rebuild);
        }

        public IProcess CreateProcess(String processorClassName, IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs, IEnumerable<IContentNode> additionalDependentContent=null, AllowRemoteType allowRemote=AllowRemoteType.YES, RebuildType rebuild=RebuildType.IF_OUT_OF_DATE)
        {
            // This overload does not check the name against any processor collection.
            IProcess proc = new Process(this, processorClassName, inputs, outputs, allowRemote, rebuild, null, additionalDependentContent);
            this.m_Processes.Add(proc);

            return (proc);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="processor"></param>
        /// <param name="inputs"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        public IProcess CreateProcess(IProcessor processor, IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs, IEnumerable<IContentNode> additionalDependentContent=null, AllowRemoteType allowRemote=AllowRemoteType.YES, RebuildType rebuild=RebuildType.IF_OUT_OF_DATE)
        {
            Process proc = new Process(this, processor.Name, inputs, outputs, allowRemote, rebuild, null, additionalDependentContent);
            this.m_Processes.Add(proc);

            return (proc);
        }
        #endregion // Graph Building Methods

        #region Helper Methods
        /// <summary>
        /// Merge helper method; merges ContentTree by other by updating
        /// our Processors which our underlying ContentTree nodes intact.
        /// </summary>
        /// <param name="other"></param>
        public void Merge(IContentTree other)
        {
            // Sanity checking given our Other ContentTree is what we expect, and we
            // can actually do the merge into this ContentTree.
            System.Diagnostics.Debug.Assert((Branch.Project is IProjectDLC), "DLC specific method called on non-DLC Project.");
            // The assert only fires in debug builds; the throw enforces the same rule in release.
            if (!(Branch.Project is IProjectDLC))
                throw (new NotSupportedException("Merging into non-DLC project."));

            System.Diagnostics.Debug.Assert((other is ContentTree), "ContentTree is the only supported implementation.");
            if (!(other is ContentTree))
                throw (new NotSupportedException("Merging of non-ContentTree object."));
            
            Log.ProfileCtx(LOG_CTX, "Merging DLC Content-Tree.");

            // Processes are appended without de-duplication, so merging the same tree twice
            // doubles them.
            this.m_Processes.AddRange(other.Processes);

            // Add our missing Nodes into our mapping, by absolute filename.
            foreach (var kvpNode in (other as ContentTree).FilenameMapping)
            {
                // On a key collision the existing node is kept, so processes taken from the other
                // tree may refer to node objects that are not in this mapping. DirectoryMapping is
                // not merged.
                if (!this.FilenameMapping.ContainsKey(kvpNode.Key))
                    this.FilenameMapping.Add(kvpNode);
            }

            Log.ProfileEnd();
        }
        #endregion // Helper Methods

        #region Private / Protected Methods
        /// <summary>
        /// Expand a path that may contain a core-system environment parameter
        /// such as $(toolsroot)/tools and return a normalised, full-pathed
        /// string.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private String ExpandAndNormalise(String path)
        {
            // Keys are lower-cased, making lookups case-insensitive; a path still holding an
            // unresolved token is not made absolute, because GetFullPath would resolve it against
            // the working directory.
            String expandedPath = this.Branch.Environment.Subst(path);
            if (this.Branch.Environment.RequiresSubst(expandedPath))
                return (expandedPath.ToLower());
            else
                return (Path.GetFullPath(expandedPath).ToLower());
        }
        #endregion // Private / Protected Methods
    } // ContentTree
} // LORVIVIO.Pipeline.Content namespace
