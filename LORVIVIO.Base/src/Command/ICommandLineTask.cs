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

        /// <summary>
        /// Source file of the task (the file the task is about).
        /// </summary>
        string SourceFile
        {
            get;
        }

        /// <summary>
        /// Friendly name (caption) of the task; may be empty.
        /// </summary>
        string FriendlyName
        {
            get;
        }

        /// <summary>
        /// Files the task reads.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> InputFiles
        {
            get;
        }

        /// <summary>
        /// Files the task writes.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> OutputFiles
        {
            get;
        }

        /// <summary>
        /// The parameters passed to the tool after the tool's own parameters.
        /// </summary>
        string Parameters
        {
            get;
        }

        /// <summary>
        /// Whether the task is skipped once another task of the project has failed.
        /// </summary>
        bool SkipIfProjectFailed
        {
            get;
        }

        /// <summary>
        /// Whether an error in this task stops the build.
        /// </summary>
        bool StopOnErrors
        {
            get;
        }

        #endregion
    } // ICommandLineTask
} // LORVIVIO.Base.Command
