namespace LORVIVIO.Interop.Incredibuild.BuildConsole
{
    /// <summary>
    /// Exit Code
    /// </summary>
    /// Refer XGE Control API Manual.
    public enum ExitCode
    {
        /// <summary>
        /// Build completed without any errors.
        /// Signifies that no tasks were left unresolved by the BuildConsole.
        /// </summary>
        NoErrors = 0,

        /// <summary>
        /// Build completed with errors.
        /// Signifies that some tasks executed by the BuildConsole returned non-zero exit codes.
        /// </summary>
        Errors = 1,

        /// <summary>
        /// Fatal incredibuild error - Build aborted.
        /// Signifies that the BuildConsole could not complete a consistent build.
        /// </summary>
        FatalIncredibuildError = 2,

        /// <summary>
        /// Operation cancelled by user.
        /// </summary>
        OperationCancelled = 3,

        /// <summary>
        /// Unknown Exit Code
        /// </summary>
        Unknown = -1,
    }
} // LORVIVIO.Interop.Incredibuild.BuildConsole namespace
