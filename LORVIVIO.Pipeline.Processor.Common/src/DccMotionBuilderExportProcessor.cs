/*
 * Registers a MotionBuilder export processor with MEF as an IProcessor, flagged to gather outputs
 * and use optimised dependencies; prebuild contributes nothing to the build and reports false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Common
{
    /// <summary>
    /// Motion Builder export processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.GatherOutputs |
        ProcessorFlags.OptimisedDependencies)]
    public class DccMotionbuilderExportProcessor : ProcessorBase,
        IProcessor, IHasParameters
    {
        #region Constants
        /// <summary>
        /// Text handed to ProcessorBase as this processor's description.
        /// </summary>
        private static readonly String DESCRIPTION = "MotionBuilder Export Processor";
        #endregion // Constants

        #region Constructor(s)
        public DccMotionbuilderExportProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods
        
        /// <summary>
        /// Returns false every time; both out parameters are set to new empty lists, which C#
        /// requires before returning and which leave callers with no sync dependencies and no
        /// resultant processes.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            syncDependencies = new List<IContentNode>();
            resultantProcesses = new List<IProcess>();
            return false;
        }

        #endregion // IProcessor Interface Methods
    }
} // LORVIVIO.Pipeline.Processor.Common namespace
