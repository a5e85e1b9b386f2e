using System;

namespace LORVIVIO.Pipeline.Automation.Common.Monitoring
{
    /// <summary>
    /// A result that records the changelist its job submitted (negative: a JobSubmissionState).
    /// </summary>
    public interface ISubmittedChangelist
    {
        int SubmittedChangelistNumber { get; set; }
    } // ISubmittedChangelist
} // LORVIVIO.Pipeline.Automation.Common.Monitoring namespace
