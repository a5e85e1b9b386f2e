using System;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Defines the Win32 window styles (GWL_STYLE) that the user interface library reads and sets.
    /// </summary>
    [Flags]
    internal enum WindowStyles : uint
    {
        WS_NONE = 0x00000000,
        WS_MAXIMIZEBOX = 0x00010000,
        WS_GROUP = 0x00020000,
        WS_MINIMIZEBOX = 0x00020000,
        WS_SIZEBOX = 0x00040000,
        WS_SYSMENU = 0x00080000,
        WS_CAPTION = 0x00C00000,
        WS_CLIPCHILDREN = 0x02000000,
        WS_CLIPSIBLINGS = 0x04000000,
        WS_VISIBLE = 0x10000000,
        WS_CHILD = 0x40000000,
        WS_POPUP = 0x80000000,
    } // LORVIVIO.Editor.UI.Native.WindowStyles {Enum}

    /// <summary>
    /// Defines the Win32 extended window styles (GWL_EXSTYLE) that the user interface library
    /// reads and sets.
    /// </summary>
    [Flags]
    internal enum WindowExStyles : uint
    {
        WS_EX_LEFT = 0x00000000,
        WS_EX_TRANSPARENT = 0x00000020,
        WS_EX_TOOLWINDOW = 0x00000080,
        WS_EX_CONTEXTHELP = 0x00000400,
        WS_EX_LAYERED = 0x00080000,
    } // LORVIVIO.Editor.UI.Native.WindowExStyles {Enum}

    /// <summary>
    /// Defines the Win32 SetWindowPos flags.
    /// </summary>
    [Flags]
    internal enum WindowPosFlags : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
        SWP_DRAWFRAME = 0x0020,
        SWP_SHOWWINDOW = 0x0040,
        SWP_HIDEWINDOW = 0x0080,
        SWP_NOOWNERZORDER = 0x0200,
        SWP_NOSENDCHANGING = 0x0400,

        /// <summary>
        /// Neither moves, sizes nor activates the window, so only its z-order changes.
        /// </summary>
        SWP_NOACTION = SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE,
    } // LORVIVIO.Editor.UI.Native.WindowPosFlags {Enum}

    /// <summary>
    /// Defines the values a window returns for the WM_NCHITTEST message that the user
    /// interface library uses.
    /// </summary>
    internal enum WindowHitTestValues
    {
        HTCAPTION = 2,
    } // LORVIVIO.Editor.UI.Native.WindowHitTestValues {Enum}
} // LORVIVIO.Editor.UI.Native {Namespace}
