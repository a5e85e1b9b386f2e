namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// Exit Code
    /// </summary>
    /// Refer XGE Control API Manual.
    public enum ExitCode
    {
        /// <summary>
        /// Not a code the console returns; it stands for any exit value outside 0 to 3.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Build completed without any errors.
        /// Signifies that no tasks were left unresolved by XGConsole.
        /// </summary>
        NoErrors = 0,

        /// <summary>
        /// Build completed with errors.
        /// Signifies that some tasks executed by XGE console returned non-zero exit code.
        /// </summary>
        Errors = 1,

        /// <summary>
        /// Fatal incredibuild error - Build aborted.
        /// Signifies that XGConsole could not complete a consistent build.
        /// </summary>
        FatalIncredibuildError = 2,

        /// <summary>
        /// Operation cancelled by user.
        /// </summary>
        OperationCancelled = 3,
    }
} // LORVIVIO.Interop.Incredibuild.XGE namespace
