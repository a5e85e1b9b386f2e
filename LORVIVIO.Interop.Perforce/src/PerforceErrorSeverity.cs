namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Error list severity
    /// </summary>
    /// <see cref="https://www.perforce.com/manuals/versioncontrol/Content/PerforceManuals/p4_error_list.html"/>
    public enum PerforceErrorSeverity
    {
        /// <summary>
        /// Unknown severity
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// No severity
        /// </summary>
        Empty = 0,
        /// <summary>
        /// Information purpose Message (not actually an error)
        /// </summary>
        Message = 1,
        /// <summary>
        /// Command encountered a minor issue or possibly a condition requiring administrative attention.
        /// </summary>
        Warning = 2,
        /// <summary>
        /// A fatal error; part or all of the command could not be executed.
        /// </summary>
        Error = 3,
        /// <summary>
        /// Command could not be executed; the Perforce service exited abnormally
        /// </summary>
        Fatal = 4,
    } // PerforceErrorSeverity
} // LORVIVIO.Interop.Perforce
