namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Where a command line tool may be run.
    /// </summary>
    public enum CommandLineToolExecutionMode
    {
        /// <summary>
        /// The tool runs on the local host only.
        /// </summary>
        LocalOnly,

        /// <summary>
        /// The tool may be distributed to other hosts.
        /// </summary>
        AllowDistributed,
    }

} // LORVIVIO.Base.Command namespace
