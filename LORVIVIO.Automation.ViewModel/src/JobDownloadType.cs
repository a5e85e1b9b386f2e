namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// What is downloaded for a job: its universal log, or its output files.
    /// </summary>
    public enum JobDownloadType
    {
        /// <summary>
        /// The job's log (job.ulog).
        /// </summary>
        Log,

        /// <summary>
        /// The job's output files.
        /// </summary>
        Output,
    }
} // LORVIVIO.Automation.ViewModel namespace
