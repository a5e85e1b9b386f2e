/*
 * Provides a processor that does nothing. Prebuild returns no processes and no sync dependencies,
 * and Prepare returns no tools and no tasks; both report success. A process given to it keeps its
 * state unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Common.Test
{
    /// <summary>
    /// Exported through MEF as an IProcessor, the same way as the working processors, so
    /// composition discovers it alongside them.
    /// </summary>
    [Export(typeof(IProcessor))]
    public class DummyProcessor : ProcessorBase
    {
        #region Constants
        private static readonly string DESCRIPTION = "Dummy Processor";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DummyProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Methods
        override public bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            syncDependencies = new List<IContentNode>();
            // Returning an empty list rather than the input process means nothing continues past
            // this processor.
            resultantProcesses = new List<IProcess>();
            return true;
        }

        override public bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            tools = new ITool[] { };
            tasks = new ITask[] { };
            return true;
        }
        #endregion // IProcessor Methods
    }
}
