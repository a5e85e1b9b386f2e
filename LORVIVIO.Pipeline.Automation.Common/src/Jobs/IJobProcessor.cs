using System;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{

    /// <summary>
    /// A worker's processor for the jobs of one role.
    /// </summary>
    public interface IJobProcessor
    {
        #region Properties
        /// <summary>
        /// Role (capability) of the jobs this processor handles.
        /// </summary>
        CapabilityType Role { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Process a job; null when the processor does not handle this job.
        /// </summary>
        IJobResult Process(IJob job);
        #endregion // Methods
    } // IJobProcessor

} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
