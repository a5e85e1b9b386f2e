using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Process access rights for OpenProcess; values are the native PROCESS_* constants.
    /// </summary>
    [Flags]
    public enum ProcessAccessFlags : uint
    {
        QueryLimitedInformation = 0x00001000
    } // ProcessAccessFlags
} // LORVIVIO.Interop.Microsoft.Windows namespace
