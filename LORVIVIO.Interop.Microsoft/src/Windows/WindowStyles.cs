using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Window style flags (GWL_STYLE); values are the native WS_* constants.
    /// </summary>
    [Flags]
    public enum WindowStyles : uint
    {
        None = 0x00000000,
        WS_MAXIMIZEBOX = 0x00010000,
        WS_MINIMIZEBOX = 0x00020000,
        WS_VISIBLE = 0x10000000
    } // WindowStyles
} // LORVIVIO.Interop.Microsoft.Windows namespace
