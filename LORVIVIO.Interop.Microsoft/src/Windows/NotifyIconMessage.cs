using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Shell_NotifyIcon messages; values are the native NIM_* constants.
    /// </summary>
    public enum NotifyIconMessage : uint
    {
        Add = 0x00000000,
        Modify = 0x00000001,
        Delete = 0x00000002,
        SetFocus = 0x00000003,
        SetVersion = 0x00000004
    } // NotifyIconMessage
} // LORVIVIO.Interop.Microsoft.Windows namespace
