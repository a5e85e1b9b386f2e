using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Flags controlling how a device context is retrieved.
    /// </summary>
    [Flags]
    public enum DeviceCreationFlags : uint
    {
        /// <summary>
        /// Single-bit flags that may be combined; values must match the native constants.
        /// </summary>
        WINDOW = 0x00000001,
        CACHE = 0x00000002,
        PARENTCLIP = 0x00000020,
        CLIPSIBLINGS = 0x00000010,
        CLIPCHILDREN = 0x00000008,
        NORESETATTRS = 0x00000004,
        LOCKWINDOWUPDATE = 0x00000400,
        EXCLUDERGN = 0x00000040,
        INTERSECTRGN = 0x00000080
    }
}
