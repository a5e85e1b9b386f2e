using System;
using System.Collections.Generic;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Directory node whose files are a fixed set (StaticFiles) rather than whatever
    /// matches on disk when its inputs are evaluated.
    /// </summary>
    public class StaticDirectory : Directory
    {
        #region Properties
        /// <summary>
        /// The directory's files.
        /// </summary>
        public ICollection<IContentNode> StaticFiles { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; an empty static directory.
        /// </summary>
        internal StaticDirectory(IContentTree owner, String pathname)
            : base(owner, pathname)
        {
            this.StaticFiles = new List<IContentNode>();
        }

        /// <summary>
        /// Constructor; a static directory holding the files that the directory matches
        /// now, with its parameters.
        /// </summary>
        internal StaticDirectory(Directory directory)
            : base(directory.Owner, directory.AbsolutePath, directory.Wildcard, directory.Recursive)
        {
            this.StaticFiles = new List<IContentNode>(directory.EvaluateInputs());
            this.CopyParametersFrom(directory);
        }
        #endregion // Constructor(s)

        #region IInputEvaluator Interface Methods
        /// <summary>
        /// The directory's files.
        /// </summary>
        public override IEnumerable<IContentNode> EvaluateInputs()
        {
            return (this.StaticFiles);
        }
        #endregion // IInputEvaluator Interface Methods
    } // StaticDirectory class
} // LORVIVIO.Pipeline.Content namespace
