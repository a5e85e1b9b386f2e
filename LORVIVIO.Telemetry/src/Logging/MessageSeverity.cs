namespace LORVIVIO.Telemetry.Logging
{
    /// <summary>
    /// Defines different severity levels that can be set for each <see cref=" Message"/>
    /// </summary>
    public enum MessageSeverity
    {
        /// <summary>
        /// Warning is zero, so it is the default value of an unset MessageSeverity.
        /// </summary>
        Warning = 0,
        Error = 1,
    }
}
