namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Command State Enumerator
    /// </summary>
    public enum etCommandState
    {
        /// <summary>
        /// This is the state of a command that has not been done or undone.
        /// </summary>
        Created,    // Not been done or undone.
        Done,       // Done.
        Undone,     // Undone.
    }

} // LORVIVIO.Base.Command namespace
