using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// SetWindowPos flags; values are the native SWP_* constants, some also under short names.
    /// </summary>
    [Flags]
    public enum WindowPosFlags : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
        SWP_FRAMECHANGED = 0x0020,
        SWP_SHOWWINDOW = 0x0040,
        NoSize = SWP_NOSIZE,
        NoZOrder = SWP_NOZORDER,
        NoActivate = SWP_NOACTIVATE,
        ShowWindow = SWP_SHOWWINDOW
    } // WindowPosFlags
} // LORVIVIO.Interop.Microsoft.Windows namespace
