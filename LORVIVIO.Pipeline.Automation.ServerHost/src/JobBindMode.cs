namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    /// <summary>
    /// Output asset binding data.
    /// </summary>
    internal enum JobBindMode
    {
        /// <summary>
        /// Values follow declaration order, starting at zero with Off.
        /// </summary>
        Off,
        SourceFilenames,
        ContentTreeOutputFilenames
    }

} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
