using System;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{

    /// <summary>
    /// Base of the map export job processors (local and network exports).
    /// </summary>
    internal abstract class MapExportJobProcessorBase : JobProcessorBase
    {
        #region Constants
        /// <summary>
        /// Log context of the map export processors.
        /// </summary>
        public const String LOG_CTX = "Map Export Job Processor";

        /// <summary>
        /// Processor parameter: check the exported data out of Perforce (bool).
        /// </summary>
        public const String PARAM_PERFORCE_CHECKOUT = "Perforce Checkout";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        protected MapExportJobProcessorBase(CommandOptions options, CapabilityType role, FileTransferServiceConsumer fileTransferConsumer)
            : base(options, role, fileTransferConsumer)
        {
        }
        #endregion // Constructor(s)
    } // MapExportJobProcessorBase

} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
