/*
 * Registers a 3dsmax export processor with MEF as an IProcessor, flagged to gather outputs and use
 * optimised dependencies; its prebuild step adds no dependencies or follow-on processes and
 * reports false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Common
{
    /// <summary>
    /// 3dsmax export processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.GatherOutputs |
        ProcessorFlags.OptimisedDependencies)]
    public class Dcc3dsmaxExportProcessor : ProcessorBase,
        IProcessor, IHasParameters
    {
        #region Constants
        /// <summary>
        /// Description passed to the base class constructor to identify this processor.
        /// </summary>
        private static readonly String DESCRIPTION = "3dsmax Export Processor";
        #endregion // Constants

        #region Constructor(s)
        public Dcc3dsmaxExportProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods

        /// <summary>
        /// Always returns false and sets both out parameters to empty, non-null lists, so callers
        /// get nothing to sync or schedule but can still enumerate both without a null check.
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

    } // Dcc3dsmaxExportProcessor class
} // LORVIVIO.Pipeline.Processor.Common namespace
