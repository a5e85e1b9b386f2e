namespace LORVIVIO.ToolsService.Contracts
{
    /// <summary>
    /// Possible Tools Service statuses.
    /// </summary>
    public enum ServiceState
    {
        Stopped,
        Running,
        /// <summary>
        /// Nothing in the base class sets Disabled; it can only be supplied through the protected
        /// constructor.
        /// </summary>
        Disabled,
        Faulted
    }
}
