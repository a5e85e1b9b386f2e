using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// TrackPopupMenuEx flags; values are the native TPM_* constants.
    /// </summary>
    [Flags]
    public enum TrackPopupMenuFlags : uint
    {
        TPM_LEFTALIGN = 0x0000,
        TPM_RIGHTBUTTON = 0x0002,
        TPM_RIGHTALIGN = 0x0008,
        TPM_NONOTIFY = 0x0080,
        TPM_RETURNCMD = 0x0100
    } // TrackPopupMenuFlags
} // LORVIVIO.Interop.Microsoft.Windows namespace
