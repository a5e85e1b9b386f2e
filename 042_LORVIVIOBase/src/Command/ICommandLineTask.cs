namespace LORVIVIO.Base.Command
{

    /// <summary>
    /// Describes an object representing an individual command line tool task.
    /// </summary>
    public interface ICommandLineTask
    {
        #region Properties

        /// <summary>
        /// The name of the task. This has to be unique within the containing process.
        /// </summary>
        string Name
        {
            // Must stay unique among tasks in the same process.
            get;
            set;
        }

        /// <summary>
        /// The tool that this task runs.
        /// </summary>
        ICommandLineTool Tool
        {
            // Several tasks may reference the same tool with different working directories.
            get;
            set;
        }

        /// <summary>
        /// The working directory the tool is run in.
        /// </summary>
        string WorkingDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Tasks that must run before this one.
        /// </summary>
        System.Collections.Generic.ICollection<ICommandLineTask> Dependencies
        {
            get;
        }

        #endregion
    } // ICommandLineTask
} // LORVIVIO.Base.Command
