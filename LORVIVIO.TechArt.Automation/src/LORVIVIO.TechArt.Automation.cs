namespace LORVIVIO.TechArt.Automation
{
    /// <summary>
    /// Represents the mode the <c>LORVIVIO.TechArt.Automation.Task</c> will run in.
    /// </summary>
    public enum TaskSubmissionMode
    {
        /// <summary>
        /// Always attempt to submit everything ignoring hash comparisons.
        /// </summary>
        SubmitEverything,

        /// <summary>
        /// Never attempt to submit anything.
        /// </summary>
        SubmitNothing,

        /// <summary>
        /// Only submit things that have their hash's been altered.
        /// </summary>
        SubmitChangedOnly
    }
}
