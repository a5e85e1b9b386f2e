namespace LORVIVIO.Interop.Microsoft
{
    /// <summary>
    /// Editor custom window messages
    /// </summary>
    public enum RsWindowMessage
    {
        /// <summary>
        /// Sits above 0x8000, the start of the application-private window message range, so it
        /// cannot collide with system messages.
        /// </summary>
        Shutdown = 0x8001,

        /// <summary>
        /// The same message under the names the editor windows handle it by: asks the tool to
        /// exit.
        /// </summary>
        Exit = Shutdown,

        RequestExit = Shutdown
    } // RsWindowMessage
} // LORVIVIO.Interop.Microsoft namespace
