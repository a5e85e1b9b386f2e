using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// GetSystemMetrics indices; values are the native SM_* constants.
    /// </summary>
    public enum SystemMetric
    {
        SM_MENUDROPALIGNMENT = 40
    } // SystemMetric
} // LORVIVIO.Interop.Microsoft.Windows namespace
