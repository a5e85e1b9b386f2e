using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Show state of a window placement; values are the native SW_* constants.
    /// </summary>
    public enum WindowShowState : uint
    {
        SW_SHOWNORMAL = 1,
        SW_SHOWMAXIMIZED = 3
    } // WindowShowState
} // LORVIVIO.Interop.Microsoft.Windows namespace
