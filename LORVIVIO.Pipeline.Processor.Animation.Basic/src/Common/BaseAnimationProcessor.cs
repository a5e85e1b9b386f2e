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

        /// <summary>
        /// The processes that fill the folders given, of the process's outputs: with fewer than two the
        /// process itself, marked Prebuilt; else one process a folder, which keeps the process's other
        /// outputs and, past the first, takes the first folder as an input too, so that it follows it
        /// (the process itself is discarded).
        /// </summary>
        protected static IEnumerable<IProcess> PrebuildEachFolder(IProcess process, IList<IContentNode> folders)
        {
            if (folders.Count < 2)
            {
                process.State = ProcessState.Prebuilt;
                return (new List<IProcess>() { process });
            }

            List<IProcess> folderProcesses = new List<IProcess>();
            foreach (IContentNode folder in folders)
            {
                Content.ProcessBuilder builder = new Content.ProcessBuilder(process);
                builder.Outputs.RemoveAll(o => folders.Contains(o) && o != folder);
                if (folder != folders[0])
                    builder.Inputs.Add(folders[0]);
                IProcess folderProcess = builder.ToProcess();
                folderProcess.State = ProcessState.Prebuilt;
                folderProcesses.Add(folderProcess);
            }
            process.State = ProcessState.Discard;
            return (folderProcesses);
        }
        #endregion // Protected Methods
    } // BaseAnimationProcessor
} // LORVIVIO.Pipeline.Processor.Animation.Common namespace
