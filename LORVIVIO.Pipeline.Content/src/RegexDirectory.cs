using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Directory node whose files match both its wildcard and a regular expression
    /// (on the file name).
    /// </summary>
    public class RegexDirectory : Directory
    {
        #region Properties
        /// <summary>
        /// Expression file names must match.
        /// </summary>
        public Regex Expression { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; not for external use.
        /// </summary>
        internal RegexDirectory(IContentTree owner, String pathname, String wildcard, String expression, bool recursive)
            : base(owner, pathname, wildcard, recursive)
        {
            this.Expression = new Regex(expression, RegexOptions.IgnoreCase);
        }
        #endregion // Constructor(s)

        #region IInputEvaluator Interface Methods
        /// <summary>
        /// File nodes for the files matching the wildcard and the expression.
        /// </summary>
        public override IEnumerable<IContentNode> EvaluateInputs()
        {
            return (base.EvaluateInputs().Where(n => (n is IFilesystemNode) &&
                this.Expression.IsMatch(Path.GetFileName(((IFilesystemNode)n).AbsolutePath))).ToList());
        }
        #endregion // IInputEvaluator Interface Methods
    } // RegexDirectory class
} // LORVIVIO.Pipeline.Content namespace
