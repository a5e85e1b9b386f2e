namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the possible results of executing a console command.
    /// </summary>
    public enum ConsoleCommandResult
    {
        /// <summary>
        /// The command executed successfully.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// The command was ignored.
        /// </summary>
        Ignored = 1,

        /// <summary>
        /// The command failed.
        /// </summary>
        Faulted = 2,

        /// <summary>
        /// The command requested an exit.
        /// </summary>
        Exit = 3,

        /// <summary>
        /// The arguments passed to the command were invalid.
        /// </summary>
        InvalidArguments = 4,
    } // LORVIVIO.Editor.Controls.ConsoleCommandResult {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
