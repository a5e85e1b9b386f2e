using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Represents the accent policy used when setting a window composition attribute.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AccentPolicy
    {
        /// <summary>
        /// The field order and int sizes must match the native accent policy layout read through
        /// SetWindowCompositionAttributeData.Data: four 4-byte fields, 16 bytes in all. Only
        /// AccentState is writable. The other three stay zero unless set by reflection or a
        /// constructor.
        /// </summary>
        public AccentState AccentState;

        /// <summary>
        /// These fields are readonly and never assigned, so they always marshal as 0. They exist
        /// only to keep the native size and offsets correct.
        /// </summary>
        private readonly int AccentFlags;

        private readonly int GradientColor;

        private readonly int AnimationId;
    }

    /// <summary>
    /// Represents an enumeration of AccentStates use to set the way in which a Windows 10 `UWP-like`
    /// semi-translucent Aero background is drawn.
    /// </summary>
    internal enum AccentState
    {
        /// <summary>
        /// Default value.
        /// </summary>
        ACCENT_DISABLED = 0,

        /// <summary>
        /// ENABLE_BLUR_BEHIND value.
        /// </summary>
        ACCENT_ENABLE_BLURBEHIND = 3
    }

    /// <summary>
    /// Represents a flag used to determine the visible region of a device context.
    /// </summary>
    [Flags]
    internal enum DeviceCreationFlags : uint
    {
        /// <summary>
        /// Returns a DC that corresponds to the window rectangle rather than the client rectangle.
        /// </summary>
        DCX_WINDOW = 0x00000001,

        /// <summary>
        /// Returns a DC from the cache, rather than the OWNDC or CLASSDC window. Essentially overrides 
        /// CS_OWNDC and CS_CLASSDC.
        /// </summary>
        DCX_CACHE = 0x00000002,

        /// <summary>
        /// Uses the visible region of the parent window.
        /// </summary>
        DCX_PARENTCLIP = 0x00000020,

        /// <summary>
        /// Excludes the visible regions of all sibling windows above the window being painted.
        /// </summary>
        DCX_CLIPSIBLINGS = 0x00000010,

        /// <summary>
        /// Excludes the visible regions of all child windows below the window being painted.
        /// </summary>
        DCX_CLIPCHILDREN = 0x00000008,

        /// <summary>
        /// Does not reset the attributes of this DC to the default attributes when this DC is 
        /// released.
        /// </summary>
        DCX_NORESETATTRS = 0x00000004,

        /// <summary>
        /// Allows drawing even if there is a LockWindowUpdate call in effect that would otherwise 
        /// exclude this window.
        /// </summary>
        DCX_LOCKWINDOWUPDATE = 0x00000400,

        /// <summary>
        /// Excludes the specified region from the device context.
        /// </summary>
        DCX_EXCLUDERGN = 0x00000040,

        /// <summary>
        /// Intersects the specified region with the device context.
        /// </summary>
        DCX_INTERSECTRGN = 0x00000080,
    }

    /// <summary>
    /// Represents information the operating system returns in response to a WM_GETMINMAXINFO message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MINMAXINFO
    {
        /// <summary>
        /// Reserved; do not use.
        /// </summary>
        public POINT Reserved;

        /// <summary>
        /// Specifies the maximized width (POINT.x) and the maximized height (POINT.y) of the window.
        /// For top-level windows, this value is based on the width of the primary monitor.
        /// </summary>
        public POINT MaxSize;

        /// <summary>
        /// Specifies the coordinates of the maximized window (POINT.x) and the maximized window (POINT.y).
        /// For top-level windows, this value is based on the position of the primary monitor.
        /// </summary>
        public POINT MaxPosition;

        /// <summary>
        /// Specifies the minimum tracking width (POINT.x) and the minimum tracking height (POINT.y) of the window.
        /// This value can be obtained programmatically from the system metrics SM_CXMINTRACK and SM_CYMINTRACK.
        /// </summary>
        public POINT MinTrackSize;

        /// <summary>
        /// Specifies the maximum tracking width (POINT.x) and the maximum tracking height (POINT.y) of the window.
        /// This value is based on the size of the virtual screen and can be  obtained programmatically from the
        /// system metrics SM_CXMAXTRACK and SM_CYMAXTRACK.
        /// </summary>
        public POINT MaxTrackSize;
    }

    /// <summary>
    /// Defines the available options for a specified window attribute.
    /// </summary>
    internal enum WindowCompositionAttribute
    {
        /// <summary>
        /// Allows you to Accent a gradient Blur.
        /// </summary>
        WCA_ACCENT_POLICY = 19
    }

    /// <summary>
    /// The indicator of what the result of the setting composition attribute represents.
    /// </summary>
    internal struct SetWindowCompositionAttributeData
    {
        /// <summary>
        /// Attribute selects how Data is read. With WCA_ACCENT_POLICY, Data must point to an
        /// unmanaged copy of AccentPolicy. SizeOfData must equal its marshalled size, which is 16,
        /// and the memory must stay allocated until the native call returns.
        /// </summary>
        public WindowCompositionAttribute Attribute;

        /// <summary>
        /// This is a raw pointer, so whoever allocates the memory behind it owns it and must free
        /// it after the call.
        /// </summary>
        public IntPtr Data;

        public int SizeOfData;
    }

    /// <summary>
    /// Contains information about a window's maximized size and position and its normal position.
    /// </summary>
    internal struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Length of struct.
        /// </summary>
        public uint Length;

        /// <summary>
        /// The flags that control the position of the minimized window and the method by which the window 
        /// is restored.
        /// </summary>
        public uint Flags;

        /// <summary>
        /// The current show state of the window.
        /// </summary>
        public WindowShowState ShowCmd;

        /// <summary>
        /// The coordinates of the window's upper-left corner when the window is minimized.
        /// </summary>
        public POINT MinPosition;

        /// <summary>
        /// The coordinates of the window's upper-left corner when the window is maximized.
        /// </summary>
        public POINT MaxPosition;

        /// <summary>
        /// The window's coordinates when the window is in the restored position.
        /// </summary>
        public RECT NormalPosition;
    }

    /// <summary>
    /// Contains information about the size and position of a window.
    /// </summary>
    internal struct WINDOWPOS
    {
        /// <summary>
        /// A handle to the window to which the window position changed. This member can be NULL.
        /// </summary>
        public IntPtr Handle;

        /// <summary>
        /// A handle to the window that precedes the positioned window in the Z order.
        /// </summary>
        public IntPtr InsertAfter;

        /// <summary>
        /// The position of the left edge of the window.
        /// </summary>
        public int Left;

        /// <summary>
        /// The position of the top edge of the window.
        /// </summary>
        public int Top;

        /// <summary>
        /// The window width, in pixels.
        /// </summary>
        public int Width;

        /// <summary>
        /// The window height, in pixels.
        /// </summary>
        public int Height;

        /// <summary>
        /// WINDOWPOS has no StructLayout attribute, but C# structs default to sequential layout, so
        /// these fields marshal in declaration order. They must keep that order to match the native
        /// structure received through lParam.
        /// </summary>
        public WindowPosFlags Flags;
    }

    /// <summary>
    /// Contains basic information related to the Win32 WNDCLASS structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WNDCLASS
    {
        /// <summary>
        /// The field order must follow the native WNDCLASS, because the struct is marshalled
        /// sequentially and any reordering shifts every later offset.
        /// </summary>
        public uint Style;

        /// <summary>
        /// This delegate is marshalled to a native function pointer. It must stay referenced for as
        /// long as the class is registered, or the garbage collector can collect it while the
        /// system still calls it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public Delegate WndProc;

        public int ClassExtraBytes;

        public int WindowExtraBytes;

        public IntPtr Instance;

        public IntPtr Icon;

        public IntPtr Cursor;

        public IntPtr Background;

        /// <summary>
        /// Both strings are marshalled as UTF-16 pointers. A null MenuName marshals as a null
        /// pointer, which means no class menu.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string MenuName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ClassName;
    }
}
