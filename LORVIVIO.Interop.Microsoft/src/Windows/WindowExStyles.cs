using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Extended window style flags (GWL_EXSTYLE); values are the native WS_EX_* constants.
    /// </summary>
    [Flags]
    public enum WindowExStyles : uint
    {
        None = 0x00000000,
        WS_EX_CONTEXTHELP = 0x00000400
    } // WindowExStyles
} // LORVIVIO.Interop.Microsoft.Windows namespace
