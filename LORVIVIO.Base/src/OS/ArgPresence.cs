namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Speifies wheteher the argument is optional or mandatory.
    /// </summary>
    public enum ArgPresence
    {
        /// <summary>
        /// Optional is 0, so a default ArgPresence value is Optional.
        /// </summary>
        Optional,
        Mandatory,

        /// <summary>
        /// The option is still accepted; GetoptsValidator logs a warning when it is given.
        /// </summary>
        DeprecatedWarning,

        /// <summary>
        /// The option is no longer accepted; GetoptsValidator logs an error and fails when it is given.
        /// </summary>
        DeprecatedError,
    }

} // LORVIVIO.Base.OS namespace
