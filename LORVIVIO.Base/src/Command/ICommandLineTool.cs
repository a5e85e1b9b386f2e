namespace LORVIVIO.Base.Command
{

    /// <summary>
    /// Describes an objection representing a piece of user created tool that can
    /// be used within the pipeline.
    /// </summary>
    public interface ICommandLineTool
    {
        #region Properties

        /// <summary>
        /// The name of the tool.
        /// </summary>
        string Name
        {
            get;
            set;
        }

        /// <summary>
        /// A fully qualified path that points to the tool on disk.
        /// </summary>
        string Path
        {
            // Expected to be a fully qualified path rather than one resolved against the working
            // directory.
            get;
            set;
        }

        /// <summary>
        /// The parameters passed to the tool before (irrespective) of any passed in
        /// parameters by a task or a process.
        /// </summary>
        string Parameters
        {
            // These come first on the command line, ahead of any task or process parameters.
            get;
            set;
        }

        /// <summary>
        /// Whether the tool may be distributed to other hosts or must run locally.
        /// </summary>
        CommandLineToolExecutionMode ExecutionMode
        {
            get;
        }

        /// <summary>
        /// Whether only a single instance of the tool may run per host.
        /// </summary>
        CommandLineToolSingleInstancePerHost SingleInstancePerHost
        {
            get;
        }

        /// <summary>
        /// Maximum runtime in seconds (0 for no limit).
        /// </summary>
        System.UInt32 TimeLimit
        {
            get;
        }

        /// <summary>
        /// Exit codes (comma separated, or a range using hyphen) for which a rerun is tried.
        /// </summary>
        string AutoRecover
        {
            get;
        }

        #endregion
    } // ICommandLineTool
} // LORVIVIO.Base.Command
