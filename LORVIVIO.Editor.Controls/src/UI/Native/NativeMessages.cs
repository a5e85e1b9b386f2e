namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// The window message numbers that message filters switch on.
    /// </summary>
    internal static class NativeMessages
    {
        /// <summary>
        /// The message sent to a window that is asked to close.
        /// </summary>
        public const int WM_CLOSE = 0x0010;
    } // LORVIVIO.Editor.UI.Native.NativeMessages {Class}
} // LORVIVIO.Editor.UI.Native {Namespace}
