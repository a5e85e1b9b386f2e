using System;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Defines a callback mechanism for top level Win32 messages.
    /// </summary>
    /// <param name="hWnd">The handle to the window.</param>
    /// <param name="msg">The message ID.</param>
    /// <param name="wParam">The message's wParam value.</param>
    /// <param name="lParam">The message's lParam value.</param>
    /// <returns>The result of the message processing. This value depends on the message sent.</returns>
    internal delegate IntPtr WindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Defines a callback mechanism for window messages that are passed to a window procedure.
    /// </summary>
    /// <param name="hWnd">The window handle.</param>
    /// <param name="msg">The message.</param>
    /// <param name="wParam">The message's wParam value.</param>
    /// <param name="lParam">The message's lParam value.</param>
    /// <param name="handled">A value indicating whether the system should ignore this message.</param>
    /// <returns>0 if you are discarding the message, 1 otherwise.</returns>
    internal delegate IntPtr WindowProcHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
}
