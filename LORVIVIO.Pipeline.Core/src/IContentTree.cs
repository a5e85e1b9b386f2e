using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// The content tree: the files, directories and assets of a branch and the processes
    /// that build one from another.
    /// </summary>
    public interface IContentTree
    {
        #region Properties
        /// <summary>
        /// Branch the tree describes.
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// All processes.
        /// </summary>
        IEnumerable<IProcess> Processes { get; }

        /// <summary>
        /// All file, asset and archive nodes.
        /// </summary>
        IEnumerable<IContentNode> Nodes { get; }
        #endregion // Properties

        #region Query Methods
        bool IsFile(String path);
        bool IsAsset(String path);
        bool IsDirectory(String path);
        bool IsArchiveFile(String path);
        bool IsArchiveDirectory(String path);
        bool HasParentDirectory(String path);
        IContentNode GetParentDirectoryFromWildcard(String path);
        IContentNode GetParentDirectory(String path, String wildcard);
        IEnumerable<IContentNode> GetParentDirectories(String path);
        IEnumerable<IContentNode> GetDirectories(String directory);
        #endregion // Query Methods

        #region Graph Building Methods
        IContentNode CreateFile(String filename);
        IContentNode CreateAsset(String filename, LORVIVIO.Platform.Platform platform);
        IContentNode CreateDirectory(String directory);
        IContentNode CreateDirectory(String directory, String wildcard, bool recursive = false);
        IContentNode CreateStaticDirectory(String directory);
        IContentNode CreateStaticDirectoryFromDirectory(IContentNode directory);
        IContentNode CreateRegexDirectory(String path, String wildcard, String regex, bool recursive);
        IContentNode CreateArchiveFile(String path);
        IContentNode CreateArchiveFile(IEnumerable<String> paths);
        IContentNode CreateArchiveDirectory(String path);
        IContentNode CreateArchiveDirectory(IEnumerable<String> paths);

        /// <summary>
        /// Create a process for a processor of the collection; null if the collection has no
        /// processor of that name.
        /// </summary>
        IProcess CreateProcess(String processorClassName, IProcessorCollection procCollection,
            IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs,
            IEnumerable<IContentNode> additionalDependentContent = null,
            AllowRemoteType allowRemote = AllowRemoteType.YES, RebuildType rebuild = RebuildType.IF_OUT_OF_DATE);

        /// <summary>
        /// Create a process for a processor class name.
        /// </summary>
        IProcess CreateProcess(String processorClassName,
            IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs,
            IEnumerable<IContentNode> additionalDependentContent = null,
            AllowRemoteType allowRemote = AllowRemoteType.YES, RebuildType rebuild = RebuildType.IF_OUT_OF_DATE);

        /// <summary>
        /// Create a process for a processor.
        /// </summary>
        IProcess CreateProcess(IProcessor processor,
            IEnumerable<IContentNode> inputs, IEnumerable<IContentNode> outputs,
            IEnumerable<IContentNode> additionalDependentContent = null,
            AllowRemoteType allowRemote = AllowRemoteType.YES, RebuildType rebuild = RebuildType.IF_OUT_OF_DATE);

        /// <summary>
        /// Merge another (core project) tree into this (DLC) tree.
        /// </summary>
        void Merge(IContentTree other);
        #endregion // Graph Building Methods
    } // IContentTree interface

} // LORVIVIO.Pipeline.Core namespace
