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
    }

} // LORVIVIO.Base.OS namespace
