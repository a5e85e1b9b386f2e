namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Whether only one instance of a command line tool may run per host.
    /// </summary>
    public enum CommandLineToolSingleInstancePerHost
    {
        /// <summary>
        /// Several instances may run on one host.
        /// </summary>
        No,

        /// <summary>
        /// Only one instance runs on a host at a time.
        /// </summary>
        Yes,
    }

} // LORVIVIO.Base.Command namespace
