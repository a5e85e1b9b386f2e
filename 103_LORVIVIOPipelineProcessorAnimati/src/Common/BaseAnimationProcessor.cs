using System;
using System.Collections.Generic;
using LORVIVIO.Pipeline.Core;
using Content = LORVIVIO.Pipeline.Content;

namespace LORVIVIO.Pipeline.Processor.Animation.Common
{
    /// <summary>
    /// Base of the animation processors: their inputs with directories expanded to the files in
    /// them.
    /// </summary>
    public abstract class BaseAnimationProcessor : ProcessorBase
    {
        #region Constructor
        protected BaseAnimationProcessor(String description)
            : base(description)
        {
        }
        #endregion // Constructor

        #region Protected Methods
        /// <summary>
        /// The content the inputs stand for: the files a directory input holds, other inputs as
        /// they are.
        /// </summary>
        protected bool GenerateInputContentMap(IEngineParameters param, IContentTree owner, IEnumerable<IContentNode> inputs,
            out IEnumerable<IContentNode> realInputs)
        {
            List<IContentNode> nodes = new List<IContentNode>();
            foreach (IContentNode input in inputs)
            {
                Content.Directory directory = input as Content.Directory;
                if (directory != null)
                    nodes.AddRange(directory.EvaluateInputs());
                else
                    nodes.Add(input);
            }
            realInputs = nodes;
            return (true);
        }
        #endregion // Protected Methods
    } // BaseAnimationProcessor
} // LORVIVIO.Pipeline.Processor.Animation.Common namespace
